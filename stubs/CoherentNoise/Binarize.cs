// Working replacement for the CoherentNoise library: 1 where the source is above the threshold, else 0.
namespace CoherentNoise.Generation.Modification
{
	public class Binarize : Generator
	{
		readonly Generator source;
		readonly float threshold;

		public Binarize(Generator source, float threshold) { this.source = source; this.threshold = threshold; }

		public override float GetValue(float x, float y, float z) { return source.GetValue(x, y, z) > threshold ? 1 : 0; }
	}
}
