/*
 * Runs the pelican power-up, which carries the runner a set distance. DoEffect enlarges the
 * player's collider, boosts run speed and starts BoostAutoTurn every 0.1 s, which steers through
 * turns and jumps hazards. It then coasts until the distance is reached. A warning phase follows:
 * it flickers the pelican accessory and the player's material and keeps the tile generator on
 * straights. It ends only when the current and next tiles are both straight, then restores speed,
 * materials and collider and kills the power-up. On roof tiles it also turns on vacuum ring
 * suction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PelicanManager : PickupPowerupManager 
{
	public Material invisibleMaterial;
	
	static PelicanManager _selfRef;
	/// <summary>
	/// Lazy lookup: it falls back to FindObjectOfType until Start stores this instance.
	/// </summary>
	public static PelicanManager selfRef
	{
		get
		{
			if(_selfRef == null)
			{
				_selfRef = FindObjectOfType(typeof(PelicanManager)) as PelicanManager;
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

		// Only resource paths are stored, not the clips, and DoEffect plays one of them by path.
		Object[] voArray = Resources.LoadAll("Sounds/VO/Player/" + folderToLoad + "/PelicanGrab", typeof(AudioClip));
		
		for(int i=0; i < voArray.Length;i++)
		{
            grabVO.Add("Sounds/VO/Player/" + folderToLoad + "/PelicanGrab/" + voArray[i].name);
		}

        // Innuendo lines are added only when the original chaser is not a zombie chaser.
        if (!player.originalChaser.zombieChaser)
        {
            voArray = Resources.LoadAll("Sounds/VO/Player/" + folderToLoad + "/Innuendo/PelicanGrab", typeof(AudioClip));
            for (int i = 0; i < voArray.Length; i++)
            {
                grabVO.Add("Sounds/VO/Player/" + folderToLoad + "/Innuendo/PelicanGrab/" + voArray[i].name);
            }
        }
	}

    /// <summary>
    /// Stops the auto-turn and every coroutine of this manager, so a running DoEffect halts at once
    /// without its cleanup steps.
    /// </summary>
    public void KillPelican()
    {
        CancelInvoke("BoostAutoTurn");
        StopAllCoroutines(); 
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
        // This entry point uses a start speed of 12.8, the current distance and a fixed 200 units.
        // It skips the overload that drops the tricycle, activates the pelican and reads the
        // upgrade.
        return DoEffect(12.8f, player.Distance, GameValues.PELICAN_DISTANCE, pwrUp);
    }

    public IEnumerator DoEffect(float startSpeed, float startingDistance, PowerupControl pwrUp)
    {
        //if on a tricycle, lose it
        if (player.currMount)
        {
            player.LoseTricycle("run");
        }
        pwrUp.Activate1(player.handBoneForPelican);
        float distanceToRun = GameValues.PELICAN_DISTANCE;
        // A purchased invulnerability upgrade replaces PELICAN_DISTANCE rather than adding to it.
        float bonusDistance = InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.Invulnerability);
        if (bonusDistance > 0)
        {
            distanceToRun = bonusDistance;
        }
        return DoEffect(startSpeed, startingDistance, distanceToRun, pwrUp);
    }

    public IEnumerator DoEffect(float startSpeed, float startingDistance, float distanceToRun, PowerupControl pwrUp)
	{
		TileGenerator tG = TileGenerator.GetInstance;

        BoxCollider playerCollider = player.transform.GetComponent<BoxCollider>();
        if (playerCollider != null)
        {
            // The collider is made ten times taller for the flight. The end of the effect
            // multiplies by 0.1 to restore it.
            playerCollider.size = new Vector3(playerCollider.size.x, playerCollider.size.y * 10, playerCollider.size.z);
        }

        // Roof tiles point ring suction at the ring destination and turn the vacuum on. Each loop
        // below repeats this check and turns the vacuum off elsewhere.
        if (tG.currentTile.myTileSet == TileSet.Roof)
        {
            player.ringCollector.SetSuctionPoint(player.ringCollector.ringDest.transform);
            VacuumManager.selfRef.isActive = true;
        }

        if (PogoManager.selfRef.isChosen)
        {
            float pogoBonus = inventoryManager.GetUpgradeValue(InventoryManager.UpgradeableType.PogoUpgrade);
            if (pogoBonus <= .1f)
            {
                pogoBonus = ((UpgradeItem)storeManager.GetProduct("PogoUpgrade")).defaultBoost;
            }
            // The pogo bonus is a percentage. For example, 200 units with a bonus of 25 becomes
            // 200 + 200 × 0.25 = 250. Bonuses at or below 0.1 fall back to the store's
            // defaultBoost.
            distanceToRun += distanceToRun * (pogoBonus/100);
        }


        player.usedPowerup = true;

        StartCoroutine(player.PlayParticlesFollowingStreaker(player.currPowerup.particleOnActivate, player.currPowerup.transform, player.currPowerup.activatedParticleOffset));

        StartCoroutine(player.PlayParticlesFollowingStreaker(player.currPowerup.particleOnFollow, player.currPowerup.transform, player.currPowerup.followParticleOffset, player.currPowerup.particlesFollowJump));

        if (pwrUp != null)
        {
            pwrUp.gameObject.transform.position = TilePool.GetInstance.transform.position;
        }
        player.anyPowerUpActive = true;
        soundManager.PlaySoundFromResources("Sounds/Game/SndGame_PelicanPowerUp", SoundManager.SoundType.GameSounds, 1);
        // GetRandomVO avoids playing the same grab line twice in a row.
        lastVO = GetRandomVO(grabVO.Count, lastVO);
        soundManager.PlaySoundFromResources(grabVO[lastVO], SoundManager.SoundType.VO, 1 );
        isActive = true;
        player.ResetLoopingSounds();
        player.currPowerup.PlayAnimation("pelicanFlight");
        player.Running(true);
        // Steering is polled every 0.1 s until CancelInvoke at the end, or until KillPelican runs.
        InvokeRepeating("BoostAutoTurn",0f,.1f);

        //Boost the player whoooosh!
        if (pwrUp != null)
        {
            // Each 0.01 s step adds startSpeed × 0.05, which is 0.64 at 12.8, until runSpeed
            // reaches 1.5 × maxSpeed. This phase is skipped when pwrUp is null.
            while (player.runSpeed < player.maxSpeed * 1.5f)
            {
                player.runSpeed += ((startSpeed * 2f) - startSpeed) * .05f;

                if (tG.currentTile.myTileSet == TileSet.Roof)
                {
                    player.ringCollector.SetSuctionPoint(player.ringCollector.ringDest.transform);
                    VacuumManager.selfRef.isActive = true;
                }
                else
                {
                    VacuumManager.selfRef.isActive = false;
                }
                yield return new WaitForSeconds(.01f);
            }
        }
        //Coast until the set distance
        while (player.Distance < startingDistance + distanceToRun)
        {
            // Coasts until the player has covered distanceToRun past the starting distance.
            if (tG.currentTile.myTileSet == TileSet.Roof)
            {
                player.ringCollector.SetSuctionPoint(player.ringCollector.ringDest.transform);
                VacuumManager.selfRef.isActive = true;
            }
            else
            {
                VacuumManager.selfRef.isActive = false;
            }
            yield return new WaitForSeconds(.01f);
        }
		
		// The counter goes up once per 0.1 s pass, so the minimum of 50 means at least 5 s of
		// warning.
		int minSecondsWarning = 50;
		int secondsSinceWarnStart = 0;
		Color currColor;
		
		while(true) 
		{
            if (tG.currentTile.myTileSet == TileSet.Yard && tG.currentTile.myType == TileType.JumpLeanAvoidDeath)
            {
                // On a Yard JumpLeanAvoidDeath tile the counter is held at 40 or below, which
                // keeps the effect going past that hazard.
                secondsSinceWarnStart = Mathf.Clamp(secondsSinceWarnStart, 0, minSecondsWarning - 10);
            }

            if (tG.currentTile.myTileSet == TileSet.Roof)
            {
                player.ringCollector.SetSuctionPoint(player.ringCollector.ringDest.transform);
                VacuumManager.selfRef.isActive = true;
            }
            else
            {
                VacuumManager.selfRef.isActive = false;
            }
            
            //slow the player
			if(player.runSpeed > startSpeed)
			{
				// Speed closes 10% of the gap to startSpeed each pass. For example, 30 drops to 30
				// − 17.2 × 0.1 = 28.28.
				player.runSpeed -= (player.runSpeed - startSpeed) * .1f;
			}
			
            //do it for x time
			currColor = player.currPowerup.powerUpAccessory1Instance.myRenderer.material.color;
            // Alpha flips on even counts, so the accessory blinks every other pass. The done sound
            // plays each time it becomes visible again.
            if (secondsSinceWarnStart % 2 == 0)
            {
                currColor.a = currColor.a == 1 ? 0 : 1;

                if (currColor.a == 1)
                {
                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_PowerUpDone", SoundManager.SoundType.GameSounds, 1);
                }
            }
            player.currPowerup.powerUpAccessory1Instance.myRenderer.material.color = currColor;

            // The player's material follows the accessory: invisible while alpha is 0, original
            // otherwise.
            if (currColor.a == 0)
			{
				player.playerRenderer.material = invisibleMaterial;
			}
			else
			{
                player.playerRenderer.material = player.origMaterial;
			}
			
            // The effect may end only after the minimum warning time, and only when the current
            // and next tiles are both straight.
            if (secondsSinceWarnStart >= minSecondsWarning && tG.nextTile)
            {
                //get the next tile and see if its straight, if so, stop the powerup
                if (tG.currentTile.turn == false && tG.nextTile.turn == false)
                {
                    break;
                }
            }

			// Keeps forceStraights at 2 or more for the whole warning phase.
			if(tG.forceStraights <= 1)
			{
				tG.forceStraights = 2;
			}
			secondsSinceWarnStart++;
			yield return new WaitForSeconds(.1f);
		}
		
		if(player.currPowerup.particleOnFollow)
		{
			player.currPowerup.particleOnFollow.Stop();
		}
		

		//give them some momentum back
		Time.timeScale = 1.5f;
		player.runSpeed = startSpeed;
		currColor.a = 1;
		player.currPowerup.powerUpAccessory1Instance.myRenderer.material.color = currColor;
		player.playerRenderer.material = player.origMaterial;
		
		isActive = false;
		player.turning = TurnOrLaneOrientation.BACK_OR_NONE;
		player.anyPowerUpActive = false;
		
		player.KillPowerup(player.currPowerup);
        VacuumManager.selfRef.isActive = false;
        CancelInvoke("BoostAutoTurn");
        if (playerCollider != null)
        {
            // Multiplying by 0.1 undoes the earlier ×10 on the collider's height.
            playerCollider.size = new Vector3(playerCollider.size.x, playerCollider.size.y * .1f, playerCollider.size.z);
        }
    }

    /// <summary>
    /// Sets the time scale to 2.5 and waits until neither tile is a turn. It then raises the scale
    /// by 0.1 every 0.05 s, at most 10 times and only while it is below 4.
    /// </summary>
    IEnumerator SlowTurnBoost()
    {
        Time.timeScale = 2.5f;
        TileGenerator tG = TileGenerator.GetInstance;
        while(tG.nextTile.turn == true || tG.currentTile.turn == true)
        {
            yield return new WaitForSeconds(.01f);
        }
        int i = 0;
        while (i < 10 && Time.timeScale < 4f)
        {
            Time.timeScale += .1f;
            yield return new WaitForSeconds(.05f);
            i++;
        }
    }
	
	void BoostAutoTurn()
	{		
		// player.currentTile is read with no null check; its nextTile may not be generated yet.
		Tile currTile = player.currentTile;
		Tile nextTile = currTile.nextTile;
		
		//adjust if we are jumping off of something in front
		if ((nextTile && nextTile.turn) || currTile.turn == true)
		{
			//figure out which way to exit this tile
			//this tile is the next/auto turning tile

			if (currTile.turn == true)
			{
				// The exit orientation of whichever tile turns, current first, becomes the
				// player's turn, so the pelican steers automatically.
				player.turning = currTile.ExitIsOriented();
			}
			else
			{
				player.turning = nextTile.ExitIsOriented();
			}
		}
		else if (nextTile)
        {
            //speed things up if jumping...boosting when jumping, raising speed to max speed would be better

            if (nextTile.currentType == TileType.JumpSlideAvoidDeath || nextTile.currentType == TileType.SlideAvoidDeath || (nextTile.accessory && nextTile.accessory.name.Contains("Beehive")))
            {
                //North = Z
                Vector2 playerLoc = new Vector2(player.transform.position.x, player.transform.position.z);
                Vector2 nextTileLoc = new Vector2(nextTile.transform.position.x, nextTile.transform.position.z);
                // Within 12 units on the XZ plane of a slide or jump death tile or a beehive
                // accessory, vertical speed 10.5 makes the player jump it.
                if (Vector2.Distance(playerLoc, nextTileLoc) < 12f)
                {
                    player.verticalSpeed = 10.5f;
                }
            }
        }

		// A ToRoof tile next launches the player at jumpSpeed and marks the roof as the last floor
		// touched.
		if(nextTile && nextTile.myType == TileType.ToRoof)
		{
			player.verticalSpeed = player.jumpSpeed;
			player.lastFloorTouched = GameValues.roofFloor;
		}
	

		//remove ring powerups when the player gets close to them
		if(currTile.currentPowerUp != null && currTile.currentPowerUp.powerupType == PowerupManager.PowerupType.Rings)
		{
			//rings activated
			StartCoroutine(player.RingPower(currTile.currentPowerUp));
			// Rings on the current tile are collected, then removed so the next poll does not
			// trigger them again.
			currTile.currentPowerUp.RemoveFromScene(currTile);
		}

    }
}
