/*
 * Shows one lyric line as two masked copies that meet at a horizontal centre line from opposite
 * sides, adds square ripples around the text on each word, and exits with rotating triangle wipes.
 * Setup builds both copies and their half-screen masks after a 0.5 s delay and records the text's
 * final world bounds. OnWordStart uses those bounds to place ripples outside the text. Cleanup
 * first grows a black triangle over the screen, destroys the text, then cuts a growing triangular
 * hole into a full-screen black shape. Update slowly scales the whole motion up.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Motions.Spark
{
    class TwoLinesMaskOutFromCenter : BaseMotion
    {
        GameObject _textGroup;
        /// <summary>
        /// World-space bounds of the text at its final resting position, used to keep ripples off
        /// the words.
        /// </summary>
        Bounds _textBounds;

        public override void OnLineStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.5f, () =>
            {
                Setup(el);
            });
        }

        void Setup(LyricElement el)
        {
            _textGroup = NewGameObject("Text");

            var text0 = LyricTextMesh.Create(el, Font, 100f, LyricTextMeshOrigin.TopLeft);
            SetParent(text0.gameObject, _textGroup.transform);

            float maxHeight = H * 1.7f;
            // When BreakToLines returns null, all word indices form a single line.
            int[][] lines = Layout.BreakToLines(text0, 2, maxHeight) ?? new[] { Enumerable.Select(text0, (w, n) => n).ToArray() };
            Layout.Align(text0, lines, HorizontalAlign.Center);

            // Fits the text to 80% of screen width and 65% of screen height.
            float scale0 = Mathf.Min(DefaultScreenWidth * 0.8f / text0.MeshBounds.size.x, DefaultScreenHeight * 0.65f / text0.MeshBounds.size.y);
            text0.transform.localScale = Vector3.one * scale0;

            float y = (H * 1.35f + T) * scale0;
            // text0 starts one maxHeight below its target and rises to y. Its clone below starts
            // one maxHeight above and descends.
            text0.transform.localPosition = new Vector3(-text0.MeshBounds.center.x * scale0, y - maxHeight * scale0);
            LeanTween.moveLocalY(text0.gameObject, y, 0.1f).setDelay(0.1f);

            Vector3 p0 = text0.transform.TransformPoint(text0.MeshBounds.min);
            // The bounds are taken while text0 is still lowered, so maxHeight*scale0 is added back
            // to match the final position.
            p0.y += maxHeight * scale0;
            Vector3 p1 = text0.transform.TransformPoint(text0.MeshBounds.max);
            p1.y += maxHeight * scale0;
            _textBounds = default;
            _textBounds.SetMinMax(p0, p1);

            var text1 = text0.Clone(true);
            text1.Mask = MaterialLibrary.GetNextMaskId();
            text1.transform.localPosition = new Vector3(-text1.MeshBounds.center.x * scale0, y + maxHeight * scale0);
            LeanTween.moveLocalY(text1.gameObject, y, 0.1f).setDelay(0.1f);

            // Each copy gets its own mask id, and each id is paired with one half-screen rectangle
            // below: text0 with the upper half, text1 with the lower half.
            text0.Mask = MaterialLibrary.GetNextMaskId();

            float offset0 = DefaultScreenWidth * 0.5f;
            float offset1 = DefaultScreenHeight * 0.5f;

            var shapeMesh0 = NewShapeMesh("UpperMask", MaterialLibrary.CreateMask(text0.Mask));
            SetParent(shapeMesh0.gameObject, _textGroup.transform);
            shapeMesh0.Filled = true;
            shapeMesh0.Rectangle(-offset0, 0f, offset0 * 2f, offset1);

            var shapeMesh1 = NewShapeMesh("LowerMask", MaterialLibrary.CreateMask(text1.Mask));
            SetParent(shapeMesh1.gameObject, _textGroup.transform);
            shapeMesh1.Filled = true;
            shapeMesh1.Rectangle(-offset0, -offset1, offset0 * 2f, offset1);

            var shapeMesh2 = NewShapeMesh("CenterLine");
            shapeMesh2.Filled = false;
            shapeMesh2.Color = Color.black;
            shapeMesh2.LineWidth = 14f;
            shapeMesh2.MoveTo(-offset0 * 0.95f, 0f);
            shapeMesh2.LineTo(offset0 * 0.95f, 0f);
            // The line grows from zero width in 0.1 s, waits 0.15 s, collapses vertically in 0.15
            // s, and then is destroyed.
            shapeMesh2.transform.localScale = new Vector3(0f, 1f, 1f);
            LeanTween.scaleX(shapeMesh2.gameObject, 1f, 0.1f).setOnComplete(() =>
            {
                LeanTween.scaleY(shapeMesh2.gameObject, 0f, 0.15f).setDelay(0.15f).setOnComplete(() => Destroy(shapeMesh2.gameObject));
            });
        }

        public override void OnWordStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.5f, () =>
            {
                Vector3 position = default(Vector3);
                Bounds bounds = _textBounds;
                // Bounds.Expand adds 200 to the size, so the sampling area extends 100 units past
                // the text on each side.
                bounds.Expand(200f);
                // Makes up to 20 tries for a point outside the text. If every try lands inside,
                // the last sample is used.
                for (int i = 0; i < 20; i++)
                {
                    position.x = Random.Range(bounds.min.x, bounds.max.x);
                    position.y = Random.Range(bounds.min.y, bounds.max.y);
                    if (!_textBounds.Contains(position))
                    {
                        break;
                    }
                }

                var ripple = NewShapeMesh("RectRipple", MaterialLibrary.CreateInvert());
                ripple.Filled = false;
                ripple.LineWidth = 30f;
                ripple.Rectangle(-100f, -100f, 200f, 200f);
                ripple.transform.localScale = Vector3.zero;
                ripple.transform.localPosition = new Vector3(position.x, position.y, -1f);
                // The square pops to a random scale in 0.15 s, then its outline thins from 30 to
                // 0, being redrawn each update, and setDestroyOnComplete removes the ripple.
                LeanTween.scale(ripple.gameObject, Vector3.one * Random.Range(0.8f, 1.5f), 0.15f).setEase(LeanTweenType.easeOutSine).setOnComplete(() =>
                {
                    LeanTween.value(ripple.gameObject, 30f, 0f, 0.15f).setOnUpdate(v =>
                    {
                        ripple.Clear();
                        ripple.LineWidth = v;
                        ripple.Rectangle(-100f, -100f, 200f, 200f);
                    }).setDestroyOnComplete(true);
                });
            });
        }

        public override void Cleanup(Spark.MotionInfo nextMotionInfo)
        {
            float overlap = nextMotionInfo?.Pre ?? 0f;
            float delay = Mathf.Max(0f, 0.45f - overlap);

            // Created now, but its tween waits for the computed delay, for example 0.45 − 0.15 =
            // 0.30 s for Pre 0.15.
            var shapeMesh0 = NewShapeMesh("TriangleMask", null);
            shapeMesh0.Color = Color.black;
            shapeMesh0.Filled = true;
            // Even-odd filling makes the triangle drawn inside the full-screen rectangle in the
            // second phase a hole instead of more black.
            shapeMesh0.Winding = LibTessDotNet.WindingRule.EvenOdd;
            float angle = Random.Range(-Mathf.PI, Mathf.PI);
            LeanTween.value(shapeMesh0.gameObject, 0f, 1f, 0.25f).setDelay(delay).setOnUpdate(t =>
            {
                shapeMesh0.Clear();
                const float RED = 1.5079645f;
                float d = t * DefaultScreenWidth * 1.5f;
                float a;
                // The three vertices sit at distance d in directions spread around angle.
                // Subtracting t turns the triangle by one radian over the tween while d grows to
                // 1.5 screen widths.
                a = Mathf.PI + angle - t;
                shapeMesh0.MoveTo(Mathf.Cos(a) * d, Mathf.Sin(a) * d);
                a = -RED * 0.5f + angle - t;
                shapeMesh0.LineTo(Mathf.Cos(a) * d, Mathf.Sin(a) * d);
                a = RED * 0.5f + angle - t;
                shapeMesh0.LineTo(Mathf.Cos(a) * d, Mathf.Sin(a) * d);
            }).setOnComplete(() =>
            {
                // The first triangle now covers the text, so the group can be removed.
                Destroy(_textGroup);

                // Reassigns the captured angle so the opening hole turns from a new random
                // direction.
                angle = Random.Range(-Mathf.PI, Mathf.PI);
                LeanTween.value(shapeMesh0.gameObject, 0f, 1f, 0.25f).setOnUpdate(t =>
                {
                    shapeMesh0.Clear();
                    shapeMesh0.Rectangle(-DefaultScreenWidth * 0.5f, -DefaultScreenHeight * 0.5f, DefaultScreenWidth, DefaultScreenHeight);
                    const float RED = 1.5079645f;
                    float d = t * DefaultScreenWidth * 1.5f;
                    float a;
                    a = Mathf.PI + angle - t;
                    shapeMesh0.MoveTo(Mathf.Cos(a) * d, Mathf.Sin(a) * d);
                    a = -RED * 0.5f + angle - t;
                    shapeMesh0.LineTo(Mathf.Cos(a) * d, Mathf.Sin(a) * d);
                    a = RED * 0.5f + angle - t;
                    shapeMesh0.LineTo(Mathf.Cos(a) * d, Mathf.Sin(a) * d);
                }).setOnComplete(() => Destroy(gameObject));
            });
        }

        void Update()
        {
            Vector3 localScale = transform.localScale;
            // Scales the motion by 0.02% per frame; 60 frames give about 1.012.
            localScale *= 1.0002f;
            transform.localScale = localScale;
        }
    }
}
