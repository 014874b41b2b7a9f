/*
 * Animates one lyric line as a rotated, slowly drifting block of text with inverted ripple shapes,
 * then wipes it away with black masks. OnLineStart builds the text under a tilted "Rotate"
 * container and pushes every word off to the right. Each OnWordStart slides its word back into
 * place and may emit a ripple under the same container. Cleanup covers the block with two black
 * masks, destroys the container, and then sweeps a full-screen black rectangle upward before
 * destroying the motion. Update moves the text a little to the left every frame once it exists.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Motions.Spark
{
    class ThreeLinesWithRipples : BaseMotion
    {
        GameObject _rotate;
        LyricTextMesh _text;
        int _numLines;
        /// <summary>
        /// Time.time of the last ripple, used to allow at most one ripple per second; it starts at
        /// 0, so a word after the first second emits one.
        /// </summary>
        float _lastRippleEmit;

        public override void OnLineStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.3f, () =>
            {
                _rotate = NewGameObject("Rotate");

                _text = LyricTextMesh.Create(el, Font, 100f, LyricTextMeshOrigin.TopLeft);
                SetParent(_text.gameObject, _rotate.transform);

                // Line count from the packed layout, falling back to 1 when packing returns null;
                // Cleanup uses it to find the bottom of the block.
                int[][] lines = Layout.PackIntoRect(_text, 3f, HorizontalAlign.Left, H * 1.3f);
                _numLines = lines?.Length ?? 1;
                // Fits the text into a 972-unit-high box whose width follows the camera aspect.
                // For example, at 16:9 a 3456x500 text gives min(0.5, 1.944) = 0.5.
                float scale0 = Mathf.Min(
                    972f * DefaultCamera.aspect / _text.Width,
                    972f / _text.Height
                );
                _text.transform.localScale = Vector3.one * scale0;
                // Centres the scaled mesh on the container, then subtracting (-100, 0, 0) moves it
                // 100 units to the right.
                _text.transform.localPosition = -_text.MeshBounds.center * scale0 - new Vector3(-100f, 0f, 0f);

                // Offsets every word 2000 local units to the right so that OnWordStart can slide
                // each one back in.
                foreach (var w in _text)
                {
                    Vector3 lp0 = w.transform.localPosition;
                    lp0.x += 2000f;
                    w.transform.localPosition = lp0;
                }

                _rotate.transform.localEulerAngles = new Vector3(0f, 0f, 19f);
            });
        }

        public override void OnWordStart(LyricElement el)
        {
            // Uses the same 0.3 s delay as OnLineStart, so the setup scheduled earlier has already
            // created _text.
            LeanTween.delayedCall(gameObject, 0.3f, () =>
            {
                LyricTextMeshElement w = _text[el.Index];
                // Subtracts the 2000 added in OnLineStart, easing the word to its laid-out spot in
                // 0.4 s.
                LeanTween.moveLocalX(w.gameObject, w.transform.localPosition.x - 2000f, 0.4f).setEase(LeanTweenType.easeOutSine);

                float time = Time.time;
                if (time - _lastRippleEmit > 1f)
                {
                    EmitRipple();
                    _lastRippleEmit = time;
                }
            });
        }

        void EmitRipple()
        {
            var safeArea = new Bounds(Vector3.zero, new Vector3(700f, 500f));
            Vector3 position = default(Vector3);
            // Makes up to 10 tries for a point outside the central 700x500 area. If every try
            // lands inside, the last sample is used.
            for (int i = 0; i < 10; i++)
            {
                position.x = Random.Range(-800f, 800f);
                position.y = Random.Range(-500f, 500f);
                if (!safeArea.Contains(position))
                {
                    break;
                }
            }

            var ripple = NewShapeMesh("Ripple", MaterialLibrary.CreateInvert());
            // The ripple is parented under the rotated container, so it shares the 19° tilt and is
            // destroyed with the text in Cleanup.
            SetParent(ripple.gameObject, _rotate.transform);
            ripple.gameObject.AddComponent<Ripple>();
            ripple.transform.localPosition = position;
            ripple.transform.localScale = Vector3.one * Random.Range(2f, 6f);
        }

        public override void Cleanup(Spark.MotionInfo nextMotionInfo)
        {
            float overlap = nextMotionInfo?.Pre ?? 0f;
            // A later motion's Pre time shortens the wait, for example Pre 0.1 gives 0.27 s and
            // anything at or above 0.37 gives 0.
            float delay = Mathf.Max(0f, 0.37f - overlap);

            LeanTween.delayedCall(gameObject, delay, () =>
            {
                var shapeMesh0 = NewShapeMesh("Mask1");
                SetParent(shapeMesh0.gameObject, _rotate.transform);
                shapeMesh0.Color = Color.black;
                shapeMesh0.Filled = true;
                shapeMesh0.Rectangle(-1500f, 0f, 3000f, 1000f);

                // Places the mask edge below the block: with 3 lines, ceil(1.5) = 2, so the offset
                // is H*2.15+T, multiplied by the text scale.
                float y = _text.transform.localPosition.y - (H * (Mathf.Ceil(_numLines / 2f) + 0.15f) + T) * _text.transform.localScale.x;
                shapeMesh0.transform.localPosition = new Vector3(0f, y, 0f);
                // The rectangle extends upward from its origin, so scaling Y from 0 to 1 grows it
                // up from the edge at y.
                shapeMesh0.transform.localScale = new Vector3(1f, 0f, 1f);
                LeanTween.scaleY(shapeMesh0.gameObject, 1f, 0.25f);

                var shapeMesh1 = NewShapeMesh("Mask2");
                SetParent(shapeMesh1.gameObject, _rotate.transform);
                shapeMesh1.Color = Color.black;
                shapeMesh1.Filled = true;
                shapeMesh1.Rectangle(-1500f, -1000f, 3000f, 1000f);
                // The second mask covers the area below y+5 and slides in from the left.
                shapeMesh1.transform.localPosition = new Vector3(-3000f, y + 5f, 0f);
                LeanTween.moveLocalX(shapeMesh1.gameObject, 0f, 0.25f).setOnComplete(() =>
                {
                    // Removes the text, ripples and both masks at once. Mask3 is created
                    // afterwards and not placed under _rotate, so it survives.
                    Destroy(_rotate.gameObject);

                    var shapeMesh2 = NewShapeMesh("Mask3");
                    shapeMesh2.Color = Color.black;
                    shapeMesh2.Filled = true;
                    var offset = 1080f * DefaultCamera.aspect;
                    shapeMesh2.Rectangle(-offset * 0.5f, -540f, offset, 1080f);
                    // The full-screen 1080-high rectangle moves up by its own height in 0.08 s,
                    // and then the whole motion is destroyed.
                    LeanTween.moveLocalY(shapeMesh2.gameObject, 1080f, 0.08f).setOnComplete(() => Destroy(gameObject));
                });
            });

            // Runs right away, while the mask sequence above is still waiting on its delay.
            base.Cleanup(nextMotionInfo);
        }

        void Update()
        {
            // Skips the frames before the delayed setup in OnLineStart has created the text.
            if (_text == null)
            {
                return;
            }
            // The drift is per frame rather than per second, so it runs faster at higher frame
            // rates.
            Vector3 localPosition = _text.transform.localPosition;
            localPosition.x -= 0.15f;
            _text.transform.localPosition = localPosition;
        }
    }
}
