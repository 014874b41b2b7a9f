/*
 * Shows a lyric line in up to three centered parts over a BackgroundRect3 shape and a dashed
 * circle effect. _OnLineStart runs as a coroutine and waits the previous part's DurationUntilNext
 * before each later part. The first part grows in at center and rises toward the top when more
 * parts follow. The second part's words rise into place at center, and the third part's words rise
 * into place below center. Remove animates the background out, fades everything out and destroys
 * the object.
 */
using System.Collections;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;
using LyricSpeaker.Util;

namespace LyricSpeaker.Motions.Sad
{
    class Motion3C : Motion
    {
        /// <summary>
        /// Assigned only in _OnLineStart and read in Remove, so Remove expects a line to have
        /// started first.
        /// </summary>
        BackgroundRect3 background;

        public Motion3C() { }

        public override IEnumerator Remove(float duration)
        {
            // Teardown takes half the given duration but at most 0.8s: 3s gives 0.8s and 1s gives
            // 0.5s; the fade uses half of that.
            var duration2 = Mathf.Min(0.8f, duration / 2f);
            background.AnimateOut(duration2, 0.1f);
            FadeOutAll(gameObject, 0f, duration2 / 2);
            yield return new WaitForSeconds(duration2);
            Destroy(gameObject);
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }

        IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            BackgroundFill = true;
            background = Shape.Create<BackgroundRect3>(transform, BackgroundColor);

            var division = 3;
            var lines = line.SplitElement(division);
            AddEffect(line.Duration * 0.8f);

            // With a single part 0 is passed and no rise is scheduled; otherwise the first part
            // rises over the second part's time until the next line.
            if (lines.Length == 1)
            {
                AddFirstLine(lines[0], atlas, 0f);
            }

            if (lines.Length > 1)
            {
                AddFirstLine(lines[0], atlas, lines[1].DurationUntilNextLine());
                yield return new WaitForSeconds(lines[0].DurationUntilNext());
                AddSecondLine(lines[1], atlas);
            }
            if (lines.Length > 2)
            {
                yield return new WaitForSeconds(lines[1].DurationUntilNext());
                AddThirdLine(lines[2], atlas, lines[2].Start - line.Start);
            }
        }

        void AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas, float nextDuration)
        {
            var mesh = CreateMesh(line, atlas);
            var isJapanese = IsJapanese(line.Data);
            Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);
            if (isJapanese) ResizeKana(mesh, 0.8f, VerticalAlign.Middle);
            var t = mesh.transform;
            var duration = line.Duration;

            // The target is computed before the localScale change, from the original scale, with
            // the aspect capped at 8; the start uses the uncapped aspect. For aspect 10 and
            // original scale s, the mesh starts at 0.5s and grows to 2.4s.
            var scale = t.localScale * Mathf.Min(GetAspect(mesh), 8f) * 0.3f;
            t.localScale *= GetAspect(mesh) * 0.05f;
            LeanTween.scale(mesh.gameObject, scale, Mathf.Min(0.5f, duration)).setEase(Param.EaseBasic);

            FadeIn (mesh, 0f, duration, LeanTweenType.easeOutQuart);
            // The rise is delayed by the part's own duration, so it only starts after the part has
            // been sung.
            if (nextDuration > 0)
            {
                LeanTween.moveLocalY(mesh.gameObject, Screen.height * 0.3f, nextDuration).setDelay(duration)
                    .setEase(Param.EaseBasic);
            }
        }

        void AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = CreateMesh(line, atlas);
            var isJapanese = IsJapanese(line.Data);
            Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);
            if (isJapanese) ResizeKana(mesh, 0.8f, VerticalAlign.Middle);
            var t = mesh.transform;
            t.localScale *= Mathf.Min(GetAspect(mesh), 8f) * 0.5f;

            foreach (var wordMesh in mesh)
            {
                var element = wordMesh.Element;
                // Each word's aligned y is saved before it is pushed 100 units down and then
                // tweened back from its own offset; its fade-in lasts at least 1s.
                var goal = wordMesh.transform.localPosition.y;
                var delay = wordMesh.Element.Start - line.Start;
                var duration = Mathf.Max(element.Duration, 1f);
                wordMesh.transform.Translate(0f, -100);
                LeanTween.moveLocalY(wordMesh.gameObject, goal, element.DurationUntilNextLine()).setDelay(delay).setEase(Param.EaseBasic);
                FadeIn (wordMesh, delay, duration, LeanTweenType.easeOutQuart);
            }
        }

        void AddThirdLine(LyricElement line, SDFFontSubsetAtlas atlas, float delay)
        {
            var mesh = CreateMesh(line, atlas);
            var isJapanese = IsJapanese(line.Data);
            Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);
            if (isJapanese) ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);
            var t = mesh.transform;
            t.localScale *= Mathf.Min(GetAspect(mesh), 8f) * 0.4f;
            t.localPosition += new Vector3(0f, Screen.height * -0.3f);

            foreach (var wordMesh in mesh)
            {
                var element = wordMesh.Element;
                var goal = wordMesh.transform.localPosition.y;
                var delay2 = wordMesh.Element.Start - line.Start;
                var duration = Mathf.Max(element.Duration, 1f);
                wordMesh.transform.Translate(0f, -100f);
                LeanTween.moveLocalY(wordMesh.gameObject, goal, element.DurationUntilNextLine()).setDelay(delay2).setEase(Param.EaseBasic);
                FadeIn (wordMesh, delay2, duration, LeanTweenType.easeOutQuart);
            }
        }

        /// <summary>
        /// The circle grows to 1.1x and animates in and out in half the given duration;
        /// _OnLineStart passes 80% of the line, so this takes 40% of the line.
        /// </summary>
        void AddEffect(float duration)
        {
            var duration2 = duration / 2f;

            DashedCircles shape = Shape.Create<DashedCircles>(transform, EffectColor);
            shape.size = 150f;
            shape.transform.Translate(Screen.width * -0.3f, Screen.height * 0.2f, 0);
            LeanTween.scale(shape.gameObject, Vector3.one * 1.1f, duration2);
            shape.AnimateInOut(duration2);
        }
    }
}
