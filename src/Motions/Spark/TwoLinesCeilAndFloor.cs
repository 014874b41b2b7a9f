/*
 * Shows two consecutive lyric lines on two panels set in a V shape, each framed by black ceiling
 * and floor bands. The first line start builds both panels at once from the element and its Next.
 * A later line start turns the root to the opposite yaw to face the second panel. Words start
 * pushed off to the side, and each OnWordStart slides the current line's word in, or for a small
 * last word shifts the whole line. _lineStartCount chooses which line OnWordStart uses. Cleanup
 * removes only the right panel's content before destroying the motion.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LyricSpeaker.Motions.Spark
{
    class TwoLinesCeilAndFloor : BaseMotion
    {
        /// <summary>
        /// X1 - X0 equals W, so the left text box runs from X0 to X1.
        /// </summary>
        const float X0 = -2087.468f;
        const float X1 = -533.0133f;
        const float W = 1554.4547f;

        int _lineStartCount;
        List<LyricTextMesh> _lines;
        /// <summary>
        /// For each line, whether its last word was enlarged 2.15x; this changes how OnWordStart
        /// animates that word.
        /// </summary>
        List<bool> _isLastBig;
        ShapeMesh _rightCeil;
        ShapeMesh _rightFloor;

        public override void OnLineStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.3f, () =>
            {
                // The post-increment makes only the first call run Setup. Later calls swing the
                // root from the 34° set in Setup to -34°.
                if (_lineStartCount++ > 0)
                {
                    LeanTween.rotateY(gameObject, -34f, 0.1f);
                    return;
                }

                Setup(el);
            });
        }

        void Setup(LyricElement el)
        {
            transform.position = DefaultCamera.transform.position;

            var text0 = LyricTextMesh.Create(el, Font, 100f, LyricTextMeshOrigin.TopLeft);
            Layout.BreakToLines(text0, 2, H * 1.1f);
            var text1 = LyricTextMesh.Create(el.Next, Font, 100f, LyricTextMeshOrigin.TopLeft);
            Layout.BreakToLines(text1, 2, H * 1.1f);

            // A single scale serves both lines. It fits each line's width to W, fits two lines
            // plus gap (H*2.1) into 65% of screen height, and is capped at 3.5.
            float scale0 = Mathf.Min(
                W / text0.MeshBounds.size.x,
                W / text1.MeshBounds.size.x,
                DefaultScreenHeight * 0.65f / (H * 2.1f),
                3.5f
            );

            GameObject left = NewGameObject("Left");
            SetParent(text0.gameObject, left.transform);

            text0.transform.localScale = Vector3.one * scale0;
            // Moves the mesh so its left edge lands at X0.
            text0.transform.localPosition = new Vector3(X0 - text0.MeshBounds.min.x * scale0, (H * 1.05f + T) * scale0);
            // The offset is divided by scale0 because it is applied in the text's local space, so
            // in world units it is 1.2 screen widths. OnWordStart subtracts the same amount.
            float offset0 = DefaultScreenWidth * 1.2f / scale0;
            foreach (var w in text0)
            {
                Vector3 lp = w.transform.localPosition;
                lp.x += offset0;
                w.transform.localPosition = lp;
            }

            _isLastBig = new List<bool> { false, false };

            // big last word
            LyricTextMeshElement w0 = text0[text0.ChildCount - 1];
            // Enlarges the last word only when it still fits within W after scaling by 2.15.
            _isLastBig[0] = w0.MeshBounds.size.x * 2.15f * scale0 < W;
            if (_isLastBig[0])
            {
                w0.transform.localScale = Vector3.one * 2.15f;
                // Puts the big word 1.5 screen widths out (in world terms) plus 35% of the width
                // it leaves unused within W.
                w0.transform.localPosition = new Vector3(DefaultScreenWidth * 1.5f / scale0 + (W / scale0 - w0.MeshBounds.size.x * 2.15f) * 0.35f, T * 1.2f + H * 0.025f);
            }

            var ceil = NewShapeMesh("Ceil");
            SetParent(ceil.gameObject, left.transform);
            ceil.Filled = true;
            ceil.Color = Color.black;
            // These points give the world-space bottom (below two lines) and top of the text band,
            // which position the ceiling and floor.
            Vector3 ceil0 = text0.transform.TransformPoint(new Vector3(0f, -(T + H * 2.1f)));
            Vector3 ceil1 = text0.transform.TransformPoint(new Vector3(0f, -T));
            ceil.Rectangle(0f, 0f, DefaultScreenWidth * 1.5f, DefaultScreenHeight);
            // The ceiling spans 1.5 screen widths ending at x=0. Its lower edge sits 0.07H below
            // the band's top, so it overlaps the text a little.
            ceil.transform.localPosition = new Vector3(-DefaultScreenWidth * 1.5f, ceil1.y - H * 0.07f);

            var floor = NewShapeMesh("Floor");
            SetParent(floor.gameObject, left.transform);
            floor.Filled = true;
            floor.Color = Color.black;
            floor.Rectangle(0f, 0f, DefaultScreenWidth * 1.5f, -DefaultScreenHeight);
            // The floor's upper edge sits 0.07H above the band's bottom and it extends one screen
            // height down.
            floor.transform.localPosition = new Vector3(-DefaultScreenWidth * 1.5f, ceil0.y + H * 0.07f);

			left.transform.localPosition = new Vector3(0f, 0f, 2300f);
            // The left panel turns -70° and the right panel +70° at the same depth, which together
            // with the root's ±34° yaw faces one panel at a time.
            left.transform.localEulerAngles = new Vector3(0f, -70f, 0f);

            GameObject right = NewGameObject("Right");
            SetParent(text1.gameObject, right.transform);

            text1.transform.localScale = Vector3.one * scale0;
            // Places text1 at -X1, the mirror of the left box's right edge.
            text1.transform.localPosition = new Vector3(-X1, (H * 1.05f + T) * scale0);
            float offset1 = DefaultScreenWidth * 1.2f / scale0;
            // Adds the width text1 leaves unused in W, which right-aligns the line inside the box
            // as well as pushing it off screen.
            float dx = offset1 + (W / scale0 - text1.MeshBounds.size.x);
            foreach (var w in text1)
            {
                Vector3 lp = w.transform.localPosition;
                lp.x += dx;
                w.transform.localPosition = lp;
            }

            // big last word
            LyricTextMeshElement w1 = text1[text1.ChildCount - 1];
            _isLastBig[1] = w1.MeshBounds.size.x * 2.15f * scale0 < W;
            if (_isLastBig[1])
            {
                w1.transform.localScale = Vector3.one * 2.15f;
                w1.transform.localPosition = new Vector3(DefaultScreenWidth * 1.5f / scale0 + (W / scale0 - w1.MeshBounds.size.x * 2.15f) * 0.7f, T * 1.2f + H * 0.025f);
            }

            _rightCeil = NewShapeMesh("Ceil");
            SetParent(_rightCeil.gameObject, right.transform);
            _rightCeil.Filled = true;
            _rightCeil.Color = Color.black;
            Vector3 ceil2 = text1.transform.TransformPoint(new Vector3(0f, -(T + H * 2.1f)));
            Vector3 ceil3 = text1.transform.TransformPoint(new Vector3(0f, -T));
            // A negative width makes these bands extend leftward from x = 1.5 screen widths to 0,
            // mirroring the left panel.
            _rightCeil.Rectangle(0f, 0f, -DefaultScreenWidth * 1.5f, DefaultScreenHeight);
            _rightCeil.transform.localPosition = new Vector3(DefaultScreenWidth * 1.5f, ceil3.y - H * 0.07f);

            _rightFloor = NewShapeMesh("Floor");
            SetParent(_rightFloor.gameObject, right.transform);
            _rightFloor.Filled = true;
            _rightFloor.Color = Color.black;
            _rightFloor.Rectangle(0f, 0f, -DefaultScreenWidth * 1.5f, -DefaultScreenHeight);
            _rightFloor.transform.localPosition = new Vector3(DefaultScreenWidth * 1.5f, ceil2.y + H * 0.07f);


			right.transform.localPosition = new Vector3(0f, 0f, 2300f);
            right.transform.localEulerAngles = new Vector3(0f, 70f, 0f);

            transform.localPosition = new Vector3(0f, 0f, -1350f);
            transform.localEulerAngles = new Vector3(0f, 34f, 0f);

            _lines = new List<LyricTextMesh> { text0, text1 };
        }

        public override void OnWordStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.3f, () =>
            {
                // Line and word indices come from _lineStartCount, so word events are routed to
                // whichever line most recently started.
                LyricTextMesh line = _lines[_lineStartCount - 1];

                if (_isLastBig[_lineStartCount - 1] && el.Index == line.ChildCount - 1)
                {
                    // The big word sits 1.5 screen widths out, so the whole line is moved left by
                    // that amount, first stopping 100/scale short, then easing the rest over the
                    // phrase duration plus 2 s.
                    float dx0 = line.transform.localPosition.x - DefaultScreenWidth * 1.5f;
                    float dx1 = 100f / line.transform.localScale.x;
                    LeanTween.moveLocalX(line.gameObject, dx0 + dx1, 0.2f).setOnComplete(() =>
                    {
                        LeanTween.moveLocalX(line.gameObject, dx0, el.Parent.Duration + 2f);
                    });
                }
                else
                {
                    LyricTextMeshElement w = line[el.Index];
                    var scale = line.transform.localScale.x;
                    // Undoes the 1.2-screen-width word offset from Setup. The word overshoots by
                    // 50/scale in 0.2 s, then drifts to 50/scale past its spot over the phrase
                    // duration plus 2 s.
                    float dx0 = w.transform.localPosition.x - DefaultScreenWidth * 1.2f / scale;
                    float dx1 = 50f / scale;
                    LeanTween.moveLocalX(w.gameObject, dx0 + dx1, 0.2f).setOnComplete(() =>
                    {
                        LeanTween.moveLocalX(w.gameObject, dx0 - dx1, el.Parent.Duration + 2f);
                    });
                }
            });
        }

        public override void Cleanup(Spark.MotionInfo nextMotionInfo)
        {
            float overlap = nextMotionInfo?.Pre ?? 0f;
            // For example, a next motion with Pre 0.2 starts the exit after 0.35 s; at 0.55 or
            // more it starts at once.
            float delay = Mathf.Max(0f, 0.55f - overlap);

            LeanTween.delayedCall(gameObject, delay, () =>
            {
                var text1 = _lines[1];
                // Stops any running line-level tween on text1, such as the big-word drift, before
                // starting the exit move.
                LeanTween.cancel(text1.gameObject);
                LeanTween.moveLocalX(text1.gameObject, text1.transform.localPosition.x - DefaultScreenWidth * 1.5f, 0.15f);
                // The right ceiling slides across to span [-1.5W, 0] while the floor slides out to
                // [1.5W, 3W] in screen widths, and the floor's completion destroys the motion.
                LeanTween.moveLocalX(_rightCeil.gameObject, 0f, 0.15f).setDelay(0.1f);
                LeanTween.moveLocalX(_rightFloor.gameObject, DefaultScreenWidth * 3f, 0.15f).setDelay(0.1f).setOnComplete(() => Destroy(gameObject));
            });

            base.Cleanup(nextMotionInfo);
        }
    }
}
