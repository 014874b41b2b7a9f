using System;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Util
{
    /// <summary>
    /// Bounds helpers, also registered for Lua scripts as Bounds methods.
    /// </summary>
    public static class BoundsExtensions
    {
        /// <summary>
        /// The anchor point of the box for an origin, at the box's middle depth.
        /// </summary>
        public static Vector3 GetOrigin(this Bounds bounds, LyricTextMeshOrigin origin)
        {
            Vector3 min = bounds.min, max = bounds.max, center = bounds.center;
            switch (origin)
            {
                case LyricTextMeshOrigin.TopLeft:
                    return new Vector3(min.x, max.y, center.z);
                case LyricTextMeshOrigin.TopRight:
                    return new Vector3(max.x, max.y, center.z);
                case LyricTextMeshOrigin.Center:
                    return center;
                case LyricTextMeshOrigin.Bottom:
                    return new Vector3(center.x, min.y, center.z);
                default:
                    throw new ArgumentOutOfRangeException("origin");
            }
        }

        public static Vector3 TopLeft(this Bounds bounds)
        {
            return bounds.GetOrigin(LyricTextMeshOrigin.TopLeft);
        }

        /// <summary>
        /// Re-expresses a box given in from's local space in to's local space: the hull of its eight
        /// corners, so rotation and scale between the two are included.
        /// </summary>
        public static Bounds TransformBounds(this Bounds bounds, Transform from, Transform to)
        {
            var matrix = to.worldToLocalMatrix * from.localToWorldMatrix;
            Vector3 min = bounds.min, max = bounds.max;
            var result = new Bounds(matrix.MultiplyPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                result.Encapsulate(matrix.MultiplyPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            }
            return result;
        }
    }
}
