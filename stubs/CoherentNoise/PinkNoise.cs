// Working replacement for the CoherentNoise library: pink noise, a fractal sum of gradient noise octaves.
namespace CoherentNoise.Generation.Fractal
{
	public class PinkNoise : Generator
	{
		readonly int seed;
		public float Frequency { get; set; } = 1;
		public float Persistence { get; set; } = 0.5f;
		public int OctaveCount { get; set; } = 6;

		public PinkNoise(int seed) { this.seed = seed; }

		public override float GetValue(float x, float y, float z)
		{
			float sum = 0, amplitude = 1;
			x *= Frequency; y *= Frequency; z *= Frequency;
			for (int i = 0; i < OctaveCount; i++)
			{
				sum += amplitude * Gradient(seed + i, x, y, z);
				x *= Lacunarity; y *= Lacunarity; z *= Lacunarity;
				amplitude *= Persistence;
			}
			return sum;
		}
	}
}
