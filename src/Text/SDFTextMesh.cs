/*
 * Builds and keeps one Unity mesh that draws a string as one quad per glyph, taking glyph metrics,
 * UVs and the material from an SDFFontSubsetAtlas. The static Build overloads create a GameObject
 * with a MeshFilter and a MeshRenderer that has shadows and probes turned off. The asynchronous
 * overloads load an atlas first and mark it as owned, so OnDestroy destroys it too. Property
 * setters only store a value and raise _needsUpdateMesh, so several changes in one frame cost a
 * single rebuild in Update. BuildMesh moves a baseline cursor to place glyphs and records each
 * line's width and last vertex, then LayoutVertices uses those arrays and the bounds from
 * UpdateBounds to align the result.
 */
using System;
using LyricSpeaker.Graphics;
using UnityEngine;
using UnityEngine.Rendering;
using log4net;

namespace LyricSpeaker.Text {
    public class SDFTextMesh : MonoBehaviour {
        private static readonly ILog log = LogManager.GetLogger(typeof (SDFTextMesh));

        /// <summary>
        /// Single-font shortcut: wraps fontName in a one-element CompositeFontOption array and
        /// forwards to the overload below.
        /// </summary>
        public static void Build(string fontName, string charsUsedInThisMesh, Action<SDFTextMesh> callback) {
            Build(new[] {
                new CompositeFontOption {
                    FontName = fontName
                }
            }, charsUsedInThisMesh, callback);
        }
        /// <summary>
        /// The SDFTextMesh component is added only inside the loader callback, so until the atlas
        /// arrives the GameObject has a renderer but no text component, and callback is the only
        /// way to reach the mesh.
        /// </summary>
        public static void Build(CompositeFontOption[] options, string charsUsedInThisMesh, Action<SDFTextMesh> callback) {
            var obj = new GameObject("SDFTextMesh");
            obj.AddComponent<MeshFilter>();
            var renderer = obj.AddComponent<MeshRenderer>();
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            SDFFontLoader.Load(options, charsUsedInThisMesh, atlas => {
                var mesh = obj.AddComponent<SDFTextMesh>();
                // The atlas was loaded just for this mesh, so this mesh owns it and OnDestroy will
                // destroy it.
                mesh._destroyAtlas = true;
                mesh.Atlas = atlas;
                callback(mesh);
            });
        }
        /// <summary>
        /// Synchronous variant that shares a caller-supplied atlas; DestroyAtlas stays false, so
        /// the atlas outlives this mesh unless the caller sets it.
        /// </summary>
        public static SDFTextMesh Build(SDFFontSubsetAtlas atlas) {
            var obj = new GameObject("SDFTextMesh");
            obj.AddComponent<MeshFilter>();
            var renderer = obj.AddComponent<MeshRenderer>();
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            var mesh = obj.AddComponent<SDFTextMesh>();
            mesh.Atlas = atlas;
            return mesh;
        }

        protected bool _destroyAtlas;
        protected SDFFontSubsetAtlas _atlas;
        protected Material _material;

        public bool DestroyAtlas {
            get { return _destroyAtlas; }
            set { _destroyAtlas = value; }
        }

        public SDFFontSubsetAtlas Atlas {
            get { return _atlas; }
            // Needs a non-null atlas and a MeshRenderer on the same object, which both Build paths
            // add before this component; the mesh itself is only rebuilt on the next Update.
            set {
                _atlas = value;
                _material = _atlas.Material;
                GetComponent<MeshRenderer>().sharedMaterial = _material;
                _needsUpdateMesh = true;
            }
        }

        public Material SharedMaterial {
            get { return _material; }
        }

        protected Color _color = Color.black;

        public Color Color {
            get { return _color; }
            // Unlike the other setters there is no equality check, so assigning the same color
            // still forces a rebuild.
            set {
                _color = value;
                _needsUpdateMesh = true;
            }
        }

