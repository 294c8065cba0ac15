// Stand-in for UnityEngine's Random: one shared generator, seedable through Random.seed (the host sets it for repeatable runs).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static int lastSeed = Environment.TickCount;
		static System.Random rng = new System.Random(lastSeed);

		// Reads back the seed last set (Unity would give its current state).
		public static int seed
		{
			get { return lastSeed; }
			set { lastSeed = value; rng = new System.Random(value); }
		}

		// 0 to 1, both ends included.
		public static float value { get { return (float)(rng.Next() / (double)(int.MaxValue - 1)); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		// max excluded; when max is below min the range is (max, min].
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			return min < max ? rng.Next(min, max) : max + 1 + rng.Next(min - max);
		}
	}
}
