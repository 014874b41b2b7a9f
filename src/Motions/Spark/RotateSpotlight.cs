/*
 * Shows a lyric line as a centred, scaled text block over a black background, swept by three white
 * wedge spotlights. The spotlights spin about a full turn while opening, then settle aimed at
 * their targets. All of this is built at once in OnLineStart. Cleanup slides a white panel across
 * the frame and destroys the motion when it arrives. Update grows only the text's scale each
 * frame, once the text exists.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Spark
{
    class RotateSpotlight : BaseMotion
    {
        LyricTextMesh _text;

        public RotateSpotlight() : base() {}

        public override void OnLineStart(LyricElement el)
        {
            _text = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopLeft, 0);
            SetParent(_text.gameObject, null);

            // [ 文字サイズを調整する ] -------------------------------------------
            float height = H * 1.2f;
            // Line height is 1.2 times H.
            Layout.PackIntoRect(_text, 4, HorizontalAlign.Left, lineHeight: height);

            // 行の中央が原点になるように，列の中央が原点になるように調整する
            foreach (var line in _text) {
                var pos = line.transform.localPosition;
                // Subtracting the bounds centre from each line puts the middle of the block on the
                // text origin.
                pos -= _text.MeshBounds.center;
                line.transform.localPosition = pos;
            }

            // 文字の大きさを調整する
            float scale = Mathf.Min(DefaultScreenWidth / _text.MeshBounds.size.x, DefaultScreenHeight / _text.MeshBounds.size.y) * 0.5f;
            _text.transform.localScale = Vector3.one * scale;

            // The X random term is multiplied by 0, and the Y range is -0.05..-0.05. On 1920 ×
            // 1080 this places the text at (-326.4, -162).
            _text.transform.localPosition = new Vector3(
              (-0.17f + UnityEngine.Random.Range(0f, 0.15f) * 0) * DefaultScreenWidth,
              (-0.10f + UnityEngine.Random.Range(-0.05f, -0.05f)) * DefaultScreenHeight
            );

            // [ 背景や照明を新規に生成する ] ---------------------------------------

            // 背景
            var black = NewShapeMesh("Black", null);
            black.Color = Color.black;
            black.Filled = true;
            black.Rectangle(-0.5f, -0.5f, 1f, 1f);
            // A unit square scaled to 105% of the screen and placed at z = 1, behind the text.
            black.transform.localScale = new Vector3(DefaultScreenWidth, DefaultScreenHeight, 1f) * 1.05f;
            black.transform.localPosition = new Vector3(0f, 0f, 1f);

            // 照明
            var angles = new float[]{ 30f, -30f, 145f };
            // The first spotlight aims at the text. The integer Range calls give the other two a
            // target x from -100 to 99 and y of 100, plus an extra 120° start offset.
            NewSpotlight(angles[0], _text.transform.localPosition);
            NewSpotlight(angles[1], new Vector3(UnityEngine.Random.Range(-100, 100), UnityEngine.Random.Range(100, 100)), 120f);
            NewSpotlight(angles[2], new Vector3(UnityEngine.Random.Range(-100, 100), UnityEngine.Random.Range(100, 100)), 120f);
        }

        private void NewSpotlight(float angle, Vector3 target, float startOffset = 0f)
        {
            // Each spotlight gets ±5° of random jitter on its starting angle.
            startOffset += UnityEngine.Random.Range(-5f, 5f);

            var spot = NewShapeMesh("Spotlight", null);
            spot.Color = Color.white;
            spot.Filled = true;
            spot.MoveTo(0f, 0f);

            // The wedge is 1.5 screen diagonals long (≈3304 on 1920 × 1080). With its tip at the
            // origin it opens about atan(0.27) ≈ 15° to each side.
            var wh = Mathf.Sqrt(DefaultScreenWidth*DefaultScreenWidth + DefaultScreenHeight*DefaultScreenHeight) * 1.5f;
            spot.LineTo(wh, wh * 0.27f);
            spot.LineTo(wh, -wh * 0.27f);
            spot.Close();

            // A Y scale of 0 collapses the wedge; the scaleY tween opens it over 0.6 s.
            spot.transform.localScale = new Vector3(1f, 0f, 1f);
            // The tip sits at the given angle on a circle whose radius is 40–60% of the screen
            // width.
            var posWh = DefaultScreenWidth * (UnityEngine.Random.Range(0.4f, 0.6f));
            spot.transform.localPosition = new Vector3(
                Mathf.Cos(angle * Mathf.Deg2Rad) * posWh,
                Mathf.Sin(angle * Mathf.Deg2Rad) * posWh, 0f);

            var diff = target - spot.transform.localPosition;
            // The rotation that points the wedge's +X axis at the target.
            float angleToTarget = Mathf.Rad2Deg * Mathf.Atan2(diff.y, diff.x);
            spot.transform.localEulerAngles = new Vector3(0f, 0f, angleToTarget);

            // 回転させる
            LeanTween.value (spot.gameObject, startOffset, -360f, 0.7f).setEase(LeanTweenType.easeInOutSine).setOnUpdate((v) =>
            {
                spot.transform.localEulerAngles = new Vector3(0f, 0f, angleToTarget + v);
            });

            LeanTween.scaleY(spot.gameObject, 1f, 0.6f).setEase(LeanTweenType.easeInSine);
        }

        public override void Cleanup(Spark.MotionInfo nextMotionInfo)
        {
            float nextPre = nextMotionInfo != null ? nextMotionInfo.Pre : 0f;
            // Next Pre 0.2 gives 0.35 s, and no next motion gives 0.55 s.
            float delay = Mathf.Max(0f, 0.5f - nextPre + 0.05f);

            LeanTween.delayedCall(gameObject, delay, () => {
                var white = NewShapeMesh("White", null);
                white.Color = Color.white;
                white.Filled = true;
                white.Rectangle(-0.5f, -0.5f, 1f, 1f);
                white.transform.localScale = new Vector3(DefaultScreenWidth, DefaultScreenHeight, 1f);
                // Starts one screen width to the right at z = -1, in front of the text and black.
                // It covers the frame after 0.15 s, when the motion is destroyed.
                white.transform.localPosition = new Vector3(DefaultScreenWidth, 0, -1f);

                LeanTween.moveLocalX(white.gameObject, 0f, 0.15f).setOnComplete(() => {
                    Destroy(gameObject);
                });
            });

            base.Cleanup(nextMotionInfo);
        }

        // HACK: あらぬ方向を向くTextShifterのLayerMaskが表示されるのを回避するため，Update()でスケールを微妙に変更しています．
        void Update()
        {
            // _text is null until the first OnLineStart.
            if (this._text == null)
            {
                return;
            }

            var scale = this._text.transform.localScale;
            scale *= 1.0003f;
            this._text.transform.localScale = scale;
        }
    }
}
