// Stand-in host control (not Unity API), values part: screen size and the input the host injects (touches, swipes, tilt, keys).
using System;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		public static void SetScreen(int width, int height)
		{
			Screen.width = width;
			Screen.height = height;
		}

		// Queues one touch event; queued events are applied at the start of the next frames, one per finger a frame.
		public static void Touch(Vector2 position, TouchPhase phase, int fingerId = 0)
		{
			Input.queuedTouches.Add(new UnityEngine.Touch { fingerId = fingerId, position = position, phase = phase });
		}

		// A stroke over moves + 2 frames: Began at from, moves Moved steps ending at to, then Ended at to.
		public static void Swipe(Vector2 from, Vector2 to, int moves = 3)
		{
			Touch(from, TouchPhase.Began);
			for (int i = 1; i <= moves; i++) Touch(Vector2.Lerp(from, to, i / (float)moves), TouchPhase.Moved);
			Touch(to, TouchPhase.Ended);
		}

		// "left", "right", "up" or "down": a stroke of a third of the screen width from the centre of the screen.
		public static void Swipe(string direction)
		{
			Vector2 d = direction == "left" ? new Vector2(-1f, 0f) : direction == "right" ? new Vector2(1f, 0f)
				: direction == "up" ? new Vector2(0f, 1f) : direction == "down" ? new Vector2(0f, -1f)
				: throw new ArgumentException("swipe direction must be left, right, up or down: " + direction);
			Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
			Swipe(centre, centre + d * (Screen.width / 3f));
		}

		// Held until changed (Unity's acceleration in g; x < 0 tilts left).
		public static void Tilt(Vector3 acceleration) { Input.acceleration = acceleration; }

		// Press (down) or release a key at the start of the next frame; a press and release queued together take two frames.
		public static void Key(KeyCode key, bool down)
		{
			Input.queuedKeys.Add(new System.Collections.Generic.KeyValuePair<KeyCode, bool>(key, down));
		}

		static partial void ResetValues()
		{
			Input.Clear();
			PlayerPrefs.Forget();
			SystemInfo.Forget();
		}

		static partial void InputFrame() { Input.Frame(); }
	}
}
