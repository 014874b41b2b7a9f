/*
 * Adds Perlin-noise drift to its object's local position and z rotation every frame. Random seeds
 * from Awake give each instance its own noise rows. Noise is centered on zero and scaled by
 * strength, so strength 150 gives offsets of about ±75.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Tough
{
	class WobbleCam : MonoBehaviour
	{
#pragma warning disable 0169, 0414
		public Vector3		PositionSpeed					{ get; set; }
		public Vector3		PositionStrength				{ get; set; }
		public Vector3		PositionOffset					{ get; set; }
		public float		RotationSpeed					{ get; set; }
		public float		RotationStrength				{ get; set; }

		void Awake()
		{
			PositionSpeed       = Vector3.one*0.3f;
			PositionStrength    = Vector3.one*150f;
			PositionOffset = Vector3.zero;
			RotationSpeed       = 0.1f;
			RotationStrength    = 10f;
			// Six seeds, two per axis: a start offset along the noise and a row.
			_random = new[]
			          {
				          Random.value*1000f, Random.value*1000f, Random.value*1000f,
				          Random.value*1000f, Random.value*1000f, Random.value*1000f
			          };
		}
#pragma warning restore 0169, 0414
		float[]   _random;

		public void Update()
		{
			var time = Time.time;
			// Local position is overwritten each frame, so other motion must go on a parent.
			transform.localPosition = PositionOffset + new Vector3
			  ((Mathf.PerlinNoise(_random[0] + time*PositionSpeed.x, _random[1]) - 0.5f)*PositionStrength.x,
			   (Mathf.PerlinNoise(_random[2] + time*PositionSpeed.y, _random[3]) - 0.5f)*PositionStrength.y,
			   (Mathf.PerlinNoise(_random[4] + time*PositionSpeed.z, _random[5]) - 0.5f)*PositionStrength.z);
			var euler = transform.localEulerAngles;
			// Rotation reuses the x-axis seeds at its own speed; strength 10 gives about ±5
			// degrees.
			euler.z = (Mathf.PerlinNoise(_random[0] + time*RotationSpeed, _random[1])-0.5f)*RotationStrength;
			transform.localEulerAngles = euler;
		}
	}
}
