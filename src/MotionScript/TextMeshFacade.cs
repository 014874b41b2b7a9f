/*
 * Exposes a lyric text mesh element to MoonSharp scripts with lower-case members for its bounds,
 * sizes, alpha, stencil mask and layout. The _mesh field must be assigned before use, and the
 * indexer assigns it on the child facades it returns. Layout calls act only when the element is a
 * LyricTextMesh; otherwise they do nothing or return null.
 */
using System;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using MoonSharp.Interpreter;
using UnityEngine;

namespace LyricSpeaker.MotionScript {
    [MoonSharpUserData]
    public class TextMeshFacade : TransformFacade {
        public LyricTextMeshElement _mesh;

        public TextMeshFacade() {
            // do nothing
        }

        /** native interfaces */

        public LyricElement element {
            get { return _mesh.Element; }
        }

        public Bounds bounds {
            get { return _mesh.GlyphBounds; }
        }

        public Bounds visible_bounds {
            get { return _mesh.VisibleGlyphBounds; }
        }

        public Bounds mesh_bounds {
            get { return _mesh.MeshBounds; }
        }

        public float width {
            get { return _mesh.Width; }
        }

        public float height {
            get { return _mesh.Height; }
        }

        public float visible_width {
            get { return _mesh.VisibleWidth; }
        }

        public float visible_height {
            get { return _mesh.VisibleHeight; }
        }

        public float alpha {
            get { return _mesh.Alpha; }
            set { _mesh.Alpha = value; }
        }

        /// <summary>
        /// Reads sharedMaterial, so changes such as Mask affect every renderer that shares this
        /// material.
        /// </summary>
        public Material Material {
            get { return _mesh.GetComponent<MeshRenderer>().sharedMaterial; }
        }

        /// <summary>
        /// As with shapes, a read failure counts as 0. Setting 0 turns masking off with Always, and
        /// any other value draws only where the stencil buffer equals it.
        /// </summary>
        public int Mask {
            get {
                float mask;
                try {
                    mask = Material.GetFloat("_Stencil");
                } catch (Exception) {
                    mask = 0;
                }
                return (int) mask;
            }
            set {
                Material.SetFloat("_Stencil", value);
                Material.SetFloat("_StencilComp", value == 0 ? (int) UnityEngine.Rendering.CompareFunction.Always : (int) UnityEngine.Rendering.CompareFunction.Equal);
            }
        }

        /// <summary>
        /// Returns 0 when _mesh is unset, so the indexer then returns null instead of throwing.
        /// </summary>
        public int child_count {
            get { return _mesh == null ? 0 : _mesh.transform.childCount; }
        }

        /// <summary>
        /// Any index outside 0 to child_count-1 returns null; for example, i = 2 with two children
        /// returns null. Otherwise the facade already on the child is reused or a new one is added,
        /// and its _mesh is re-pointed on every access.
        /// </summary>
        public TextMeshFacade this[int i] {
            get {
                if (i < 0 || child_count <= i) {
                    return null;
                }

                var childLine = _mesh.transform.GetChild(i);
                var childLineFacade = childLine.GetOrAddComponent<TextMeshFacade>();
                childLineFacade._mesh = childLine.GetComponent<LyricTextMeshElement>();
                return childLineFacade;
            }
        }

        public void align(HorizontalAlign horizontal, VerticalAlign vertical) {
            if (_mesh is LyricTextMesh) {
                Layout.Align((LyricTextMesh) _mesh, horizontal, vertical);
            }
        }

        /// <summary>
        /// A NaN lineHeight is passed through to Layout unchanged. The result is null when the
        /// element is not a LyricTextMesh.
        /// </summary>
        public int[][] break_to_lines(int numLines, float lineHeight = float.NaN) {
            return _mesh is LyricTextMesh
                ? Layout.BreakToLines((LyricTextMesh) _mesh, numLines, lineHeight)
                : null;
        }

        public int[][] pack_in_rect(float targetAspectRatio, HorizontalAlign horizontalAlign = HorizontalAlign.Left,
            float lineHeight = float.NaN) {
            return _mesh is LyricTextMesh
                ? Layout.PackIntoRect((LyricTextMesh) _mesh, targetAspectRatio, horizontalAlign, lineHeight)
                : null;
        }

        public void update_bounds() {
            if (_mesh as LyricTextMesh != null) {
                ((LyricTextMesh) _mesh).UpdateBounds();
            }
        }

        /// <summary>
        /// Tweens from the current alpha to the target and writes each step back through Alpha. The
        /// tween belongs to the mesh's GameObject, so LeanTween.cancel on that object stops it.
        /// </summary>
        public LTDescr tween_alpha(float to, float duration) {
            return LeanTween.value(_mesh.gameObject, _mesh.Alpha, to, duration).setOnUpdate(v => _mesh.Alpha = v);
        }
    }
}
