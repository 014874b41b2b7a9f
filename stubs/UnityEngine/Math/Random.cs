// Stand-in for the Unity engine: Random (xorshift128 generator; also handed to Lua scripts).
using System;

namespace UnityEngine
{
	public sealed class Random
	{
		static uint s0, s1, s2, s3;
		static int _seed;

		static Random()
		{
			InitState(Environment.TickCount);
		}

		Random()
		{
		}

		/// <summary>The four state words are the next four steps of a SplitMix64 walk from the seed (the last made odd, so never all zero): a seed always gives the same sequence.</summary>
		public static void InitState(int seed)
		{
			_seed = seed;
			ulong walk = (uint)seed;
			s0 = SplitMix(ref walk);
			s1 = SplitMix(ref walk);
			s2 = SplitMix(ref walk);
			s3 = SplitMix(ref walk) | 1u;
		}

		static uint SplitMix(ref ulong walk)
		{
			ulong z = walk += 0x9E3779B97F4A7C15ul;
			z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9ul;
			z = (z ^ (z >> 27)) * 0x94D049BB133111EBul;
			return (uint)(z ^ (z >> 31));
		}

		public static int seed
		{
			get => _seed;
			set => InitState(value);
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		/// <summary>0..1, both inclusive.</summary>
		public static float value => (Next() & 0x7FFFFFu) / 8388607f;

		/// <summary>min..max, both inclusive.</summary>
		public static float Range(float min, float max) => min + (max - min) * value;

		/// <summary>min..max-1; min when min == max; when max &lt; min, max+1..min.</summary>
		public static int Range(int min, int max)
		{
			if (min < max)
				return (int)(min + (long)(Next() % (ulong)((long)max - min)));
			if (min > max)
				return (int)(min - (long)(Next() % (ulong)((long)min - max)));
			return min;
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float a = value * 2f * Mathf.PI;
				float r = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = value * 2f - 1f;
				float a = value * 2f * Mathf.PI;
				float r = Mathf.Sqrt(1f - z * z);
				return new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, z);
			}
		}

		public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Cbrt(value);

		public static Quaternion rotation
		{
			get
			{
				float u1 = value, u2 = value * 2f * Mathf.PI, u3 = value * 2f * Mathf.PI;
				float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
				return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
			}
		}

		public static Quaternion rotationUniform => rotation;
	}
}
