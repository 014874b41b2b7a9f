/*
 * Builds one Unity mesh of textured quads for a lyric element from an SDFFontSubsetAtlas, and
 * keeps that mesh in step with a tree of per-line and per-character child objects. Build lays out
 * every character's quad, then creates a GameObject for each line and each character. Each
 * character's transform positions its stored quad, whose vertices live in the character's own
 * space. Every LateUpdate, UpdateMesh rewrites only the quads whose line or character transform
 * changed and only the colors whose line or character color changed, matching characters to vertex
 * slots by their order. UpdateBounds recomputes line and whole-text bounds and re-anchors each
 * line at its build origin; the Layout helpers call it after moving children.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using LyricSpeaker.Core;
using System.Linq;
using LyricSpeaker.Util;
using LyricSpeaker.Graphics;
using UnityEngine.Rendering;
using log4net;

namespace LyricSpeaker.Text {
    /// <summary>
    /// Settings read during Build and kept by the mesh afterwards. The parameterless defaults use
    /// Size 100, whereas Create defaults Size to 1.
    /// </summary>
    public class LyricTextMeshBuildOptions {
        public LyricTextMeshBuildOptions() {
            FontAtlas = null;
            Size = 100;
            Origin = LyricTextMeshOrigin.TopLeft;
            Tracking = 0;
        }
        public SDFFontSubsetAtlas FontAtlas { get; set; }
        public float Size { get; set; }
        public LyricTextMeshOrigin Origin { get; set; }
        public float Tracking { get; set; }
    }

    /// <summary>
    /// Root of the line and character hierarchy: its children are line elements, and their children
    /// are character elements, each owning four vertices of the shared mesh.
    /// </summary>
    public class LyricTextMesh : LyricTextMeshElement {
        private static readonly ILog log = LogManager.GetLogger(typeof(LyricTextMesh));
        /// <summary>
        /// Matches any single whitespace character. Such characters, when not first in their line,
        /// are left out of the visible and mesh bounds.
        /// </summary>
        private static readonly Regex WhiteSpace = new Regex(@"\s");

        protected LyricTextMeshBuildOptions _buildOptions;
        protected MeshRenderer _renderer;
        protected Mesh _mesh;

        /// <summary>
        /// Creates a GameObject named after the element's text, adds a MeshFilter, a MeshRenderer
        /// and this component, turns off shadows and probes on the renderer, and builds the mesh.
        /// Build looks these components up, so they must exist before it runs.
        /// </summary>
        public static LyricTextMesh Create(LyricElement element, SDFFontSubsetAtlas fontAtlas, float size = 1, LyricTextMeshOrigin origin = LyricTextMeshOrigin.TopLeft, float tracking = 0) {
            var gameObject = new GameObject(element.Data);
            gameObject.AddComponent<MeshFilter>();
            var renderer = gameObject.AddComponent<MeshRenderer>();
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            var textMesh = gameObject.AddComponent<LyricTextMesh>();
            textMesh.Build(element, new LyricTextMeshBuildOptions {
                FontAtlas = fontAtlas,
                Size = size,
                Origin = origin,
                Tracking = tracking,
            });
            return textMesh;
        }

        public SDFFontSubsetAtlas FontAtlas { get { return _buildOptions.FontAtlas; } }
        public float Size { get { return _buildOptions.Size; } }
        public LyricTextMeshOrigin Origin { get { return _buildOptions.Origin; } }
        public float Tracking { get { return _buildOptions.Tracking; } }
        public Material SharedMaterial {
            get { return _renderer.sharedMaterial; }
            set { _renderer.sharedMaterial = value; }
        }
        public int Mask {
            get { return SharedMaterial.GetMask(); }
            set { SharedMaterial.SetMask(value); }
        }

        /// <summary>
        /// Alpha goes to the material rather than to the vertex colors. Because sharedMaterial is
        /// changed, every renderer using that material shows the new alpha. UpdateMesh then
        /// consumes the transform and color flags set since the last frame.
        /// </summary>
        private void LateUpdate() {
            if (HasColorChanged) {
                _renderer.sharedMaterial.SetFloat("_Alpha", _color.a);
                HasColorChanged = false;
            }
            UpdateMesh();
        }

        /// <summary>
        /// Element and options are stored first because BuildVertices reads both. The resulting
        /// arrays hold four vertices, colors and UVs per character, in character order.
        /// </summary>
        public void Build(LyricElement element, LyricTextMeshBuildOptions options) {
            Element = element;
            _buildOptions = options;

            List<Vector3> vertices;
            List<Color> colors;
            List<Vector2> uv;
            List<int> triangles;

            BuildVertices(out vertices, out colors, out uv, out triangles);

            _mesh = new Mesh();
            _mesh.vertices = vertices.ToArray();
            _mesh.colors = colors.ToArray();
            _mesh.uv = uv.ToArray();
            _mesh.triangles = triangles.ToArray();
            // Marked dynamic because UpdateMesh rewrites vertices and colors after the build.
            _mesh.MarkDynamic();
            _mesh.Optimize();
            _mesh.RecalculateBounds();

            GetComponent<MeshFilter>().sharedMesh = _mesh;
            _renderer = GetComponent<MeshRenderer>();
            // Uses the atlas's material itself, not a copy.
            _renderer.sharedMaterial = _buildOptions.FontAtlas.Material;
        }

        /// <summary>
        /// Duplicates the GameObject tree under the same parent. It then copies colors, element
        /// references, bounds and a separate vertex array to each matching line and character,
        /// matched by index. The build options object is shared, not copied.
        /// </summary>
        public LyricTextMesh Clone(bool cloneMaterial = false) {
            var clone = Instantiate(gameObject);
            clone.transform.SetParent(transform.parent);
            var textMesh = clone.GetComponent<LyricTextMesh>();
            textMesh._buildOptions = _buildOptions;
            for (int i = 0; i < ChildCount; i++) {
                var orgCharGroup = this[i];
                var cloneCharGroup = textMesh[i];
                cloneCharGroup.Color = orgCharGroup.Color;
                for (int j = 0; j < orgCharGroup.ChildCount; j++) {
                    var orgChar = orgCharGroup[j];
                    var cloneChar = textMesh[i][j];
                    cloneChar.Element = orgChar.Element;
                    cloneChar.Vertices = (Vector3[])orgChar.Vertices.Clone();
                    cloneChar.GlyphBounds = orgChar.GlyphBounds;
                    cloneChar.MeshBounds = orgChar.MeshBounds;
                    cloneChar.Color = orgChar.Color;
                }
            }
            // MeshFilter.mesh gives the clone its own mesh instance, so the clone's UpdateMesh
            // writes leave the original's mesh unchanged.
            textMesh._mesh = textMesh.GetComponent<MeshFilter>().mesh;
            textMesh._renderer = textMesh.GetComponent<MeshRenderer>();
            // Without cloneMaterial, both objects share one material, so the alpha written in
            // LateUpdate affects both.
            if (cloneMaterial)
                textMesh._renderer.sharedMaterial = Instantiate(textMesh._renderer.sharedMaterial);
            textMesh.UpdateBounds();
            return textMesh;
        }

        /// <summary>
        /// Lays out every character along a single pen path, then builds the line and character
        /// objects that own the results. The capacities come from the element's text length and
        /// only presize the lists.
        /// </summary>
        private void BuildVertices(out List<Vector3> vertices, out List<Color> colors, out List<Vector2> uv, out List<int> triangles) {
            int numCh = Element.Data.Length;
            vertices = new List<Vector3>(numCh * 4);
            colors = new List<Color>(numCh * 4);
            uv = new List<Vector2>(numCh * 4);
            triangles = new List<int>(numCh * 6);

            var glyphBoundsList = new List<Bounds>(numCh);
            var meshBoundsList = new List<Bounds>(numCh);

            var fonts = _buildOptions.FontAtlas.Fonts;
            var fontOptions = _buildOptions.FontAtlas.FontOptions;

            // The pen starts one scaled ascender below zero, so the top of the first row is at y =
            // 0. The pen is not reset between lines, so every line continues along the same row.
            float baseAscender = _buildOptions.FontAtlas.Ascender * _buildOptions.Size;
            float baseDescender = _buildOptions.FontAtlas.Descender * _buildOptions.Size;
            Vector3 pos = new Vector3(0, -baseAscender);
            uint prevCode = 0;
            int prevFontID = 0;
            for (int line = 0; line < Element.Children.Length; line++) {
                var lineElement = Element.Children[line];
                for (int ch = 0; ch < lineElement.Children.Length; ch++) {
                    var charElement = lineElement.Children[ch];
                    uint index;
                    SDFGlyph glyph;
                    Rect uvRect;
                    int fontOptionID;

                    // The first UTF-16 unit of the character's text selects the glyph. If that
                    // lookup yields no glyph, the font's last-resort character is tried.
                    GetGlyphForElement(charElement.Data[0], out fontOptionID, out index, out glyph, out uvRect);
                    if (glyph == null) {
                        GetGlyphForElement(SDFFont.LAST_RESORT_CHAR, out fontOptionID, out index, out glyph, out uvRect);
                    }
                    float baseLine = 0;
                    float ascender = baseAscender;
                    float descender = baseDescender;
                    Vector3 glyphStartPos = pos;
                    var glyphBounds = new Bounds();
                    if (glyph != null) {
                        var opt = fontOptions[fontOptionID];
                        int fontID = fontOptions[fontOptionID].FontID;
                        var font = fonts[fontID];
                        float optScale = _buildOptions.Size * opt.BaseScale;
                        // The ascender and descender are scaled by Size, the option's base scale
                        // and its vertical scale.
                        ascender = font.Ascender * _buildOptions.Size * opt.BaseScale * opt.VerticalScale;
                        descender = font.Descender * _buildOptions.Size * opt.BaseScale * opt.VerticalScale;

                        // Kerning applies only between glyphs of the same font. prevFontID starts
                        // at 0, so the first glyph of font 0 is kerned against glyph index 0.
                        if (prevFontID == fontID) {
                            float kernValue = font.GetKerningValue(prevCode, index);
                            pos.x += kernValue * optScale * opt.HorizontalScale;
                        }
                        glyphStartPos = pos;
                        // Bitmap pixels, minus padding on both sides, are divided by the font's
                        // pixel size and multiplied by the scale to give layout units.
                        // BitmapRect.x and .y are used as offsets from the pen.
                        float bitmapWidth = (glyph.BitmapRect.width - font.Padding * 2) / font.PixelSize * optScale;
                        float bitmapHeight = (glyph.BitmapRect.height - font.Padding * 2) / font.PixelSize * optScale;
                        baseLine = bitmapHeight * opt.BaseLine;
                        float x1 = pos.x + glyph.BitmapRect.x / font.PixelSize * optScale;
                        float x2 = x1 + bitmapWidth * opt.HorizontalScale;
                        // The bottom edge works out to pos.y + offset + baseLine - bitmapHeight
                        // for any VerticalScale, so vertical stretching grows the quad upward. For
                        // example, height 10 with VerticalScale 1.5 raises the top by 5 and leaves
                        // the bottom in place.
                        float y1 = pos.y + glyph.BitmapRect.y / font.PixelSize * optScale + baseLine + bitmapHeight * (opt.VerticalScale - 1);
                        float y2 = y1 - bitmapHeight * opt.VerticalScale;
                        // Quad corners are added top-left, top-right, bottom-left, bottom-right.
                        // The UVs and the two triangles (0,1,2) and (2,1,3) follow that order.
                        vertices.Add(new Vector3(x1, y1));
                        vertices.Add(new Vector3(x2, y1));
                        vertices.Add(new Vector3(x1, y2));
                        vertices.Add(new Vector3(x2, y2));
                        glyphBounds.center = vertices[vertices.Count - 4];
                        for (int v = vertices.Count - 3; v < vertices.Count; v++) {
                            glyphBounds.Encapsulate(vertices[v]);
                        }
                        uv.Add(new Vector2(uvRect.xMin, uvRect.yMin));
                        uv.Add(new Vector2(uvRect.xMax, uvRect.yMin));
                        uv.Add(new Vector2(uvRect.xMin, uvRect.yMax));
                        uv.Add(new Vector2(uvRect.xMax, uvRect.yMax));
                        var offset = vertices.Count - 4;
                        triangles.Add(offset);
                        triangles.Add(offset + 1);
                        triangles.Add(offset + 2);
                        triangles.Add(offset + 2);
                        triangles.Add(offset + 1);
                        triangles.Add(offset + 3);
                        prevCode = index;
                        prevFontID = fontID;

                        // Tracking is divided by the font's units per em and added to the glyph's
                        // advance before the same scaling is applied.
                        float tracking = Tracking / font.UnitsPerEM;
                        pos.x += (glyph.AdvanceX + tracking) * optScale * opt.HorizontalScale;
                    } else {
                        // A character with no glyph still gets four vertices, all at the pen, and
                        // no triangles. This keeps every later character at slot index * 4.
                        for (int v = 0; v < 4; v++) {
                            vertices.Add(pos);
                            uv.Add(Vector2.zero);
                        }
                    }

                    // Colors start black. UpdateMesh overwrites them when a line or character
                    // color flag is set.
                    colors.Add(Color.black);
                    colors.Add(Color.black);
                    colors.Add(Color.black);
                    colors.Add(Color.black);

                    glyphBoundsList.Add(glyphBounds);
                    var meshBounds = new Bounds();
                    // This box runs horizontally from the pen before the glyph to the pen after
                    // its advance, and vertically from descender to ascender, lifted by baseLine.
                    // With no glyph, it has zero width and uses the base metrics.
                    meshBounds.min = glyphStartPos + new Vector3(0, descender + baseLine);
                    meshBounds.max = pos + new Vector3(0, ascender + baseLine);
                    meshBoundsList.Add(meshBounds);
                }
            }

            // charIndex walks the characters in the same order as the first pass, which is the
            // order UpdateMesh relies on.
            int charIndex = 0;
            for (int line = 0; line < Element.Children.Length; line++) {
                var lineElement = Element.Children[line];
                var lineObject = new GameObject(lineElement.Data);
                lineObject.transform.parent = transform;
                var lineMesh = lineObject.AddComponent<LyricTextMeshElement>();
                lineMesh.Element = lineElement;
                // A line starts at the build-origin point of its first character's advance box.
                // The position is set in world space.
                lineObject.transform.position = meshBoundsList[charIndex].GetOrigin(_buildOptions.Origin);
                for (int ch = 0; ch < lineElement.Children.Length; ch++) {
                    var charElement = lineElement.Children[ch];
                    var charObject = new GameObject(charElement.Data);
                    charObject.transform.parent = lineObject.transform;
                    var charMesh = charObject.AddComponent<LyricTextMeshElement>();
                    charMesh.Element = charElement;
                    charMesh.Vertices = new Vector3[4];
                    // Each character object sits at the origin of its advance box and keeps its
                    // quad relative to that point. Its GlyphBounds receives the advance box from
                    // meshBoundsList, and its MeshBounds receives the quad extents from
                    // glyphBoundsList, both shifted into its own space.
                    var glyphBounds = meshBoundsList[charIndex];
                    var offsetVector = glyphBounds.GetOrigin(_buildOptions.Origin);
                    charObject.transform.position = offsetVector;
                    for (int v = 0; v < 4; v++) {
                        charMesh.Vertices[v] = vertices[charIndex * 4 + v] - offsetVector;
                    }
                    glyphBounds.center -= offsetVector;
                    charMesh.GlyphBounds = glyphBounds;
                    var meshBounds = glyphBoundsList[charIndex];
                    meshBounds.center -= offsetVector;
                    charMesh.MeshBounds = meshBounds;

                    charIndex++;
                }
            }

            // Re-anchors each line at its visible bounds and fills in the bounds properties.
            UpdateBounds();
        }

        /// <summary>
        /// Resolves a code through a chain of lookups: code to font option, the option's font char
        /// map to a glyph index, that font's UV table to a UV rect, and its glyph table to the
        /// glyph. Any miss logs a warning and returns with glyph null, which is the only result the
        /// caller checks. The other outputs may already be filled when it returns.
        /// </summary>
        private void GetGlyphForElement(uint code, out int fontOptionID, out uint glyphIndex, out SDFGlyph glyph, out Rect uvRect) {
            glyphIndex = 0;
            glyph = null;
            uvRect = new Rect();
            if (!_buildOptions.FontAtlas.CharFontOptionMap.TryGetValue(code, out fontOptionID)) {
                log.WarnFormat("Font option ID of char '{0}'(0x{1:X2}) not found", code, code);
                return;
            }
            var fontID = _buildOptions.FontAtlas.FontOptions[fontOptionID].FontID;
            if (!_buildOptions.FontAtlas.Fonts[fontID].CharMap.TryGetValue(code, out glyphIndex)) {
                log.WarnFormat("Glyph index of char '{0}'(0x{1:X2}) not found", code, code);
                return;
            }
            Dictionary<uint, Rect> uvDict;

            if (!_buildOptions.FontAtlas.UVs.TryGetValue(fontID, out uvDict)) {
                log.WarnFormat("There is no uv rect dict");
                return;
            }
            if (!uvDict.TryGetValue(glyphIndex, out uvRect)) {
                log.WarnFormat("UV rect {0} not found", glyphIndex);
                return;
            }
            if (!_buildOptions.FontAtlas.Fonts[fontID].Glyphs.TryGetValue(glyphIndex, out glyph)) {
                log.WarnFormat("Glyph {0} not found", glyphIndex);
            }
        }

        /// <summary>
        /// The vertex and color arrays are fetched once, patched per character, and written back
        /// only if something changed. Slot numChars * 4 must belong to the same character as at
        /// build time, so the children must keep their build order and count.
        /// </summary>
        private void UpdateMesh() {
            var vertices = _mesh.vertices;
            bool vertexChanged = false;
            var colors = _mesh.colors;
            bool colorChanged = false;
            int numChars = 0;
            for (int i = 0; i < ChildCount; i++) {
                LyricTextMeshElement element = this[i];
                for (int j = 0; j < element.ChildCount; j++) {
                    LyricTextMeshElement ch = element[j];
                    if (element.transform.hasChanged || ch.transform.hasChanged) {
                        // Maps the stored quad from character space through world space into this
                        // object's space. Moving only this root changes both matrices equally, so
                        // it needs no rewrite.
                        var matrix = transform.worldToLocalMatrix * ch.transform.localToWorldMatrix;
                        var offset = numChars * 4;
                        var chVertices = ch.Vertices;
                        for (int k = 0; k < 4; k++) {
                            vertices[offset + k] = matrix.MultiplyPoint(chVertices[k]);
                        }
                        vertexChanged = true;
                    }
                    ch.transform.hasChanged = false;

                    if (element.HasColorChanged || ch.HasColorChanged) {
                        var offset = numChars * 4;
                        // The displayed color is the product of the character and line colors.
                        // Alpha is applied through the material in LateUpdate as well.
                        var color = ch.Color * element.Color;
                        for (int k = 0; k < 4; k++) {
                            colors[offset + k] = color;
                        }
                        colorChanged = true;
                    }
                    ch.HasColorChanged = false;
                    numChars++;
                }
                element.transform.hasChanged = false;
                element.HasColorChanged = false;
            }
            if (vertexChanged) {
                _mesh.vertices = vertices;
                // Bounds are recalculated only when vertices moved.
                _mesh.RecalculateBounds();
            }
            if (colorChanged) {
                _mesh.colors = colors;
            }
        }

        /// <summary>
        /// For each line, unions its characters' bounds in line space. It then moves the line so
        /// that the point of its visible bounds picked by the build origin becomes the line's
        /// position, and moves the characters back by the same amount. The line's bounds are stored
        /// in line space and merged, in this object's space, into its own GlyphBounds,
        /// VisibleGlyphBounds and MeshBounds.
        /// </summary>
        public void UpdateBounds() {
            var offset = Vector3.zero;
            var glyphBoundsUnion = new Bounds();
            var visibleGlyphBoundsUnion = new Bounds();
            var meshBoundsUnion = new Bounds();
            for (int i = 0; i < ChildCount; i++) {
                LyricTextMeshElement element = this[i];
                var glyphBounds = new Bounds();
                var visibleGlyphBounds = new Bounds();
                var meshBounds = new Bounds();
                for (int j = 0; j < element.ChildCount; j++) {
                    var ch = element[j];
                    var glyphBoundsInElement = ch.GlyphBounds.TransformBounds(ch.transform, element.transform);
                    var meshBoundsInElement = ch.MeshBounds.TransformBounds(ch.transform, element.transform);
                    // The first character always seeds all three bounds, even when it is
                    // whitespace. Later whitespace counts only toward GlyphBounds.
                    if (j == 0) {
                        glyphBounds = glyphBoundsInElement;
                        visibleGlyphBounds = glyphBoundsInElement;
                        meshBounds = meshBoundsInElement;
                    } else {
                        glyphBounds.Encapsulate(glyphBoundsInElement);
                        if (!WhiteSpace.IsMatch(ch.Element.Data)) {
                            visibleGlyphBounds.Encapsulate(glyphBoundsInElement);
                            meshBounds.Encapsulate(meshBoundsInElement);
                        }
                    }
                }
                // For example, if the chosen origin point is (2, -1), the line moves by (2, -1)
                // and each character by (-2, 1). This keeps the characters in place when the line
                // is neither scaled nor rotated.
                offset = visibleGlyphBounds.GetOrigin(_buildOptions.Origin);
                element.transform.localPosition += offset;
                glyphBounds.center -= offset;
                visibleGlyphBounds.center -= offset;
                for (int j = 0; j < element.ChildCount; j++) {
                    element[j].transform.localPosition -= offset;
                }
                meshBounds.center -= offset;
                element.GlyphBounds = glyphBounds;
                element.VisibleGlyphBounds = visibleGlyphBounds;
                element.MeshBounds = meshBounds;
                glyphBounds = glyphBounds.TransformBounds(element.transform, transform);
                visibleGlyphBounds = visibleGlyphBounds.TransformBounds(element.transform, transform);
                meshBounds = meshBounds.TransformBounds(element.transform, transform);
                // The first line seeds the unions. With no lines, all three bounds stay as a
                // zero-size box at the origin.
                if (i == 0) {
                    glyphBoundsUnion = glyphBounds;
                    visibleGlyphBoundsUnion = visibleGlyphBounds;
                    meshBoundsUnion = meshBounds;
                } else {
                    glyphBoundsUnion.Encapsulate(glyphBounds);
                    visibleGlyphBoundsUnion.Encapsulate(visibleGlyphBounds);
                    meshBoundsUnion.Encapsulate(meshBounds);
                }
            }
            GlyphBounds = glyphBoundsUnion;
            VisibleGlyphBounds = visibleGlyphBoundsUnion;
            MeshBounds = meshBoundsUnion;
        }

        /// <summary>
        /// Destroys the material currently on the renderer, the renderer and the mesh, and clears
        /// the references.
        /// </summary>
        public void OnDestroy() {
            Destroy(_renderer.sharedMaterial);
            Destroy(_renderer);
            _renderer = null;
            Destroy(_mesh);
            _mesh = null;
        }
    }
}
