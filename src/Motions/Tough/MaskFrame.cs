/*
 * Draws a black rectangular ring whose hole grows with t, used to open and close the stencil
 * masks. Awake sets up the mesh, a ShapeMeshBuilder and a Color material tested against stencil 1
 * (StencilID changes that value), and each Draw call rebuilds the ring from scratch using the
 * viewport size its owner passes.
 */
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Tough
{
    class MaskFrame : MonoBehaviour
    {
        Mesh _mesh;
        ShapeMeshBuilder _shape;
        Material _material;
        public int StencilID
        {
            get { return (int)_material.GetFloat("_Stencil"); }
            set { _material.SetFloat("_Stencil", value); }
        }

        void Awake()
        {
            _mesh = new Mesh();
            _shape = new ShapeMeshBuilder(_mesh);

            gameObject.AddComponent <MeshFilter> ().sharedMesh = _mesh;
            var renderer = gameObject.AddComponent <MeshRenderer> ();
            _material = new Material(Shader.Find("Lyric Speaker/Color"));
            _material.SetColor("_Color", Color.black);
            _material.SetFloat("_Stencil", 1);
            _material.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);
            // With ZTest Always, the frame is not depth-tested against what is already drawn.
            _material.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
            renderer.sharedMaterial = _material;
        }

        public void Draw(float w, float h, float t)
        {
            _shape.Clear();

            _shape.Filled = true;

            w *= 0.5f;
            h *= 0.5f;

            _shape.MoveTo(w, h);
            _shape.LineTo(w, -h);
            _shape.LineTo(-w, -h);
            _shape.LineTo(-w, h);
            _shape.LineTo(w, h);

            // The inner outline, traced the opposite way, is the outer one scaled by t: at 1920 by
            // 1080 and t = 0.5, the corners are at ±960, ±540 and ±480, ±270. At t = 0 the inner
            // outline shrinks to a point; at t = 1 it matches the outer one.
            w *= t;
            h *= t;
            _shape.LineTo(w, h);
            _shape.LineTo(-w, h);
            _shape.LineTo(-w, -h);
            _shape.LineTo(w, -h);
            _shape.LineTo(w, h);

            _shape.Close();

            _shape.Update();
        }

        void OnDestroy()
        {
            Destroy(_mesh);
            _mesh = null;
            Destroy(_material);
            _material = null;
        }
    }

}
