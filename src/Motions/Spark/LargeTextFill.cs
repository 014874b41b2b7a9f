/*
 * Shows one lyric line as a large block of black text that drops in from above, then sweeps it
 * away with black bars moving right to left. OnLineStart builds the text 0.6 s after the line
 * starts. OnLineEnd starts the bars 0.5 s after the line ends, removes the text mid-sweep and
 * destroys the motion when the last bar finishes.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Spark
{
    internal class LargeTextFill : BaseMotion
    {
        private LyricTextMesh _blackText;

        public override void OnLineStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.6f, () =>
            {
                _blackText = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopLeft);

                SetParent(_blackText.gameObject, null);
                var h2 = H * 1.05f;
                Layout.PackIntoRect(_blackText, 1.6f, HorizontalAlign.Left, h2);

                var padding = DefaultScreenHeight * 0.07f;
                // Largest uniform scale that fits the text within a 0.07 H margin on every side.
                // For example, on a 1920×1080 screen a 1000×500 block gets min(1768.8/1000,
                // 928.8/500) = 1.769, limited by width.
                var s = Mathf.Min(
                    (DefaultScreenWidth - padding * 2f) / _blackText.MeshBounds.size.x,
                    (DefaultScreenHeight - padding * 2f) / _blackText.MeshBounds.size.y
                );
                _blackText.transform.localScale = Vector3.one * s;

                // Shifts every element by the bounds center so the block is centered on its own
                // origin and lands mid-screen after the drop.
                foreach (var e in _blackText)
                {
                    e.transform.localPosition -= _blackText.MeshBounds.center;
                }

                _blackText.transform.localPosition = new Vector3(0f, DefaultScreenHeight);

                LeanTween.moveLocalY(_blackText.gameObject, 0f, 0.15f);
            });
        }

        public override void OnLineEnd(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.5f, () =>
            {
                var shape1 = NewShapeMesh("ShapeMesh");
                shape1.Color = Color.black;
                shape1.Filled = true;
                // Both bars start with their left edge on the right screen edge and travel to -0.6
                // W while shrinking to zero width, the second 0.13 s behind the first; the third
                // block, W by W, crosses from +W to -W.
                shape1.Rectangle(0f, -DefaultScreenHeight * 0.5f, DefaultScreenWidth * 0.3f, DefaultScreenWidth);

                shape1.transform.localPosition = new Vector3(DefaultScreenWidth * 0.5f, 0f);
                LeanTween
                    .moveLocalX(shape1.gameObject, -DefaultScreenWidth * 0.6f, 0.25f)
                    .setEase(LeanTweenType.easeOutSine);
                LeanTween.scaleX(shape1.gameObject, 0f, 0.25f);

                var shape2 = NewShapeMesh("ShapeMesh");
                shape2.Color = Color.black;
                shape2.Filled = true;
                shape2.Rectangle(0f, -DefaultScreenHeight * 0.5f, DefaultScreenWidth * 0.5f, DefaultScreenWidth);

                shape2.transform.localPosition = new Vector3(DefaultScreenWidth * 0.5f, 0f);
                LeanTween
                    .moveLocalX(shape2.gameObject, -DefaultScreenWidth * 0.6f, 0.25f)
                    .setDelay(0.13f)
                    .setEase(LeanTweenType.easeOutSine);
                LeanTween.scaleX(shape2.gameObject, 0f, 0.25f).setDelay(0.13f);

                var shape3 = NewShapeMesh("ShapeMesh");
                shape3.Color = Color.black;
                shape3.Filled = true;
                shape3.Rectangle(-DefaultScreenWidth * 0.5f, -DefaultScreenHeight * 0.5f, DefaultScreenWidth, DefaultScreenWidth);

                shape3.transform.localPosition = new Vector3(DefaultScreenWidth, 0f);
                LeanTween.moveLocalX(shape3.gameObject, -DefaultScreenWidth, 0.4f).setDelay(0.22f).setOnComplete(() =>
                {
                    Destroy(gameObject);
                });

                // The text goes at 0.42 s, 0.2 s into the third block's 0.4 s crossing.
                LeanTween.delayedCall(gameObject, 0.42f, () =>
                {
                    Destroy(_blackText.gameObject);
                });
            });
        }

        void Update()
        {
            // Grows by 0.01% per frame, so the rate follows the frame rate: about 0.6% per second
            // at 60 frames per second.
            var s = transform.localScale;
            s *= 1.0001f;
            transform.localScale = s;
        }
    }
}
