/*
 * Destroys its own GameObject, children included, as soon as it awakes.
 */
using UnityEngine;

public class MaterialTextureSwapper : MonoBehaviour 
{
    private const string BASE_HIGHRES_PATH = "Textures_HighRes/";

    public string OverrideBasePath;
    
    private void Awake()
    {
        Destroy(gameObject);
    }
}
