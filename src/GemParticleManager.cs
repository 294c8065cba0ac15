/*
 * Makes the rings on the track sparkle: ring groups add their rings while they are on the track
 * and remove them when collected or turned off; every sparkleInterval seconds the sparkle
 * particles move to one of them, picked at random, and play. Reset empties the list at a new run.
 */
using System.Collections.Generic;
using UnityEngine;

public class GemParticleManager : MonoBehaviour
{
	public static GemParticleManager instance;

	public List<Transform> gemsToSparkle = new List<Transform>();
	public ParticleSystem sparkle;
	public float sparkleInterval = 0.5f;

	private float nextSparkle;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void Reset()
	{
		gemsToSparkle.Clear();
		if (sparkle)
		{
			sparkle.Stop();
			sparkle.Clear();
		}
	}

	void Update()
	{
		if (Time.time < nextSparkle)
		{
			return;
		}
		nextSparkle = Time.time + sparkleInterval;
		gemsToSparkle.RemoveAll(t => t == null);
		if (gemsToSparkle.Count == 0 || !sparkle)
		{
			return;
		}
		Transform gem = gemsToSparkle[Random.Range(0, gemsToSparkle.Count)];
		sparkle.transform.position = gem.position;
		sparkle.Play();
	}
}
