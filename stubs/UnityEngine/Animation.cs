// Stand-in for UnityEngine's legacy Animation, AnimationState, AnimationClip, AnimationEvent and WrapMode. Clips are
// art, so a clip is a name, a length (1 second unless given) and a wrap mode. An Animation holds named states made
// from clips; Play/CrossFade/Stop drive them; each frame playing states advance by the scaled frame time times their
// speed, loop or stop at the end by wrap mode, and send their clip's events (SendMessage to the object) when passed.
// In a `.prefab` file an Animation lists its clips as "clips": [{"name": "run", "length": 0.8, "wrapMode": "Loop"}, ...].
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public sealed class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	public sealed class AnimationClip : Object
	{
		internal readonly List<AnimationEvent> events = new List<AnimationEvent>();

		public AnimationClip() { name = ""; }
		public float length { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public void AddEvent(AnimationEvent evt) { if (evt != null) events.Add(evt); }
	}

	public sealed class AnimationState
	{
		internal Animation owner;
		internal float fadeLeft = -1f;	// fading out under a CrossFade: stops when it reaches 0
		bool fresh;	// just started at time 0: an event at 0 fires
		List<Transform> mixing = new List<Transform>();

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			this.owner = owner;
			this.clip = clip;
			this.name = name;
			wrapMode = clip.wrapMode;
		}
		internal AnimationState Copy(Animation to)
		{
			var s = (AnimationState)MemberwiseClone();
			s.owner = to;
			s.mixing = new List<Transform>(mixing);
			return s;
		}

		public string name { get; set; }
		public AnimationClip clip { get; internal set; }
		public bool enabled { get; set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }
		// Only kept: nothing is posed here.
		public void AddMixingTransform(Transform mix) { if (mix != null && !mixing.Contains(mix)) mixing.Add(mix); }

		// Unity's TrackedReference: usable as a bool.
		public static implicit operator bool(AnimationState s) { return s != null; }

		internal void Begin() { fresh = !enabled && time == 0f || fresh; enabled = true; fadeLeft = -1f; }
		internal void Halt() { enabled = false; fadeLeft = -1f; time = 0f; fresh = false; }

		internal void Advance(float dt)
		{
			if (!enabled) return;
			if (fadeLeft >= 0f)
			{
				fadeLeft -= dt;
				if (fadeLeft <= 0f) { Halt(); return; }
			}
			bool atStart = fresh;
			fresh = false;
			float len = length, from = time, to = time + dt * speed;
			WrapMode mode = wrapMode != WrapMode.Default ? wrapMode : owner.wrapMode;
			if (len <= 0f || to <= from) { time = to; return; }
			if (mode == WrapMode.Loop || mode == WrapMode.PingPong)
			{
				while (to >= len && enabled) { Fire(from, len, atStart); atStart = true; from = 0f; to -= len; }
				time = to;
				Fire(from, to, atStart);
			}
			else if (to >= len)
			{
				Fire(from, len, atStart);
				if (mode == WrapMode.ClampForever) time = len; else Halt();
			}
			else { time = to; Fire(from, to, atStart); }
		}

		// The clip's events at times in (from, to], or [from, to] when the state starts or loops at `from`.
		void Fire(float from, float to, bool withFrom)
		{
			foreach (AnimationEvent e in clip.events.ToArray())
			{
				if (e.time > to || e.time < from || e.time == from && !withFrom) continue;
				if (owner.IsDestroyed || !owner.gameObject.activeInHierarchy) return;
				owner.gameObject.SendMessage(e.functionName, SendMessageOptions.RequireReceiver);
			}
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();
		AnimationClip defaultClip;

		public bool playAutomatically = true;
		public WrapMode wrapMode;

		// The default clip; setting it also adds a state of its name if there is none.
		public AnimationClip clip
		{
			get { return defaultClip; }
			set { defaultClip = value; if (value != null && this[value.name] == null) AddClip(value, value.name); }
		}
		// Not Unity API: the clips of a prefab file, one state each under the clip's name; the first is the default clip.
		internal AnimationClip[] clips
		{
			set
			{
				states.Clear();
				if (value == null) return;
				foreach (AnimationClip c in value) if (c != null) AddClip(c, c.name);
				if (defaultClip == null && value.Length > 0) defaultClip = value[0];
			}
		}

		public AnimationState this[string name]
		{
			get { foreach (AnimationState s in states) if (s.name == name) return s; return null; }
		}

		public bool isPlaying { get { foreach (AnimationState s in states) if (s.enabled) return true; return false; } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }
		public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s != null ? s.clip : null; }

		// A name already there gets the new clip.
		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null) { Debug.LogError("AddClip: the clip is null"); return; }
			AnimationState s = this[newName];
			if (s != null) s.clip = clip;
			else states.Add(new AnimationState(this, clip, newName));
		}
		// Every state made from this clip.
		public void RemoveClip(AnimationClip clip) { states.RemoveAll(s => s.clip == clip); if (defaultClip == clip) defaultClip = null; }

		public bool Play() { return defaultClip != null && Play(defaultClip.name); }
		// The other states stop; a state already playing goes on from where it is, as in Unity.
		public bool Play(string animation)
		{
			AnimationState s = Find(animation);
			if (s == null) return false;
			foreach (AnimationState o in states) if (o != s) o.Halt();
			s.Begin();
			return true;
		}

		// The state plays at once; the others go on while they fade out over 0.3 s, then stop.
		public void CrossFade(string animation)
		{
			AnimationState s = Find(animation);
			if (s == null) return;
			foreach (AnimationState o in states)
				if (o != s && o.enabled && (o.fadeLeft < 0f || o.fadeLeft > 0.3f)) o.fadeLeft = 0.3f;
			s.Begin();
		}

		// Plays the state as well, leaving the others playing.
		public void Blend(string animation)
		{
			AnimationState s = Find(animation);
			if (s != null) s.Begin();
		}

		public void Stop() { foreach (AnimationState s in states) s.Halt(); }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) s.Halt(); }

		public IEnumerator GetEnumerator() { return new List<AnimationState>(states).GetEnumerator(); }

		AnimationState Find(string name)
		{
			AnimationState s = this[name];
			if (s == null) Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
			return s;
		}

		internal override void EngineAwake() { if (playAutomatically && defaultClip != null) Play(); }
		internal override void AfterClone(Object original)
		{
			var copy = new List<AnimationState>();
			foreach (AnimationState s in states) copy.Add(s.Copy(this));
			states = copy;
		}

		internal void Advance(float dt)
		{
			if (!enabled) return;
			foreach (AnimationState s in states.ToArray()) { if (IsDestroyed) return; s.Advance(dt); }
		}
	}
}
