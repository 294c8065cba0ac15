// Stand-in for UnityEngine's ParticleSystem and legacy ParticleEmitter: nothing is drawn. A system's particles are
// only counted: born by Emit, or at emissionRate while it plays (after startDelay, for duration unless it loops),
// each living startLifetime in scaled time. It is playing from Play (or waking with playOnAwake) until a non-looping
// run ends, and while particles of a burst live.
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		List<float> ages = new List<float>();	// time left for each live particle
		bool started;
		float clock, rateDebt;

		public float startDelay;
		public float duration = 5f;
		public bool loop = true;
		public bool playOnAwake = true;
		public bool enableEmission = true;
		public float emissionRate = 10f;
		public float startLifetime = 5f;

		public bool isPlaying { get { return started || ages.Count > 0; } }

		// With its child systems, as Unity does.
		public void Play() { foreach (ParticleSystem p in Family()) if (!p.started) { p.started = true; p.clock = p.rateDebt = 0f; } }
		public void Stop() { foreach (ParticleSystem p in Family()) p.started = false; }
		public void Clear() { foreach (ParticleSystem p in Family()) p.ages.Clear(); }
		public void Emit(int count) { for (int i = 0; i < count; i++) ages.Add(startLifetime); }

		ParticleSystem[] Family() { return GetComponentsInChildren<ParticleSystem>(true); }

		internal override void EngineAwake() { if (playOnAwake && !started) { started = true; clock = rateDebt = 0f; } }
		internal override void AfterClone(Object original) { ages = new List<float>(ages); }

		internal void Advance(float dt)
		{
			for (int i = ages.Count - 1; i >= 0; i--) if ((ages[i] -= dt) <= 0f) ages.RemoveAt(i);
			if (!started) return;
			clock += dt;
			if (clock < startDelay) return;
			if (enableEmission)
			{
				rateDebt += emissionRate * dt;
				int n = (int)rateDebt;
				rateDebt -= n;
				Emit(n);
			}
			if (!loop && clock >= startDelay + duration) started = false;
		}
	}

	// Legacy particles: emitting or not; there is nothing to see or count.
	public class ParticleEmitter : Component
	{
		bool on = true;
		public bool enabled { get { return on; } set { on = value; } }
		internal override bool IsEnabledForEngine { get { return on; } }
		public bool emit = true;
		public void ClearParticles() { }
	}
}
