// Stand-in for the Unity engine: AnimationCurve and Keyframe (cubic Hermite between keys, clamped outside the key range).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Keyframe
	{
		public Keyframe(float time, float value) : this(time, value, 0f, 0f)
		{
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}

		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	public class AnimationCurve
	{
		readonly List<Keyframe> _keys = new List<Keyframe>();

		public AnimationCurve()
		{
		}

		/// <summary>Inserts the key in time order; returns its index, or -1 when a key already has that time.</summary>
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < _keys.Count && _keys[i].time < key.time)
				i++;
			if (i < _keys.Count && _keys[i].time == key.time)
				return -1;
			_keys.Insert(i, key);
			return i;
		}

		public float Evaluate(float time)
		{
			int n = _keys.Count;
			if (n == 0)
				return 0f;
			if (n == 1 || time <= _keys[0].time)
				return _keys[0].value;
			if (time >= _keys[n - 1].time)
				return _keys[n - 1].value;
			int i = 1;
			while (_keys[i].time < time)
				i++;
			var k0 = _keys[i - 1];
			var k1 = _keys[i];
			float dt = k1.time - k0.time;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
				return k0.value;
			float s = (time - k0.time) / dt;
			float s2 = s * s, s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f;
			float h10 = s3 - 2f * s2 + s;
			float h01 = -2f * s3 + 3f * s2;
			float h11 = s3 - s2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}
	}
}
