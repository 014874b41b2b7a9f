/*
 * Builds a two-stage lyric animation from a line split into at most two parts. The first part is
 * created at once inside an empty container that travels from Z -800 to 0, ringed by four corner
 * shapes. The second part, if present, appears after the first part's duration with its own
 * per-part rise and growing circles. Both effect groups then recolor from EffectColor to
 * BackgroundColor once their lyric time runs out. Every object is parented under this component's
 * transform.
 */
namespace LyricSpeaker.Motions.Sad
{
    using System.Collections;
    using System.Collections.Generic;
    using Core;
    using Text;
    using UnityEngine;
    using Util;

    //余命10年(何も形容できない色のピュアグリーン)
    //泥だらけの薔薇
    internal class Motion2G : Motion
    {
        /// <summary>
        /// The duration argument is ignored and no exit animation plays; the object is destroyed
        /// one frame after removal starts.
        /// </summary>
        public override IEnumerator Remove(float duration)
        {
            yield return null;
            Object.Destroy(gameObject);
        }

        /// <summary>
        /// Running the sequence as a coroutine lets the second part wait for its cue without
        /// blocking the caller.
        /// </summary>
        public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }

        private IEnumerator _OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            //歌詞を行に分ける(ふりがなを除外)
            var lines = line.SplitElement(2, false);

            //1行目を追加
            AddFirstLine(lines[0], atlas);

            var delay = lines.Length <= 1 ? lines[0].Duration*0.5f : lines[0].Duration;

