// Stand-in for NGUI 2's panels and scrolling: UIPanel (the clip rectangle, clipRange = centre x, y and
// size z, w in the panel's space; nothing is drawn), UIDraggablePanel (ResetPosition brings the top-left of
// the content to the top-left of the clip rectangle; scroll bars follow where the content is), UIScrollBar
// (scrollValue, barSize), UIDragPanelContents (the panel its object belongs to) and SpringPanel (eases a
// panel to a target position in unscaled time, then stops). No drag input is delivered by the host.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public Vector4 clipRange;

	// NGUI rebuilds its draw buffers here; with nothing drawn there is nothing to rebuild.
	public void Refresh() { }

	// Moves the panel and its clip rectangle in opposite ways, so the view stays put and the content moves.
	internal void Scroll(Vector3 delta)
	{
		transform.localPosition += delta;
		clipRange.x -= delta.x;
		clipRange.y -= delta.y;
	}
}

public class UIScrollBar : MonoBehaviour
{
	[SerializeField] float mScroll, mSize = 1f;

	public float scrollValue { get { return mScroll; } set { mScroll = Mathf.Clamp01(value); } }
	public float barSize { get { return mSize; } set { mSize = Mathf.Clamp01(value); } }
}

public class UIDraggablePanel : MonoBehaviour
{
	public delegate void OnDragFinished();

	public bool disableDragIfFits;
	public UIScrollBar horizontalScrollBar;
	public UIScrollBar verticalScrollBar;
	public OnDragFinished onDragFinished;

	UIPanel panel { get { return GetComponent<UIPanel>(); } }
	Bounds contentBounds { get { return NGUITools.WidgetBounds(transform, transform); } }

	public void ResetPosition()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
		UIPanel p = panel;
		if (p != null && p.clipRange.z > 0f && p.clipRange.w > 0f)
		{
			Bounds b = contentBounds;
			Vector4 c = p.clipRange;
			p.Scroll(new Vector3(c.x - c.z * 0.5f - b.min.x, c.y + c.w * 0.5f - b.max.y, 0f));
		}
		UpdateScrollbars(true);
	}

	// Scroll value 0 = view at the content's top (or left), 1 = at its bottom (or right); bar size = part shown.
	public void UpdateScrollbars(bool recalculateBounds)
	{
		UIPanel p = panel;
		if (p == null) return;
		Bounds b = contentBounds;
		Vector4 c = p.clipRange;
		if (verticalScrollBar != null) Fit(verticalScrollBar, b.size.y, c.w, b.max.y - (c.y + c.w * 0.5f));
		if (horizontalScrollBar != null) Fit(horizontalScrollBar, b.size.x, c.z, (c.x - c.z * 0.5f) - b.min.x);
	}

	static void Fit(UIScrollBar bar, float content, float view, float hidden)
	{
		if (view <= 0f || content <= view)
		{
			bar.barSize = 1f;
			bar.scrollValue = 0f;
			return;
		}
		bar.barSize = view / content;
		bar.scrollValue = hidden / (content - view);
	}
}

public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	void Start()
	{
		if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
	}
}

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;
	float mLastReal = -1f;

	void OnEnable() { mLastReal = Time.realtimeSinceStartup; }

	void Update()
	{
		float delta = NGUITools.RealDelta(ref mLastReal);
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, 1f - System.MathF.Exp(-strength * delta));
		if ((after - target).sqrMagnitude < 0.001f)
		{
			after = target;
			enabled = false;
		}
		Move(after - before);
		if (!enabled && onFinished != null) onFinished();
	}

	void Move(Vector3 delta)
	{
		UIPanel p = GetComponent<UIPanel>();
		if (p != null) p.Scroll(delta);
		else transform.localPosition += delta;
		UIDraggablePanel drag = GetComponent<UIDraggablePanel>();
		if (drag != null) drag.UpdateScrollbars(false);
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}
