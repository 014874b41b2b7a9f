/*
 * Splits the screen into three areas for one lyric line. An upper band holds diagonal black
 * stripes clipped by a mask, a gradient block slides into the lower right, and the text sits in a
 * masked box at the lower left. Setup runs 0.7 s after the line starts. OnWordStart waits the same
 * 0.7 s and then slides each word one screen width left, so words begin outside the box and enter
 * it as they are sung.
 */
using LibTessDotNet;
using UnityEngine;
using LyricSpeaker.Text;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Spark
{
    class ThreeAreaSplit : BaseMotion
    {

        private GameObject _stripe;
        private LyricTextMesh _text;

        public override void OnLineStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.7f, 
            () => {
                this.Setup(el);
            });
        }

        private void Setup(LyricElement el)
        {
            var upper = this.NewShapeMesh("UpperMask", MaterialLibrary.CreateMask(-1));
            upper.Color = Color.yellow;
            upper.Filled = true;
            // A unit rectangle scaled to the screen size, covering the full width from 0.1 H above
            // centre to the top edge.
            upper.Rectangle(-0.5f, 0, 1, 0.4f);
            upper.transform.localScale =    new Vector3(DefaultScreenWidth, DefaultScreenHeight, 1);
            upper.transform.localPosition = new Vector3(0, DefaultScreenHeight * 0.1f, 0);

            _stripe = this.NewGameObject("Stripe");
            _stripe.transform.localPosition = upper.transform.localPosition;

            // Stripes are kW = 45 thick and tilted 45 degrees. Each stripe takes up w = √2 × 45 ≈
            // 63.6 units of horizontal width, and stepping by 2w leaves equal gaps. Length e spans
            // the band diagonally, and o places the pivot at the band's top edge.
            var root2 = Mathf.Sqrt(2.0f);
            var kW = 45;
            var w = root2 * kW;
            var e = DefaultScreenHeight * 0.4f * root2 + kW;
            var o = 0.4f * DefaultScreenHeight + kW / root2;

            var total = 0;

            // The range runs 0.4 H past the right edge because each stripe leans left by the
            // band's height, and it starts 200 units early to cover the later rightward drift.
            for (var x = -DefaultScreenWidth * 0.5f - 200; x < DefaultScreenWidth * 0.5f + DefaultScreenHeight * 0.4f; x += w * 2)
            {
                var shape = this.NewShapeMesh("Stripe");
                shape.Mask = upper.Mask;
                shape.Color = Color.black;
                shape.Filled = true;
                shape.Rectangle(- e, - kW, e, kW);

                shape.transform.localEulerAngles = new Vector3(0, 0, 45);

                SetParent(shape.gameObject, _stripe.transform);
                shape.transform.localPosition = new Vector3(x + kW, o, -1.0f);

                // Each stripe grows from its top pivot down-left over 0.07 s, and each one starts
                // 0.01 s after the one before.
                shape.transform.localScale = new Vector3(0,  1, 1);
                LeanTween.scaleX(shape.gameObject, 1.0f,  0.07f).setDelay(total * 0.01f);

                total++;
            }

            LeanTween.moveLocalX(_stripe.gameObject, 200, 10);

            var mat = new Material(Shader.Find("Lyric Speaker/Spark/LinearGrad"));
            var gm = new Vector3(DefaultScreenWidth * 0.4f, - DefaultScreenHeight * 0.6f);
            mat.SetMatrix("_GradMatrix", 
                    MaterialLibrary.CreateGradationMatrix(gm * 0.1f, gm * 1.2f));

            var lower = this.NewShapeMesh("BottomBlack", mat);
            lower.Filled = true;
            lower.Rectangle(0,          -DefaultScreenHeight, 
                            DefaultScreenWidth * 0.5f, DefaultScreenHeight);
            // The block covers the left half below the band and then slides in 0.1 s to start at
            // 0.1 W, leaving the lower-left area to the text.
            lower.transform.localPosition = 
                new Vector3(-0.5f * DefaultScreenWidth, 0.1f * DefaultScreenHeight, 1);

            LeanTween.moveLocalX(lower.gameObject, 0.1f * DefaultScreenWidth, 0.1f);

            var textMask = this.NewShapeMesh("TextMask", MaterialLibrary.CreateMask(-1));
            textMask.Filled = true;
            // The text mask covers from the left and bottom edges up to 0.1 W and 0.1 H, exactly
            // the area left of the gradient block and below the band.
            textMask.Rectangle(-DefaultScreenWidth * 0.5f, -DefaultScreenHeight * 0.5f, 
                                DefaultScreenWidth * 0.6f, DefaultScreenHeight * 0.6f);

            _text = LyricTextMesh.Create(el, Font, 100.0f, 
                    LyricTextMeshOrigin.TopLeft);

            _text.Mask = textMask.Mask;
            SetParent(_text.gameObject, null);

            var boxW = 0.6f * DefaultScreenWidth;
            var boxH = 0.6f * DefaultScreenHeight;

            var height = H * 1.1f;
            Layout.PackIntoRect(_text, boxW / boxH, HorizontalAlign.Left, height);

            // The text is scaled to fill 95% of the box on whichever axis is tighter.
            var s = Mathf.Min(boxW * 0.95f / _text.MeshBounds.size.x,
                              boxH * 0.95f / _text.MeshBounds.size.y);

            _text.transform.localScale = Vector3.one * s;

            // Centres the text on its origin, then shifts every word right by W / s, which is one
            // screen width after scaling.
            var offset = - _text.MeshBounds.center;
            offset.x += this.DefaultScreenWidth / s;

            foreach (var elem in _text) 
            {
                var pos = elem.transform.localPosition;
                pos += offset;
                elem.transform.localPosition = pos;
            }

            var textX = - 0.2f * this.DefaultScreenWidth;

            // The text starts 20 units right per second of line duration and eases to textX over
            // the line. For example, a 3 s line starts 60 units to the right.
            _text.transform.localPosition = new Vector3(textX + el.Duration * 20.0f, -0.2f * this.DefaultScreenHeight, 0);
            LeanTween.moveLocalX(_text.gameObject, textX, el.Duration)
                .setEase(LeanTweenType.easeOutSine);
        }

        public override void OnWordStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.7f, 
            () => {
                var e = _text[el.Index];
                float s = _text.transform.localScale.x;
                // Subtracting W / s undoes the offset from Setup, bringing the word back into the
                // masked box in 0.1 s.
                var x = e.transform.localPosition.x - DefaultScreenWidth / s;
                LeanTween.moveLocalX(e.gameObject, x, 0.1f);
            });
        }
    }
}