        /// <summary>
        /// Reads and writes the mask on the shared material directly; no mesh rebuild is involved.
        /// </summary>
        public int Mask {
            get { return SharedMaterial.GetMask(); }
            set { SharedMaterial.SetMask(value); }
        }

        protected string _text = string.Empty;

        public string Text {
            get { return _text; }
            // Null is accepted here and BuildMesh treats it as an empty string.
            set {
                if (string.Equals(_text, value)) return;
                _text = value;
                _needsUpdateMesh = true;
            }
        }

        protected float _size = 1f;

        public float Size {
            get { return _size; }
            set {
                if (_size.Equals(value)) return;
                _size = value;
                _needsUpdateMesh = true;
            }
        }

        protected float _lineHeight = 1f;

        public float LineHeight {
            get { return _lineHeight; }
            set {
                if (_lineHeight.Equals(value)) return;
                _lineHeight = value;
                _needsUpdateMesh = true;
            }
        }

        protected float _shearing;

        public float Shearing {
            get { return _shearing; }
            set {
                if (_shearing.Equals(value)) return;
                _shearing = value;
                _needsUpdateMesh = true;
            }
        }

        protected float _maxWidth;

        /// <summary>
        /// Width of the widest line from the last BuildMesh, not counting the tracking added after
        /// each line's final glyph; Right alignment shifts by this value.
        /// </summary>
        public float MaxWidth {
            get { return _maxWidth; }
        }

        /// <summary>
        /// Set by UpdateBounds from glyph quads only, after alignment; stays default (zero size at
        /// the origin) when there are no glyphs.
        /// </summary>
        public Bounds Bounds { get; protected set; }

        protected float _tracking;

        public float Tracking {
            get { return _tracking; }
            set {
                if (_tracking.Equals(value)) return;
                _tracking = value;
                _needsUpdateMesh = true;
            }
        }

        protected HorizontalAlign _horizontalAlign;

        public HorizontalAlign HorizontalAlign {
            get { return _horizontalAlign; }
            set {
                if (_horizontalAlign == value) return;
                _horizontalAlign = value;
                _needsUpdateMesh = true;
            }
        }

        protected VerticalAlign _verticalAlign;

        public VerticalAlign VerticalAlign {
            get { return _verticalAlign; }
            set {
                if (_verticalAlign == value) return;
                _verticalAlign = value;
                _needsUpdateMesh = true;
            }
        }

        /// <summary>
        /// For each character, the index of its first vertex, or -1 for a newline; UpdateBounds
        /// uses -1 to skip slots that hold no quad.
        /// </summary>
        protected int[] _vertexIndex;

        protected Mesh _mesh;
        protected MeshFilter _meshFilter;

        /// <summary>
        /// Runs during AddComponent, so _mesh exists before the Build methods assign Atlas.
        /// </summary>
        private void Awake() {
            _mesh = new Mesh();
        }

        protected bool _needsUpdateMesh;

        /// <summary>
        /// Rebuilds at most once per frame, however many properties changed.
        /// </summary>
        private void Update() {
            if (_needsUpdateMesh)
                BuildMesh();
        }

        /// <summary>
        /// Destroys the atlas only when this mesh owns it; the material and mesh are always
        /// destroyed.
        /// </summary>
        private void OnDestroy() {
            if (_destroyAtlas) {
                _atlas.Destroy();
                _atlas = null;
            }

            Destroy(_material);
            _material = null;
            Destroy(_mesh);
            _mesh = null;
            _meshFilter = null;
        }

