/*
 * Shows a lyric line with the InvertedText shader inside a screen-sized mask that slides up from
 * below, framed by a diamond outline whose outer edge then bursts outward. The mask is created
 * immediately in OnLineStart because Setup, run 0.6 s later, binds the frame's material to it.
 * Words start one screen to the right, and OnWordStart slides each one in. Cleanup slides the mask
 * off to the right and destroys the motion.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Spark
{
    internal class OpeningInvertedDia : BaseMotion
    {
        private LyricTextMesh _text;
        private ShapeMesh _mask;

        public override void OnLineStart(LyricElement el)
        {
            _mask = NewShapeMesh("LineMask", MaterialLibrary.CreateMask());
            LeanTween.delayedCall(gameObject, 0.6f, () =>
            {
                Setup(el);
            });
        }

        private void Setup(LyricElement el)
        {
            _text = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopLeft);
            _text.SharedMaterial = Font.CreateMaterial(Shader.Find("Lyric Speaker/Spark/InvertedText"));

            SetParent(_text.gameObject, null);
            var lineHeight = H * 1.05f;
            Layout.PackIntoRect(_text, 1.6f, HorizontalAlign.Left, lineHeight);

            var padding = DefaultScreenHeight * 0.04f;
            // Fits the text within a 0.04 H margin left and right and twice that above and below.
            var s = Mathf.Min(
                (DefaultScreenWidth - padding * 2f) / _text.MeshBounds.size.x,
                (DefaultScreenHeight - padding * 4f) / _text.MeshBounds.size.y
            );
            _text.transform.localScale = Vector3.one * s;

            // Centers the text on its origin and pushes every element one screen width right, in
            // unscaled units; OnWordStart moves each back by the same amount.
            var dif = -_text.MeshBounds.center;
            dif.x += DefaultScreenWidth / s;
            foreach (var e in _text)
            {
                e.transform.localPosition += dif;
            }

            // The block drifts in from the right over the line's duration plus one second,
            // starting 20 per unit of duration and capped at 100; for example, a duration of 3
            // starts at 60 and takes 4 s.
            _text.transform.localPosition = new Vector3(Mathf.Min(el.Duration * 20f, 100f), 0f);
            LeanTween.moveLocalX(_text.gameObject, 0f, el.Duration + 1f).setEase(LeanTweenType.easeOutSine);

            {
                {
                    var m = new Material(Shader.Find("Lyric Speaker/Spark/DiaGrad"));
                    m.SetMask(_mask.Mask);
                    m.SetFloat("_Aspect", DefaultCamera.aspect);
                    var line = NewShapeMesh("Line", m);
                    line.Color = Color.black;
                    line.Filled = true;
                    var hw = DefaultScreenWidth * 0.5f;
                    var h = DefaultScreenHeight * 0.5f;
                    {
                        // The path runs around the screen-filling diamond one way and around a 3%
                        // larger one the other way, joined at the right vertex, outlining a thin
                        // frame.
                        line.MoveTo(hw, 0f);
                        line.LineTo(0f, -h);
                        line.LineTo(-hw, 0f);
                        line.LineTo(0f, h);
                        line.LineTo(hw, 0f);
                        var hw2 = hw * 1.03f;
                        var h2 = h * 1.03f;
                        line.LineTo(hw2, 0f);
                        line.LineTo(0f, h2);
                        line.LineTo(-hw2, 0f);
                        line.LineTo(0f, -h2);
                        line.LineTo(hw2, 0f);
                    }

                    _mask.Filled = true;
                    {
                        _mask.Rectangle(-hw, -h, hw * 2f, h * 2f);
                    }
                    _mask.transform.localPosition = new Vector3(0f, -DefaultScreenHeight);
                    // The mask rises from one screen below in 0.3 s, and only then is the text
                    // bound to it. 0.2 s later the outer diamond grows from 1.03 to 2 times the
                    // inner one over 0.13 s, with the path rebuilt from scratch on each update.
                    LeanTween.moveLocalY(_mask.gameObject, 0f, 0.3f)
                        .setOnComplete(() =>
                        {
                            _text.Mask = _mask.Mask;
                            LeanTween
                                .value(line.gameObject, 1.03f, 2f, 0.13f)
                                .setDelay(0.2f)
                                .setOnUpdate(v =>
                                {
                                    line.Clear();
                                    line.MoveTo(hw, 0f);
                                    line.LineTo(0f, -h);
                                    line.LineTo(-hw, 0f);
                                    line.LineTo(0f, h);
                                    line.LineTo(hw, 0f);
                                    var hw2 = hw * v;
                                    var h2 = h * v;
                                    line.LineTo(hw2, 0f);
                                    line.LineTo(0f, h2);
                                    line.LineTo(-hw2, 0f);
                                    line.LineTo(0f, -h2);
                                    line.LineTo(hw2, 0f);
                                });
                        });
                }
            }
        }

        public override void OnWordStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.6f, () =>
            {
                var trans = _text[el.Index];
                LeanTween
                    .moveLocalX(
                        trans.gameObject,
                        trans.transform.localPosition.x - DefaultScreenWidth / _text.transform.localScale.x,
                        0.1f
                    );
            });
        }

        public override void Cleanup(Spark.MotionInfo nextMotionInfo)
        {
            var nextPre = nextMotionInfo?.Pre ?? 0f;
            // The mask leaves 0.53 s after Cleanup, brought forward by the next motion's Pre value
            // but never below zero, and the motion is then destroyed.
            var delay = Mathf.Max(0f, 0.6f - 0.07f - nextPre);
            LeanTween.moveLocalX(_mask.gameObject, DefaultScreenWidth, 0.17f).setDelay(delay).setOnComplete(() =>
            {
                Destroy(gameObject);
            });
            base.Cleanup(nextMotionInfo);
        }
    }
}
