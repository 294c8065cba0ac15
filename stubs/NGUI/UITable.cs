// Stand-in for NGUI 2's UITable: Reposition lays the children out in a grid, each cell as large as the
// widest child of its column and the tallest of its row (sizes from the children's widgets), plus padding
// on every side; columns 0 = all in one row. A call before Start, or repositionNow, waits for the next Update.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	public enum Direction { Down, Up }

	public int columns;
	public Direction direction = Direction.Down;
	public Vector2 padding = Vector2.zero;
	public bool sorted;
	public bool hideInactive = true;
	public bool repositionNow;
	bool mStarted;

	void Start()
	{
		mStarted = true;
		Reposition();
	}

	void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	public void Reposition()
	{
		if (!mStarted)
		{
			repositionNow = true;
			return;
		}
		Transform me = transform;
		var list = new List<Transform>();
		for (int i = 0; i < me.childCount; i++)
		{
			Transform t = me.GetChild(i);
			if (!hideInactive || NGUITools.GetActive(t.gameObject)) list.Add(t);
		}
		if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));

		int n = list.Count, cols = columns > 0 ? Mathf.Min(columns, Mathf.Max(n, 1)) : Mathf.Max(n, 1);
		var bounds = new Bounds[n];
		var widths = new float[cols];
		var heights = new float[(n + cols - 1) / cols];
		for (int i = 0; i < n; i++)
		{
			Bounds b = NGUITools.WidgetBounds(list[i], list[i]);
			Vector3 s = list[i].localScale;
			b = new Bounds(Vector3.Scale(b.center, s), Vector3.Scale(b.size, s));
			bounds[i] = b;
			widths[i % cols] = Mathf.Max(widths[i % cols], b.size.x);
			heights[i / cols] = Mathf.Max(heights[i / cols], b.size.y);
		}

		float x = 0f, y = 0f;
		for (int i = 0; i < n; i++)
		{
			int c = i % cols;
			if (c == 0) x = 0f;
			Bounds b = bounds[i];
			Vector3 pos = list[i].localPosition;
			pos.x = x + padding.x - b.min.x;
			pos.y = direction == Direction.Down ? -(y + padding.y) - b.max.y : y + padding.y - b.min.y;
			list[i].localPosition = pos;
			x += widths[c] + padding.x * 2f;
			if (c == cols - 1 || i == n - 1) y += heights[i / cols] + padding.y * 2f;
		}

		UIDraggablePanel drag = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		if (drag != null) drag.UpdateScrollbars(true);
	}
}
