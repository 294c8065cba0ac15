/*
 * Runs the vacuum power-up: the vacuum goes in the runner's right hand and RingCollect pulls rings
 * toward its VacuumCollector, each ring credited multiplier times while it runs. It lasts duration
 * seconds, or the CoinVacuum upgrade's value when one is bought, plus the pogo bonus percentage
 * like the pelican and the ghost; the last 2 s blink, then the power-up is killed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs the vacuum as a picked-up power-up. DoEffect puts the model on the runner's right wrist and
/// aims the ring collector's suction at a VacuumCollector under the ridden model, or else at the
/// runner. It then plays the pickup sound, a grab voice line and the loop, waits out the time,
/// blinks, and clears its flags before KillPowerup. LoadVO fills grabVO; if it has not run,
/// DoEffect plays no voice line.
/// </summary>
public class VacuumManager : PickupPowerupManager
{
	public int multiplier = 2;
	public float duration = 10f;

	static VacuumManager _selfRef;
	public static VacuumManager selfRef
	{
		get
		{
			if (_selfRef == null)
			{
				_selfRef = FindObjectOfType(typeof(VacuumManager)) as VacuumManager;
			}
			return _selfRef;
		}
	}

	public override void Start()
	{
		_selfRef = this;
	}

	public override void LoadVO(string folderToLoad)
	{
		grabVO = new List<string>();
		Object[] voArray = Resources.LoadAll("Sounds/VO/Player/" + folderToLoad + "/VacuumGrab", typeof(AudioClip));
		for (int i = 0; i < voArray.Length; i++)
		{
			grabVO.Add("Sounds/VO/Player/" + folderToLoad + "/VacuumGrab/" + voArray[i].name);
		}
		// The innuendo lines join the pool only when the original chaser is not the zombie chaser.
		if (!player.originalChaser.zombieChaser)
		{
			voArray = Resources.LoadAll("Sounds/VO/Player/" + folderToLoad + "/Innuendo/VacuumGrab", typeof(AudioClip));
			for (int i = 0; i < voArray.Length; i++)
			{
				grabVO.Add("Sounds/VO/Player/" + folderToLoad + "/Innuendo/VacuumGrab/" + voArray[i].name);
			}
		}
	}

	public override IEnumerator DoEffect(PowerupControl pwrUp)
	{
		player.usedPowerup = true;
		pwrUp.Activate1(player.rightWristBone);
		VacuumCollector collector = pwrUp.GetComponentInChildren<VacuumCollector>();
		// A collector on accessory 1 takes the place of one found under the pickup itself.
		if (pwrUp.powerUpAccessory1Instance != null)
		{
			collector = pwrUp.powerUpAccessory1Instance.GetComponentInChildren<VacuumCollector>();
		}
		player.ringCollector.SetSuctionPoint(collector != null ? collector.transform : player.transform);

		if (pwrUp.particleOnActivate)
		{
			StartCoroutine(player.PlayParticlesFollowingStreaker(pwrUp.particleOnActivate, pwrUp.transform, pwrUp.activatedParticleOffset, pwrUp.particlesFollowJump));
		}
		isActive = true;
		player.anyPowerUpActive = true;
		soundManager.PlaySoundFromResources("Sounds/Game/SndGame_VacuumPowerUp", SoundManager.SoundType.GameSounds, 1);
		if (grabVO != null && grabVO.Count > 0)
		{
			lastVO = GetRandomVO(grabVO.Count, lastVO);
			soundManager.PlaySoundFromResources(grabVO[lastVO], SoundManager.SoundType.VO, 1);
		}
		ResetLoopingSounds();
		audioLoop = soundManager.PlayLoopingSoundFromResources("Sounds/Game/SndGame_VacuumLoop", SoundManager.SoundType.GameSounds);

		float time = duration;
		// A bought upgrade replaces duration rather than adding to it.
		float bonusDuration = inventoryManager.GetUpgradeValue(InventoryManager.UpgradeableType.CoinVacuum);
		if (bonusDuration > 0)
		{
			time = bonusDuration;
		}
		if (PogoManager.selfRef.isChosen)
		{
			float pogoBonus = inventoryManager.GetUpgradeValue(InventoryManager.UpgradeableType.PogoUpgrade);
			// An upgrade value of 0.1 or less falls back to the store's default boost. For
			// example, with time 10 and a bonus of 20, time becomes 10 + 10 × 0.2 = 12 s.
			if (pogoBonus <= .1f)
			{
				pogoBonus = ((UpgradeItem)storeManager.GetProduct("PogoUpgrade")).defaultBoost;
			}
			time += time * (pogoBonus / 100);
		}

		// The wait runs on game time, so a pause lengthens it. Flicker then adds about 2 s, or
		// less if isActive goes false.
		yield return new WaitForSeconds(time - 2f);
		yield return StartCoroutine(Flicker(pwrUp));

		isActive = false;
		player.anyPowerUpActive = false;
		ResetLoopingSounds();
		player.KillPowerup(pwrUp);
	}
}
