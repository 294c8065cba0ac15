// Stand-in for UnityEngine's coroutine types: YieldInstruction, Coroutine, WaitForSeconds (scaled time),
// WaitForFixedUpdate, WaitForEndOfFrame, AsyncOperation; IEngineWaitable is this stand-in's own: a yielded
// object that keeps its coroutine waiting while keepWaiting is true (WWW implements it).
using System.Collections;

namespace UnityEngine
{
	public interface IEngineWaitable
	{
		bool keepWaiting { get; }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : 0f; } }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, Fixed, EndOfFrame, Other }
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly string methodName;
		internal bool done, running;
		internal Wait wait;
		internal int frame;	// the frame of the last yield: Frame and Seconds resume in a later one
		internal float until;	// Seconds: resume when Time.time reaches it
		internal object waitOn;	// Other: a Coroutine, AsyncOperation or IEngineWaitable

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.routine = routine;
			this.methodName = methodName;
		}

		// Runs the routine up to its next yield and records what it waits for.
		internal void Advance()
		{
			if (done || running) return;
			running = true;
			bool more;
			try { more = routine.MoveNext(); }
			catch (System.Exception e) { more = false; done = true; EngineHost.Report(e); }
			finally { running = false; }
			if (done) return;	// stopped from inside
			if (!more) { done = true; return; }
			object y = routine.Current;
			waitOn = null;
			frame = Time.frameCount;
			if (y is WaitForSeconds ws) { wait = Wait.Seconds; until = Time.time + ws.seconds; }
			else if (y is WaitForFixedUpdate) wait = Wait.Fixed;
			else if (y is WaitForEndOfFrame) wait = Wait.EndOfFrame;
			else if (y is Coroutine || y is AsyncOperation || y is IEngineWaitable) { wait = Wait.Other; waitOn = y; }
			else if (y is IEnumerator nested) { wait = Wait.Other; waitOn = owner.StartCoroutine(nested); }
			else wait = Wait.Frame;
		}

		internal bool Ready()
		{
			switch (wait)
			{
				case Wait.Frame: return Time.frameCount > frame;
				case Wait.Seconds: return Time.frameCount > frame && Time.time >= until;
				case Wait.Other:
					if (waitOn is Coroutine c) return c.done;
					if (waitOn is AsyncOperation a) return a.done;
					if (waitOn is IEngineWaitable w) return !w.keepWaiting;
					return true;
				default: return false;
			}
		}
	}
}
