/*
 * Wobbles a GameObject's local z rotation around Offset with Perlin noise every frame. Setup adds
 * the component and then overrides the defaults that Awake assigned.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Tough
{
	class RotZNoise : MonoBehaviour
	{
		public float Speed{ get; set; }
		public float Strength{ get; set; }
		public float Offset{ get; set; }

		float[] _random;

		void Awake()
		{
			Speed = 0.1f;
			Strength = 10;
			_random = new[]{ Random.value * 1000, Random.value * 1000, Random.value * 1000, Random.value * 1000 };
		}

		void Update()
		{
			var euler = transform.localEulerAngles;
			// The noise lies near 0 to 1, so subtracting 0.5 swings the angle about half of
			// Strength either way; Strength 10 gives roughly ±5 degrees.
			euler.z = (Mathf.PerlinNoise(_random[0] + Time.time * Speed, _random[1]) - 0.5f) * Strength + Offset;
			transform.localEulerAngles = euler;
		}

		static public RotZNoise Setup(GameObject go, float strength = 10.0f, float speed = 0.1f, float offset = 0)
		{
			var noise = go.AddComponent<RotZNoise>();
			noise.Strength = strength;
			noise.Speed = speed;
			noise.Offset = offset;
			return noise;
		}
	}
}
