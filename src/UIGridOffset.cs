/*
 * Lays out a transform's children in rows or columns of fixed-size cells, shifted by a
 * whole-number offset, and keeps each child's depth. A layout is requested by calling Reposition
 * or by setting repositionNow. A call made before Start is put off until an Update after Start has
 * run. After the children are placed, any enclosing draggable panel refreshes its scrollbars.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Automatically repositions the contents of this object to be in a grid pattern.
/// </summary>

[ExecuteInEditMode]
[AddComponentMenu("NGUI/Interaction/Grid")]
public class UIGridOffset : MonoBehaviour
{
    /// <summary>
    /// Position the grid items horizontally or vertically.
    /// </summary>

    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public Arrangement arrangement;
    /// <summary>
    /// Number of cells per row, or per column when vertical.
    /// </summary>
    public int maxPerLine = 0;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive = true;
    public bool repositionNow = false;
    public bool sorted = false;
    public int xOffset = 0;
    public int yOffset = 0;

    bool mStarted = false;

    /// <summary>
    /// Position the grid's contents when the script starts.
    /// </summary>

    void Start()
    {
        mStarted = true;
        Reposition();
    }

    /// <summary>
    /// Reposition the objects when the values change.
    /// </summary>

    void Update()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }

    /// <summary>
    /// Compare two transforms by name, used for sorting by name.
    /// </summary>

    static public int SortByName(Transform a, Transform b) { return string.Compare(a.name, b.name); }

    /// <summary>
    /// Reposition all children of the game object.
    /// </summary>

    public void Reposition()
    {
        // Before Start, the request is only stored in repositionNow, so Update carries it out
        // later.
        if (!mStarted)
        {
            repositionNow = true;
            return;
        }

        Transform myTrans = transform;
        int x = 0;
        int y = 0;

        if (sorted)
        {
            List<Transform> list = new List<Transform>();

            for (int i = 0; i < myTrans.childCount; ++i)
            {
                Transform t = myTrans.GetChild(i);

                // When hideInactive is set, inactive children are dropped before sorting, so they
                // take no slot.
                if (t && (!hideInactive || NGUITools.GetActive(t.gameObject)))
                {
                    list.Add(t);
                }
            }

            // string.Compare is culture-sensitive character by character, so "Item10" sorts before
            // "Item2".
            list.Sort(SortByName);

            for (int i = 0, imax = list.Count; i < imax; ++i)
            {
                Transform t = list[i];

                if (!NGUITools.GetActive(t.gameObject) && hideInactive)
                {
                    continue;
                }

                float depth = t.localPosition.z;
                // Horizontal steps x along a row and y down rows, and Vertical swaps them. With
                // 200-unit cells, maxPerLine 3 and zero offsets, the fourth item goes to (0, -200)
                // when horizontal and to (200, 0) when vertical.
                t.localPosition = arrangement == 
                    Arrangement.Horizontal ?
                    new Vector3(cellWidth * x + xOffset, -cellHeight * y + yOffset, depth) :
                    new Vector3(cellWidth * y + xOffset, -cellHeight * x + yOffset, depth);

                // x is the slot within the current line. When maxPerLine is zero or less the line
                // never wraps, so every item stays on one line.
                if (++x >= maxPerLine && maxPerLine > 0)
                {
                    x = 0;
                    ++y;
                }
            }
        }
        else
        {
            // Unsorted children keep their hierarchy order, and inactive ones are skipped without
            // using a slot.
            for (int i = 0; i < myTrans.childCount; ++i)
            {
                Transform t = myTrans.GetChild(i);

                if (!NGUITools.GetActive(t.gameObject) && hideInactive)
                {
                    continue;
                }

                float depth = t.localPosition.z;
                t.localPosition = arrangement == Arrangement.Horizontal ?
                    new Vector3(cellWidth * x + xOffset, -cellHeight * y + yOffset, depth) :
                    new Vector3(cellWidth * y + xOffset, -cellHeight * x + yOffset, depth);

                if (++x >= maxPerLine && maxPerLine > 0)
                {
                    x = 0;
                    ++y;
                }
            }
        }
        
        // Tells an enclosing draggable panel, if there is one, to update its scrollbars now that
        // the contents have moved.
        UIDraggablePanel drag = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		if (drag != null) drag.UpdateScrollbars(true);
    }
}
