/*
 * Lays out a lyric in two parts. The first part starts at the upper left rotated 90 degrees and
 * rights itself, while its characters drop into place, each timed to its own start. The second
 * part slides in at the lower left together with two drawn lines and a morphing shape. A lyric
 * that does not split is shown with the second-part layout only, so it still gets the effect. The
 * second part waits for its start offset within the whole line. Removal pushes the whole object
 * back to Z -800 before destroying it.
 */
namespace LyricSpeaker.Motions.Sad
{
    using System.Collections;
    using System.Collections.Generic;
    using Core;
    using Text;
    using UnityEngine;
    using Util;

    //余命10年(幽鬱の折れる滝)
    internal class Motion2H : Motion
    {
        public override IEnumerator Remove(float duration)
        {
            // The exit lasts duration capped at 0.4s, e.g. 0.25 stays 0.25. Destroy waits for the
            // same time so that the push-back can finish.
            var time = Mathf.Min(0.4f, duration);
            LeanTween.moveLocalZ(gameObject, -800, time).setEase(LeanTweenType.easeInCubic);
            yield return new WaitForSeconds(time);
            Object.Destroy(gameObject);
        }

        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }
        
        private IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            //歌詞を行に分ける(ふりがなを除外)
            var lines = line.SplitElement(2, false);

            // A single part skips the first-line layout and goes through AddSecondLine, which also
            // creates the line and morph effect.
            if(lines.Length == 1)
            {
                AddSecondLine(lines[0], atlas);
            }
            else
            {
                //1行目を追加
                AddFirstLine(lines[0], atlas);
            }

