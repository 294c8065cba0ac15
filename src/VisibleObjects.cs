/*
 * Hides every renderer under this tile object when it returns to the pool and re-enables them when
 * it is removed from the pool. The renderer list is gathered on the first return and reused, and
 * destroyed renderers are skipped.
 */
using UnityEngine;

public class VisibleObjects : CommonBehaviour, TileStateController
{
    Renderer[] myRenderers;

    public void OnPoolRemoval()
    {
        foreach (Renderer child in myRenderers)
        {
            if (child)
            {
                child.enabled = true;
            }
        }
    }

    public void OnPoolReturn()
    {
        if (myRenderers == null)
        {
            myRenderers = GetComponentsInChildren<Renderer>();
        }

        foreach (Renderer child in myRenderers)
        {
            if (child)
            {
                child.enabled = false;
            }
        }
    }
}
