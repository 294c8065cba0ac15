/*
 * Coalesces requests to free unused Unity assets and run a garbage collection. The first request
 * starts a coroutine that waits, unloads, then collects, and further requests are ignored until it
 * finishes.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A Singleton that is responsible for calling UnloadUnusedAssets
/// and GC.Collect in batches.
/// </summary>
public class BatchAssetUnloader : Singleton<BatchAssetUnloader>
{
    private const float WAIT_DURATION = 1.0f;
    /// <summary>
    /// Set for the whole wait-unload-collect cycle; later calls are dropped, not queued, so their
    /// wait values have no effect.
    /// </summary>
    private bool unloadingAssets = false;

    private void Awake()
    {
        if (SingletonFailure())
        {
            return;
        }
    }

    /// <summary>
    /// Calls UnloadUnusedAssetsWait, Ignores any calls while it 
    /// is unloading.
    /// </summary>
    public void UnloadUnusedAssets(float wait = WAIT_DURATION)
    {
        if (unloadingAssets)
        {
            return;
        }

        StartCoroutine(UnloadUnusedAssetsWait(wait));
    }

    /// <summary>
    /// Waits the given number of seconds before unloading and GC'ing.
    /// </summary>
    /// <returns></returns>
    IEnumerator UnloadUnusedAssetsWait(float wait)
    {
        unloadingAssets = true;

        // cache the start time
        float startTime = Time.realtimeSinceStartup;

        // Real time is used so the wait still ends while timeScale is 0.
        while (Time.realtimeSinceStartup - startTime < wait)
        {
            yield return null;
        }

        // Yielding the operation resumes only after the unload completes, so GC.Collect follows
        // it.
        yield return Resources.UnloadUnusedAssets();

        GC.Collect();

        unloadingAssets = false;
    }

    private void OnDestroy()
    {
        StopCoroutine("UnloadUnusedAssetsWait");
    }
}
