/*
 * Exposes a ShapeMeshBuilder and its Material to MoonSharp scripts as a positionable shape object.
 * Init must run before any other member, because the properties and drawing methods forward to the
 * builder or material without null checks. Drawing calls add path data to the builder, and
 * LateUpdate calls the builder's Update once per frame after all Update calls. OnDestroy destroys
 * the builder's mesh, the material's main texture and the material itself, so this component owns
 * those objects.
 */
using System;
using System.Collections;
using LibTessDotNet;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using MoonSharp.Interpreter;
using UnityEngine;

namespace LyricSpeaker.MotionScript {
    [MoonSharpUserData]
    public class ShapeMeshFacade : TransformFacade {
        protected ShapeMeshBuilder _builder;
        protected Material _material;
        /// <summary>
        /// Base folder for relative texture paths given to SetTexture, set by Init.
        /// </summary>
        private string _scriptDirectory;

        public ShapeMeshFacade() {
            // do nothing
        }

        /** native interfaces */

        public ShapeMeshBuilder Builder {
            get { return _builder; }
        }

        public Material Material {
            get { return _material; }
        }

        public bool Filled {
            get {
                return _builder.Filled;
            }
            set {
                _builder.Filled = value;
            }
        }

        public float LineWidth {
            get {
                return _builder.LineWidth;
            }
            set {
                _builder.LineWidth = value;
            }
        }

        public WindingRule Winding {
            get {
                return _builder.WindingMode;
            }
            set {
                _builder.WindingMode = value;
            }
        }

        /// <summary>
        /// Layer is the material's render queue, and Unity draws materials with higher queue values
        /// later.
        /// </summary>
        public int Layer {
            get {
                return _material.renderQueue;
            }
            set {
                _material.renderQueue = value;
            }
        }

        /// <summary>
        /// Changes only the alpha channel and keeps the current RGB values.
        /// </summary>
        public float Alpha {
            get {
                return _material.color.a;
            }
            set {
                _material.color = new Color(_material.color.r, _material.color.g, _material.color.b, value);
            }
        }

        /// <summary>
        /// Looks up the MeshRenderer on every access, so the GameObject must have one.
        /// </summary>
        public bool Visible {
            get {
                return GetComponent<MeshRenderer>().enabled;
            }
            set {
                GetComponent<MeshRenderer>().enabled = value;
            }
        }
        
        public int CurveResolution {
            get {
                return _builder.CurveResolution;
            }
            set {
                _builder.CurveResolution = value;
            }
        }

        public ShapeMeshBuilder.LineJoins LineJoin {
            get {
                return _builder.LineJoin;
            }
            set {
                _builder.LineJoin = value;
            }
        }

        public ShapeMeshBuilder.LineCaps LineCap {
            get {
                return _builder.LineCap;
            }
            set {
                _builder.LineCap = value;
            }
        }

        public float[] LineDash {
            get {
                return _builder.LineDash;
            }
            set {
                _builder.LineDash = value;
            }
        }
        
        /// <summary>
        /// Reads the stencil reference value and treats any exception during the read as 0. Setting
        /// 0 makes the stencil test Always, which turns masking off. Any other value, such as 2,
        /// uses Equal, so the shape draws only where the stencil buffer holds 2.
        /// </summary>
        public int Mask {
            get {
                float mask;
                try {
                    mask = _material.GetFloat("_Stencil");
                } catch (Exception) {
                    mask = 0;
                }
                return (int) mask;
            }
            set {
                _material.SetFloat("_Stencil", value);
                _material.SetFloat("_StencilComp", value == 0 ? (int) UnityEngine.Rendering.CompareFunction.Always : (int) UnityEngine.Rendering.CompareFunction.Equal);
            }
        }

        /// <summary>
        /// Loads the texture through a coroutine. The previous main texture is destroyed only when
        /// the new one arrives, and then it is replaced.
        /// </summary>
        public void SetTexture(string textureFilePath) {
            StartCoroutine(LoadTexture(textureFilePath, texture => {
                Destroy(_material.GetTexture("_MainTex"));
                _material.SetTexture("_MainTex", texture);
            }));
        }

        private IEnumerator LoadTexture(string path, Action<Texture> callback) {
            var www = new WWW("file://" + System.IO.Path.Combine(_scriptDirectory, path));
            yield return www;
            // The callback runs after loading finishes, and the WWW object is disposed only after
            // that.
            callback(www.texture);
            www.Dispose();
        }

        /** end native interface */

        public void Init(ShapeMeshBuilder builder, Material material, string scriptDirectory = "") {
            _builder = builder;
            _material = material;
            _scriptDirectory = scriptDirectory;
        }

        /** graphic methods */

        public void NewSubPath() {
            // Drawing methods forward straight to the builder, so the path accumulates until Clear
            // is called.
            _builder.NewSubPath();
        }

        public void Clear() {
            _builder.Clear();
        }

        public void LineTo(float x, float y) {
            _builder.LineTo(x, y);
        }

        public void MoveTo(float x, float y) {
            _builder.MoveTo(x, y);
        }

        public void CurveTo(float x, float y) {
            _builder.CurveTo(x, y);
        }

        public void BezierTo(float cx1, float cy1, float cx2, float cy2, float x, float y) {
            _builder.BezierTo(cx1, cy1, cx2, cy2, x, y);
        }

        public void QuadBezierTo(float cx1, float cy1, float cx2, float cy2, float x, float y) {
            _builder.QuadBezierTo(cx1, cy1, cx2, cy2, x, y);
        }

        public void Arc(float x, float y, float radiusX, float radiusY, float angleBegin, float angleEnd,
            bool clockwise) {
            _builder.Arc(x, y, radiusX, radiusY, angleBegin, angleEnd, clockwise);
        }

        public void Triangle(float x1, float y1, float x2, float y2, float x3, float y3) {
            _builder.Triangle(x1, y1, x2, y2, x3, y3);
        }

        public void Circle(float x, float y, float r) {
            _builder.Circle(x, y, r);
        }

        public void Ellipse(float x, float y, float width, float height) {
            _builder.Ellipse(x, y, width, height);
        }

        public void Rectangle(float x, float y, float w, float h) {
            _builder.Rectangle(x, y, w, h);
        }

        public void Close() {
            _builder.Close();
        }

        /// <summary>
        /// Runs after every Update of the frame, so builder changes that scripts make during Update
        /// reach the builder before this call.
        /// </summary>
        void LateUpdate() {
            _builder.Update();
        }

        /// <summary>
        /// Destroys the mesh, the main texture and the material owned by this facade, and sets the
        /// fields to null.
        /// </summary>
        void OnDestroy() {
            Destroy(_builder.Mesh);
            _builder = null;

            Destroy(_material.GetTexture("_MainTex"));
            Destroy(_material);
            _material = null;
        }
    }
}
