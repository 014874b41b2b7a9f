/*
 * Plays a lyric line as up to three staggered text blocks: a left block that slides in and out, a
 * large centred block, and a lower block revealed from behind a stencil mask and underlined by a
 * drawn line. The coroutine started by OnLineStart splits the line into at most three parts and
 * waits for their start times. Corner effects run from the second part onward. Remove lifts the
 * whole motion off the top of the screen and then destroys it.
 */
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace LyricSpeaker.Motions.Sad
{
    /// <summary>
    /// Motion that builds up to three timed text blocks without keeping references to them. Removal
    /// moves the whole GameObject at once.
    /// </summary>
    class Motion3H : Motion
    {
        public override IEnumerator Remove(float duration)
        {
            // Exit time is 20% of the allowed duration, capped at 0.8 s: duration 2 gives 0.4 s
            // and duration 5 gives 0.8 s.
            var moveDuration = Mathf.Min(duration * 0.2f, 0.8f);
            LeanTween.moveLocalY(gameObject, Screen.height, moveDuration)
                .setEase(Param.EaseBasic);

            yield return new WaitForSeconds(moveDuration);
            Destroy(gameObject);
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }

        private IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var lines = line.SplitElement(3);

            if (lines.Length == 1)
                AddSecondLine(lines[0], atlas);
            else
                AddFirstLine(lines[0], atlas);

            if (lines.Length > 1)
            {
                yield return new WaitForSeconds(lines[1].Start - line.Start);
                AddSecondLine(lines[1], atlas);

                // With exactly two parts the corner effects last until the next line. With three
                // parts they are started in the next block instead.
                if (lines.Length == 2)
                {
                    AddEffect(lines[1].DurationUntilNextLine());
                }
            }

            if (lines.Length > 2)
            {
                // The effects span the gap between parts 1 and 2. The third block is created
                // halfway through the gap, and baseDelay shifts its animations back by the same
                // half. With a 2 s gap the block is built after 1 s, and its first character still
                // appears at the third part's start.
                var duration = lines[2].Start - lines[1].Start;
                AddEffect(duration);

                yield return new WaitForSeconds(duration * 0.5f);
                AddThirdLine(lines[2], atlas, duration * 0.5f);
            }
        }

        /// <summary>
        /// Builds a left block whose characters slide in from the left and fade in from last to
        /// first. After the line ends they slide a further 50 units left and fade out.
        /// </summary>
        private LyricTextMesh AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var isJapanese = IsJapanese(line.Data);
            // Japanese text gets an extra creation argument of 30; other text gets 0.
            var mesh = CreateMesh(line, atlas, 100, isJapanese ? 30 : 0);

            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Baseline);

            var t = mesh.transform;
            t.localScale *= GetAspect(mesh, 0.65f, 0.2f);
            t.localPosition += new Vector3(Screen.width * -0.45f, Screen.height * -0.05f);

            var index = 0;
            var count = line.Data.Length;

            foreach (var word in mesh)
            {
                foreach (var character in word)
                {
                    var toDuration = line.DurationUntilNext();
                    var moveX = character.transform.localPosition.x;

                    character.transform.Translate(-100, 0, 0);

                    LeanTween.moveLocalX(character.gameObject, moveX, toDuration)
                        .setEase(Param.EaseBasic);

                    if (isJapanese)
                    {
                        character.transform.Rotate(0, 0, 20);

                        LeanTween.rotate(character.gameObject, Vector3.zero, toDuration)
                            .setEase(Param.EaseBasic);
                    }

                    // Delay falls linearly with index, so characters fade in from the end
                    // backwards. With count 4 and a line of 1 s, the cap is 0.5 and the delays are
                    // 0.5, 0.375, 0.25 and 0.125 s. count is the string length of the line data,
                    // while index counts the mesh's characters.
                    var delay = (1.0f - (index / (float)count)) * Mathf.Min(line.Duration, 0.5f);
                    // The fade is shortened so that it ends by the time the slide-in finishes.
                    Motion.FadeIn(character, delay, Mathf.Min(0.5f, toDuration - delay));

                    // Starts after the slide-in finishes and runs at the same time as the mesh
                    // fade-out scheduled below.
                    LeanTween.moveLocalX(character.gameObject, moveX - 50, 0.5f)
                        .setDelay(toDuration)
                        .setEase(Param.EaseBasic);

                    index++;
                }
            }

            Motion.FadeOut(mesh, line.DurationUntilNext(), 0.5f);

            return mesh;
        }

        /// <summary>
        /// Builds the large centred block. Characters start 50 units right and slide back until the
        /// next line.
        /// </summary>
        private LyricTextMesh AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var isJapanese = IsJapanese(line.Data);
            var mesh = CreateMesh(line, atlas, 100, isJapanese ? 30 : 0);

            Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Baseline);

            var t = mesh.transform;
            t.localScale *= GetAspect(mesh, 0.6f, 0.4f);
            t.localPosition += new Vector3(0, Screen.height * -0.05f);

            foreach (var word in mesh)
            {
                foreach (var character in word)
                {
                    // Halving the offset makes the characters fade in twice as fast as the sung
                    // timing: a character 1 s into the line appears after 0.5 s.
                    var delay = (character.Element.Start - line.Start) * 0.5f;
                    var toDuration = word.Element.DurationUntilNextLine();
                    var moveX  = character.transform.localPosition.x;

                    character.transform.Translate(50, 0, 0);

                    Motion.FadeIn(character, delay, 0.5f);

                    LeanTween.moveLocalX(character.gameObject, moveX, toDuration)
                        .setEase(Param.EaseBasic)
                        .setDelay(delay);
                }
            }

            return mesh;
        }

        /// <summary>
        /// Builds the lower-left block behind a stencil mask and drops characters or words into
        /// place from 50 units above.
        /// </summary>
        private LyricTextMesh AddThirdLine(LyricElement line, SDFFontSubsetAtlas atlas, float baseDelay)
        {
            var isJapanese = IsJapanese(line.Data);
            var mesh = CreateMesh(line, atlas, 100, isJapanese ? 30 : 0);

            Layout.Align(mesh, HorizontalAlign.Left, VerticalAlign.Top);

            var t = mesh.transform;
            t.localScale *= GetAspect(mesh, 0.6f, 0.15f);
            t.Translate(Screen.width * -0.4f, Screen.height * -0.2f);

            var material = mesh.GetComponent<MeshRenderer>().material;
            // Stencil reference 1 with NotEqual means the text is drawn only where the stencil
            // value is not 1.
            material.SetFloat("_Stencil", 1);
            material.SetFloat("_StencilComp", (float)CompareFunction.NotEqual);

            // The black mask rectangle gets the same stencil reference. Its centre is offset by
            // half of the scaled glyph bounds from the text's anchor, so it lines up with the
            // block.
            var shape = Shape.Create<Shape>(transform, Color.black, Shader.Find("Lyric Speaker/Mask"));
            shape.material.SetFloat("_Stencil", 1);

            var size = Vector3.Scale(mesh.VisibleGlyphBounds.size, t.localScale);
            shape.transform.localPosition = new Vector3(Screen.width * -0.4f + size.x * 0.5f, Screen.height * -0.2f + size.y * 0.5f);
            shape.DrawRect(size.x, size.y);

            if (isJapanese)
            {
                foreach (var word in mesh)
                {
                    foreach (var character in word)
                    {
                        // baseDelay moves each start back to the part's own time, because the
                        // block is created before that time.
                        var delay = (character.Element.Start - line.Start) + baseDelay;
                        var toDuration = character.Element.DurationUntilNextLine();
                        var moveY = character.transform.localPosition.y;

                        character.transform.Translate(0, 50, 0);
                        character.transform.localEulerAngles += new Vector3(0, 0, Random.Range(-20, 20));

                        Motion.FadeIn(character, delay, toDuration);

                        LeanTween.moveLocalY(character.gameObject, moveY, toDuration)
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
                foreach (var word in mesh)
                {
                    var delay = (word.Element.Start - line.Start) + baseDelay;
                    var toDuration = word.Element.DurationUntilNextLine();
                    var moveY = word.transform.localPosition.y;

                    word.transform.Translate(0, 50, 0);

                    Motion.FadeIn(word, delay, toDuration);

                    LeanTween.moveLocalY(word.gameObject, moveY, toDuration)
                        .setEase(Param.EaseBasic)
                        .setDelay(delay);
                }
            }

            // The underline lasts for the early half-gap plus the time until the next line, and is
            // as wide as the scaled text.
            AddLineEffect(baseDelay + line.DurationUntilNextLine(), mesh.VisibleWidth * t.localScale.x);

            return mesh;
        }

        /// <summary>
        /// Draws a 4-unit line along the text's baseline height. It starts 20% of the screen width
        /// left of the text's anchor and ends at the text's right edge. In the first half of the
        /// duration the line grows toward the goal. In the second half its start end moves to the
        /// goal: with duration 3 each half lasts 1.5 s.
        /// </summary>
        private void AddLineEffect(float duration, float width)
        {
            var start = new Vector2(Screen.width * -0.6f, Screen.height * -0.2f);
            var goal = new Vector2(Screen.width * -0.4f, Screen.height * -0.2f) + Vector2.right * width;

            var shape = Shape.Create<Shape>(transform, ForegroundColor);

            LeanTween.value(shape.gameObject, 0, 1, duration / 2.0f)
                .setEase(Param.EaseBasic)
                .setOnUpdate(value => {
                    shape.DrawLine(start, start + (goal - start) * value, 4.0f);
                });

            LeanTween.value(shape.gameObject, 1, 0, duration / 2.0f)
                .setDelay(duration / 2.0f)
                .setEase(Param.EaseBasic)
                .setOnUpdate(value => {
                    // As value goes from 1 to 0, the start point moves from the start position to
                    // the goal, so the line shrinks toward its right end.
                    shape.DrawLine(goal + (start - goal) * value, goal, 4.0f);
                });
        }

        /// <summary>
        /// Places two size-400 shapes in opposite corners, rectangles at the lower right and
        /// circles at the upper left. Both animate in over the given duration, and the circles also
        /// receive the background colour.
        /// </summary>
        private void AddEffect(float duration)
        {
            var shape1 = Shape.Create<ConcentricRectangles>(transform, EffectColor);
            shape1.size = 400;
            shape1.transform.Translate(Screen.width * 0.4f, Screen.height * -0.4f, 0);
            shape1.AnimateIn(duration);

            var shape2 = Shape.Create<ConcentricCircles>(transform, EffectColor);
            shape2.size = 400;
            shape2.transform.Translate(Screen.width * -0.4f, Screen.height * 0.4f, 0);
            shape2.AnimateIn(duration, BackgroundColor);
        }
    }
}
