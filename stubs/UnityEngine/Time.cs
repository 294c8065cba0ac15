// Stand-in for UnityEngine's Time: a simulated clock advanced by EngineHost.Step (never the wall clock).
// time, deltaTime and fixedTime follow timeScale; realtimeSinceStartup counts the unscaled steps.
namespace UnityEngine
{
	public static class Time
	{
		internal static double now, fixedNow, realNow, levelLoadAt;
		internal static float frameDelta;
		internal static bool inFixedStep;
		static float scale = 1f;

		public static float time { get { return (float)(inFixedStep ? fixedNow : now); } }
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
		public static float fixedTime { get { return (float)fixedNow; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get { return scale; } set { scale = value < 0f ? 0f : value; } }
		public static float realtimeSinceStartup { get { return (float)realNow; } }
		public static float timeSinceLevelLoad { get { return (float)(now - levelLoadAt); } }
		public static int frameCount { get; internal set; }

		internal static void Clear()
		{
			now = fixedNow = realNow = levelLoadAt = 0;
			frameDelta = 0f;
			inFixedStep = false;
			scale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
		}
	}
}
