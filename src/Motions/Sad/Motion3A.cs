/*
 * Animates a lyric line split into up to three parts, each with its own placement and entrance.
 * OnLineStart builds the first part at once and starts coroutines that wait until the second and
 * third parts' start offsets, measured from the whole line's start, before building them. Each
 * part creates a text mesh, aligns and scales it, then uses LeanTween to move, rotate and fade
 * word or character meshes on timings taken from each element's start and duration. Fireworks,
 * dashed circle and drawn line shapes are created under this object's transform and follow the
 * same timings.
 */
using System.Collections;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{
    class Motion3A : Motion
    {
        public Motion3A() { }

        /// <summary>
        /// Waits one frame, then destroys this object together with everything created under its
        /// transform.
        /// </summary>
        public override IEnumerator Remove(float duration)
        {
            yield return null;
            Destroy(gameObject);
        }

        /// <summary>
        /// BackgroundFill is cleared before the base OnLineStart runs, so the base call already
        /// sees it as false.
        /// </summary>
        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            BackgroundFill = false;

            base.OnLineStart(line, atlas);

            var division = 3;
            // The code below handles one, two or three parts; lines[0] is read without a length
            // check, so at least one part is expected.
            var lines = line.SplitElement(division);
            // With a single part this is the first part's end, otherwise the second part's start.
            var enableDelay = lines.Length <= 1
                ? lines[0].End
                : lines[1].Start;

            AddFirstLine(lines[0], atlas, enableDelay);
            if (lines.Length > 1)
            {
                // Delays are offsets from the whole line's start: a line at 12.0s with its second
                // part at 13.5s gives a 1.5s wait before AddSecondLine builds anything.
                StartCoroutine(
                    AddSecondLine(lines[1], atlas, lines[1].Start - line.Start)
                );
            }
            if (lines.Length > 2)
            {
                StartCoroutine(
                    AddThirdLine(lines[2], atlas, lines[2].Start - line.Start)
                );
            }
        }

        /// <summary>
        /// Places the first part left-aligned near -0.3 of the screen width, then reveals each
        /// character (Japanese) or each word (other text) in time with its own start.
        /// </summary>
        void AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas, float next)
        {
            var mesh = CreateMesh(line, atlas);
            var isJapanese = IsJapanese(line.Data);
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Middle);
            if (isJapanese) ResizeKana(mesh, 0.8f, VerticalAlign.Middle);

            var t = mesh.transform;
            t.localScale *= GetAspect(mesh) * 0.3f;
            t.localPosition += new Vector3(-Screen.width * 0.3f, 0f);

            if (isJapanese)
            {
                foreach (var wordMesh in mesh)
                {
                    foreach (var charMesh in wordMesh)
                    {
                        // Each character starts when it is sung but uses its word's duration for
                        // the fade-in, rise and straightening, then fades out over 1s; a character
                        // at +0.4s in a 0.6s word fades in over 0.4–1.0s and out over 1.0–2.0s.
                        var delay = charMesh.Element.Start - line.Start;
                        var duration = wordMesh.Element.Duration;
                        charMesh.transform.localPosition += new Vector3(0f, -10f);
                        // Random.Range with int arguments excludes its maximum, so the tilt is a
                        // whole number of degrees from -10 to 9.
                        charMesh.transform.localEulerAngles += new Vector3(0f, 0f, Random.Range(-10, 10));
                        FadeIn(charMesh, delay, duration);
                        LeanTween.moveLocalY(charMesh.gameObject, 0f, duration).setEase(Param.EaseBasic).setDelay(delay);
                        LeanTween.rotateLocal(charMesh.gameObject, Vector3.zero, duration).setEase(Param.EaseBasic).setDelay(delay);
                        FadeOut(charMesh, duration + delay, 1f);
                    }
                }
            }
            else
            {
                foreach (var wordMesh in mesh)
                {
                    // Other text has no per-character timing, so whole words drop 20 units and
                    // tween to local y 0 on their own schedule.
                    var delay = wordMesh.Element.Start - line.Start;
                    var duration = wordMesh.Element.Duration;
                    wordMesh.transform.localPosition += new Vector3(0f, -20f);
                    FadeIn(wordMesh, delay, duration);
                    LeanTween.moveLocalY(wordMesh.gameObject, 0f, duration).setEase(Param.EaseBasic).setDelay(delay);
                    FadeOut(wordMesh, duration + delay, 1f);
                }
            }

            {
                // The shape travels from 0.4 to -0.3 of the screen width, which is where the text
                // sits, over the part's duration and then pulses; on a 1920-wide screen it goes
                // from x = 768 to x = -576.
                var shape = Shape.Create<Fireworks>(transform, EffectColor);
                shape.Radius = 20f;
                shape.lineDir = new Vector2(1, 0);
                shape.LineLength = 1000f;
                shape.transform.localPosition = new Vector3(Screen.width * 0.4f, -20f);
                LeanTween.moveLocalX(shape.gameObject, -Screen.width * 0.3f, line.Duration)
                    .setEase(Param.EaseBasic)
                    .setOnComplete(
                        () => shape.Pulse(100f, 2f, BackgroundColor)
                    );
            }

            {
                // Only the first speaker unit is used: the circle sits on it at 70% of its size.
                var unit = Param.SpeakerUnits[0];
                {
                    var circle = Shape.Create<DashedCircles>(transform, EffectColor);
                    circle.transform.localPosition = new Vector3(unit.position.x, unit.position.y);
                    circle.size = unit.size * 0.7f;
                    circle.AnimateInOut(line.Duration);
                }
            }
        }

        IEnumerator AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas, float delay)
        {
            yield return new WaitForSeconds(delay);
            var mesh = CreateMesh(line, atlas);
            var isJapanese = IsJapanese(line.Data);
            if (isJapanese) ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Baseline);

            var t = mesh.transform;
            t.localScale *= GetAspect(mesh) * 0.2f;
            t.localPosition += new Vector3(-100f, Screen.height * 0.5f);
            // Turned 90 degrees, the mesh starts half a screen height above center and slides down
            // to local y 0 over the part.
            t.localEulerAngles = new Vector3(0, 0, 90);
            var move = LeanTween.moveLocalY(mesh.gameObject, 0f, line.Duration);
            move.setEase(Param.EaseBasic);

            // This part has no fade-in; each character only fades out over 1s after its offset
            // plus its word's duration.
            foreach (var wordMesh in mesh)
            {
                foreach (var charMesh in wordMesh)
                {
                    var delay2 = charMesh.Element.Start - line.Start;
                    var duration = wordMesh.Element.Duration;
                    FadeOut(charMesh, duration + delay2, 1f);
                }
            }

            {
                var shape = Shape.Create<Fireworks>(transform, EffectColor);
                shape.Radius = 20f;
                shape.lineDir = new Vector2(0, 1);
                shape.LineLength = 500f;
                shape.transform.localPosition = new Vector3(-90, Screen.height * 0.6f);
                LeanTween.moveLocalY(shape.gameObject, 0f, line.Duration * 0.8f)
                    .setEase(Param.EaseBasic)
                    .setOnComplete(
                        () => shape.Pulse(50f, 2f, BackgroundColor)
                    );
            }

            {
                var shape1 = Shape.Create<Shape>(transform, EffectColor);
                var shape2 = Shape.Create<Shape>(transform, EffectColor);
                shape1.builder.Filled = false;
                shape1.builder.LineWidth = 4f;
                shape2.builder.Filled = false;
                shape2.builder.LineWidth = 2f;
                // One 0..1 tween drives both lines, with range as half the screen height. With a
                // 1080-high screen, at value 0.5 shape1 spans y = 540 to -432, and at value 1 it
                // has shrunk to the point y = -432.
                LeanTween.value(gameObject, 0f, 1f, line.Duration).setEase(LeanTweenType.easeOutQuint).setOnUpdate(
                    (float value) =>
                {
                    var range = Screen.height * 0.5f;
                    if (value < 0.5) {
                        shape1.DrawLine(new Vector2(-10f, range), new Vector2(-10f, Mathf.Lerp(range, range * -0.8f, value * 2f)), 4f);
                        shape2.DrawLine(new Vector2(-30f, range), new Vector2(-30f, Mathf.Lerp(range,          -range, value * 2f)), 2f);
                    }
                    else {
                        // Remaps 0.5..1 to 1..0, so the top end moves from range down to the fixed
                        // bottom end.
                        value = (1 - value) * 2;
                        shape1.DrawLine(new Vector2(-10f, Mathf.Lerp(range * -0.8f, range, value)), new Vector2(-10f, range * -0.8f), 4f);
                        shape2.DrawLine(new Vector2(-30f, Mathf.Lerp(         -range, range, value)), new Vector2(-30f,          -range), 2f);
                    }
                });
            }

            // shape3 is a child of circles, so the 1.3x scale tween on circles also enlarges
            // shape3.
            DashedCircles circles = Shape.Create<DashedCircles>(transform, EffectColor);
            {
                DashedCircles shape3 = Shape.Create<DashedCircles>(circles.transform, EffectColor);
                circles.transform.localPosition = new Vector3(Screen.width * 0.2f, Screen.height * -0.2f);
                shape3.transform.Rotate(0f, 180f, 45f);
                circles.size = 150f;
                shape3.size = 200f;
                circles.AnimateInOut(line.Duration * 1.8f);
                shape3.AnimateInOut(line.Duration * 2f);
            }
            LeanTween.scale(circles.gameObject, Vector3.one * 1.3f, line.Duration * 0.2f).setEase(Param.EaseBasic);
        }

        /// <summary>
        /// Builds the third part after its delay, offset by (-100, 100) and drifting to local x
        /// -50; as in the second part, characters only fade out on their own timing.
        /// </summary>
        IEnumerator AddThirdLine(LyricElement line, SDFFontSubsetAtlas atlas, float delay)
        {
            yield return new WaitForSeconds(delay);

            var mesh = CreateMesh(line, atlas);
            var isJapanese = IsJapanese(line.Data);
            if (isJapanese) ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Baseline);

            var t = mesh.transform;
            t.localScale *= GetAspect(mesh) * 0.2f;
            t.localPosition += new Vector3(-100f, 100f);
            LeanTween.moveLocalX(mesh.gameObject, -50f, line.Duration).setEase(Param.EaseBasic);

            foreach (var wordMesh in mesh)
            {
                foreach (var charMesh in wordMesh)
                {
                    var delay2 = charMesh.Element.Start - line.Start;
                    var duration = wordMesh.Element.Duration;
                    FadeOut(charMesh, duration + delay2, 1f);
                }
            }
        }
    }
}
