/*
 * Draws a square UI shape, filled or outlined, whose visible part is the stretch between two
 * diagonal cuts given by Start and End in the range 0 to 1. Setters flag a redraw, and Update
 * calls Draw, which rebuilds a ShapeMeshBuilder path and hands the mesh and material to a
 * CanvasRenderer.
 */
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.UI.Element {
    internal class CornerCutRect : MonoBehaviour {
        private float _size = 100.0f;
        private bool _filled;
        private float _lineWidth = 10f;
        private float _start;
        private float _end = 1;

        /// <summary>
        /// Anchors and pivots the rect at the parent's top-left corner and sizes it size by size,
        /// extending right and down.
        /// </summary>
        public static CornerCutRect Create(
            string name, float size,
            bool filled, float lineWidth = 2f) {
            var go = new GameObject(name);
            go.layer = 5;
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1);
            rt.offsetMin = new Vector2(0, -size);
            rt.offsetMax = new Vector2(size, 0);
            var rect = go.AddComponent<CornerCutRect>();
            rect.Size = size;
            rect.Filled = filled;
            rect.LineWidth = lineWidth;
            return rect;
        }

        public float Size {
            get { return _size; }
            set {
                if (_size.Equals(value)) return;
                _size = value;
                _needsRedraw = true;
            }
        }

        public bool Filled {
            get { return _filled; }
            set {
                if (_filled == value) return;
                _filled = value;
                _needsRedraw = true;
            }
        }

        public float LineWidth {
            get { return _lineWidth; }
            set {
                if (_lineWidth.Equals(value)) return;
                _lineWidth = value;
                _needsRedraw = true;
            }
        }

        public float Start {
            get { return _start; }
            set {
                if (_start.Equals(value)) return;
                _start = value;
                _needsRedraw = true;
            }
        }

        public float End {
            get { return _end; }
            set {
                if (_end.Equals(value)) return;
                _end = value;
                _needsRedraw = true;
            }
        }

        public Material Material { get; set; }

        private ShapeMeshBuilder _shape;
        private CanvasRenderer _renderer;

        /// <summary>
        /// Uses a material created here and drawn black; OnDestroy destroys both it and the shape
        /// mesh.
        /// </summary>
        private void Awake() {
            _shape = new ShapeMeshBuilder(null);
            Material = new Material(Shader.Find("Lyric Speaker/Color"));
            Material.SetColor("_Color", Color.black);
            _renderer = gameObject.AddComponent<CanvasRenderer>();
            _renderer.materialCount = 1;
        }

        private bool _needsRedraw = true;

        private void Update() {
            if (_needsRedraw) {
                _needsRedraw = true;
                Draw();
            }
        }

        private void Draw() {
            // Control the start and end here.
            float start = _start, end = _end;
            if (start > end) {
                float t = start;
                start = end;
                end = t;
            }
            var x0 = 0f;
            var x1 = _size;
            var y0 = 0f;
            var y1 = -_size;
            var extentMax = _size;
            // For an outline the path is inset by half the line width so the stroke stays inside
            // the square; extentMax shrinks by the full width to match.
            if (!_filled) {
                var half = _lineWidth*0.5f;
                x0 = half;
                x1 = _size - half;
                y0 = -half;
                y1 = -(_size - half);
                extentMax = _size - _lineWidth;
            }
            _renderer.Clear();
            _shape.Clear();
            _shape.Filled = _filled;
            _shape.LineWidth = _lineWidth;
            // Empty ranges leave the renderer cleared and return before a mesh is set, so nothing
            // is drawn.
            if (start.Equals(1) || end.Equals(0) || start.Equals(end)) {
                _shape.Update();
                return;
            }

            if (start.Equals(0))
                _shape.MoveTo(x0, y0);
            else if (start < 0.5f) {
                var startL = start*2*extentMax;
                _shape.MoveTo(x0, y0 - startL);
                _shape.LineTo(x0 + startL, y0);
            }
            else if (start < 1.0f) {
                // Above 0.5 the cut runs from the bottom edge to the right edge and shrinks toward
                // the bottom-right corner as the value nears 1.
                var startL = (start - 0.5f)*2*extentMax;
                _shape.MoveTo(x0 + startL, y1);
                _shape.LineTo(x1, y0 - startL);
            }

            // Example: filled, size 100, start 0 and end 0.25 give endL 50 and the triangle (0,0),
            // (50,0), (0,-50).
            if (end < 0.5f) {
                var endL = end*2*extentMax;
                _shape.LineTo(x0 + endL, y0);
                _shape.LineTo(x0, y0 - endL);
            }
            else {
                // When the range crosses the main diagonal, the top-right and bottom-left corners
                // become part of the outline.
                if (start < 0.5f)
                    _shape.LineTo(x1, y0);
                if (end.Equals(1))
                    _shape.LineTo(x1, y1);
                else {
                    var endS = (end - 0.5f)*2*extentMax;
                    _shape.LineTo(x1, y0 - endS);
                    _shape.LineTo(x0 + endS, y1);
                }
                if (start < 0.5f)
                    _shape.LineTo(x0, y1);
            }
            _shape.Close();
            _shape.Update();
            _renderer.SetMaterial(Material, null);
            _renderer.SetMesh(_shape.Mesh);
        }

        private void OnDestroy() {
            Destroy(_shape.Mesh);
            _shape = null;
            Destroy(Material);
            Material = null;
        }
    }
}
