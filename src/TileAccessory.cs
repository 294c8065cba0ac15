/*
 * A pooled decoration placed on tiles with its own particles, environment sound and optional light
 * bridge. All of these are silenced in Awake and on pool return, and turned on when the object is
 * taken from the pool. While active, SlowUpdate runs every 0.2 seconds to show the bridge when the
 * player is shadowing, pause or resume the sound, and step the bridge texture.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileAccessory : CommonBehaviour, TileStateController {
    public TileType goesOnTileType;
    public TileSet tileSet;
    public Collider slideCollider;
    public List<Vector3> possiblePlacements;
    /// <summary>
    /// Only when true does Awake collect every child renderer material into myMaterials.
    /// </summary>
    public bool fadeOn = false;
    
    [HideInInspector]
    public List<Material> myMaterials;
    
    ParticleEmitter[] particleEmitters;
    ParticleSystem[] particleSystems;
    
    private AudioSource environmentSound;

	public Transform[] carTopPositions;
    public Renderer lightBridge;
    private List<Material> shadowMats;
    /// <summary>
    /// Advanced on each SlowUpdate while the bridge is visible, and its value mod 4 picks the
    /// texture quarter.
    /// </summary>
    private int currShadowMat;
    public int numberToPool = 3;

    /// <summary>
    /// Starts true and is flipped only by the two pool callbacks.
    /// </summary>
    private bool isInPool = true;
    public bool allowRings = true;
    void Awake() {
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        if (fadeOn) {
            myMaterials = new List<Material>();
            foreach (Renderer renderer in renderers) {
                foreach (Material myMaterial in renderer.materials) {
                    myMaterials.Add(myMaterial);
                }
            }
        }
        // Components are gathered only when the arrays are empty, so arrays that are already
        // filled are kept.
        if (null == particleEmitters || particleEmitters.Length == 0) {
            particleEmitters = GetComponentsInChildren<ParticleEmitter>();
        }
        if (null == particleSystems || particleSystems.Length == 0) {
            particleSystems = GetComponentsInChildren<ParticleSystem>();
        }
        Renderers(false);
        // audio is the AudioSource on this GameObject, and it is null when there is none.
        environmentSound = audio;
    }
    /// <summary>
    /// The bridge gets its material from Resources and stays hidden until SlowUpdate enables it.
    /// </summary>
    void Start() {
        if (lightBridge != null) {
            lightBridge.material = Resources.Load("ShadowBridge/rainbowRoad") as Material;
            lightBridge.enabled = false;
        }
    }
    public void OnPoolRemoval() {
        Renderers(true);
        foreach (ParticleSystem system in particleSystems) {
            system.gameObject.active = true;
        }
        isInPool = false;
        // Runs SlowUpdate after 0.2 seconds and then every 0.2 seconds until OnPoolReturn cancels
        // it.
        InvokeRepeating("SlowUpdate", 0.2f, 0.2f);
        UtilScript.SetLayerRecursively(gameObject, 12);
    }
    public void OnPoolReturn() {
        Renderers(false);
        foreach (ParticleSystem system in particleSystems) {
            system.gameObject.active = false;
        }
        isInPool = true;
        CancelInvoke("SlowUpdate");
        UtilScript.SetLayerRecursively(gameObject, 11);
    }
    public bool GetIsInPool() {
        return isInPool;
    }
    /// <summary>
    /// The volume is the sound volume times 3 times the environment volume, so 0.5 and 0.4 give
    /// 0.6. The bridge is hidden here in both cases, and SlowUpdate alone shows it.
    /// </summary>
    private void Renderers(bool enabled) {
        if (enabled && null != environmentSound) {
            environmentSound.volume = SoundManager.GetInstance.GetSoundVol()*3 * SoundManager.GetInstance.GetVolumeByType(SoundManager.SoundType.Environment);
            environmentSound.Play();
        }
        if (!enabled && null != environmentSound) {
            environmentSound.Stop();
        }
        foreach (ParticleEmitter emitter in particleEmitters) {
            emitter.emit = enabled;
            emitter.ClearParticles();
        }
        foreach (ParticleSystem system in particleSystems) {
            system.enableEmission = enabled;
        }
        if (lightBridge != null) {
            lightBridge.enabled = false;
        }
    }
    private void SlowUpdate() {
        PlayerController player = Singleton<PlayerController>.GetInstance;
        if (null == player) 
        { 
            return;
        }
        if(lightBridge != null && player.shadowing)
        {
            lightBridge.enabled = player.showShadowBridge;
        }
        else if (lightBridge != null)
        {
            lightBridge.enabled = false;
        }
        // enabled here is the component's own enabled flag, not the Renderers parameter.
        if (!enabled ||  null == environmentSound) { return; }
        // The sound is paused while the game is paused or the player is dying or dead; otherwise a
        // stopped sound is started again.
        if ( PauseHandler.GetInstance.IsPaused || Singleton<PlayerController>.GetInstance.isPlayingDeath 
             || Singleton<PlayerController>.GetInstance.dead) {
            environmentSound.Pause();
        } else if ( !environmentSound.isPlaying ) {
            environmentSound.Play();
        }

        if (lightBridge != null && lightBridge.enabled)
        {
            //Go through texture coordinates and animate the shadow bridge
            currShadowMat++;
            // Counts 1, 2, 3, 0 step through the offsets (0,.5), (.5,0), (.5,.5) and (0,0), so one
            // full cycle over four quarters takes 0.8 seconds.
            if (currShadowMat % 4 == 0)
                lightBridge.material.mainTextureOffset = new Vector2(0, 0);
            if (currShadowMat % 4 == 1)
                lightBridge.material.mainTextureOffset = new Vector2(0, .5f);
            if (currShadowMat % 4 == 2)
                lightBridge.material.mainTextureOffset = new Vector2(.5f, 0);
            if (currShadowMat % 4 == 3)
                lightBridge.material.mainTextureOffset = new Vector2(.5f, .5f);
        }
    }
}