            // With two parts the second is added after the first part's own duration, e.g. a 2.4s
            // first part puts the second part on screen at 2.4s.
            if(lines.Length > 1)
            {
                yield return new WaitForSeconds(delay);
                AddSecondLine(lines[1], atlas);
            }
        }

        private void AddFirstLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // The text and the corner effects are parented to this empty shape, so the Z tween
            // below moves them together.
            var shape = Shape.Create(transform);

            //テキスト
            var mesh = CreateMesh(line, atlas, 100, 0);
            var isJP = IsJapanese(line.Data);
            mesh.transform.SetParent(shape.transform, false);
            mesh.PackIntoRect(1.5f, HorizontalAlign.Center, 120);
            mesh.Align(HorizontalAlign.Center, VerticalAlign.Middle);
            // Kana are shrunk to 80% only for Japanese text, after packing and alignment have set
            // the layout.
            if(isJP) ResizeKana(mesh, 0.8f, VerticalAlign.Middle);
            
            //テキストの見た目を整える(テキストのスケール * 文字サイズ調整用のスケール)
            mesh.transform.localScale *= GetAspect(mesh)*0.5f;

            // The container starts 800 units back and eases forward to Z 0 over the time until the
            // next lyric, e.g. arriving after 3s when end is 3.
            shape.transform.Translate(0, 0, -800);
            var end = line.DurationUntilNext();
            LeanTween.moveLocalZ(shape, 0, end).setEase(Param.EaseBasic);

            //フェードイン, フェードアウト
            FadeIn(mesh, 0, Mathf.Min(0.5f, end*0.3f));
            FadeOut(mesh, end*0.9f, Mathf.Min(0.5f, end*0.3f));

            //エフェクト追加
            AddFirstEffect(shape.transform, end);
        }

        private void AddFirstEffect(Transform parent, float delay)
        {
            // The shapes are collected so that one tween can recolor all four together.
            var shapes = new List<Shape>();

            //左上の矩形の集合
            var rect1 = Shape.Create<ConcentricRectangles>(parent, EffectColor);
            // Each of the four shapes sits a quarter screen from the center toward one corner, at
            // a random integer depth from -600 to -51.
            rect1.transform.Translate(Screen.width*-0.25f, Screen.height*0.25f, Random.Range(-600, -50));
            rect1.size = 100;
            rect1.SetDefaultProp();
            shapes.Add(rect1);

            //右下の矩形
            var rect2 = Shape.Create<ConcentricRectangles>(parent, EffectColor);
            rect2.transform.Translate(Screen.width*0.25f, Screen.height*-0.25f, Random.Range(-600, -50));
            rect2.size = 100;
            rect2.SetDefaultProp();
            shapes.Add(rect2);

            //右上の丸
            var circle1 = Shape.Create<Shape>(parent, EffectColor);
            circle1.transform.Translate(Screen.width*0.25f, Screen.height*0.25f, Random.Range(-600, -50));
            circle1.DrawCircle(100, 1);
            shapes.Add(circle1);

            //左下の丸
            var circle2 = Shape.Create<Shape>(parent, EffectColor);
            circle2.transform.Translate(Screen.width*-0.25f, Screen.height*-0.25f, Random.Range(-600, -50));
            circle2.DrawCircle(100, 1);
            shapes.Add(circle2);

            var start = EffectColor;
            var end = BackgroundColor;

            // After the delay, a one-second easeInCubic value from 0 to 1 lerps every collected
            // shape's color toward the background, so the shapes blend away slowly and then
            // faster.
            LeanTween.value(gameObject, 0, 1, 1)
                .setEase(LeanTweenType.easeInCubic)
                .setDelay(delay)
                .setOnUpdate((float value) =>
                {
                    var color = Color.Lerp(start, end, value);
                    for(int i = 0; i < shapes.Count; i++)
                    {
                        shapes[i].color = color;
                    }
                });
        }

        /// <summary>
        /// This part is parented directly to the component rather than to the moving container, so
        /// it does not travel in Z.
        /// </summary>
        private void AddSecondLine(LyricElement line, SDFFontSubsetAtlas atlas)
        {
            //テキスト
            var mesh = CreateMesh(line, atlas, 100, 0);
            var isJP = IsJapanese(line.Data);
            mesh.Align(HorizontalAlign.Center, VerticalAlign.Middle);
            //テキストの大きさ調整
            mesh.transform.localScale *= GetAspect(mesh)*0.6f;
            if(isJP) ResizeKana(mesh, 0.7f, VerticalAlign.Middle);

            var end = line.DurationUntilNext();
            foreach(var m in mesh)
            {
                // The original Y is recorded before the 10-unit drop so the tween can return each
                // sub-element to its layout position.
                var localY = m.transform.localPosition.y;

                // The fade-in lasts the element's duration but at least 1s, e.g. 0.4 becomes 1.
                var duration = Mathf.Max(m.Element.Duration, 1);

                m.transform.localPosition += new Vector3(0, -10, 0);
                m.Alpha = 0;
                
                if(isJP)
                {
                    //文字ごと
                    foreach(var c in m)
                    {
                        // For Japanese text the world X of each character is scaled by 1.3,
                        // spreading characters away from world X 0. Each also gets a random
                        // integer tilt from -10 to 9 degrees, which eases back to 0 over end.
                        var position = c.transform.position;
                        position.x *= 1.3f;
                        c.transform.position = position;
                        c.transform.localEulerAngles = new Vector3(0, 0, Random.Range(-10, 10));
                        
                        LeanTween.rotateZ(c.gameObject, 0, end).setEase(Param.EaseBasic);
                    }
                }
                else
                {
                    // For other text the whole sub-element is pushed 5% further out along local X
                    // instead of moving single characters.
                    var localPosition = m.transform.localPosition;
                    localPosition.x *= 1.05f;
                    m.transform.localPosition = localPosition;
                }

                LeanTween.moveLocalY(m.gameObject, localY, end).setEase(Param.EaseBasic);
                FadeIn(m, 0, duration);
            }

            // The same end value serves as the circle growth time and as the delay before the
            // color fade.
            AddSecondEffect(end);
        }

        private void AddSecondEffect(float duration)
        {
            var shapes = new List<Shape>();

            //左下の同心円の集合
            var circle1 = Shape.Create<ConcentricCircles>(transform, EffectColor);
            circle1.transform.Translate(Screen.width*-0.3f, Screen.height*-0.3f, 0);
            circle1.size = 250;
            circle1.AnimateIn(duration, BackgroundColor);
            shapes.Add(circle1);

            //右上の丸
            var circle2 = Shape.Create<Shape>(transform, EffectColor);
            circle2.transform.Translate(Screen.width*0.3f, Screen.height*0.3f, 0);
            circle2.DrawCircle(250, 1);
            shapes.Add(circle2);
            // The right circle starts at 20% scale and eases to full size over duration.
            circle2.transform.localScale = Vector3.one*0.2f;
            LeanTween.scale(circle2.gameObject, Vector3.one, duration).setEase(Param.EaseBasic);

            var start = EffectColor;
            var end = BackgroundColor;

            // This is the same fade as in the first effect, and it begins once the growth has
            // finished.
            LeanTween.value(gameObject, 0, 1, 1)
                .setEase(LeanTweenType.easeInCubic)
                .setDelay(duration)
                .setOnUpdate((float value) =>
                {
                    var color = Color.Lerp(start, end, value);
                    for(int i = 0; i < shapes.Count; i++)
                    {
                        shapes[i].color = color;
                    }
                });
        }
    }
}
