// Stand-in for UnityEngine.Random: Unity's xorshift128 generator, started from a fixed seed so a run repeats exactly.
namespace UnityEngine
{
	public static class Random
	{
		const int FixedSeed = 12345;
		static int s_Seed;
		static uint s_X, s_Y, s_Z, s_W;

		static Random() { ResetSeed(); }

		// the runner calls this between runs
		public static void ResetSeed() { seed = FixedSeed; }

		public static int seed
		{
			get { return s_Seed; }
			set
			{
				s_Seed = value;
				s_X = (uint)value;
				s_Y = s_X * 1812433253u + 1u;
				s_Z = s_Y * 1812433253u + 1u;
				s_W = s_Z * 1812433253u + 1u;
			}
		}

		static uint Next()
		{
			uint t = s_X ^ (s_X << 11);
			s_X = s_Y; s_Y = s_Z; s_Z = s_W;
			s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
			return s_W;
		}

		// 0 to 1, both inclusive
		public static float value { get { return (Next() & 0x7FFFFF) / 8388607f; } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		// max exclusive; min when the range is empty
		public static int Range(int min, int max)
		{
			if (min < max)
				return min + (int)(Next() % (uint)(max - min));
			if (min > max)
				return min - (int)(Next() % (uint)(min - max));
			return min;
		}
	}
}