        /// <summary>
        /// Rebuilds the whole mesh from the current properties and can also be called directly to
        /// get results before the next Update.
        /// </summary>
        public void BuildMesh() {
            char[] c = (_text ?? string.Empty).ToCharArray();
            int numberOfChars = c.Length;
            // Line count is newlines plus one, e.g. "ab\ncd" gives 2 lines.
            int lineCount = (_text ?? string.Empty).Split(new[] { '\n' }).Length;

            _vertexIndex = new int[numberOfChars];
            _lineWidth = new float[lineCount];
            _lineEndVertex = new int[lineCount];

            // Buffers are sized for every character including newlines; slots for newlines are
            // left zeroed, so their triangle entries stay (0,0,0) and draw nothing.
            Vector3[] vertices = new Vector3[numberOfChars * 4];
            Color[] colors = new Color[numberOfChars * 4];
            Vector2[] uv = new Vector2[numberOfChars * 4];
            int[] triangles = new int[numberOfChars * 6];

            Vector3 cursor = new Vector3(0f, 0f, 0f);
            _maxWidth = 0f;

            uint lastGlyphIndex = 0;
            int lastFontId = 0;
            float lastTracking = 0f;
            int currentLine = 0;
            int currentVertex = 0;
            int currentTriangle = 0;
            // Shearing is an angle in radians; each vertex is pushed right by tan(angle) times its
            // height above the baseline.
            float tanShearing = Mathf.Tan(_shearing);

            for (int i = 0; i < numberOfChars; i++) {
                _vertexIndex[i] = -1;

                if (c[i] == '\n') {
                    // No kerning pairs the next line's first glyph with this line's last.
                    lastGlyphIndex = 0;
                    // Example: LineHeight 1.2, atlas line height 1 and Size 2 move the cursor down
                    // 2.4 per newline. This happens before the empty-line check, so blank lines
                    // still add vertical space.
                    cursor.y -= _lineHeight * _atlas.LineHeight * _size;
                    // Because currentLine is not advanced here, the next non-empty line reuses
                    // this line's slot, so some slots at the end of the width and end-vertex
                    // arrays can stay unused.
                    if (cursor.x.Equals(0f)) continue; // skip empty line.
                    _maxWidth = Mathf.Max(_maxWidth, cursor.x - lastTracking);
                    _lineWidth[currentLine] = cursor.x;
                    _lineEndVertex[currentLine] = currentVertex - 1;
                    ++currentLine;
                    cursor.x = 0f;
                    continue;
                }

                int fontOptionId; uint glyphIndex;
                SDFGlyph glyph;
                Rect uvRect;

                GetGlyphForElement(c[i], out fontOptionId, out glyphIndex, out glyph, out uvRect);
                // Characters with no glyph are drawn with SDFFont.LAST_RESORT_CHAR instead.
                if (glyph == null) GetGlyphForElement(SDFFont.LAST_RESORT_CHAR, out fontOptionId, out glyphIndex, out glyph, out uvRect);
                var option = _atlas.FontOptions[fontOptionId]; 
                int fontId = option.FontID;
                SDFFont font = _atlas.Fonts[fontId];
                // s turns the font's em-based units into mesh units; HorizontalScale and
                // VerticalScale are applied on top of it separately.
                float s = _size * option.BaseScale;
                /* Measure Cursor */

                _vertexIndex[i] = currentVertex;
                // Kerning applies only when the previous glyph came from the same font; at a line
                // start lastGlyphIndex is 0.
                if (fontId == lastFontId) {
                    float kv = font.GetKerningValue(lastGlyphIndex, glyphIndex);
                    cursor.x += kv * s * option.HorizontalScale;
                }

                lastFontId = fontId;
                lastGlyphIndex = glyphIndex;

                /* Measure */

                float w = glyph.Width * s;
                // BitmapRect is in pixels, so dividing by PixelSize converts it to ems; e.g. x 4
                // at PixelSize 32 with s 2 gives a 0.25 offset from the cursor.
                float x0 = cursor.x + glyph.BitmapRect.x / font.PixelSize * s;
                float x1 = x0 + w * option.HorizontalScale;
                float h = glyph.Height * s;
                float baselineOffset = h * option.BaseLine;
                // The VerticalScale term lifts the top while y1 below works out to the same
                // bottom, so stretched glyphs grow upward; e.g. h 1 and VerticalScale 1.5 raise
                // the top 0.5 and leave the bottom unchanged.
                float y0 = glyph.BitmapRect.y / font.PixelSize * s + baselineOffset + h * (option.VerticalScale - 1f);
                float y1 = y0 - h * option.VerticalScale;

                // The offsets use heights measured from the baseline, before cursor.y is added, so
                // each line slants about its own baseline.
                float shearingOffsetW = tanShearing * y0;
                float shearingOffsetH = tanShearing * y1;
                y0 += cursor.y;
                y1 += cursor.y;

                /* Vertices */
                vertices[currentVertex] = new Vector3(x0 + shearingOffsetW, y0);
                // Vertex order is top-left, top-right, bottom-left, bottom-right; the UVs and
                // triangles below follow the same order.
                vertices[currentVertex + 1] = new Vector3(x1 + shearingOffsetW, y0);
                vertices[currentVertex + 2] = new Vector3(x0 + shearingOffsetH, y1);
                vertices[currentVertex + 3] = new Vector3(x1 + shearingOffsetH, y1);
                /* Colors */
                colors[currentVertex] = _color;
                colors[currentVertex + 1] = _color;
                colors[currentVertex + 2] = _color;
                colors[currentVertex + 3] = _color;
                /* UVs */
                uv[currentVertex] = new Vector2(uvRect.xMin, uvRect.yMin);
                uv[currentVertex + 1] = new Vector2(uvRect.xMax, uvRect.yMin);
                uv[currentVertex + 2] = new Vector2(uvRect.xMin, uvRect.yMax);
                uv[currentVertex + 3] = new Vector2(uvRect.xMax, uvRect.yMax);
                /* Triangles */
                triangles[currentTriangle] = currentVertex;
                // Two triangles per quad: (0,1,2) and (2,1,3).
                triangles[currentTriangle + 1] = currentVertex + 1;
                triangles[currentTriangle + 2] = currentVertex + 2;
                triangles[currentTriangle + 3] = currentVertex + 2;
                triangles[currentTriangle + 4] = currentVertex + 1;
                triangles[currentTriangle + 5] = currentVertex + 3;

                // Tracking is given in font units; e.g. 100 with UnitsPerEM 1000 adds 0.1 em to
                // each advance.
                float tracking = _tracking / font.UnitsPerEM;

                cursor.x += (glyph.AdvanceX + tracking) * s * option.HorizontalScale;
                lastTracking = tracking*s*option.HorizontalScale;
                // Trailing tracking is subtracted so it does not count toward MaxWidth, but the
                // line width stored next still includes it.
                _maxWidth = Mathf.Max(_maxWidth, cursor.x - lastTracking);
                _lineWidth[currentLine] = cursor.x;

                currentVertex += 4;
                currentTriangle += 6;
            }

            // The last line ends at the final vertex slot, so the line search in the Center layout
            // always ends inside the arrays.
            _lineEndVertex[currentLine] = vertices.Length;

            // Empty text skips layout, so Bounds keeps its previous value.
            if (vertices.Length > 0) LayoutVertices(vertices);

            _mesh.Clear();
            _mesh.vertices = vertices;
            _mesh.colors = colors;
            _mesh.uv = uv;
            _mesh.triangles = triangles;
            _mesh.MarkDynamic();
            _mesh.Optimize();
            _mesh.RecalculateBounds();

            // The MeshFilter is looked up once and cached.
            if (_meshFilter == null)
                _meshFilter = GetComponent<MeshFilter>();
            _meshFilter.sharedMesh = _mesh;
            _needsUpdateMesh = false;
        }

