/*
 * Plays a particle effect once when the player collides with this object, then switches the effect
 * off after it finishes and re-arms itself.
 */
using UnityEngine;
using System.Collections;

public class OnCollisionPlayParticle : MonoBehaviour
{
	public ParticleSystem particles;
	private bool triggered;

	void Awake() {
	}
	
	public void OnCollisionEnter( Collision other )
	{
		if( !other.gameObject.CompareTag( "Player" ) ) {
			return;
		}
		if(triggered) {
			return;
		}
		if (null == particles) {
			return;
		}
		if (particles.isPlaying) {
			return;
		}
		// Guards against restarting while a burst is running; KillParticles clears it.
		triggered = true;
		
		particles.gameObject.SetActiveRecursively(true);
		particles.Play();
		StartCoroutine( KillParticles() );
	}

	private IEnumerator KillParticles()
	{
		while( particles != null && particles.isPlaying)
		{
			// Polls once per effect duration plus 0.1 s until the system stops, then deactivates
			// it.
			yield return new WaitForSeconds( particles.duration + 0.1f );
		}
		
		if (particles != null) {
			particles.gameObject.SetActiveRecursively(false);
		}
		triggered = false;
	}
}
