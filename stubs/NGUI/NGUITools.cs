// Stand-in for NGUI 2's NGUITools: active state helpers, AddChild, AddWidgetCollider, FindInParents and
// EncodeColor; also the widget-bounds sum (NGUI's NGUIMath.CalculateRelativeWidgetBounds) used by the
// table, the draggable panel and the collider, and the unscaled frame time that NGUI's UI motion follows.
using UnityEngine;

public static class NGUITools
{
	public static bool GetActive(GameObject go) { return go && go.activeInHierarchy; }

	// Deactivating switches the object off. Activating switches it on and, when none of its children is
	// on (a tree switched off with SetActiveRecursively), its whole subtree too, as NGUI 2 does.
	public static void SetActive(GameObject go, bool state)
	{
		if (!go) return;
		if (state) Activate(go.transform);
		else go.SetActive(false);
	}

	static void Activate(Transform t)
	{
		t.gameObject.SetActive(true);
		for (int i = 0; i < t.childCount; i++) if (t.GetChild(i).gameObject.activeSelf) return;
		for (int i = 0; i < t.childCount; i++) Activate(t.GetChild(i));
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// A trigger box around the widgets under go (flat in z), replacing any other kind of collider on it.
	public static BoxCollider AddWidgetCollider(GameObject go)
	{
		if (go == null) return null;
		Collider col = go.GetComponent<Collider>();
		BoxCollider box = col as BoxCollider;
		if (box == null)
		{
			if (col != null) Object.DestroyImmediate(col);
			box = go.AddComponent<BoxCollider>();
		}
		Bounds b = WidgetBounds(go.transform, go.transform);
		box.isTrigger = true;
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0f);
		return box;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T c = t.GetComponent<T>();
			if (c != null) return c;
		}
		return null;
	}

	// "RRGGBB", the form NGUI's [RRGGBB] colour tags take.
	public static string EncodeColor(Color c)
	{
		return Byte(c.r).ToString("X2") + Byte(c.g).ToString("X2") + Byte(c.b).ToString("X2");
	}
	static int Byte(float v) { return Mathf.RoundToInt(Mathf.Clamp01(v) * 255f); }

	// Bounds, in root's local space, of the rectangles of the active widgets under (and on) child.
	internal static Bounds WidgetBounds(Transform root, Transform child)
	{
		bool any = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in child.GetComponentsInChildren<UIWidget>())
		{
			Vector2 s = w.relativeSize, p = w.pivotOffset;
			Transform t = w.cachedTransform;
			for (int i = 0; i < 4; i++)
			{
				float x = ((i & 1) == 0 ? -p.x : 1f - p.x) * s.x;
				float y = ((i & 2) == 0 ? p.y - 1f : p.y) * s.y;
				Vector3 v = root.InverseTransformPoint(t.TransformPoint(new Vector3(x, y, 0f)));
				if (any) b.Encapsulate(v);
				else { b = new Bounds(v, Vector3.zero); any = true; }
			}
		}
		return b;
	}

	// Seconds of unscaled (real) time since the caller's previous frame; 0 on its first frame.
	internal static float RealDelta(ref float last)
	{
		float now = Time.realtimeSinceStartup;
		float d = last < 0f || now < last ? 0f : now - last;
		last = now;
		return d;
	}
}
