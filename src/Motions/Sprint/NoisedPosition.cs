/*
 * Gives a slowly drifting position from three independent Perlin noise tracks, with offsets rolled
 * once and shared by every caller. x and y stay within about ±1.5, and z sits near -6.2 to -5.2.
 */
using UnityEngine;

namespace LyricSpeaker.Motions.Sprint {
  static class NoisedPosition {
    static readonly float[] _offsets = new[] { Random.value * 1000f, Random.value * 1000f, Random.value * 1000f, Random.value * 1000f, Random.value * 1000f, Random.value * 1000f };

    public static Vector3 Current {
      get {
        float time = Time.time;
        return new Vector3((Mathf.PerlinNoise(_offsets[0] + time * 0.101f, _offsets[1]) - 0.5f) * 3f,
          (Mathf.PerlinNoise(_offsets[2] + time * 0.073f, _offsets[3]) - 0.5f) * 3f,
          (Mathf.PerlinNoise(_offsets[4] + time * 0.123f, _offsets[5]) - 0.2f - 6f));
      }
    }
  }
}
