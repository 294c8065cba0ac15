/*
 * Base of the power-up and mount managers. isActive tells whether the effect is running (the
 * player's boosting, shadowing, vacuuming, tricycling... read and write it). The player and the
 * game's managers are looked up when used, so subclasses whose Start does not call this one still
 * reach them. audioLoop is the effect's looping sound, which the player resets, pauses and
 * resumes through the three calls below. Ride is the mount effect the mount managers share: the
 * mount goes on the runner for its time, blinks for the last 2 s and drops off.
 */
using UnityEngine;
using System.Collections;

public class PowerupRootManager : MonoBehaviour
{
	[HideInInspector]
	public bool isActive;
	[HideInInspector]
	public AudioSource audioLoop;

	protected PlayerController player { get { return PlayerController.GetInstance; } }
	protected SoundManager soundManager { get { return SoundManager.GetInstance; } }
	protected InventoryManager inventoryManager { get { return InventoryManager.instance; } }
	protected StoreManager storeManager { get { return StoreManager.instance; } }

	public virtual void Start()
	{
	}

	public virtual IEnumerator DoEffect(PowerupControl pwrUp)
	{
		yield break;
	}

	// Stops and forgets the loop; the next effect makes a fresh one.
	public void ResetLoopingSounds()
	{
		if (audioLoop)
		{
			audioLoop.Stop();
			if (soundManager != null)
			{
				soundManager.RemoveAndDestroyLoopingSound(audioLoop);
			}
		}
		audioLoop = null;
	}

	public void PauseLoopingSounds()
	{
		if (audioLoop)
		{
			audioLoop.Pause();
		}
	}

	public void ResumeLoopingSounds()
	{
		if (audioLoop && isActive)
		{
			audioLoop.Play();
		}
	}

	// Started on the player by PlayerController, so its StopAllCoroutines (game over, new run)
	// ends it too; GameOver, LoseTricycle and Init clear the flags themselves.
	protected IEnumerator Ride(PowerupControl pwrUp, float rideTime, string pickupSound, string loopSound)
	{
		isActive = true;
		player.usedPowerup = true;
		pwrUp.Activate1(player.modelOffset);
		if (pwrUp.particleOnActivate)
		{
			StartCoroutine(player.PlayParticlesFollowingStreaker(pwrUp.particleOnActivate, pwrUp.transform, pwrUp.activatedParticleOffset, pwrUp.particlesFollowJump));
		}
		soundManager.PlaySoundFromResources(pickupSound, SoundManager.SoundType.GameSounds, 1);
		if (loopSound != null)
		{
			ResetLoopingSounds();
			audioLoop = soundManager.PlayLoopingSoundFromResources(loopSound, SoundManager.SoundType.GameSounds);
		}
		RunOn();

		// A mount chosen before the run is picked up during the intro: its time counts from the
		// start of play.
		float elapsed = 0;
		while (elapsed < rideTime - 2f)
		{
			if (!Riding(pwrUp))
			{
				yield break;
			}
			yield return new WaitForSeconds(.1f);
			if (GameHud.GetInstance == null || GameHud.GetInstance.startGame)
			{
				elapsed += .1f;
			}
		}
		yield return StartCoroutine(Flicker(pwrUp));
		if (!Riding(pwrUp))
		{
			yield break;
		}
		player.LoseTricycle(null);
		RunOn();
	}

	// Back to the run clip for the current mount, unless a jump, slide or the intro is playing.
	void RunOn()
	{
		if (!player.jumping && player.sliding == 0 && !player.playingOpenAnim && !player.isPlayingDeath)
		{
			player.Running(true);
		}
	}

	protected bool Riding(PowerupControl pwrUp)
	{
		return isActive && player.currMount == pwrUp && !player.dying;
	}

	// The effect is running out: the ridden model blinks off and on twice over 2 s, with the done
	// sound each time it comes back, and is left visible.
	protected IEnumerator Flicker(PowerupControl pwrUp)
	{
		Renderer r = pwrUp.powerUpAccessory1Instance != null ? pwrUp.powerUpAccessory1Instance.myRenderer : null;
		for (int i = 0; i < 20 && isActive; i++)
		{
			if (i % 5 == 0 && r != null)
			{
				r.enabled = !r.enabled;
				if (r.enabled)
				{
					soundManager.PlaySoundFromResources("Sounds/Game/SndGame_PowerUpDone", SoundManager.SoundType.GameSounds, 1);
				}
			}
			yield return new WaitForSeconds(.1f);
		}
		if (r != null)
		{
			r.enabled = true;
		}
	}
}
