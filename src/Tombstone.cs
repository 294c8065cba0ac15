using UnityEngine;
using System.Collections;

public class Tombstone : MonoBehaviour {
	public ParticleSystem particles;
	public Renderer myRenderer;
	
	public GameObject bestRunText;
	public UILabel friendText;
	
	void Start()
	{
		// Parked at the pool's position and hidden until Activate places it.
		transform.position = TilePool.GetInstance.transform.position;
		myRenderer.enabled = false;
	}
	
	public bool IsActive()
	{
		// Active means visible: the renderer is on between Activate and Reset.
		return myRenderer.enabled;
	}
	
	public void Activate(string friendName, Vector3 position)
	{
		myRenderer.enabled = true;
		transform.position = position;
		
		friendText.text = friendName + (GameHud.GetInstance.friendNameOnTombstone ? "'S" : string.Empty);
		
		// Only friend markers show the best-run text and always get the "'s" suffix, overriding
		// the line above.
		if ((friendName != "Best Run") && (friendName != "Last Run"))
		{
			friendText.text = friendName + "'s";
			bestRunText.active = true;
		}
		else
		{
			bestRunText.active = false;
		}
		
		transform.LookAt(PlayerController.GetInstance.transform);
		// Started by name so it can be stopped by name; returns the marker after 3.5 seconds even
		// if never touched. A cleanup left from an earlier activation is stopped first.
		StopCoroutine("Cleanup");
		StartCoroutine("Cleanup");
	}
	
	void OnTriggerEnter(Collider col)
	{
		// A hidden marker must not replay the sound or particles.
		if (!IsActive()) return;
		
		SoundManager.GetInstance.PlaySoundFromResources("Sounds/Game/SndGame_Tombstone", SoundManager.SoundType.GameSounds, 1);
		myRenderer.enabled = false;
		particles.Play();
		StartCoroutine(BackToPool());	
	}
	
	public IEnumerator Cleanup()
	{	//back to pool after 3.5 secs
		yield return new WaitForSeconds(3.5f);
		Reset();
	}
	
	public IEnumerator BackToPool()
	{	//back to pool after the particles are done
		// Waits the particle duration so the effect finishes before the marker is parked.
		yield return new WaitForSeconds(particles.duration);
		Reset();	
	}
	
	public void Reset()
	{
		transform.position = TilePool.GetInstance.transform.position;
		particles.Stop();
		myRenderer.enabled = false;
	}
		
}
