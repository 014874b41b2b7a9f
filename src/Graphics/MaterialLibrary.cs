using UnityEngine;

namespace LyricSpeaker.Graphics
{
    /// <summary>
    /// Makes the materials shapes and text share in the motions: stencil masks ("Lyric Speaker/Mask"
    /// writes its _Stencil), flat colours and colour inversion, each a new material of its own.
    /// </summary>
    public static class MaterialLibrary
    {
        private static int _lastMaskId;

        /// <summary>
        /// The next stencil id, cycling through 1..255 (0 means no mask).
        /// </summary>
        public static int GetNextMaskId()
        {
            _lastMaskId = _lastMaskId % 255 + 1;
            return _lastMaskId;
        }

        /// <summary>
        /// A stencil-writing material for the mask id; -1 takes the next free id.
        /// </summary>
        public static Material CreateMask(int maskId = -1)
        {
            var material = new Material(Shader.Find("Lyric Speaker/Mask"));
            material.SetFloat("_Stencil", maskId == -1 ? GetNextMaskId() : maskId);
            return material;
        }

        public static Material CreateColor(Color color)
        {
            var material = new Material(Shader.Find("Lyric Speaker/Color"));
            material.color = color;
            return material;
        }

        /// <summary>
        /// Inverts the colours behind it, only where the stencil holds maskId (0: everywhere).
        /// </summary>
        public static Material CreateInvert(int maskId = 0)
        {
            var material = new Material(Shader.Find("Lyric Speaker/Invert"));
            material.SetMask(maskId);
            return material;
        }

        /// <summary>
        /// The _GradMatrix of a linear gradient: maps from to x = 0 and to to x = 1.
        /// </summary>
        public static Matrix4x4 CreateGradationMatrix(Vector3 from, Vector3 to)
        {
            var d = to - from;
            var rotation = Quaternion.Euler(0f, 0f, -Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
            return Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one / d.magnitude)
                * Matrix4x4.TRS(-from, Quaternion.identity, Vector3.one);
        }
    }
}
