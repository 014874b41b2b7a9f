/*
 * Plays a two-part lyric animation. The line is split into at most two parts. The first part
 * slides letter by letter into the lower-left of the screen while a sweeping fireworks line and
 * dashed circles play. If there is a second part, it drops in above the first after 70% of the
 * first part's duration. OnLineStart hands the work to a coroutine so it can wait between parts
 * without blocking. Remove enlarges the whole object by 10% and fades it out over at most 0.8 s,
 * then destroys it.
 */
using System.Collections;

using UnityEngine;

using LyricSpeaker.Text;
using LyricSpeaker.Util;

namespace LyricSpeaker.Motions.Sad
{
    class Motion2D : Motion
    {
        public override IEnumerator Remove(float duration)
        {
            // The exit length is capped at 0.8 s, so a duration of 2 gives 0.8 and 0.5 gives 0.5.
            // The scale, the fade and the wait all use this value, so the object is destroyed just
            // as the tweens end.
            float endDuration = Mathf.Min(duration, 0.8f);
            LeanTween.scale(gameObject, Vector3.one * 1.1f, endDuration).setEase(Param.EaseBasic);
            Motion.FadeOutAll(gameObject, 0, endDuration);

            yield return new WaitForSeconds(endDuration);
            Destroy(gameObject);
        }

        public override void OnLineStart(Core.LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }

        IEnumerator _OnLineStart(Core.LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // The background fill is switched off before the base setup runs.
            BackgroundFill = false;

            base.OnLineStart(line, atlas);

            AddEffect(line.Duration);

            // The split returns at most two parts, so lines[1] exists only when the length check
            // below passes.
            var lines = line.SplitElement(2, false);
            AddFirstLine(lines[0], atlas, lines[0].DurationUntilNext());
            if (lines.Length > 1)
            {
                var firstEnd = lines[0].Duration;
                // The second part starts before the first one ends. For example, a 3 s first part
                // brings in the second at 2.1 s.
                yield return new WaitForSeconds(firstEnd * 0.7f);
                AddSecondLine(lines[1], atlas, firstEnd);
            }
        }

        void AddFirstLine(Core.LyricElement line, SDFFontSubsetAtlas atlas, float delay)
        {
            var mesh = CreateMesh(line, atlas, 100, 0);
            bool isJapanese = Motion.IsJapanese(line.Data);
            mesh.Align(HorizontalAlign.Left, VerticalAlign.Baseline);

            if (isJapanese) Motion.ResizeKana(mesh, 0.5f, VerticalAlign.Baseline);

            var tr = mesh.transform;
            // The first part is scaled to the aspect factor at 70% and moved to 45% of the screen
            // width left and 40% of the height down.
            tr.localScale *= Motion.GetAspect(mesh) * 0.7f;
            tr.Translate(Screen.width * -0.45f, Screen.height * -0.4f, 0);

            Motion.FadeIn(mesh, 0, line.Duration * 0.5f);

            var disappearDelay = line.DurationUntilNextLine();
            if (isJapanese)
            {
                // Each character starts 30 + 10·j units to the right of its resting x. All
                // characters share one tween length, so characters further along travel further
                // and faster, and they all settle together. For example, the third character (j =
                // 2) starts 50 units out.
                int j = 0;
                foreach (var element in mesh)
                {
                    foreach (var m in element)
                    {
                        float destX = m.transform.localPosition.x;
                        m.transform.Translate(30 + j * 10, 0, 0);
                        // The random tilt of up to ±30 degrees is undone by the rotation tween
                        // over the same time as the slide.
                        m.transform.Rotate(0, 0, Random.Range(-30, 30));
                        LeanTween.moveLocalX(m.gameObject, destX, disappearDelay).setEase(Param.EaseBasic);
                        LeanTween.rotateLocal(m.gameObject, Vector3.zero, disappearDelay).setEase(Param.EaseBasic);
                        j++;
                    }
                }
            }
            else
            {
                int j = 0;
                foreach (var m in mesh)
                {
                    float destX = m.transform.localPosition.x;
                    // Whole elements use larger steps than single characters. The j = 2 element
                    // starts 90 units out.
                    m.transform.Translate(50 + j * 20, 0, 0);
                    LeanTween.moveLocalX(m.gameObject, destX, disappearDelay).setEase(Param.EaseBasic);
                    j++;
                }
            }
        }

