using UnityEngine;

namespace LyricSpeaker
{
    /// <summary>
    /// Not static, so that it can be registered for Lua scripts.
    /// </summary>
    public class MathUtils
    {
        /// <summary>
        /// Maps value linearly from [inMin, inMax] to [outMin, outMax], optionally clamped to the
        /// output range.
        /// </summary>
        public static float Map(float value, float inMin, float inMax, float outMin, float outMax, bool clamp = false)
        {
            var result = outMin + (value - inMin) / (inMax - inMin) * (outMax - outMin);
            return clamp ? Mathf.Clamp(result, Mathf.Min(outMin, outMax), Mathf.Max(outMin, outMax)) : result;
        }

        /// <summary>
        /// Intersection of the line through a0 and a1 with the line through b0 and b1, seen from
        /// above (y ignored, 0 in the result).
        /// </summary>
        public static Vector3 IntersectOnXZPlane(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1)
        {
            float dax = a1.x - a0.x, daz = a1.z - a0.z, dbx = b1.x - b0.x, dbz = b1.z - b0.z;
            float t = ((b0.x - a0.x) * dbz - (b0.z - a0.z) * dbx) / (dax * dbz - daz * dbx);
            return new Vector3(a0.x + dax * t, 0f, a0.z + daz * t);
        }
    }
}
