// Stand-in for UnityEngine.AnimationCurve: Hermite curve through its keys, clamped outside them.
namespace UnityEngine
{
	public class AnimationCurve
	{
		Keyframe[] m_Keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_Keys.Clone(); }
			set { m_Keys = (Keyframe[])value.Clone(); System.Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); }
		}

		/// <summary>
		/// Always clamps outside the keys; Unity's preWrapMode and postWrapMode, which can loop,
		/// are absent.
		/// </summary>
		public float Evaluate(float time)
		{
			if (m_Keys.Length == 0)
				return 0f;
			if (time <= m_Keys[0].time)
				return m_Keys[0].value;
			int i = 1;
			while (i < m_Keys.Length && m_Keys[i].time < time)
				i++;
			if (i == m_Keys.Length)
				return m_Keys[i - 1].value;
			Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
			float dt = k1.time - k0.time;
			float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
				+ (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
		}
	}
}
