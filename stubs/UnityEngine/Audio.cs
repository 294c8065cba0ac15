// Stand-in for UnityEngine's AudioClip, AudioSource and AudioListener: no sound is made; a source plays its clip
// in simulated real time (scaled by pitch, not by Time.timeScale) and stops at the clip's end unless it loops.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// Sounds are placeholders: a clip lasts one second unless its data says otherwise.
		public float length { get; set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		bool playing, paused;
		float pos;

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public float pan;
		public bool loop;
		public bool playOnAwake = true;

		public bool isPlaying { get { return playing; } }

		// From the start, or from where Pause left it.
		public void Play()
		{
			if (!paused) pos = 0f;
			paused = false;
			playing = clip != null;
		}
		public void Stop() { playing = paused = false; pos = 0f; }
		public void Pause() { if (playing) { playing = false; paused = true; } }

		internal override void EngineAwake() { if (playOnAwake && enabled) Play(); }

		internal void Advance(float realDelta)
		{
			if (!playing || !enabled) return;
			if (clip == null) { Stop(); return; }
			pos += realDelta * Mathf.Abs(pitch);
			float len = clip.length;
			if (pos < len) return;
			if (loop && len > 0f) pos %= len;
			else Stop();
		}
	}

	public static class AudioListener
	{
		public static float volume = 1f;
	}
}
