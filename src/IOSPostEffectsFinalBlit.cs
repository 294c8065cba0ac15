/*
 * Before its camera renders, copies the main camera's IOSPostEffects render texture to the screen
 * whenever those effects are on.
 */
using UnityEngine;

public class IOSPostEffectsFinalBlit : MonoBehaviour
{
    IOSPostEffects iOSPostEffects;
    public static IOSPostEffectsFinalBlit instance;

    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
		Camera cam = Camera.main;
        if (cam)
        {
            iOSPostEffects = cam.GetComponent<IOSPostEffects>();
        }
        else
        {
            // Camera.main is null when no enabled camera has the MainCamera tag, so the object is
            // found by name instead.
            iOSPostEffects = GameObject.Find("Main Camera").GetComponent<IOSPostEffects>(); 
        }
    }

    void OnPreRender()
    {
        if(iOSPostEffects.UseIOSPostEffects)
        {
            Graphics.Blit(iOSPostEffects.cameraRenderTexture, null, iOSPostEffects.cameraBlitMat, 3);
        }
    }
}
