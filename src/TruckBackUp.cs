/*
 * Backs a truck up after the player enters its trigger and resets it when it returns to the pool.
 * The collider is disabled so the trigger fires once, and OnPoolRemoval re-enables it. FixedUpdate
 * drives the motion and Update pauses the audio with the game, while OnPoolReturn restores the
 * position saved in Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using FLU;

public class TruckBackUp : MonoBehaviour, TileStateController {
    public float distanceToMove = 3.5f;
	float startTime;
	
	Vector3 startPosition;
    public List<Transform> wheels;
	bool isLive = false;
	
	private bool audioPaused = false;
	
	void Awake()
	{
		startPosition = transform.localPosition;
	}
	
	public void OnTriggerEnter(Collider other)
	{
		if( other.CompareTag("Player") ) {
			collider.enabled = false;
			startTime = Time.time;
			isLive = true;
			
			if (audio != null)
			{
				audio.volume = SoundManager.GetInstance.GetSoundVol() * SoundManager.GetInstance.GetVolumeByType(SoundManager.SoundType.Environment) * 3;
				audio.Play();
			}
		}
	}

	void FixedUpdate() {
		if (isLive) {
			// Moves 2 units per second along local -z for distanceToMove / 2 seconds, so 3.5 gives
			// 1.75 s and about 3.5 units.
			if (Time.time - startTime < distanceToMove / 2.0f) {
				for (int index = 0; index < wheels.Count; ++index)
					wheels[index].Rotate(new Vector3(0, 3f, 0), Space.Self);
				transform.Translate(0, 0, -2 * UnityEngine.Time.deltaTime);
			}
		}
	}
	
	public void OnPoolRemoval () {
		collider.enabled = true;
		foreach (Transform wheel in wheels)
		{
			Quaternion wheelRotation = wheel.rotation;
			if (transform.parent.rotation.eulerAngles.y % 180 == 0)
			{
				wheelRotation.eulerAngles = new Vector3(0, transform.parent.rotation.eulerAngles.y - 90, 0);
			}
			else 
			{
				wheelRotation.eulerAngles = new Vector3(0, transform.parent.rotation.eulerAngles.y + 90, 0);
			}
		}
	}
	
	public void OnPoolReturn () {
		isLive = false;
		
		transform.localPosition = startPosition;
	}
	
	private void Update() {
		if (!isLive) 
			return;
		
		if (PauseHandler.GetInstance.IsPaused)
		{
			audioPaused = true;
			audio.Pause();
		}
		else if (audioPaused)
		{
			audioPaused = false;
			audio.Play();
		}
	}
}
