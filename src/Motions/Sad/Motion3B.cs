/*
 * Shows a lyric line in up to three parts after an opening wipe: a full-size copy of the first
 * part slides left while a background and a stencil mask collapse vertically. The parts then
 * appear one by one at different screen positions. _OnLineStart runs as a coroutine so it can wait
 * each part's DurationUntilNext before building the next one. Each part fades in and slides
 * sideways, and Japanese text also straightens randomly tilted characters, while AddLine sends
 * fireworks trails in from the right to fixed points. Remove ends the motion with a circle
 * transition and a fade-out.
 */
using System.Collections;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{
    class Motion3B : Motion
    {
        public Motion3B() { }

        /// <summary>
        /// Uses half the given duration: 2s gives a 1s circle transition, a 0.5s fade-out of every
        /// object under this one, and destruction after 1s.
        /// </summary>
        public override IEnumerator Remove(float duration)
        {
            var duration2 = duration * 0.5f;
            BackgroundFill = true;
            TransitionCircle(duration2, new Vector3(0f, 0f, 20f), BackgroundColor, 6);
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
            // BackgroundFill is true only while the opening effect is built and is cleared before
            // the first part's regular mesh is created.
            BackgroundFill = true;

            var division = 3;
            var lines = line.SplitElement(division);
            AddFirstEffect(lines[0], atlas);

            BackgroundFill = false;
            AddFirstLine(lines[0], atlas);

            if (lines.Length > 1)
            {
                // Each wait is the previous part's DurationUntilNext, so the second and third
                // parts appear in turn rather than all at the line's start.
                yield return new WaitForSeconds(lines[0].DurationUntilNext());
                AddSecondLine(lines[1], atlas);
            }
            if (lines.Length > 2)
            {
                yield return new WaitForSeconds(lines[1].DurationUntilNext());
                AddThirdLine(lines[2], atlas);
            }
        }

        void AddFirstEffect(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var bg = AddBackground(BackgroundColor);
            bg.transform.Translate(0f, 0f, 10f); // Prevent clipping
            // The counter is raised before the mesh and the mask are created, and the mask's
            // _Stencil property receives the new value.
            _stencilID++;

            var mesh = CreateMesh(line, atlas);
            var isJapanese = IsJapanese(line.Data);
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Middle);
            if (isJapanese) ResizeKana(mesh, 0.8f, VerticalAlign.Middle);
            var t = mesh.transform;
            t.localScale *= GetAspect(mesh) * 1f;
            t.localPosition = Vector3.zero;

            var mask = AddBackground(BackgroundColor);
            mask.transform.Translate(0f, 0f, 10f); // Prevent clipping
            mask.material.shader = Shader.Find("Lyric Speaker/Mask");
            mask.material.SetFloat("_Stencil", _stencilID);

            // The wipe lasts 80% of the part but at most 0.5s: a 2s part gives 0.5s, a 0.4s part
            // gives 0.32s.
            var duration1 = Mathf.Min(line.Duration * 0.8f, 0.5f);
            LeanTween.moveLocalX(mesh.gameObject, -Screen.width * 0.45f, duration1).setEase(Param.EaseBasic);
            LeanTween.scaleY(mask.gameObject, 0f, duration1).setEase(Param.EaseBasic);
            // The full-size copy is destroyed when the background finishes collapsing, so it only
            // exists during the wipe; AddFirstLine builds the copy that stays.
            LeanTween.scaleY(bg.gameObject, 0f, duration1).setEase(Param.EaseBasic).setOnComplete(
                () => Destroy(mesh.gameObject)
            );
        }

        /// <summary>
        /// Starts the part 0.1 of the screen width left of its aligned position and slides it to
        /// -0.2 of the width while it fades in, both over the time until the next line.
        /// </summary>
        void AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = CreateMesh(line, atlas);
            var isJapanese = IsJapanese(line.Data);
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Middle);
            if (isJapanese) ResizeKana(mesh, 0.8f, VerticalAlign.Middle);

            var t = mesh.transform;
            t.localScale *= GetAspect(mesh) * 0.3f;
            t.localPosition += new Vector3(-Screen.width * 0.1f, 0f);

            var duration = line.DurationUntilNextLine();
            FadeIn (mesh, 0f, duration, LeanTweenType.easeOutQuart);
            LeanTween.moveLocalX(mesh.gameObject, -Screen.width * 0.2f, duration).setEase(Param.EaseBasic);

            if (isJapanese)
            {
                foreach (var wordMesh in mesh)
                {
                    foreach (var charMesh in wordMesh)
                    {
                        // Tilt is a whole number of degrees from -30 to 29, and each character
                        // turns back to zero over the same time as the slide.
                        charMesh.transform.localEulerAngles += new Vector3(0f, 0f, Random.Range(-30, 30));
                        LeanTween.rotateLocal(charMesh.gameObject, Vector3.zero, duration).setEase(Param.EaseBasic);
                    }
                }
            }

            AddLine(new Vector3(Screen.width * -0.3f, Screen.height * -0.3f, 2f), line.Duration);
            AddLine(new Vector3(Screen.width * -0.1f, Screen.height * +0.45f, 2f), line.Duration);
        }

        /// <summary>
        /// Works like AddFirstLine, but starts at (0.1, 0.3) of the screen size and slides to x =
        /// -0.1 of the width.
        /// </summary>
        void AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = CreateMesh(line, atlas);
            var isJapanese = IsJapanese(line.Data);
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Middle);
            if (isJapanese) ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);

            var t = mesh.transform;
            t.localScale *= GetAspect(mesh) * 0.3f;
            t.localPosition += new Vector3(Screen.width * 0.1f, Screen.height * 0.3f);

            var duration = line.DurationUntilNextLine();
            FadeIn (mesh, 0f, duration, LeanTweenType.easeOutQuart);
            LeanTween.moveLocalX(mesh.gameObject, -Screen.width * 0.1f, duration).setEase(Param.EaseBasic);

            if (isJapanese)
            {
                foreach (var wordMesh in mesh)
                {
                    foreach (var charMesh in wordMesh)
                    {
                        charMesh.transform.localEulerAngles += new Vector3(0f, 0f, Random.Range(-30, 30));
                        LeanTween.rotateLocal(charMesh.gameObject, Vector3.zero, duration).setEase(Param.EaseBasic);
                    }
                }
            }

            AddLine(new Vector3(Screen.width * -0.2f, Screen.height * -0.45f, 2f), line.Duration);
            AddLine(new Vector3(Screen.width * -0.4f, Screen.height * +0.30f, 2f), line.Duration);
        }

        /// <summary>
        /// Larger (0.4), it starts at (-0.3, -0.3) of the screen size, slides to -0.4 of the width,
        /// and gets one trail.
        /// </summary>
        void AddThirdLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = CreateMesh(line, atlas);
            var isJapanese = IsJapanese(line.Data);
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Middle);
            if (isJapanese) ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);

            var t = mesh.transform;
            t.localScale *= GetAspect(mesh) * 0.4f;
            t.localPosition += new Vector3(Screen.width * -0.3f, Screen.height * -0.3f);

            var duration = line.DurationUntilNextLine();
            FadeIn (mesh, 0f, duration, LeanTweenType.easeOutQuart);
            LeanTween.moveLocalX(mesh.gameObject, Screen.width * -0.4f, duration).setEase(Param.EaseBasic);

            if (isJapanese)
            {
                foreach (var wordMesh in mesh)
                {
                    foreach (var charMesh in wordMesh)
                    {
                        charMesh.transform.localEulerAngles += new Vector3(0f, 0f, Random.Range(-30, 30));
                        LeanTween.rotateLocal(charMesh.gameObject, Vector3.zero, duration).setEase(Param.EaseBasic);
                    }
                }
            }

            AddLine(new Vector3(Screen.width * -0.1f, Screen.height * -0.25f, 2f), line.Duration);
        }

        /// <summary>
        /// Moves a fireworks shape to goal in 80% of the duration, then shrinks its trail over the
        /// remaining 20% and calls ThinOut(0.3f, true); 1.5s gives a 1.2s flight and a 0.3s shrink.
        /// </summary>
        void AddLine(Vector3 goal, float duration)
        {
            var shape = Shape.Create<Fireworks>(transform, EffectColor);
            // The start point is 1000 units right of goal, relative to where Shape.Create placed
            // the shape; the flight itself ends exactly at goal.
            shape.transform.Translate(goal + Vector3.right * 1000f);
            shape.Radius = 15f;
            shape.lineDir = Vector2.right;
            shape.LineLength = 0f;

            var duration1 = duration * 0.8f;
            var duration2 = duration * 0.2f;
            var ease = Param.EaseBasic;
            LeanTween.moveLocal(shape.gameObject, goal, duration1).setEase(ease);
            // While moving, the trail length grows from 0 to 1000; it shrinks back to 0 over the
            // last 20 percent.
            LeanTween.value(shape.gameObject, 0f, 1f, duration1)
                .setEase(ease)
                .setOnUpdate(
                    (float value) => shape.LineLength = value * 1000
                );
            // setDelay(duration1) starts the shrink just as the flight and the growth end, so the
            // two value tweens never both write LineLength at once.
            LeanTween.value(shape.gameObject, 1f, 0f, duration2)
                .setDelay(duration1)
                .setEase(ease)
                .setOnUpdate(
                    (float value) => shape.LineLength = value * 1000
                ).setOnComplete(
                    () => shape.ThinOut(0.3f, true)
                );
        }
    }
}