            if(lines.Length > 1)
            {
                // The wait is the second part's start offset within the line, e.g. a line starting
                // at 10.0 with its second part at 12.5 waits 2.5s.
                yield return new WaitForSeconds(lines[1].Start - line.Start);
                AddSecondLine(lines[1], atlas);
            }
        }

        private LyricTextMesh AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = CreateMesh(line, atlas, 100, 0);
            var isJP = IsJapanese(line.Data);
            mesh.Align(HorizontalAlign.Left, VerticalAlign.Middle);

            if(isJP) ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);

            //テキストの見た目を整える(テキストのスケール * 文字サイズ調整用のスケール)
            var textTransform = mesh.transform;
            textTransform.localScale *= GetAspect(mesh, 0.6f, 0.1f);
            textTransform.localPosition += new Vector3(Screen.width*-0.2f, Screen.height*0.3f, 0);
            // The mesh begins rotated 90 degrees about Z and turns back to 0 over 30% of the
            // line's duration, capped at 0.3s, e.g. 0.6s gives 0.18s.
            textTransform.localEulerAngles = new Vector3(0, 0, 90);

            LeanTween.rotateLocal(mesh.gameObject, new Vector3(0,0,0), Mathf.Min(0.3f, line.Duration*0.3f)).setEase(LeanTweenType.easeInCubic);

            if(isJP)
            {
                //文字ごと
                foreach(var l in mesh)
                {
                    foreach(var c in l)
                    {
                        // The delay is the character's start relative to the line, so each
                        // character animates when it is sung. In this Japanese branch the duration
                        // comes from the enclosing sub-element, not from the character.
                        var delay = c.Element.Start - line.Start;
                        var duration = l.Element.Duration;

                        //改行と最初の文字はパス
                        if(l.Element.Index <= 0 && c.Element.Index <= 3)
                        {
                            // This is reached for characters with index 0 to 3 inside a
                            // sub-element of index 0 or less. These characters only fade in over
                            // 0.1s with no drop, while index 4 onward takes the animated path.
                            FadeIn(c, 0, 0.1f);
                            continue;
                        }

                        var localY = c.transform.localPosition.y;

                        // Characters are lifted 50 units and then eased down to their recorded Y
                        // after their delay.
                        c.transform.localPosition += new Vector3(0, +50,0);

                        LeanTween.moveLocalY(c.gameObject, localY, duration).setEase(Param.EaseBasic).setDelay(delay);
                        FadeIn(c, delay, duration);
                    }
                }
            }

            //日本語以外の場合
            else
            {
                foreach(var c in mesh)
                {
                    var delay = c.Element.Start - line.Start;
                    // Outside Japanese text each element uses its own duration, and only the
                    // element with index 0 or less is shown without the drop.
                    var duration = c.Element.Duration;

                    //最初の文字はパス
                    if(c.Element.Index <= 0)
                    {
                        FadeIn(c, 0, 0.1f);
                        continue;
                    }

                    var localY = c.transform.localPosition.y;

                    ////必要な値を記録して位置を移動させる
                    c.transform.localPosition += new Vector3(0, +50,0);

                    LeanTween.moveLocalY(c.gameObject, localY, duration).setEase(Param.EaseBasic).setDelay(delay);
                    FadeIn(c, delay, duration);
                }
            }

            return mesh;
        }

        private LyricTextMesh AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var mesh = CreateMesh(line, atlas, 100, 0);
            var isJP = IsJapanese(line.Data);
            if(isJP) ResizeKana(mesh, 0.8f, VerticalAlign.Baseline);
            mesh.Align(HorizontalAlign.Left, VerticalAlign.Baseline);

            //テキストの見た目を整える(テキストのスケール * 文字サイズ調整用のスケール)
            var textTransform = mesh.transform;
            // The mesh is offset far to the left and then tweened to an absolute local X of -0.4
            // screen widths over the time until the next lyric, e.g. -768 on a 1920-wide screen.
            textTransform.localScale *= GetAspect(mesh, 0.7f, 0.3f);
            //左下に
            textTransform.localPosition += new Vector3(Screen.width*-0.55f, Screen.height*-0.3f, 0);

            LeanTween.moveLocalX(mesh.gameObject, Screen.width*-0.4f, line.DurationUntilNext()).setEase(Param.EaseBasic);

            if(isJP)
            {
                //文字ごと
                foreach(var l in mesh)
                {
                    foreach(var c in l)
                    {
                        var delay = c.Element.Start - line.Start;
                        var duration = l.Element.Duration;

                        // The recorded local X is the target. The 100-unit shift happens before
                        // the random tilt of -20 to 19 degrees, and both are undone from the
                        // character's delay over the sub-element duration.
                        var localX = c.transform.localPosition.x;

                        //なめらかに表示
                        c.transform.Translate(-100, 0, 0);
                        c.transform.localEulerAngles += new Vector3(0, 0, Random.Range(-20, 20));

                        FadeIn(c, delay, duration);

                        LeanTween.moveLocalX(c.gameObject, localX, duration).setEase(Param.EaseBasic).setDelay(delay);
                        LeanTween.rotateLocal(c.gameObject, Vector3.zero, duration).setEase(Param.EaseBasic).setDelay(delay);
                    }
                }
            }

            //日本語以外の場合
            else
            {
                foreach(var c in mesh)
                {
                    var delay = c.Element.Start - line.Start;
                    var duration = c.Element.Duration;

                    var localX = c.transform.localPosition.x;

                    ////必要な値を記録して位置を移動させる
                    c.transform.Translate(-100, 0, 0);


                    FadeIn(c, delay, duration);
                    LeanTween.moveLocalX(c.gameObject, localX, duration).setEase(Param.EaseBasic).setDelay(delay);
                }
            }

            // The effect lasts until the next lyric, the same span as the mesh drift.
            AddSecondEffect(line.DurationUntilNext());

            return mesh;
        }

        private void AddSecondEffect(float duration)
        {
            //左から伸びる線
            var line1 = Shape.Create<Shape>(transform, ForegroundColor);

            //左から伸びる点線
            var line2 = Shape.Create<Shape>(transform, ForegroundColor);
            // The second line is dashed, and both lines share the same timing.
            line2.builder.LineDash = Param.LineDash;

            var start1 = new Vector2(Screen.width*-0.5f, Screen.height*0.08f);
            var start2 = new Vector2(Screen.width*-0.6f, Screen.height*0.05f);

            // In the first half the far end of each line advances 500 units to the right.
            LeanTween.value(gameObject, 0, 1, duration/2).setEase(Param.EaseBasic)
                .setOnUpdate((float value) =>
                {
                     line1.DrawLine(start1, start1 + Vector2.right*500*value, 2);
                     line2.DrawLine(start2, start2 + Vector2.right*500*value, 2);
                });

            // In the second half the near end follows, so each line shrinks to nothing at its
            // right end, e.g. with duration 4 it grows from 0 to 2s and retracts from 2 to 4s.
            LeanTween.value(gameObject, 0, 1, duration/2).setDelay(duration/2).setEase(Param.EaseBasic)
                .setOnUpdate((float value) =>
                {
                    line1.DrawLine(start1 + Vector2.right*500*value, start1 + Vector2.right*500, 2);
                    line2.DrawLine(start2 + Vector2.right*500*value, start2 + Vector2.right*500, 2);
                });

            var speakerUnit = Param.SpeakerUnits[2];
            var shape = Shape.Create<MorphElement>(transform, EffectColor);
            // The morph is placed on the third entry of Param.SpeakerUnits at 60% of that unit's
            // size.
            shape.transform.localPosition = new Vector3(speakerUnit.position.x, speakerUnit.position.y, 0);
            shape.size = speakerUnit.size*0.6f;

            // The goal offsets lie within radii 30, 70, 100 and 150. The loop starts at 1, so
            // shapes[0] stays put while shapes 1 to 3 spread out as value goes from 0 to 1, and
            // shape.shapes needs at least four entries.
            Vector3[] goal = {Random.insideUnitCircle*30, Random.insideUnitCircle*70, Random.insideUnitCircle*100, Random.insideUnitCircle*150};
            LeanTween.value(gameObject, 0, 1, duration).setEase(Param.EaseBasic)
                .setOnUpdate((float value) =>
                {
                    for(int i = 1; i < goal.Length; i++)
                    {
                        shape.shapes[i].transform.localPosition = goal[i]*value;
                    }
                });
        }
    }
}
