// Working replacement for the CoherentNoise library: the value modifiers, as static and extension methods.
using System;
using UnityEngine;

namespace CoherentNoise
{
	public static class NoiseEx
	{
		public static Generator ScaleShift(this Generator source, float scale, float shift) { return new Modified(source, v => v * scale + shift); }

		// bias and gain take -1..1, 0 leaves the value as it is; bias bends a source of 0..1, gain one of -1..1
		public static Generator Bias(this Generator source, float bias) { return new Modified(source, v => BiasCurve((bias + 1) / 2, Math.Clamp(v, 0, 1))); }

		public static Generator Gain(this Generator source, float gain)
		{
			float b = (1 - gain) / 2;
			return new Modified(source, v => {
				float t = Math.Clamp((v + 1) / 2, 0, 1);
				return (t < 0.5f ? BiasCurve(b, 2 * t) : 2 - BiasCurve(b, 2 - 2 * t)) - 1;
			});
		}

		public static Generator Curve(this Generator source, AnimationCurve curve) { return new Modified(source, curve.Evaluate); }

		static float BiasCurve(float b, float t) { return t / ((1 / b - 2) * (1 - t) + 1); }

		class Modified : Generator
		{
			readonly Generator source;
			readonly Func<float, float> modify;

			public Modified(Generator source, Func<float, float> modify) { this.source = source; this.modify = modify; }

			public override float GetValue(float x, float y, float z) { return modify(source.GetValue(x, y, z)); }
		}
	}
}
