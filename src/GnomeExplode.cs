/*
 * Runs a pooled garden gnome that hops and cheers when the player comes near, and is knocked away
 * and shatters when the player hits it. A repeating SlowUpdate, started on pool removal, handles
 * the proximity cheer. Collisions handle the launch, the delayed explosion and the achievement
 * count. hitByPlayer stays set for half a second after a hit, so sibling gnomes struck in that
 * window also count.
 */
using UnityEngine;
using System.Collections;

public class GnomeExplode : CommonBehaviour, TileStateController
{	
	public ParticleSystem paritcleEffect;
	public bool hitByPlayer;
	public bool checkedForSound = false;
	public bool triggered = false;
	
	private GnomeHop gnomeHopScript;
	private bool countedForAchievement;
	
	private void Awake() {
		gnomeHopScript = GetComponent<GnomeHop>();
	}

	/// <summary>
	/// Checks proximity ten times a second rather than every frame; OnPoolReturn cancels it and
	/// clears all flags so a reused gnome starts fresh.
	/// </summary>
	public void OnPoolRemoval(){
		//everything in here should basically be turning on for this thing
		InvokeRepeating("SlowUpdate", 0.1f, 0.1f);
	}
	
	public void OnPoolReturn(){
		//everything in here should be turning off
		CancelInvoke("SlowUpdate");
		StopAllCoroutines();
		triggered = hitByPlayer = checkedForSound = false;
		gnomeHopScript.StopHopping();
	}

	private void SlowUpdate(){
		if(renderer.enabled){
			// 400 is 20 squared, so this is a 20-unit range check without a square root.
			if((Singleton<PlayerController>.GetInstance.transform.position - transform.position).sqrMagnitude > 400) {
				return;
			}
			// The flag is set before the cheer; it is cleared only by SoundCheckTimer, so one
			// cheer plays per approach.
			if(!checkedForSound){
				checkedForSound = true;
				PlayCheerSound();
			}	
		} else {
			if(gnomeHopScript.isEnabled){
				gnomeHopScript.StopHopping();
			} 
		}
	}
	
	private void PlayCheerSound(){
		countedForAchievement = false;
		gnomeHopScript.StartHopping();
		// Any gnome in the same group already hit by the player suppresses the cheer. In that case
		// the timer never starts, so checkedForSound stays true until pool return.
		GnomeExplode[] gnomes = transform.parent.GetComponentsInChildren<GnomeExplode>();
		foreach(GnomeExplode gnome in gnomes) {
			if(gnome.hitByPlayer) {
				return;
			}
		}	
		
		SoundManager.GetInstance.PlaySoundFromResources(
			"Sounds/Game/SndGame_GnomeCheer",
			SoundManager.SoundType.GameSounds, 
			1.0f,
			1.0f,
			0f
		);
		
		StartCoroutine("SoundCheckTimer");
		return;
	}
	
	/// <summary>
	/// Keeps the cheer from replaying until the player has moved at least 20 units away.
	/// </summary>
	private IEnumerator SoundCheckTimer(){
		checkedForSound = true;
		while(Vector3.Distance(Singleton<PlayerController>.GetInstance.transform.position, transform.position) < 20){
			yield return new WaitForSeconds(0.1f);
		}
		checkedForSound = false;
	}
	
	private void OnCollisionEnter(Collision hit) {
		if ( hit.gameObject.CompareTag( "Player" ) )
	    {
			gnomeHopScript.StopHopping();
			
			// Guards against relaunching while the explosion is pending or particles still play;
			// triggered is cleared only after KillParticles finishes.
			if( !paritcleEffect.isPlaying && renderer.enabled && !triggered)
		    {
				if(!countedForAchievement) {
					countedForAchievement = true;
					Singleton<PlayerController>.GetInstance.hitGnomes++;
				}
				triggered = true;
				
				// Pushes the gnome along the contact normal and lifts it. For example, normal
				// (0,0,1) gives a force of (0,50,130).
				Vector3 launch = hit.contacts[0].normal * 130;
				launch.y += 50;
				rigidbody.AddForce(launch);
				StartCoroutine(WaitToExplode());
		    }
		} else if (hit.gameObject.CompareTag( "Gnome" )) {
			gnomeHopScript.StopHopping();
			// Counts a gnome hit by another gnome that is still inside its half-second hitByPlayer
			// window.
			if(!countedForAchievement && hit.gameObject.GetComponent<GnomeExplode>().hitByPlayer) {
				countedForAchievement = true;
				Singleton<PlayerController>.GetInstance.hitGnomes++;
			}
		}
	}
	
	/// <summary>
	/// During the 0.5-second wait, other gnomes that touch this one are credited to the player;
	/// after it, the gnome is hidden and the smash effect and sound play.
	/// </summary>
	private IEnumerator WaitToExplode() {
		hitByPlayer = true;
		yield return new WaitForSeconds(0.5f);	 
		hitByPlayer = false;
		renderer.enabled = false;
		if(!paritcleEffect.gameObject.active) {
			paritcleEffect.gameObject.SetActiveRecursively(true);
		}
		paritcleEffect.Play();
		StartCoroutine(KillParticles());
		
		SoundManager.GetInstance.PlaySoundFromResources(
			"Sounds/Game/SndGame_GnomeSmash",
			SoundManager.SoundType.GameSounds, 
			1.0f,
			1.0f,
			0f
		);
	}

	/// <summary>
	/// The first wait gives Play time to register before isPlaying is polled; the loop then waits
	/// until the effect ends and re-arms triggered.
	/// </summary>
	private IEnumerator KillParticles()
	{

		yield return new WaitForSeconds(0.1f);
				
		while( paritcleEffect != null && paritcleEffect.isPlaying)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		paritcleEffect.gameObject.SetActiveRecursively(false);
		triggered = false;
	}
}