        void AddSecondLine(Core.LyricElement line, SDFFontSubsetAtlas atlas, float delay)
        {
            bool isJapanese = Motion.IsJapanese(line.Data);

            var mesh = CreateMesh(line, atlas, 100, isJapanese ? 800 : 0);
            mesh.Align(HorizontalAlign.Left, VerticalAlign.Baseline);
            var tr = mesh.transform;

            // With an aspect factor above 0.5 the part is centred at that scale. Otherwise the
            // scale is fixed at 0.5 and the part is shifted left by (0.5 − aspect) screen widths.
            // For example, an aspect of 0.3 moves it 0.2 widths left.
            var aspect = Motion.GetAspect(mesh, 0.4f, 0.2f);
            if (aspect > 0.5f)
            {
                tr.Translate(0, Screen.height * 0.18f, 0);
                tr.localScale *= aspect;
            }
            else
            {
                tr.Translate(Screen.width * (aspect - 0.5f), Screen.height * 0.18f, 0);
                tr.localScale *= 0.5f;
            }

            Motion.FadeIn(mesh, 0, Mathf.Min(line.Duration, 2f));

            var disappearDelay = line.DurationUntilNextLine();
            if (isJapanese)
            {
                foreach (var element in mesh)
                {
                    foreach (var m in element)
                    {
                        float destY = m.transform.localPosition.y;
                        // dt is how far this character's own start lies after the part's start.
                        // Its drop, untilt and fade wait that long, so the characters settle in
                        // sung order. A character sung 0.6 s in starts moving at 0.6 s.
                        float dt = m.Element.Start - line.Start;
                        m.transform.Translate(0, 20, 0);
                        m.transform.Rotate(0, 0, Random.Range(-30, 30));
                        LeanTween.moveLocalY(m.gameObject, destY, disappearDelay).setEase(Param.EaseBasic)
                            .setDelay(dt);
                        LeanTween.rotateLocal(m.gameObject, Vector3.zero, disappearDelay).setEase(Param.EaseBasic)
                            .setDelay(dt);

                        Motion.FadeIn(m, dt, disappearDelay);
                    }
                }
            }
            else
            {
                foreach (var m in mesh)
                {
                    float destY = m.transform.localPosition.y;
                    float dt = m.Element.Start - line.Start;
                    m.transform.Translate(0, 20, 0);

                    LeanTween.moveLocalY(m.gameObject, destY, disappearDelay).setEase(Param.EaseBasic)
                        .setDelay(dt);

                    Motion.FadeIn(m, dt, disappearDelay);
                }
            }
        }

        void AddEffect(float duration)
        {
            // The fireworks shape starts 30% of the width left, 10% of the height up and 20 units
            // deep.
            var effect = Shape.Create<Fireworks>(transform, EffectColor);
            effect.Radius = 20;
            effect.lineDir = Vector2.left;
            effect.LineLength = 0;
            effect.transform.Translate(Screen.width * -0.3f, Screen.height * 0.1f, 20);

            // Over 80% of the line's duration the trailing line grows to 80% of the screen width
            // while the head sweeps from −0.4 to +0.4 screen widths. At the halfway value of 0.5
            // the length is 0.4 widths with the head at centre. When the sweep finishes, a pulse
            // in the background colour follows.
            LeanTween.value(gameObject, 0, 1, duration * 0.8f).setEase(Param.EaseBasic)
                .setOnUpdate(value =>
                {
                    effect.LineLength = value * Screen.width * 0.8f;

                    var pos = effect.transform.localPosition;
                    pos.x = Mathf.Lerp(-Screen.width * 0.4f, Screen.width * 0.4f, value);
                    effect.transform.localPosition = pos;
                })
                .setOnComplete(() => effect.Pulse(400, duration * 0.3f, BackgroundColor));

            var circles = Shape.Create<DashedCircles>(transform, EffectColor);
            circles.transform.Translate(Screen.width * -0.3f, Screen.height * -0.2f, 0);
            circles.size = 300;
            // The dashed circles animate in and out within the same 80% window as the sweep.
            circles.AnimateInOut(duration * 0.8f);
        }
    }
}
