/*
 * Plays a lyric line as up to three staggered text blocks with shape effects, then spins and fades
 * them out on removal. OnLineStart launches a coroutine that splits the line into at most three
 * parts and waits until each part's start time before building it. A single part is shown in the
 * large second-line style and stored in mesh2. The three stored meshes are the only state that
 * Remove and OnDestroy share with that coroutine. Remove animates only the meshes that exist,
 * because it may run before the later parts have appeared.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using System.Collections;
using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{
    /// <summary>
    /// Motion that keeps a reference to each line block it builds so that Remove can animate them
    /// out separately.
    /// </summary>
    class Motion3G : Motion
    {
        /// <summary>
        /// Each field stays null until its part is built, and OnDestroy sets all three back to
        /// null.
        /// </summary>
        private LyricTextMesh mesh1, mesh2, mesh3;

        public override IEnumerator Remove(float duration)
        {
            var easeRot = LeanTweenType.easeInCubic;
            var easeFade = LeanTweenType.easeInOutQuad;

            // Spin and fade time is 30% of the allowed duration, capped at 0.4 s: duration 1 gives
            // 0.3 s and duration 2 gives 0.4 s.
            var fadeDuration = Mathf.Min(0.4f, duration * 0.3f);

            // animation

            if (mesh1 != null)
            {
                // mesh1 was left at -90 degrees by AddFirstLine, so turning to -180 adds a further
                // quarter turn.
                LeanTween
                    .rotateLocal(mesh1.gameObject, new Vector3(0, 0, -180), fadeDuration)
                    .setEase(easeRot);
                FadeOut(mesh1, 0.0f, fadeDuration, easeFade);
            }

            if (mesh2 != null)
            {
                LeanTween
                    .rotateLocal(mesh2.gameObject, new Vector3(0, 0, -90), fadeDuration)
                    .setEase(easeRot);
                FadeOut(mesh2, 0.0f, fadeDuration, easeFade);
            }

            if (mesh3 != null)
            {
                LeanTween
                    .rotateLocal(mesh3.gameObject, new Vector3(0, 0, 90), fadeDuration)
                    .setEase(easeRot);
                FadeOut(mesh3, 0.0f, fadeDuration, easeFade);
            }

            // wait for animation

            yield return new WaitForSeconds(fadeDuration);
            // The destroy waits for the tweens, so the fade-out can be seen before the object goes
            // away.
            Destroy(gameObject);
        }

        public override void OnDestroy()
        {
            mesh1 = null;
            mesh2 = null;
            mesh3 = null;
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }

        private IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // Part 0 always exists. Parts 1 and 2 are handled only when the split returns that
            // many.
            var lines = line.SplitElement(3);

            if (lines.Length == 1)
            {
                mesh2 = AddSecondLine(lines[0], atlas);
            }
            else
            {
                mesh1 = AddFirstLine(lines[0], atlas);
            }

            if (lines.Length > 1)
            {
                // Both waits are relative to the previous wait. Line start 10, parts at 11.5 and
                // 13 give two waits of 1.5 s each, so every part appears at its own start time.
                yield return new WaitForSeconds(lines[1].Start - line.Start);
                mesh2 = AddSecondLine(lines[1], atlas);
            }

            if (lines.Length > 2)
            {
                yield return new WaitForSeconds(lines[2].Start - lines[1].Start);
                mesh3 = AddThirdLine(lines[2], atlas);
            }
        }

        /// <summary>
        /// Builds the first part as a small block turned -90 degrees at the left of the screen. Its
        /// characters slide in and fade in at their sung times.
        /// </summary>
        private LyricTextMesh AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = CreateMesh(line, atlas);
            var isJapanese = IsJapanese(line.Data);

            if (isJapanese)
            {
                ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);
            }

            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Baseline);

            var t = mesh.transform;
            // Scales the mesh by the value that GetAspect returns for these two factors, so the
            // block's size depends on the text.
            t.localScale *= GetAspect(mesh, 0.3f, 0.09f);
            t.localPosition += new Vector3(Screen.width * -0.35f, Screen.height * 0.1f, 0);
            t.localEulerAngles = new Vector3(0, 0, -90);

            // The burst effect lasts as long as the line, capped at 0.3 s.
            AddFirstEffect(t.localPosition, Mathf.Min(0.3f, line.Duration));

            foreach (var word in mesh)
            {
                foreach (var character in word)
                {
                    // Delay is measured from the start of this part, so the first character
                    // appears at once and later characters follow the lyric timing.
                    var delay = character.Element.Start - line.Start;
                    var originX = character.transform.localPosition.x;

                    // Translate works along the character's own axes, so the 50-unit offset
                    // follows the block's rotation. The tween then returns the character to its
                    // laid-out local x.
                    character.transform.Translate(50, 0, 0);
                    LeanTween.moveLocalX(character.gameObject, originX, word.Element.DurationUntilNextLine())
                        .setDelay(delay)
                        .setEase(Param.EaseBasic);

                    Motion.FadeIn(character, delay, 0.5f);
                }
            }

            return mesh;
        }

        /// <summary>
        /// Draws a black ConcentricRectangles shape at the first line's position and grows it from
        /// zero to the larger screen dimension. The second argument shrinks from 30 to 1 at the
        /// same time.
        /// </summary>
        private void AddFirstEffect(Vector3 center, float duration)
        {
            var shape = Shape.Create<ConcentricRectangles>(transform, Color.black);
            shape.transform.localPosition = center;

            var maxsize = Mathf.Max(Screen.width, Screen.height);

            // The tween runs on this motion's GameObject. At value 0.5 on a 1920x1080 screen the
            // draw call receives 960 and 15.5.
            LeanTween.value(gameObject, 0, 1, duration)
                .setEase(Param.EaseBasic)
                .setOnUpdate(value => {
                    shape.DrawCircle(maxsize * value, Mathf.Lerp(30, 1, value));
                });
        }

        /// <summary>
        /// Builds the largest block, upper left of centre. Japanese text is animated per character
        /// and other text per word.
        /// </summary>
        private LyricTextMesh AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = CreateMesh(line, atlas);
            var isJapanese = IsJapanese(line.Data);

            // Unlike the other two parts, alignment is done here before the kana resize.
            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Middle);

            if (isJapanese)
            {
                ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);
            }

            var t = mesh.transform;
            t.localScale *= GetAspect(mesh, 0.6f, 0.3f);
            t.localPosition += new Vector3(Screen.width * -0.2f, Screen.height * 0.3f);

            if (isJapanese)
            {
                foreach (var word in mesh)
                {
                    foreach (var character in word)
                    {
                        var delay = character.Element.Start - line.Start;
                        var duration = word.Element.Duration;
                        var toDuration = word.Element.DurationUntilNextLine();

                        // Japanese characters start raised and randomly tilted, then settle upright.
                        character.transform.localPosition += new Vector3(0, 20, 0);
                        // Random.Range with int arguments excludes the maximum, so the tilt is a
                        // whole number of degrees from -20 to 19.
                        character.transform.localEulerAngles += new Vector3(0, 0, Random.Range(-20, 20));

                        Motion.FadeIn(character, delay, duration);

                        // The tween goes to local y 0, not to a stored position, and settles over
                        // the time until the next line rather than over the word's own duration.
                        LeanTween.moveLocalY(character.gameObject, 0, toDuration)
                            .setEase(Param.EaseBasic)
                            .setDelay(delay);

                        LeanTween.rotateLocal(character.gameObject, Vector3.zero, toDuration)
                            .setEase(Param.EaseBasic)
                            .setDelay(delay);
                    }
                }
            }
            else
            {
                // Non-Japanese text moves whole words, each starting 20 units high and fading in
                // over its word's duration.
                foreach (var word in mesh)
                {
                    var delay = word.Element.Start - line.Start;

                    word.transform.localPosition += new Vector3(0, 20, 0);

                    Motion.FadeIn(word, delay, word.Element.Duration);

                    LeanTween.moveLocalY(word.gameObject, 0, word.Element.DurationUntilNextLine())
                        .setEase(Param.EaseBasic)
                        .setDelay(delay);
                }
            }

            return mesh;
        }

        /// <summary>
        /// Builds the right-aligned lower block, which drifts left for the whole line while its
        /// characters or words slide in from the right.
        /// </summary>
        private LyricTextMesh AddThirdLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = CreateMesh(line, atlas);
            var isJapanese = IsJapanese(line.Data);

            if (isJapanese)
            {
                ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);
            }

            Layout.Align(mesh, HorizontalAlign.Right, VerticalAlign.Baseline);

            var t = mesh.transform;
            var aspect = GetAspect(mesh, 0.6f, 0.12f);
            t.localScale *= aspect;

            // Both x values add the scaled visible width so that the right-aligned text sits to
            // the right of the anchor. The drift covers 10% of the screen width, for example 192
            // units on a 1920-wide screen.
            var fromX = Screen.width * -0.1f + mesh.VisibleWidth * aspect;
            var toX = Screen.width * -0.2f + mesh.VisibleWidth * aspect;
            t.localPosition += new Vector3(fromX, Screen.height * -0.2f);

            // The whole mesh drifts until the next line. The per-character and per-word tweens
            // below move the children inside it.
            LeanTween.moveLocalX(mesh.gameObject, toX, line.DurationUntilNext())
                .setEase(Param.EaseBasic);

            if (isJapanese)
            {
                foreach (var word in mesh)
                {
                    foreach (var character in word)
                    {
                        var delay = character.Element.Start - line.Start;
                        var duration = word.Element.Duration;
                        var moveX = character.transform.localPosition.x;

                        // Characters start 100 units right and slide back within their own word's
                        // duration, not until the next line.
                        character.transform.Translate(100, 0, 0);
                        character.transform.localEulerAngles += new Vector3(0, 0, Random.Range(-20, 20));

                        Motion.FadeIn(character, delay, duration);

                        LeanTween.moveLocalX(character.gameObject, moveX, duration)
                            .setEase(Param.EaseBasic)
                            .setDelay(delay);

                        LeanTween.rotateLocal(character.gameObject, Vector3.zero, duration)
                            .setEase(Param.EaseBasic)
                            .setDelay(delay);
                    }
                }
            }
            else
            {
                // Non-Japanese words start 100 units right and return to their own local x within
                // the word's duration.
                foreach (var word in mesh)
                {
                    var delay = word.Element.Start - line.Start;
                    var duration = word.Element.Duration;
                    var moveX = word.transform.localPosition.x;

                    word.transform.Translate(100, 0, 0);

                    Motion.FadeIn(word, delay, duration);

                    LeanTween.moveLocalX(word.gameObject, moveX, duration)
                        .setEase(Param.EaseBasic)
                        .setDelay(delay);
                }
            }

            AddThirdEffect(line.DurationUntilNext());

            return mesh;
        }

        /// <summary>
        /// Places animated DashedCircles on the third speaker unit's position and size, lasting
        /// until the next line.
        /// </summary>
        private void AddThirdEffect(float duration)
        {
            var su = Param.SpeakerUnits[2];
            var shape = Shape.Create<DashedCircles>(transform, EffectColor);

            shape.transform.localPosition = new Vector3(su.position.x, su.position.y);
            shape.size = su.size * 1.0f;

            shape.AnimateInOut(duration);
        }
    }
}
