/*
 * Draws a growing diamond outline that removes itself when done. Awake creates a mesh, a
 * ShapeMeshBuilder bound to it and a Blend Invert material. Start tweens t from 0 to 1 over 1.3
 * seconds into Draw, and the tween destroys the GameObject on completion, which lets OnDestroy
 * free the mesh and material.
 */
using UnityEngine;
using UnityEngine.Rendering;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Tough
{
    class Diamond : MonoBehaviour
    {
        Mesh _mesh;
        ShapeMeshBuilder _shape;
        Material _material;
        /// <summary>
        /// Reads and writes the material's _Stencil value, so it needs the material from Awake;
        /// AddComponent on an active object runs Awake at once, so setting it straight after
        /// AddComponent works.
        /// </summary>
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
            _material = new Material(Shader.Find("Lyric Speaker/Blend Invert"));
            renderer.sharedMaterial = _material;
        }

        void Start ()
        {
            var dur = 1.3f;

            LeanTween.value(gameObject, 0.0f, 1.0f, dur)
                .setEase(LeanTweenType.easeOutExpo)
                .setOnUpdate((float t) => {
                    Draw(t);
                })
                .setDestroyOnComplete(true);
        }

        public void Draw(float t)
        {
            _shape.Clear();

            _shape.Filled = true;
            var d = 500 * t;

            _shape.MoveTo(0, d);
            _shape.LineTo(d, 0);
            _shape.LineTo(0, -d);
            _shape.LineTo(-d, 0);
            _shape.LineTo(0, d);

            // The inner diamond starts after t passes 0.15 and is rescaled to still reach 500 at t
            // = 1, e.g. t = 0.575 gives an outer d of 287.5 and an inner d of 250; it is traced
            // opposite to the outer one.
            if (t > 0.15f) {
                d = 500 * (t - 0.15f) / (0.85f);

                _shape.LineTo(0, d);
                _shape.LineTo(-d, 0);
                _shape.LineTo(0, -d);
                _shape.LineTo(d, 0);
                _shape.LineTo(0, d);
            }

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
