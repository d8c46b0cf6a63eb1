// Working replacement for the CoherentNoise library: the Generator base and its seeded 3-D gradient noise.
using System;

namespace CoherentNoise
{
	public abstract class Generator
	{
		protected const float Lacunarity = 2.17f;

		public abstract float GetValue(float x, float y, float z);

		// Perlin gradient noise, seeded by hashing the lattice corners; about -1..1
		protected static float Gradient(int seed, float x, float y, float z)
		{
			int ix = (int)Math.Floor(x), iy = (int)Math.Floor(y), iz = (int)Math.Floor(z);
			x -= ix; y -= iy; z -= iz;
			float u = Fade(x), v = Fade(y), w = Fade(z);
			return Lerp(w,
				Lerp(v, Lerp(u, Dot(seed, ix, iy, iz, x, y, z), Dot(seed, ix + 1, iy, iz, x - 1, y, z)),
					Lerp(u, Dot(seed, ix, iy + 1, iz, x, y - 1, z), Dot(seed, ix + 1, iy + 1, iz, x - 1, y - 1, z))),
				Lerp(v, Lerp(u, Dot(seed, ix, iy, iz + 1, x, y, z - 1), Dot(seed, ix + 1, iy, iz + 1, x - 1, y, z - 1)),
					Lerp(u, Dot(seed, ix, iy + 1, iz + 1, x, y - 1, z - 1), Dot(seed, ix + 1, iy + 1, iz + 1, x - 1, y - 1, z - 1))));
		}

		static float Dot(int seed, int ix, int iy, int iz, float x, float y, float z)
		{
			uint h = (uint)(seed * 1013 + ix * 1619 + iy * 31337 + iz * 6971);
			h ^= h >> 16; h *= 0x7feb352d; h ^= h >> 15; h *= 0x846ca68b; h ^= h >> 16;
			int g = (int)(h & 15);
			float a = g < 8 ? x : y, b = g < 4 ? y : g == 12 || g == 14 ? x : z;
			return ((g & 1) == 0 ? a : -a) + ((g & 2) == 0 ? b : -b);
		}

		static float Fade(float t) { return t * t * t * (t * (t * 6 - 15) + 10); }

		static float Lerp(float t, float a, float b) { return a + t * (b - a); }
	}
}
