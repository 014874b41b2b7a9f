/*
 * Abstract base for the motion pieces driven by the `Depressed` motion. `Init` stores the parent
 * and the previous direction, and `OnLineStart` builds the line's text mesh under the parent.
 * Subclasses then react to word, character and beat events, using the shared helpers for shapes,
 * fades, sway-in and alignment. Every material and shape mesh made through `MakeShape` is
 * recorded, so `Dispose` can destroy them along with the references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;
using Layout = LyricSpeaker.Text.Layout;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Util;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Depressed
{
    abstract class SubMotion : IDisposable
    {
        /// <summary>
        /// Supplies the render layer (`ID`), the transform that text meshes are parented to, and
        /// the `CharacterAnimation` flag. `CreateMesh` and `AlignXHeightMiddle` use it without a
        /// null check, so `Init` must run first.
        /// </summary>
        protected Depressed _parent;
        protected LyricTextMesh _mesh;
        /// <summary>
        /// Direction handed over by the previous motion. `SwayIn` moves and rotates objects against
        /// it before easing them back.
        /// </summary>
        protected Vector2 _prevDirection;
        /// <summary>
        /// Every `Material` created by `MakeShape`, kept so `Dispose` can destroy them.
        /// </summary>
        protected List<Material> _materials = new List<Material>();
        protected List<ShapeMeshBuilder> _shapes = new List<ShapeMeshBuilder>();

        protected SubMotion() {}

        public virtual void Init(Depressed parent, Vector2 prevDirection)
        {
            _parent = parent;
            _prevDirection = prevDirection;
        }

        /// <summary>
        /// Subclasses can override this to use the outgoing direction. The base ignores it and does
        /// plain cleanup.
        /// </summary>
        public virtual void Dispose(Vector2 direction)
        {
            Dispose();
        }

        public virtual void Dispose()
        {
            _parent = null;
            _mesh = null;
            // Materials and shape meshes are engine objects that garbage collection does not free,
            // so each one is destroyed explicitly.
            foreach (var material in _materials) UnityEngine.Object.Destroy(material);
            _materials = null;
            foreach (var mesh in _shapes) UnityEngine.Object.Destroy(mesh.Mesh);
            _shapes = null;
        }

        public virtual void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // Replaces `_mesh` with a fresh mesh for each line, so `WordMesh` and `CharMesh` only
            // resolve elements of the current line.
            _mesh = CreateMesh(line, atlas);
        }

        public virtual void OnWordStart(LyricElement word) {}
        public virtual void OnCharacterStart(LyricElement character) {}
        public virtual void OnBeat(BeatInfo beat) {}

        protected LyricTextMeshElement WordMesh(LyricElement word)
        {
            return _mesh[word.Index];
        }

        protected LyricTextMeshElement CharMesh(LyricElement character)
        {
            // Finds the character through its parent word's index, then the character's own index
            // within that word.
            return WordMesh(character.Parent)[character.Index];
        }

        /// <summary>
        /// `default(Color)` is (0,0,0,0), fully transparent, unless a colour is passed. Any
        /// `shaderType` other than `Invert` selects the colour shader.
        /// </summary>
        protected ShapeMeshBuilder MakeShape(GameObject go, Color color = default(Color), ShaderType shaderType = ShaderType.Color)
        {
            // Puts the shape on the parent's render layer when a parent is set. Otherwise the
            // GameObject keeps its own layer.
            if (_parent != null) go.layer = _parent.ID;
            var shader = shaderType == ShaderType.Invert ? "Lyric Speaker/Invert Simple" : "Lyric Speaker/Color";
            var material = new Material(Shader.Find(shader));
            material.SetColor("_Color", color);
            var rend = go.AddComponent<MeshRenderer>();
            rend.shadowCastingMode = ShadowCastingMode.Off;
            rend.receiveShadows = false;
            rend.sharedMaterial = material;
            rend.lightProbeUsage = LightProbeUsage.Off;
            rend.reflectionProbeUsage = ReflectionProbeUsage.Off;
            var builder = new ShapeMeshBuilder();
            go.AddComponent<MeshFilter>().sharedMesh = builder.Mesh;
            // Registering the material and builder here is what lets `Dispose` destroy them later.
            _materials.Add(material);
            _shapes.Add(builder);
            return builder;
        }

        /// <summary>
        /// Takes the lower-left of the group's first word and the upper-right of its last word,
        /// converts both through world space into the mesh's local space, and builds a box from
        /// them. `group[line]` must be non-empty because `First()` and `Last()` are used.
        /// </summary>
        protected static Bounds GetLineBounds(LyricTextMesh mesh, int[][] group, int line, float padding = 0.1f)
        {
            var g = group[line];
            var m1 = mesh[g.First()];
            var m2 = mesh[g.Last()];
            var p1 = m1.transform.TransformPoint(m1.VisibleGlyphBounds.min);
            var p2 = m2.transform.TransformPoint(m2.VisibleGlyphBounds.max);
            Bounds bounds = new Bounds();
            bounds.SetMinMax(mesh.transform.InverseTransformPoint(p1), mesh.transform.InverseTransformPoint(p2));
            if (padding > 0)
            {
                // Extents are multiplied by the mesh's local scale times (1 + padding). With the
                // default 0.1 and a scale of 1, a box with extents (200, 50) becomes (220, 55)
                // around the same center.
                var scale = mesh.transform.localScale * (1 + padding);
                bounds.extents = Vector3.Scale(bounds.extents, scale);
            }
            return bounds;
        }

        protected void SwayIn(GameObject go, float duration)
        {
            // Caps the settle time at 3.5 seconds, whatever duration is passed.
            duration = Mathf.Min(3.5f, duration);
            var trans = go.transform;
            var p = trans.localPosition;
            var r = trans.localEulerAngles;
            // Offsets the object opposite the previous direction: (1,0) starts it 100 units to the
            // left. The rotation below swaps the axes, so the same direction gives −8° around y.
            trans.localPosition += new Vector3(-_prevDirection.x, -_prevDirection.y, 0) * 100;
            trans.localEulerAngles += new Vector3(-_prevDirection.y, -_prevDirection.x, 0) * 8;
            // Tweens back to the captured original position and rotation with an elastic ease, so
            // the object overshoots and wobbles into place.
            LeanTween.moveLocal(go, p, duration).setEase(LeanTweenType.easeOutElastic).setOvershoot(0.5f);
            LeanTween.rotateLocal(go, r, duration).setEase(LeanTweenType.easeOutElastic).setOvershoot(0.5f);
        }

        protected void AlignXHeightMiddle(LyricTextMesh mesh)
        {
            // Centers the text horizontally on its visible glyphs.
            var offsetX = -mesh.VisibleGlyphBounds.center.x;
            float offsetY;

            if (_parent.CharacterAnimation)
            {
                // With character animation on, the visible glyph box is centered vertically.
                // Otherwise a font-metric offset scaled by `Size` is used, which does not depend
                // on which glyphs appear.
                offsetY = -mesh.VisibleGlyphBounds.center.y;
            }
            else
            {
                offsetY = (mesh.FontAtlas.Ascender + mesh.FontAtlas.Descender) * mesh.Size;
            }

            foreach (var m in mesh)
            {
                var position = m.transform.localPosition;
                position.x += offsetX;
                position.y += offsetY;
                m.transform.localPosition = position;
            }
        }

        protected LyricTextMesh CreateMesh(LyricElement element, SDFFontSubsetAtlas atlas)
        {
            var mesh = LyricTextMesh.Create(element, atlas, 100, LyricTextMeshOrigin.TopLeft);
            mesh.gameObject.layer = _parent.ID;
            mesh.transform.SetParent(_parent.transform);
            return mesh;
        }

        protected bool CharacterAnimation { get { return _parent.CharacterAnimation; } }

        protected LTDescr FadeIn(LyricTextMeshElement mesh, float duration, float delay, LeanTweenType ease)
        {
            // Alpha is zeroed right away, so the element stays hidden during `delay` before the
            // fade begins.
            mesh.Alpha = 0;
            var tween = LeanTween.value(mesh.gameObject, 0, 1, duration)
                .setEase(ease)
                .setDelay(delay)
                .setOnUpdate((float value) => { mesh.Alpha = value; });
            return tween;
        }

        protected LTDescr FadeOut(LyricTextMeshElement mesh, float duration, float delay, LeanTweenType ease)
        {
            // Starts from the element's current alpha, so a partly faded element continues from
            // where it is.
            var tween = LeanTween.value(mesh.gameObject, mesh.Alpha, 0, duration)
                .setEase(ease)
                .setDelay(delay)
                .setOnUpdate((float value) => { mesh.Alpha = value; });
            return tween;
        }

        protected LTDescr FadeOutAll(IList<LyricTextMeshElement> meshes, float duration, float delay, LeanTweenType ease)
        {
            // The single tween is attached to the first element's GameObject, so `meshes` must be
            // non-empty. Each frame, an element's alpha is only lowered: one already at 0.4 keeps
            // 0.4 until the tween value drops below it.
            var tween = LeanTween.value(meshes.First().gameObject, 1, 0, duration)
                .setEase(ease)
                .setDelay(delay)
                .setOnUpdate((float value) => { foreach (var mesh in meshes) if (value < mesh.Alpha) mesh.Alpha = value; });
            return tween;
        }

        protected float GetAspect(LyricTextMeshElement mesh)
        {
            // Returns the largest scale that still fits the element on screen. On a 1920×1080
            // screen with a visible size of 960×270, this gives min(2, 4) = 2.
            return Mathf.Min(Screen.width / mesh.VisibleWidth, Screen.height / mesh.VisibleHeight);
        }

        protected enum ShaderType
        {
            Color, Invert
        }
    }
}
