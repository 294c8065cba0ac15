/*
 * Runs the ghost (shadow) power-up. It clears beehive and bra leftovers and swaps the player to
 * alphaMaterial. It plays the pickup sound, waits for it, then plays a grab line. After duration −
 * 2 s it flickers for 3 s, then restores the material and kills the power-up. showShadowBridge
 * follows the visible state, so other code reading it sees whether the ghost is active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShadowManager : PickupPowerupManager 
{
	[HideInInspector] 
	public bool showShadowBridge;
	
	static ShadowManager _selfRef;
	public static ShadowManager selfRef
	{
		get
		{
			if(_selfRef == null)
			{
				_selfRef = FindObjectOfType(typeof(ShadowManager)) as ShadowManager;
			}
			return _selfRef;
		}
	}
	public Material alphaMaterial;
	public override void Start()
	{
		_selfRef = this;
	}
	
   	public override void LoadVO(string folderToLoad)
	{
		grabVO = new List<string>();

		Object[] voArray = Resources.LoadAll("Sounds/VO/Player/" + folderToLoad + "/ShadowGrab", typeof(AudioClip));
		
		for(int i=0; i < voArray.Length;i++)
		{
            grabVO.Add("Sounds/VO/Player/" + folderToLoad + "/ShadowGrab/" + voArray[i].name);

		}
        if (!player.originalChaser.zombieChaser)
        {
            voArray = Resources.LoadAll("Sounds/VO/Player/" + folderToLoad + "/Innuendo/ShadowGrab", typeof(AudioClip));
            for (int i = 0; i < voArray.Length; i++)
            {
                grabVO.Add("Sounds/VO/Player/" + folderToLoad + "/Innuendo/ShadowGrab/" + voArray[i].name);
            }
        }
	}

    /// <summary>
	/// Does the effect.
	/// </summary>
	/// <returns>
	/// The effect.
	/// </returns>
	/// <param name='pwrUp'>
	/// Powerup.
	/// </param>
    public override IEnumerator DoEffect(PowerupControl pwrUp)
	{
        //FINISHED LEAVING BEEHIVE
        if (player.beehiveInstantiated != null)
        {
            // Destroys the leftover beehive and bra objects and stops the beehive loop before
            // going ghost.
            Object.Destroy(player.beehiveInstantiated.gameObject);
            player.beehiveInstantiated = null;
            if (player.beehiveLoop)
            {
                player.beehiveLoop.Stop();
            }
        }
        if (player.braInstantiated != null)
        {
            Object.Destroy(player.braInstantiated.gameObject);
            player.braInstantiated = null;
        }

        //break out of the beehive animation
        player.LoadAndCrossFadeAnimation(player.GetCurrentRunAnim(true), 1f);

		//initalize the variables
		player.usedPowerup = true;
		//Play the sound
        float shadowTime = soundManager.PlaySoundFromResources("Sounds/Game/SndGame_GhostPowerUp", SoundManager.SoundType.GameSounds, 1);

		//play the particles
		if(pwrUp.particleOnActivate)
		{
            StartCoroutine(player.PlayParticlesFollowingStreaker(pwrUp.particleOnActivate, pwrUp.transform, pwrUp.activatedParticleOffset, pwrUp.particlesFollowJump));
		}
		
		isActive = true;
		// Set together with isActive and anyPowerUpActive, and cleared together with them at the
		// end.
		showShadowBridge = true;
        player.anyPowerUpActive = true;
		
		//turn the rendering off
        player.playerRenderer.material = alphaMaterial;
        float duration = GameValues.SHADOW_DURATION;
        float bonusDuration = inventoryManager.GetUpgradeValue(InventoryManager.UpgradeableType.ShadowMode);
        // A purchased ShadowMode upgrade replaces SHADOW_DURATION. A pogo bonus then adds a
        // percentage, e.g. 10 s with 20 becomes 12 s.
        if (bonusDuration > 0)
        {
            duration = bonusDuration;
        }

        if (PogoManager.selfRef.isChosen)
        {
            float pogoBonus = inventoryManager.GetUpgradeValue(InventoryManager.UpgradeableType.PogoUpgrade);
            if (pogoBonus <= .1f)
            {
                pogoBonus = ((UpgradeItem)StoreManager.instance.GetProduct("PogoUpgrade")).defaultBoost;
            }
            duration += duration * (pogoBonus/100);
        }

        // WaitForSeconds counts scaled time, so the sound call's returned value is multiplied by
        // Time.timeScale.
        yield return new WaitForSeconds(shadowTime * Time.timeScale);
        lastVO = GetRandomVO(grabVO.Count, lastVO);
        soundManager.PlaySoundFromResources(grabVO[lastVO], SoundManager.SoundType.VO, 1 );
		
		// The last 2 s of duration, plus 1 more, are spent in the flicker loop below.
		yield return new WaitForSeconds(duration - 2f);
			
		//gameflash the player on/off to let the player know its almost gone


		for(int i = 0;i < 30;i++)
		{
			// 30 passes of 0.1 s, toggling on every fifth pass, give 6 toggles 0.5 s apart. The
			// first pass finds alphaMaterial, so the player reappears first, with the done sound.
			if(i % 5 == 0)
			{
				if(player.playerRenderer.material == player.origMaterial)
				{
					player.playerRenderer.material = alphaMaterial;
					showShadowBridge = true;
				}
				else
				{
                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_PowerUpDone", SoundManager.SoundType.GameSounds, 1);
					
					player.playerRenderer.material = player.origMaterial;
					showShadowBridge = false;
				}
			}
			yield return new WaitForSeconds(.1f);
		}

        if (pwrUp.particleOnActivate)
        {
            UtilScript.Log("Stop shadow  particles: " + pwrUp.particleOnActivate.name);
            pwrUp.particleOnActivate.Stop();
        }
			
		// The original material is always restored, whatever the flicker left in place.
		player.playerRenderer.material = player.origMaterial;
		isActive = false;
		showShadowBridge = false;
		player.anyPowerUpActive = false;
		
		player.KillPowerup(pwrUp);
	}
}
