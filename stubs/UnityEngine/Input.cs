// Stand-in for UnityEngine's Input and Touch: touches, tilt and keys as the host injects them through EngineHost
// (Touch/Swipe/Tilt/Key). Queued touch and key events are applied at the start of a frame, one per finger or key per frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		public int fingerId { get; internal set; }
		public Vector2 position { get; internal set; }
		public Vector2 deltaPosition { get; internal set; }
		public float deltaTime { get; internal set; }
		public int tapCount { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	public static class Input
	{
		static readonly List<Touch> current = new List<Touch>();
		internal static readonly List<Touch> queuedTouches = new List<Touch>();
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		internal static readonly List<KeyValuePair<KeyCode, bool>> queuedKeys = new List<KeyValuePair<KeyCode, bool>>();

		public static bool multiTouchEnabled { get; set; } = true;
		public static Vector3 acceleration { get; internal set; }

		// With multi-touch off only the first finger is reported.
		public static int touchCount { get { return multiTouchEnabled ? current.Count : System.Math.Min(1, current.Count); } }
		public static Touch[] touches { get { return current.GetRange(0, touchCount).ToArray(); } }
		public static Touch GetTouch(int index) { return current[index]; }

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

		internal static void Clear()
		{
			current.Clear(); queuedTouches.Clear(); held.Clear(); down.Clear(); up.Clear(); queuedKeys.Clear();
			acceleration = Vector3.zero;
			multiTouchEnabled = true;
		}

		internal static void Frame()
		{
			// Touches of the last frame: ended ones go, moving or new ones stand still unless an event moves them.
			current.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			for (int i = 0; i < current.Count; i++)
			{
				Touch t = current[i];
				t.phase = TouchPhase.Stationary;
				t.deltaPosition = Vector2.zero;
				t.deltaTime = Time.deltaTime;
				current[i] = t;
			}
			var fingers = new HashSet<int>();
			while (queuedTouches.Count > 0 && fingers.Add(queuedTouches[0].fingerId))
			{
				Touch e = queuedTouches[0];
				queuedTouches.RemoveAt(0);
				e.deltaTime = Time.deltaTime;
				e.tapCount = 1;
				int i = current.FindIndex(t => t.fingerId == e.fingerId);
				if (i < 0) current.Add(e);
				else
				{
					e.deltaPosition = e.position - current[i].position;
					current[i] = e;
				}
			}

			down.Clear();
			up.Clear();
			while (queuedKeys.Count > 0 && !down.Contains(queuedKeys[0].Key) && !up.Contains(queuedKeys[0].Key))
			{
				var k = queuedKeys[0];
				queuedKeys.RemoveAt(0);
				if (k.Value && held.Add(k.Key)) down.Add(k.Key);
				else if (!k.Value && held.Remove(k.Key)) up.Add(k.Key);
			}
		}
	}
}
