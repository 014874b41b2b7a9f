using UnityEngine;
using UnityEngine.Rendering;

namespace LyricSpeaker.Graphics
{
    /// <summary>
    /// Stencil mask of the lyric shaders: a non-zero mask draws only where the stencil equals it.
    /// </summary>
    public static class MaterialExtensions
    {
        public static int GetMask(this Material material)
        {
            return (int) material.GetFloat("_Stencil");
        }

        public static void SetMask(this Material material, int mask)
        {
            material.SetFloat("_Stencil", mask);
            material.SetFloat("_StencilComp", mask == 0 ? (int) CompareFunction.Always : (int) CompareFunction.Equal);
        }
    }
}
