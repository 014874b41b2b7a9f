using System.Collections;

using UnityEngine;

using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Sad
{
    /// <summary>
    /// One line's visuals: OnLineStart builds them under this object, Remove animates them out and
    /// destroys the object. The colours follow BackgroundFill: a filled motion is white on black,
    /// an unfilled one black on the white clear colour.
    /// </summary>
    abstract class Motion : MonoBehaviour
    {
        /// <summary>
        /// Stencil reference for Mask shapes; shared so that motions on screen together do not
        /// clash.
        /// </summary>
        protected static int _stencilID = 1;

        /// <summary>
        /// Distance from the camera to the z = 0 plane, set by the Sad layer.
        /// </summary>
        protected internal float _cameraZ;

        protected bool BackgroundFill { get; set; }

        protected Color BackgroundColor
        {
            get { return BackgroundFill ? Color.black : Color.white; }
        }

        protected Color ForegroundColor
        {
            get { return BackgroundFill ? Color.white : Color.black; }
        }

        protected Color EffectColor
        {
            get { return Color.gray; }
        }

        public abstract IEnumerator Remove(float duration);

        public virtual void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            if (BackgroundFill)
            {
                AddBackground(BackgroundColor).transform.Translate(0, 0, 30);
            }
        }

        public virtual void OnDestroy()
        {
            LeanTween.cancel(gameObject);
        }

        /// <summary>
        /// A top-left mesh under this object on its layer, in ForegroundColor. The vertex colour
        /// is the character colour times the word colour, so the words carry the colour and the
        /// characters white.
        /// </summary>
        protected LyricTextMesh CreateMesh(LyricElement line, SDFFontSubsetAtlas atlas, float size = 100, float tracking = 0)
        {
            var mesh = LyricTextMesh.Create(line, atlas, size, LyricTextMeshOrigin.TopLeft, tracking);
            mesh.transform.SetParent(transform, false);
            mesh.gameObject.layer = gameObject.layer;
            foreach (var word in mesh)
            {
                word.Color = ForegroundColor;
                foreach (var c in word)
                {
                    c.Color = Color.white;
                }
            }
            return mesh;
        }

        /// <summary>
        /// A filled rectangle the size of the screen.
        /// </summary>
        protected Shape AddBackground(Color c)
        {
            var shape = Shape.Create<Shape>(transform, c);
            shape.DrawRect(Screen.width, Screen.height, 0, true);
            return shape;
        }

        /// <summary>
        /// Circle wipe: count filled circles start one after another within the first half and
        /// all reach the screen diagonal when duration ends.
        /// </summary>
        protected void TransitionCircle(float duration, Vector3 localPos, Color color, int count)
        {
            float radius = Vector2.Distance(Vector2.zero, new Vector2(Screen.width, Screen.height));
            for (int i = 0; i < count; i++)
            {
                var circle = Shape.Create<Shape>(transform, color);
                circle.transform.localPosition = localPos;
                float delay = duration * 0.5f * i / count;
                LeanTween.value(circle.gameObject, 0, 1, duration - delay).setDelay(delay).setEase(Param.EaseBasic)
                    .setOnUpdate((float value) => circle.DrawCircle(radius * value, 0, true));
            }
        }

        public static LTDescr FadeIn(LyricTextMeshElement t, float delay, float duration)
        {
            return FadeIn(t, delay, duration, Param.EaseBasic);
        }

        /// <summary>
        /// Hides the element at once and shows it over duration once delay has passed.
        /// </summary>
        public static LTDescr FadeIn(LyricTextMeshElement t, float delay, float duration, LeanTweenType ease)
        {
            t.Alpha = 0;
            return LeanTween.value(t.gameObject, 0, 1, duration).setDelay(delay).setEase(ease)
                .setOnUpdate((float value) => t.Alpha = value);
        }

        public static LTDescr FadeOut(LyricTextMeshElement t, float delay, float duration)
        {
            return FadeOut(t, delay, duration, Param.EaseBasic);
        }

        /// <summary>
        /// Fades from the alpha the element has when the fade starts, so a fade-in set up just
        /// before is not undone.
        /// </summary>
        public static LTDescr FadeOut(LyricTextMeshElement t, float delay, float duration, LeanTweenType ease)
        {
            float from = 1;
            return LeanTween.value(t.gameObject, 0, 1, duration).setDelay(delay).setEase(ease)
                .setOnStart(() => from = t.Alpha)
                .setOnUpdate((float value) => t.Alpha = Mathf.Lerp(from, 0, value));
        }

        public static void FadeOutAll(GameObject root, float delay, float duration)
        {
            foreach (var mesh in root.GetComponentsInChildren<LyricTextMesh>())
            {
                FadeOut(mesh, delay, duration);
            }
        }

        /// <summary>
        /// True when the text holds kana or kanji.
        /// </summary>
        public static bool IsJapanese(string text)
        {
            foreach (var c in text)
            {
                if (SDFFontSubsetAtlas.IsKana(c) || SDFFontSubsetAtlas.IsKanji(c)) return true;
            }
            return false;
        }

        /// <summary>
        /// Scales each kana about its baseline (or its middle) and closes the gap it leaves on x,
        /// in its word and for the words after it.
        /// </summary>
        public static void ResizeKana(LyricTextMesh mesh, float scale, VerticalAlign align)
        {
            float ascender = mesh.FontAtlas.Ascender * mesh.Size;
            float shift = 0;
            foreach (var word in mesh)
            {
                word.transform.localPosition += new Vector3(-shift, 0, 0);
                float inner = 0;
                foreach (var c in word)
                {
                    c.transform.localPosition += new Vector3(-inner, 0, 0);
                    if (!SDFFontSubsetAtlas.IsKana(c.Element.Data[0])) continue;

                    var bounds = c.GlyphBounds;
                    float anchor = align == VerticalAlign.Middle ? bounds.center.y : bounds.max.y - ascender;
                    c.transform.localScale *= scale;
                    c.transform.localPosition += new Vector3(0, anchor * (1 - scale), 0);
                    inner += bounds.size.x * (1 - scale);
                }
                shift += inner;
            }
            mesh.UpdateBounds();
        }

        /// <summary>
        /// The scale that fits the visible text into w × h of the screen on its tighter axis.
        /// </summary>
        public static float GetAspect(LyricTextMeshElement mesh, float w = 1, float h = 1)
        {
            return Mathf.Min(Screen.width * w / mesh.VisibleWidth, Screen.height * h / mesh.VisibleHeight);
        }
    }
}
