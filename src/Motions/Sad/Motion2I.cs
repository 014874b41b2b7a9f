/*
 * Shows a lyric over an animated background rectangle, with the second part mirroring the first.
 * First-part characters slide back from the left with the last character moving first. Second-part
 * characters slide back from the right with the first character moving first. Both parts come with
 * retracting horizontal rules. An effect container is created by AddEffect and later lifted by
 * Remove, so OnLineStart must run before Remove. Removal throws text and effects upward off screen
 * before destroying the object.
 */
namespace LyricSpeaker.Motions.Sad
{
    using System.Collections;
    using Core;
    using Text;
    using UnityEngine;
    using Util;

    //余命10年(泥だらけの薔薇)(水彩の水玉)
    internal class Motion2I : Motion
    {
        /// <summary>
        /// This is the stagger in seconds between successive characters or sub-lines; it is also
        /// passed to the background animation.
        /// </summary>
        private const float MOVE_DELAY = 0.1f;

        private Transform effectContainer;

        public override IEnumerator Remove(float duration)
        {
            // The exit takes 30% of duration, capped at 2s, e.g. 4 gives 1.2 and 10 gives 2.
            var time = Mathf.Min(duration*0.3f, 2);
            var texts = gameObject.GetComponentsInChildren<LyricTextMesh>();
            foreach(var mesh in texts)
            {
                var isJP = IsJapanese(mesh.Element.Data);

                //日本語の場合
                if(isJP)
                {
                    foreach(var l in mesh)
                    {
                        foreach(var c in l)
                        {
                            //行を上昇させて画面外に
                            var random = Random.Range(0, time*0.3f);
                            // Each character waits a random delay up to 0.3 of time and then rises
                            // 0.9 to 1.3 screen heights over 0.7 of time, so every rise ends by
                            // time.
                            var localPosition = c.transform.localPosition;
                            var y = localPosition.y + Screen.height*Random.Range(0.9f, 1.3f);
                            LeanTween.moveLocalY(c.gameObject, y, time*0.7f).setDelay(random).setEase(LeanTweenType.easeInCubic);
                            // The tilt runs for a fixed 4s with an integer angle from -40 to 39,
                            // longer than the longest exit time.
                            LeanTween.rotateZ(c.gameObject, Random.Range(-40, 40), 4).setEase(LeanTweenType.easeInCubic);
                        }
                    }
                }

                //日本語以外の場合
                else
                {
                    foreach(var l in mesh)
                    {
                        // For non-Japanese text whole sub-lines rise, each with its own random
                        // delay.
                        var random = Random.Range(0, time*0.3f);

                        //行を上昇させて画面外に
                        var y = l.transform.localPosition.y + Screen.height*Random.Range(0.9f, 1.3f);
                        LeanTween.moveLocalY(l.gameObject, y, time*0.7f).setDelay(random).setEase(LeanTweenType.easeInCubic);
                    }
                }
            }

            // The effect container rises 1.5 screen heights over the full exit time.
            LeanTween.moveLocalY(effectContainer.gameObject, Screen.height*1.5f, time).setEase(LeanTweenType.easeInCubic);

            yield return new WaitForSeconds(time);
            Object.Destroy(gameObject);
        }

        public override void OnDestroy()
        {
            this.effectContainer = null;
            base.OnDestroy();
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            BackgroundFill = true;
            StartCoroutine(_OnLineStart(line, atlas));
        }

        private IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var lines = line.SplitElement(2, false);

            //背景
            var bg = Shape.Create<BackgroundRect3>(transform, BackgroundColor);
            // The background animates in over the first part's duration capped at 0.9s, and it
            // sits 30 units behind the text.
            bg.AnimateIn(Mathf.Min(0.9f, lines[0].Duration), MOVE_DELAY);
            bg.transform.Translate(0, 0, 30);

            //1行目
            AddFirstLine(lines[0], atlas);
            // The rule retracts over the time until the next line, capped at 3s.
            AddLine1(Mathf.Min(line.DurationUntilNextLine(), 3));

            AddEffect(lines[0].DurationUntilNextLine());

            //2行目
            if(lines.Length > 1)
            {
                AddLine2(Mathf.Min(line.DurationUntilNextLine(), 3));
                AddSecondLine(lines[1], atlas);
            }

            // All setup happens before this first yield, so it runs during the OnLineStart call.
            yield return null;
        }

        private LyricTextMesh AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var isJP = IsJapanese(line.Data);
            var mesh = CreateMesh(line, atlas, 100, isJP ? 30 : 0);
            mesh.Align(HorizontalAlign.Left, VerticalAlign.Bottom);

            var textTransform = mesh.transform;
            textTransform.localScale *= GetAspect(mesh, 0.5f, 0.25f);
            textTransform.Translate(Screen.width*-0.1f, Screen.height*-0.1f, 0);

            FadeIn(mesh, 0, Mathf.Min(1, line.Duration));

