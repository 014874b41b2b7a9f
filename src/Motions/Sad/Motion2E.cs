/*
 * Shows the first part of a lyric line rising into place with an elastic ease and accents it with
 * vertical lines. When the second part's start time arrives, three meshes slide down to staggered
 * heights. The first two hold scrambled mixes of the characters of both parts, and the last holds
 * the real second part, which reads as a gradual morph. Every mesh created is kept in the meshes
 * list. Remove uses that list to push the stack apart and fade it. The list is created in
 * OnLineStart and emptied in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using LyricSpeaker.Text;
using LyricSpeaker.Util;

namespace LyricSpeaker.Motions.Sad
{
    class Motion2E : Motion
    {
        /// <summary>
        /// Meshes are kept in creation order: the first part, the 33% blend, the 66% blend, then
        /// the real second part.
        /// </summary>
        List<LyricTextMesh> meshes;

        public override IEnumerator Remove(float duration)
        {
            float endDuration = Mathf.Min(duration, 0.5f);
            // With a single mesh the meshes only fade. Otherwise the first part and the first
            // blend go up 200 units and the rest go down 200, splitting the stack.
            if (meshes.Count > 1)
            {
                for (int i = 0; i < meshes.Count; i++)
                {
                    var mesh = meshes[i];
                    float y = mesh.transform.position.y;
                    if (i < 2)
                    {
                        // The target keeps the world y plus 200 but sets world x and z to zero.
                        LeanTween.move(mesh.gameObject, new Vector3(0, y + 200, 0), endDuration);
                    }
                    else
                    {
                        LeanTween.move(mesh.gameObject, new Vector3(0, y - 200, 0), endDuration);
                    }
                }
            }
            foreach (var mesh in meshes)
            {
                Motion.FadeOut(mesh, 0, endDuration);
            }

            yield return new WaitForSeconds(endDuration);
            Destroy(gameObject);
        }

        public override void OnDestroy()
        {
            meshes.Clear();
            meshes = null;
        }

        public override void OnLineStart(Core.LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // The list must exist before the coroutine starts. The coroutine runs up to its first
            // yield immediately, which adds the first mesh.
            meshes = new List<LyricTextMesh>();

            StartCoroutine(_OnLineStart(line, atlas));
        }

        IEnumerator _OnLineStart(Core.LyricElement line, SDFFontSubsetAtlas atlas)
        {
            BackgroundFill = false;

            var lines = line.SplitElement(2, false);

            meshes.Add(AddFirstLine(lines[0], atlas));

            if (lines.Length > 1)
            {
                yield return new WaitForSeconds(lines[1].Start - line.Start);

                // The slide to the lower positions is capped at 1.5 s.
                var duration = Mathf.Min(lines[1].DurationUntilNextLine(), 1.5f);

                // Each blend lands at its fraction of this offset. With a 1080-pixel-high screen
                // the stops are about −200, −399 and −605.
                float yMove = -Screen.height * 0.56f;

                string textA = lines[0].Data.Trim();
                string textB = lines[1].Data.Trim();
                // Passing true marks the two blends as in-between text, which gets faint random
                // alpha and fades out after arriving.
                bool overlay = true;
                meshes.Add(AddSecondLine(Lerp(textA, textB, 0.33f), atlas, duration, yMove * 0.33f, overlay));
                meshes.Add(AddSecondLine(Lerp(textA, textB, 0.66f), atlas, duration, yMove * 0.66f, overlay));
                meshes.Add(AddSecondLine(lines[1], atlas, duration, yMove));
            }
        }

        LyricTextMesh AddFirstLine(Core.LyricElement line, SDFFontSubsetAtlas atlas)
        {
            bool isJapanese = Motion.IsJapanese(line.Data);
            var mesh = CreateMesh(line, atlas, 100, isJapanese ? 400 : 0);
            mesh.Align(HorizontalAlign.Center, VerticalAlign.Middle);

            var tr = mesh.transform;
            tr.localScale *= Motion.GetAspect(mesh, 0.8f, 0.11f);
            tr.Translate(0, Screen.height * 0.32f, 0);

            var disappearDelay = line.DurationUntilNextLine();
            LeanTweenType func = LeanTweenType.easeOutElastic;

            if (isJapanese)
            {
                foreach (var element in mesh)
                {
                    foreach (var m in element)
                    {
                        float destY = m.transform.localPosition.y;
                        // Each character starts between 1 and 1.5 screen heights below its place.
                        // It rises back with an elastic ease over the time until the next line.
                        m.transform.Translate(0, Screen.height * -Random.Range(1, 1.5f), 0);
                        LeanTween.moveLocalY(m.gameObject, destY, disappearDelay).setEase(func)
                            .setOvershoot(0.05f).setPeriod(0.5f);
                    }
                }
            }
            else
            {
                foreach (var m in mesh)
                {
                    float destY = m.transform.localPosition.y;
                    m.transform.Translate(0, Screen.height * -Random.Range(0.7f, 1.3f), 0);
                    LeanTween.moveLocalY(m.gameObject, destY, disappearDelay).setEase(func)
                        .setOvershoot(0.05f).setPeriod(0.5f);
                }
            }

            // The effect lasts at most 1 s. Its width is the text's visible width times the mesh
            // scale, so the lines spread across the text as drawn.
            AddEffect(Mathf.Min(line.DurationUntilNext(), 1), mesh.VisibleWidth * mesh.transform.localScale.x);

            return mesh;
        }

        LyricTextMesh AddSecondLine(string text, SDFFontSubsetAtlas atlas, float duration, float yMove, bool isBetweenText = false)
        {
            // Wraps a blend string in a line element so it goes through the same mesh path as a
            // real lyric.
            var line = LyricElementExtension.CreateFromString(text, Core.LyricElementType.Line, 0);
            return AddSecondLine(line, atlas, duration, yMove, isBetweenText);
        }

        LyricTextMesh AddSecondLine(Core.LyricElement line, SDFFontSubsetAtlas atlas, float duration, float yMove, bool isBetweenText = false)
        {
            bool isJapanese = Motion.IsJapanese(line.Data);

            var mesh = CreateMesh(line, atlas, 100, isJapanese ? 500 : 0);
            mesh.Align(HorizontalAlign.Center, VerticalAlign.Middle);
            var tr = mesh.transform;

            tr.localScale *= Motion.GetAspect(mesh, 0.8f, 0.11f);
            // Each mesh starts at 28% of the height, just under the first part's 32%. Then each
            // glyph's local y is tweened to yMove.
            tr.Translate(0, Screen.height * 0.28f, 0);

            foreach (var element in mesh)
            {
                if (isJapanese)
                {
                    foreach (var m in element)
                    {
                        LeanTween.moveLocalY(m.gameObject, yMove, duration).setEase(Param.EaseBasic);
                    }
                }
                else
                {
                    foreach (var m in mesh)
                    {
                        LeanTween.moveLocalY(m.gameObject, yMove, duration).setEase(Param.EaseBasic);
                    }
                }
            }

            if (isBetweenText)
            {
                foreach (var element in mesh)
                {
                    foreach (var m in element)
                    {
                        // Each character gets a random alpha from 0.1 to 0.4. After the slide
                        // ends, the whole blend fades out over 1 s.
                        m.Alpha = Random.Range(0.1f, 0.4f);
                    }
                }
                Motion.FadeOut(mesh, duration, 1);
            }

            return mesh;
        }

        /// <summary>
        /// Shuffles both strings' characters, keeps floor(lenA·(1−n)) from the first and
        /// floor(lenB·n) from the second, and joins them. For 6 and 9 characters at n = 0.33, it
        /// keeps 4 and 2, giving a 6-character mix.
        /// </summary>
        static string Lerp(string aStr, string bStr, float n)
        {
            var a = aStr.ToArray();
            var b = bStr.ToArray();
            a.Shuffle();
            b.Shuffle();
            a = a.Take(Mathf.FloorToInt(a.Length * (1.0f - n))).ToArray();
            b = b.Take(Mathf.FloorToInt(b.Length * n)).ToArray();
            // When both takes round down to zero, the nearer original is returned whole. For
            // example, two one-character strings at n = 0.33 keep 0 and 0, so the result is aStr.
            if (a.Length == 0 && b.Length == 0)
                return n < 0.5 ? aStr : bStr;
            return new string(a.Concat(b).ToArray());
        }

        void AddEffect(float duration, float width)
        {
            const int lineNum = 5;
            for (int i = 0; i < lineNum; i++)
            {
                var line = Shape.Create<Shape>(transform, ForegroundColor);
                // About 30% of the lines are dashed.
                if (Random.value > 1 - 0.3f)
                {
                    line.builder.LineDash = Param.LineDash;
                }

                float dt = Random.Range(0, duration * 0.35f);
                float x = ((i / (float) lineNum) - 0.4f + Random.Range(-0.1f, 0.1f)) * width;
                float y = Screen.height * 0.15f + Random.Range(-100, 100);
                float height = Screen.height * 0.5f;

                // In the first half the upper end climbs from y − height to y, so the line grows
                // upward from its bottom end.
                LeanTween.value(gameObject, 1, 0, duration / 2).setEase(Param.EaseBasic)
                    .setDelay(dt)
                    .setOnUpdate(value =>
                    {
                        line.DrawLine(new Vector2(x, y - height * value), new Vector2(x, y - height), 2);
                    });
                // Delayed by dt plus half the duration, so it begins exactly as the growth ends.
                // The bottom end then rises to y, shrinking the line into its top.
                LeanTween.value(gameObject, 1, 0, duration / 2).setEase(LeanTweenType.easeInOutCubic)
                    .setDelay(dt + duration / 2)
                    .setOnUpdate(value =>
                    {
                        line.DrawLine(new Vector2(x, y), new Vector2(x, y - height * value), 2);
                    });
            }
        }
    }
}
