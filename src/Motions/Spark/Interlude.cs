/*
 * Plays a looping interlude of full-screen black-and-white wipes as fourteen steps run one at a
 * time in a fixed order. Each step builds shape meshes and animates them with LeanTween. When its
 * last tween ends, the step calls OnComplete, which queues the next step in _nextMotion. A queued
 * step actually starts only in DoNext, once _ready has also been set, either by a beat in OnBeat
 * or, when the lyric data has no beats, by a one-second tick. So the pace is the slower of the
 * step's own length and the beat or tick rate.
 */
using System;
using System.Collections;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.Motions.Spark
{
    internal class Interlude : BaseMotion
    {
        private Action[] _sequence;
        /// <summary>
        /// Index of the next step to queue. It starts at 1 because Start queues index 0 itself, and
        /// it keeps growing and is taken modulo the array length.
        /// </summary>
        private int _count;
        /// <summary>
        /// _ready and _nextMotion are the two gates DoNext needs. _ready is set by a beat or tick,
        /// and _nextMotion by Start or the end of the previous step; whichever arrives second
        /// starts the step.
        /// </summary>
        private bool _ready;
        private Action _nextMotion;

        /// <summary>
        /// Time.time of the last beat that was let through. It starts at 0, so a beat is accepted
        /// only once the clock is past one second.
        /// </summary>
        private float _prevTime;

        /// <summary>
        /// Ripple centers chosen by index: 0 for TopLeft, 1 for TopRight, 2 for BottomLeft, and a
        /// random one of the three in Triangles and Stripes.
        /// </summary>
        private readonly Vector3[] _rippleCenter = {
            new Vector3(-538f, 243f), new Vector3(644f, 338f), new Vector3(538f, -243f)
        };

        void Start()
        {
            _sequence = new Action[]
            {
                LeftToUpRect,
                HalfRectPassingX,
                LeftToUpRect,
                BottomLeftDoubleRipple,
                BottomLeftDoubleRipple,
                TopLeftDoubleRipple,
                TopLeftDoubleRipple,
                TopRightDoubleRipple,
                TopRightDoubleRipple,
                Triangles,
                BottomLeftDoubleRipple,
                TopLeftDoubleRipple,
                TopRightDoubleRipple,
                Stripes
            };
            // Both gates are open here, but nothing runs until the delayed call below invokes
            // DoNext one second later.
            _ready = true;
            _nextMotion = _sequence[0];
            _count = 1;
            LeanTween.delayedCall(gameObject, 1f, () =>
            {
                // With no beat data, the coroutine's one-second ticks set _ready in place of
                // beats.
                if (LyricData.Beats == null) StartCoroutine(OneSecInterval());
                DoNext();
            });
        }

        private IEnumerator OneSecInterval()
        {
            while (gameObject != null)
            {
                yield return new WaitForSeconds(1f);
                _ready = true;
                DoNext();
            }
        }

        void OnComplete()
        {
            // Queues the following step; with 14 steps, _count 14 maps to index 0, so after
            // Stripes the order restarts at LeftToUpRect. DoNext usually returns at once here
            // because _ready was cleared when the step started, so the step waits for the next
            // beat or tick unless one came while the previous step ran.
            _nextMotion = _sequence[_count++ % _sequence.Length];
            DoNext();
        }

        private void DoNext()
        {
            // Runs only when both gates are open, then closes both, so each beat or tick starts at
            // most one step and each queued step runs once.
            if (!_ready || _nextMotion == null) return;
            _nextMotion();
            _nextMotion = null;
            _ready = false;
        }

        public override void OnBeat(BeatInfo beatInfo)
        {
            // Beats are acted on 0.7 s late, and a beat opens _ready only if more than one second
            // has passed since the last accepted one; closer beats are dropped.
            LeanTween.delayedCall(gameObject, 0.7f, () =>
            {
                if (Time.time - _prevTime > 1f)
                {
                    _prevTime = Time.time;
                    _ready = true;
                    DoNext();
                }
            });
        }

        public override void Cleanup(Spark.MotionInfo nextMotionInfo)
        {
            // Destruction is brought forward by the next motion's Pre value, which is 0 when there
            // is no next motion; for example, Pre 0.2 gives 0.5 s.
            var nextPre = nextMotionInfo?.Pre ?? 0f;
            LeanTween.delayedCall(gameObject, 0.7f - nextPre, () =>
            {
                Destroy(gameObject);
            });
        }

        private void LeftToUpRect()
        {
            // Full-screen black rectangle centered on its origin, started one screen width to the
            // right. It slides in over 0.1 s, holds 0.25 s, then slides up by one screen height
            // before the next step is queued.
            var shape = NewShapeMesh("ShapeMesh");

            shape.Color = Color.black;
            shape.Filled = true;
            shape.Rectangle(-DefaultScreenWidth * 0.5f, -DefaultScreenHeight * 0.5f, DefaultScreenWidth, DefaultScreenHeight);

            shape.transform.position = new Vector3(DefaultScreenWidth, 0f, 0f);
            LeanTween.moveLocalX(shape.gameObject, 0f, 0.1f).setOnComplete(() =>
            {
                LeanTween
                    .moveLocalY(shape.gameObject, DefaultScreenHeight, 0.1f)
                    .setDelay(0.25f)
                    .setOnComplete(() =>
                    {
                        Destroy(shape.gameObject);
                        OnComplete();
                    });
            });
        }

        private void HalfRectPassingX()
        {
            var shape = NewShapeMesh("ShapeMesh");

            shape.Color = Color.black;
            shape.Filled = true;
            // The rectangle spans local x 0 to 0.4 W. Placed at +0.5 W, its left edge sits on the
            // right screen edge, and moving to -0.9 W puts its right edge at -0.5 W, just past the
            // left edge.
            shape.Rectangle(0f, -DefaultScreenHeight * 0.5f, DefaultScreenWidth * 0.4f, DefaultScreenHeight);

            shape.transform.localPosition = new Vector3(DefaultScreenWidth * 0.5f, 0f);
            LeanTween.moveLocalX(shape.gameObject, -DefaultScreenWidth * 0.9f, 0.2f).setOnComplete(() =>
            {
                Destroy(shape.gameObject);
                OnComplete();
            });
        }

        private void TopLeftDoubleRipple()
        {
            DoubleRipple(_rippleCenter[0]);
        }

        private void TopRightDoubleRipple()
        {
            DoubleRipple(_rippleCenter[1]);
        }

        private void BottomLeftDoubleRipple()
        {
            DoubleRipple(_rippleCenter[2]);
        }

        private void DoubleRipple(Vector3 center)
        {
            // Radius that reaches every screen corner: a screen point lies at most half the
            // diagonal from the origin, so it is at most |center| plus that from the center.
            var r = center.magnitude + new Vector3(DefaultScreenWidth * 0.5f, DefaultScreenHeight * 0.5f).magnitude;

            var circle0 = SingleRipple(center, r, Color.black, 0f);

            // The white ripple sits 0.1 lower in z and starts 0.33 s after the black one.
            center.z -= 0.1f;
            var circle1 = SingleRipple(center, r, Color.white, 0.33f);

            // 0.61 s is when the white disc finishes: 0.33 s delay plus the disc's extra 0.03 s
            // plus 0.25 s of growth.
            LeanTween.delayedCall(gameObject, 0.61f, () =>
            {
                Destroy(circle0.gameObject);
                Destroy(circle1.gameObject);
                OnComplete();
            });
        }

        /// <summary>
        /// Grows a circle of the given color from zero scale in 0.25 s after delay. The 250-wide
        /// ring, stroked on radius r + 125, spans r to r + 250, and the filled disc of radius r
        /// starts 0.03 s later. The ring destroys itself when it finishes; the disc is returned,
        /// and the caller must destroy it.
        /// </summary>
        private ShapeMesh SingleRipple(Vector3 center, float r, Color color, float delay)
        {
            var outerShape = NewShapeMesh("Outer");

            outerShape.Color = color;
            outerShape.Filled = false;
            outerShape.LineWidth = 250f;
            outerShape.CircleResolution = 100;
            outerShape.Circle(0f, 0f, r + outerShape.LineWidth * 0.5f);

            outerShape.transform.localPosition = center;
            outerShape.transform.localScale = Vector3.zero;
            LeanTween.scale(outerShape.gameObject, Vector3.one, 0.25f).setDelay(delay).setDestroyOnComplete(true);

            var innerShape = NewShapeMesh("Inner");

            innerShape.Color = color;
            innerShape.Filled = true;
            innerShape.CircleResolution = 100;
            innerShape.Circle(0f, 0f, r);

            innerShape.transform.localPosition = center;
            innerShape.transform.localScale = Vector3.zero;
            LeanTween.scale(innerShape.gameObject, Vector3.one, 0.25f).setDelay(delay + 0.03f);

            return innerShape;
        }

        private void Triangles()
        {
            // Triangles는 반지름이고, x는 sin y는 cos
            var r = DefaultScreenHeight * 0.2f;
            // With r = 0.2 H: rc = 0.5 r and rs ≈ 0.866 r, the corners of a downward equilateral
            // triangle inscribed in radius r. y = 0.25 r centers its height, -0.75 r to 0.75 r, on
            // the origin.
            var rc = Mathf.Cos(Mathf.PI / 3f) * r;
            var rs = Mathf.Sin(Mathf.PI / 3f) * r;
            var y = (r - rc) * 0.5f;

            var shape0 = NewShapeMesh("ShapeMesh");

            shape0.Color = Color.black;
            shape0.Filled = true;
            shape0.MoveTo(0f, -r + y);
            shape0.LineTo(-rs, rc + y);
            shape0.LineTo(rs, rc + y);
            shape0.Close();

            var p = shape0.transform.position;
            var cp = DefaultCamera.transform.position;

            // Six copies are scattered a sixth of a turn apart, each with up to half a slot of
            // jitter. They are parented to shape0 so they travel with it, and about half are
            // turned to point up.
            for (var i = 0; i < 6; i++)
            {
                var br = UnityEngine.Random.Range(0.25f, 0.6f);
                var angle = (i + UnityEngine.Random.value * 0.5f) / 6f * Mathf.PI * 2f;
                var shape = NewShapeMesh("ShapeMesh");

                SetParent(shape.gameObject, shape0.transform);

                shape.Color = Color.black;
                shape.Filled = true;
                shape.MoveTo(0f, -r + y);
                shape.LineTo(-rs, rc + y);
                shape.LineTo(rs, rc + y);
                shape.Close();

                if (UnityEngine.Random.value < 0.5f)
                    shape.transform.localEulerAngles = new Vector3(0f, 0f, 180f);

                // Depth offset is from -800 to 299. br is scaled by the ratio of camera distances
                // along z, so under a perspective camera a copy's on-screen offset stays near br
                // of the screen; for example, twice as far doubles br.
                var z = UnityEngine.Random.Range(-800, 300);
                br *= ((cp.z - (p.z + z)) / (cp.z - p.z));
                shape.transform.localPosition = new Vector3(Mathf.Cos(angle) * br * DefaultScreenWidth, Mathf.Sin(angle) * br * DefaultScreenHeight, z);
            }
            // Starts one screen height above, drops to 0.03 H in 0.13 s, then settles to 0 over 1
            // s.
            shape0.transform.localPosition = new Vector3(0f, DefaultScreenHeight, 0f);

            LeanTween
                .moveLocalY(shape0.gameObject, DefaultScreenHeight * 0.03f, 0.13f)
                .setOnComplete(() =>
                {
                    LeanTween
                        .moveLocalY(shape0.gameObject, 0f, 1f)
                        .setOnComplete(() =>
                        {
                            LeanTween.rotateZ(shape0.gameObject, 90f, 0.15f);
                            // s = 2 rc / H = 0.2. Moving shape0 to 0.2 of its camera distance
                            // makes it look five times larger, so 2 rc now spans what H did at its
                            // starting depth. It is also nudged left by 0.2 r during the quarter
                            // turn.
                            var s = rc * 2f / DefaultScreenHeight;
                            p.x -= r * 0.2f;
                            p.z = cp.z + (p.z - cp.z) * s;
                            LeanTween.move(shape0.gameObject, p, 0.15f).setOnComplete(() =>
                            {
                                // Appends a bar W·s long off the triangle's flat edge, about a
                                // screen width at the new depth. It then slides in x, and 0.25 s
                                // later the triangle is swapped for a black-screen ripple.
                                shape0.Rectangle(-rs, rc + y, rs * 2f, DefaultScreenWidth * s);
                                LeanTween.moveX(shape0.gameObject, (DefaultScreenWidth * 0.5f) * s + rc + y, 0.1f)
                                    .setDelay(0.2f)
                                    .setOnComplete(() =>
                                    {
                                        LeanTween.delayedCall(shape0.gameObject, 0.25f, () =>
                                        {
                                            Destroy(shape0.gameObject);
                                            RippleBlackStart(_rippleCenter[UnityEngine.Random.Range(0, 3)]);
                                        });
                                    });
                            });
                        });
                });
        }

        /// <summary>
        /// Covers the screen in black and grows a white ripple over it. After 0.28 s (0.03 s disc
        /// delay plus 0.25 s growth) it removes both and queues the next step, which is how
        /// Triangles ends.
        /// </summary>
        private void RippleBlackStart(Vector3 center)
        {
            var black = NewShapeMesh("ShapeMesh");
            black.Color = Color.black;
            black.Filled = true;
            black.Rectangle(-DefaultScreenWidth * 0.5f, -DefaultScreenHeight * 0.5f, DefaultScreenWidth, DefaultScreenHeight);

            var r = center.magnitude + new Vector3(DefaultScreenWidth * 0.5f, DefaultScreenHeight * 0.5f).magnitude;
            center.z -= 0.1f;
            var circle = SingleRipple(center, r, Color.white, 0f);
            LeanTween.delayedCall(gameObject, 0.28f, () =>
            {
                Destroy(black.gameObject);
                Destroy(circle.gameObject);
                OnComplete();
            });
        }

        private void Stripes()
        {
            // Opens with a black ripple from a random center; once its disc is fully grown at 0.28
            // s, the stripes take over.
            var center = _rippleCenter[UnityEngine.Random.Range(0, 3)];
            var r = center.magnitude + new Vector3(DefaultScreenWidth * 0.5f, DefaultScreenHeight * 0.5f).magnitude;
            var circle = SingleRipple(center, r, Color.black, 0f);
            LeanTween.delayedCall(gameObject, 0.28f, () =>
            {
                Destroy(circle.gameObject);

                var screenWidth = DefaultScreenWidth;
                var halfScreenWidth = screenWidth * 0.5f;
                // x and y both start at -W/2. Even strips are vertical: they reach up from (x, y)
                // with an overlap z below, fly up by W, and advance x by their width. Odd strips
                // reach right, fly right, and advance y. The loop ends when x reaches W/2; with
                // every width 0.1 W that takes 19 strips.
                var x = -halfScreenWidth;
                var y = -halfScreenWidth;
                var seq = 0;
                var maxDelay = 0f;
                while (x < halfScreenWidth)
                {
                    var shape = NewShapeMesh("ShapeMesh");
                    shape.transform.localPosition = new Vector3(x, y);
                    shape.Color = Color.black;
                    shape.Filled = true;

                    var width = UnityEngine.Random.Range(0.08f, 0.2f) * screenWidth;
                    var z = width * UnityEngine.Random.value;
                    // Delays rise 0.1 s per strip with up to 0.4 s of jitter either way; the
                    // largest decides when the step ends.
                    var delay = seq * 0.1f + UnityEngine.Random.Range(-0.4f, 0.4f);
                    if (seq % 2 == 0)
                    {
                        shape.Rectangle(0f, -z, width, screenWidth - y + z);
                        LeanTween
                            .moveLocalY(shape.gameObject, y + DefaultScreenWidth, 0.3f)
                            .setDelay(delay)
                            .setEase(LeanTweenType.easeOutSine)
                            .setDestroyOnComplete(true);
                        x += width;
                    }
                    else
                    {
                        shape.Rectangle(-z, 0f, screenWidth - x + z, width);
                        LeanTween
                            .moveLocalX(shape.gameObject, x + DefaultScreenWidth, 0.3f)
                            .setDelay(delay)
                            .setEase(LeanTweenType.easeOutSine)
                            .setDestroyOnComplete(true);
                        y += width;
                    }

                    if (maxDelay < delay) maxDelay = delay;
                    seq++;
                }

                // This motion's own object turns -90 degrees at 0.3 of the largest delay, and its
                // rotation is reset when the step completes.
                LeanTween.rotateZ(gameObject, -90f, 0.17f).setDelay(maxDelay * 0.3f);
                LeanTween.delayedCall(gameObject, maxDelay, () =>
                {
                    transform.localEulerAngles = Vector3.zero;
                    OnComplete();
                });
            });
        }
    }
}
