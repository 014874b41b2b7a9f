/*
 * Wraps a lyric line into two lines shown in perspective. The first line appears large and rotated
 * 38° about Y against the upper mask. A white copy rotated -38° shows the second line against the
 * lower mask. Setup runs 0.5 s after line start, drops a black panel and the upper mask in from
 * above, and fits the text into a span found by intersecting camera rays with the text's rotated
 * axis. Cleanup slides the upper mask sideways, drops the black panel and then destroys the
 * motion. Update grows the root scale a little every frame.
 */
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Spark
{
    class PerspectiveTwoLines : BaseMotion
    {
        LyricTextMesh _upperText;
        LyricTextMesh _lowerText;
        ShapeMesh _black;
        ShapeMesh _upperMask;

        public PerspectiveTwoLines() : base() {}

        public override void OnLineStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.5f, () => {
                Setup(el);
            });
        }

        private void Setup(LyricElement el)
        {
            float W = DefaultScreenWidth;
            float halfW = DefaultScreenWidth * 0.5f;
            float screenH = DefaultScreenHeight;
            float halfH = DefaultScreenHeight * 0.5f;

            // [ 背景 ] ------------------------------------------
            _black = NewShapeMesh("Black", MaterialLibrary.CreateColor(Color.black));
            _black.Filled = true;
            _black.Rectangle(-halfW, -halfH, W, screenH);
            _black.SharedMaterial.SetInt("_ZWrite", 0); // これがないと二倍に描画されてしまう
            // Starts one screen height up and ends at y = -halfH, so the black covers the lower
            // half of the frame (from -screenH to 0).
            _black.transform.localPosition = new Vector3(0f, screenH);

            LeanTween.moveLocalY(_black.gameObject, -halfH, 0.2f);

            _upperMask = NewShapeMesh("UpperMask", MaterialLibrary.CreateMask(-1));
            _upperMask.Filled = true;
            _upperMask.Rectangle(-halfW, 0f, W, halfH);
            // The rectangle spans y 0..halfH, so once it lands at y = 0 it covers the upper half
            // of the frame.
            _upperMask.transform.localPosition = new Vector3(0f, screenH * 1.5f);
            LeanTween.moveLocalY(_upperMask.gameObject, 0f, 0.2f);

            var mask = NewShapeMesh("LowerMask", MaterialLibrary.CreateMask(-1));
            mask.Filled = true;
            // Stays in place over the lower half. The smaller text is masked against it.
            mask.Rectangle(-halfW, -halfH, W, halfH);

            // This is 70% of the horizontal half-view in tangent terms. A 60° vertical FOV at
            // aspect 16/9 gives atan(0.577 × 1.778 × 0.7) ≈ 35.7°.
            var th = Mathf.Atan(Mathf.Tan(DefaultCamera.fieldOfView * 0.5f * Mathf.Deg2Rad) * DefaultCamera.aspect * 0.7f);
            var posCam = DefaultCamera.transform.position;
            var posPin = posCam + new Vector3(3000f * Mathf.Tan(th), 0f, 3000f);

            var posCam2 = Vector3.zero;
            // (cos -38°, 0, sin -38°) is where local +X points after the 38° Y rotation given to
            // the large text. The intersection therefore lies on the text's own axis.
            var posPin2 = posCam2 + new Vector3(Mathf.Cos(-38f * Mathf.Deg2Rad) * 3000f, 0f, Mathf.Sin(-38f * Mathf.Deg2Rad) * 3000f);
            var uLeft  = MathUtils.IntersectOnXZPlane(posCam, posPin, posCam2, posPin2);

            // The mirrored ray gives the second end point. The distance between the two points is
            // the span the text must fill.
            posPin = posCam + new Vector3(3000f * Mathf.Tan(-th), 0f, 3000f);
            var uRight = MathUtils.IntersectOnXZPlane(posCam, posPin, posCam2, posPin2);

            // [ 大きいテキストを生成する ] -------------------------------
            var textLarger = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopLeft, 0);
            SetParent(textLarger.gameObject, null);
            var lines = Layout.BreakToLines(textLarger, 2, lineHeight: H * 1.1f);
            // The text width is fitted to the span, with the scale capped at 3.8.
            var scale = Mathf.Min(3.8f, Vector3.Distance(uLeft, uRight) / textLarger.MeshBounds.size.x);
            textLarger.transform.localScale = Vector3.one * scale;
            // The clone is taken before Align and the per-element shift below, which are then
            // applied to textLarger only.
            var textSmaller = textLarger.Clone(cloneMaterial: true);

            // [ 大きなテキストを較正する ] -------------------------------
            Layout.Align(textLarger, lines, HorizontalAlign.Right);
            // Subtracting a negative offset raises the text. H = 80 and T = 18 give (77.6 + 18) ×
            // scale above uRight.
            textLarger.transform.position = uRight - new Vector3(0, -(H * 0.97f + T) * scale);
            textLarger.transform.localEulerAngles = new Vector3(0, 38, 0);
            textLarger.Mask = _upperMask.Mask;
            // The span in text-local units minus the current right edge. Adding this to each
            // element moves the bounds' right edge to the far end of the span.
            float outx = Vector3.Distance(uLeft, uRight) / scale - textLarger.MeshBounds.max.x;

            foreach (var cel in textLarger) {
                var pos = cel.transform.localPosition;
                pos.x += outx;
                cel.transform.localPosition = pos;
            }

            // 二行目の文字を隠す
            foreach (var i in lines[1]) {
                // Zero scale hides the second line's elements, so the upper copy shows only the
                // first line.
                textLarger[i].transform.localScale = Vector3.zero;
            }

            // [ 小さいテキストを較正する ] -------------------------------

            // x 座標を反転させる
            uLeft.x *= -1;
            uRight.x *= -1;

            textSmaller.transform.position = uLeft - new Vector3(0, -(H * 1.13f + T) * scale);
            textSmaller.transform.localEulerAngles = new Vector3(0, -38, 0);
            textSmaller.Mask = mask.Mask;

            foreach (var line in textSmaller) {
                line.Color = Color.white;
                foreach (var cel in line) {
                    cel.Color = Color.white;
                }
            }

            // 一行目の文字を隠す
            foreach (var i in lines[0]) {
                textSmaller[i].transform.localScale = Vector3.zero;
            }
        }

        public override void Cleanup(Spark.MotionInfo nextMotionInfo)
        {
            float nextPre = nextMotionInfo != null ? nextMotionInfo.Pre : 0f;
            // Next Pre 0.2 gives 0.35 s, and no next motion gives 0.55 s.
            float delay = Mathf.Max(0f, 0.5f - nextPre + 0.05f);

            LeanTween.delayedCall(gameObject, delay, () => {
                // The upper mask slides one screen width right while the black panel drops one
                // screen height. The motion is destroyed when the drop completes.
                LeanTween.moveLocalX(_upperMask.gameObject, 1080f * DefaultCamera.aspect, 0.15f);
                LeanTween.moveLocalY(_black.gameObject, -1080f, 0.15f).setOnComplete(() => {
                    Destroy(gameObject);
                });
            });

            base.Cleanup(nextMotionInfo);
        }

        // HACK: あらぬ方向を向くTextShifterのLayerMaskが表示されるのを回避するため，Update()でスケールを微妙に変更しています．
        void Update()
        {
            // Compounds by 0.03% per frame: about ×1.018 after 60 frames and ×1.197 after 600.
            var scale = this.transform.localScale;
            scale *= 1.0003f;
            this.transform.localScale = scale;
        }
    }




}