        /// <summary>
        /// Starts the bounds at the first glyph's first vertex rather than the default box, so the
        /// origin is only included if a glyph reaches it.
        /// </summary>
        protected virtual void UpdateBounds(Vector3[] vertices) {
            var bounds = new Bounds();
            bool first = true;
            for (int i = 0; i < _vertexIndex.Length; i++) {
                int vid = _vertexIndex[i];
                if (vid < 0) continue;
                if (first) {
                    first = false;
                    bounds.center = vertices[vid];
                }
                else bounds.Encapsulate(vertices[vid]);
                bounds.Encapsulate(vertices[vid + 1]);
                bounds.Encapsulate(vertices[vid + 2]);
                bounds.Encapsulate(vertices[vid + 3]);
            }
            Bounds = bounds;
        }

        protected int[] _lineEndVertex;
        protected float[] _lineWidth;

        /// <summary>
        /// Horizontal alignment is applied first, then vertical, using the bounds from the glyph
        /// positions at the baseline origin.
        /// </summary>
        protected virtual void LayoutVertices(Vector3[] vertices) {
            UpdateBounds(vertices);
            float offsetX = 0f;
            float offsetY = 0f;
            switch (_horizontalAlign) {
                case HorizontalAlign.Left:
                    break;
                case HorizontalAlign.Center: {
                        // Each line is shifted left by half its own recorded width, found by
                        // walking the vertices against _lineEndVertex. This case returns before
                        // the vertical switch, so vertical alignment does not apply to centered
                        // text.
                        int currentLine = 0;
                        for (int i = 0; i < vertices.Length; i++) {
                            if (i > _lineEndVertex[currentLine])
                                ++currentLine;
                            vertices[i].x -= _lineWidth[currentLine] * 0.5f;
                        }
                        UpdateBounds(vertices);
                        return;
                    }
                case HorizontalAlign.Right:
                    // Moves the whole block by the widest line, so the widest line ends at x = 0
                    // and shorter lines keep their left edges aligned with it.
                    offsetX = -_maxWidth;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            switch (_verticalAlign) {
                case VerticalAlign.Baseline:
                    break;
                case VerticalAlign.Top:
                    // Top, Middle and Bottom move the block so that the top, center or bottom of
                    // its bounds sits at y = 0.
                    offsetY = -Bounds.max.y;
                    break;
                case VerticalAlign.Middle:
                    offsetY = -Bounds.center.y;
                    break;
                case VerticalAlign.Bottom:
                    offsetY = -Bounds.min.y;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Left with Baseline needs no shift and keeps the bounds from the first UpdateBounds
            // call.
            if (offsetX.Equals(0f) && offsetY.Equals(0f)) return;
            for (int i = 0; i < vertices.Length; i++) {
                vertices[i].x += offsetX;
                vertices[i].y += offsetY;
            }
            UpdateBounds(vertices);
        }

        /// <summary>
        /// Looks up the glyph in four steps: the atlas maps the character to a font option, the
        /// option gives a font, the font maps the character to a glyph index, and that index gives
        /// the glyph and its UV rect. If any step fails it logs a warning and leaves glyph null or
        /// uvRect as the default Rect.
        /// </summary>
        private void GetGlyphForElement(char code, out int fontOptionId, out uint glyphIndex, out SDFGlyph glyph,
            out Rect uvRect) {
            glyphIndex = 0;
            glyph = null;
            uvRect = default(Rect);
            if (!_atlas.CharFontOptionMap.TryGetValue(code, out fontOptionId)) {
                log.WarnFormat("font option id of char '{0}'(0x{1:X2}) not found", code, (int)code);
                return;
            }
            var fontOption = _atlas.FontOptions[fontOptionId];
            int fontId = fontOption.FontID;
            var font = _atlas.Fonts[fontId];
            if (!font.CharMap.TryGetValue(code, out glyphIndex)) {
                log.WarnFormat("glyph index of char '{0}'(0x{1:X2}) not found", code, (int) code);
                return;
            }

            if (!font.Glyphs.TryGetValue(glyphIndex, out glyph)) {
                log.WarnFormat("glyph {0} not found. (char {1})", glyphIndex, code);
                return;
            }

            if (!_atlas.UVs[fontId].TryGetValue(glyphIndex, out uvRect))
                log.WarnFormat("uvr not found. (glyph index {0}, char {1}, fontId {2}.)", glyphIndex, code, fontId);
        }
    }
}