            var right = -Screen.width*0.3f;
            // The slide takes 20% of the parent line's duration, capped at 0.8s.
            var duration = Mathf.Min(line.Parent.Duration*0.2f, 0.8f);
            if(isJP)
            {
                // Delays count down from the string length minus one, e.g. 5 characters give
                // delays 0.4, 0.3, 0.2, 0.1 and 0, so the last character moves first.
                var charsCount = line.Data.Length;
                var countChar = charsCount - 1;
                foreach(var l in mesh)
                {
                    foreach(var c in l)
                    {
                        var delay = countChar*MOVE_DELAY;
                        var localX = c.transform.localPosition.x;

                        // The offset is negative, so characters start 0.3 screen widths to the
                        // left and ease back to their recorded X.
                        c.transform.Translate(right, 0, 0);

                        LeanTween.moveLocalX(c.gameObject, localX, duration).setEase(Param.EaseBasic).setDelay(delay);

                        countChar--;
                    }
                }
            }
            else
            {
                // Non-Japanese text staggers by sub-line, counting down from the number of
                // children.
                var linesCount = line.Children.Length;
                var countLine = linesCount - 1;
                foreach(var l in mesh)
                {
                    var delay = countLine*MOVE_DELAY;
                    var localX = l.transform.localPosition.x;

                    l.transform.Translate(right, 0, 0);

                    LeanTween.moveLocalX(l.gameObject, localX, duration).setEase(Param.EaseBasic).setDelay(delay);

                    countLine--;
                }
            }

            return mesh;
        }

        private LyricTextMesh AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // This is the second part's offset within the parent line, and it is reused as the
            // fade-in length capped at 1s, e.g. starting 0.6s in gives a 0.6s fade.
            var start = line.Start - line.Parent.Start;
            var isJP = IsJapanese(line.Data);
            var mesh = CreateMesh(line, atlas, 100, isJP ? 30 : 0);

            mesh.Align(HorizontalAlign.Left, VerticalAlign.Bottom);

            var textTransform = mesh.transform;
            textTransform.localScale *= GetAspect(mesh, 0.4f, 0.15f);
            textTransform.Translate(Screen.width*-0.35f, Screen.height*-0.3f, 0);

            FadeIn(mesh, 0, Mathf.Min(1, start));

            var left = Screen.width*0.3f;
            var duration = Mathf.Min(line.Parent.Duration*0.2f, 0.8f);
            if(isJP)
            {
                // Delays count upward from 0 and the start offset is 0.3 screen widths to the
                // right, which mirrors the first line.
                var countChar = 0;
                foreach(var l in mesh)
                {
                    foreach(var c in l)
                    {
                        var delay = countChar*MOVE_DELAY;
                        var localX = c.transform.localPosition.x;

                        c.transform.Translate(left, 0, 0);

                        LeanTween.moveLocalX(c.gameObject, localX, duration).setEase(Param.EaseBasic).setDelay(delay);

                        countChar++;
                    }
                }
            }
            else
            {
                var countChar = 0;

                foreach(var l in mesh)
                {
                    var delay = countChar*MOVE_DELAY;
                    var localX = l.transform.localPosition.x;

                    l.transform.Translate(left, 0, 0);

                    LeanTween.moveLocalX(l.gameObject, localX, duration).setEase(Param.EaseBasic).setDelay(delay);

                    countChar++;
                }
            }

            return mesh;
        }

        private void AddLine1(float duration)
        {
            var start = new Vector2(Screen.width*0.6f, Screen.height*0.28f);
            var end = new Vector2(Screen.width*0.1f, Screen.height*0.28f);

            var shape = Shape.Create<Shape>(transform, ForegroundColor);
            // The value runs from 1 to 0, so the line starts at full length and its tip retracts
            // from the end toward the start point at 0.6 screen widths.
            LeanTween.value(shape.gameObject, 1, 0, duration).setEase(Param.EaseBasic)
                .setOnUpdate((float value) =>
                {
                     shape.DrawLine(start, start + (end - start)*value, 2);
                });
        }

        private void AddLine2(float duration)
        {
            var end1 = new Vector2(Screen.width*-0.6f, Screen.height*-0.32f);
            var end2 = new Vector2(Screen.width*-0.6f, Screen.height*-0.34f);

            var start1 = new Vector2(Screen.width*0.2f, Screen.height*-0.32f);
            var start2 = new Vector2(Screen.width*0.05f, Screen.height*-0.34f);

            var shapeLine1 = Shape.Create<Shape>(transform, ForegroundColor);
            var shapeLine2 = Shape.Create<Shape>(transform, ForegroundColor);
            shapeLine2.builder.LineDash = Param.LineDash;
            // Both rules shrink toward their start points together, and the second one is dashed.
            LeanTween.value(shapeLine1.gameObject, 1, 0, duration).setEase(Param.EaseBasic)
                .setOnUpdate((float value) =>
                {
                     shapeLine1.DrawLine(start1, start1 + (end1 - start1)*value, 2);
                     shapeLine2.DrawLine(start2, start2 + (end2 - start2)*value, 2);
                });
        }

        private void AddEffect(float duration)
        {
            // A new container is created on each call and stored for Remove to lift.
            effectContainer = Shape.Create(transform).transform;

            //右下の矩形の集合
            var rect = Shape.Create<ConcentricRectangles>(effectContainer, EffectColor);
            rect.transform.Translate(Screen.width*0.4f, Screen.height*-0.4f, 0);
            rect.size = 200;
            rect.SetDefaultProp();

            var morph = Shape.Create<MorphElement>(effectContainer, EffectColor);
            morph.transform.Translate(Screen.width*-0.3f, Screen.height*0.4f, 0);
            morph.AnimateIn(duration, 300);

            // The whole container, rectangles and morph alike, grows to 1.2 scale over the same
            // duration.
            LeanTween.scale(effectContainer.gameObject, Vector3.one*1.2f, duration).setEase(Param.EaseBasic);
        }
    }
}
