// Working replacement for the CoherentNoise library: ridged multifractal noise.
using System;

namespace CoherentNoise.Generation.Fractal
{
	public class RidgeNoise : Generator
	{
		readonly int seed;
		public float Frequency { get; set; } = 1;
		public float Exponent { get; set; } = 1;
		public float Offset { get; set; } = 1;
		public float Gain { get; set; } = 2;

		public RidgeNoise(int seed) { this.seed = seed; }

		public override float GetValue(float x, float y, float z)
		{
			float sum = 0, weight = 1, frequency = 1;
			x *= Frequency; y *= Frequency; z *= Frequency;
			for (int i = 0; i < 6; i++)
			{
				float signal = Offset - Math.Abs(Gradient(seed + i, x, y, z));
				signal *= signal * weight;
				weight = Math.Clamp(signal * Gain, 0, 1);
				sum += signal * (float)Math.Pow(frequency, -Exponent);
				frequency *= Lacunarity;
				x *= Lacunarity; y *= Lacunarity; z *= Lacunarity;
			}
			return sum;
		}
	}
}
