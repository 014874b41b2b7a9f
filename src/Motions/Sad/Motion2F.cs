/*
 * Fills the background and shows the first part in a container that grows, shrinks, hides the text
 * and turns 90° aside, while ten random lines grow and then collapse. At the second part's start
 * time, a rectangle-and-circle burst plays and the second part arrives from depth in its own
 * container, which spawns four more shapes. The background shape and the latest container are kept
 * in fields for Remove. Remove shrinks a screen-covering circle in the background colour, fades
 * every child text mesh and scales the last container to zero before destroying the object.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using LyricSpeaker.Text;
using LyricSpeaker.Util;

namespace LyricSpeaker.Motions.Sad
{
    class Motion2F : Motion
    {
        /// <summary>
        /// Set in _OnLineStart and destroyed one frame into Remove.
        /// </summary>
        Shape background;
        /// <summary>
        /// Only AddSecondLine sets this, so it stays null for a single-part line, which is why
        /// Remove checks it.
        /// </summary>
        GameObject lastContainer;

        public override IEnumerator Remove(float duration)
        {
            // 背景が消える
            float backgroundDuration = Mathf.Min(0.35f, duration * 0.5f);
            // The circle radius is the screen diagonal, so it covers the whole view. At 1920×1080
            // that is about 2203.
            float radius = Vector2.Distance(Vector2.zero, new Vector2(Screen.width, Screen.height));

            var circle = Shape.Create<Shape>(transform, BackgroundColor);
            // Placed at the same depth of 30 as the background rectangle.
            circle.transform.Translate(0, 0, 30);
            LeanTween.value(circle.gameObject, 1, 0, backgroundDuration).setEase(LeanTweenType.easeInCubic)
                .setOnUpdate(value => circle.DrawCircle(radius * value, 0, true));

            // This collects the text meshes of both parts, since both containers are children of
            // this object.
            var meshes = gameObject.GetComponentsInChildren<LyricTextMesh>();
            foreach (var mesh in meshes)
            {
                Motion.FadeOut(mesh, 0, backgroundDuration, LeanTweenType.easeInCubic);
            }

            if (lastContainer != null)
            {
                LeanTween.scale(lastContainer,
                    Vector3.zero, backgroundDuration).setEase(LeanTweenType.easeInCubic);
            }

            // After one frame the background rectangle is destroyed, leaving the shrinking circle
            // as the visible background.
            yield return null;
            Destroy(background.gameObject);

            yield return new WaitForSeconds(backgroundDuration);
            Destroy(gameObject);
        }

        public override void OnDestroy()
        {
            background = null;
            lastContainer = null;
        }

        public override void OnLineStart(Core.LyricElement line, SDFFontSubsetAtlas atlas)
        {
            StartCoroutine(_OnLineStart(line, atlas));
        }

        IEnumerator _OnLineStart(Core.LyricElement line, SDFFontSubsetAtlas atlas)
        {
            // Unlike the other sad motions, this one turns the background fill on.
            BackgroundFill = true;
            var lines = line.SplitElement(2, false);

            var bg = Shape.Create<BackgroundRect3>(transform, BackgroundColor);
            // The background animates in for at most 0.9 s.
            bg.AnimateIn(Mathf.Min(0.9f, lines[0].Duration), 0.1f);
            bg.transform.Translate(0, 0, 30);
            background = bg;

            AddFirstLine(lines, atlas);

            if (lines.Length > 1)
            {
                yield return new WaitForSeconds(lines[1].Start - line.Start);

                // The burst takes 30% of the second part's duration.
                AddEffectLine1Complete(lines[1].Duration * 0.3f);
                AddSecondLine(lines[1], atlas);
            }
        }

        GameObject AddFirstLine(Core.LyricElement[] lines, SDFFontSubsetAtlas atlas)
        {
            var line = lines[0];

            // The container carries the text and the lines, so its shrink and rotation move them
            // together.
            var container = Shape.Create(transform);

            bool isJapanese = Motion.IsJapanese(line.Data);
            var mesh = CreateMesh(line, atlas, 100, isJapanese ? 400 : 0);
            mesh.transform.SetParent(container.transform, false);
            mesh.Align(HorizontalAlign.Center, VerticalAlign.Middle);

            if (isJapanese) Motion.ResizeKana(mesh, 0.9f, VerticalAlign.Middle);

            var tr = mesh.transform;
            var aspect = Motion.GetAspect(mesh, 0.8f, 0.11f);
            // The text starts at 90% of its aspect scale and grows to the full aspect over the
            // time until the next element.
            tr.localScale *= aspect * 0.9f;

            LeanTween.scale(mesh.gameObject, Vector3.one * aspect, lines[0].DurationUntilNext()).setEase(Param.EaseBasic);

            // 文字表示

            var textDur = line.Duration * 0.8f;
            foreach (var element in mesh)
            {
                foreach (var m in element)
                {
                    // Each character waits a random 0 to 0.2 s before fading in, which staggers
                    // the appearance.
                    Motion.FadeIn(m, UnityEngine.Random.value * 0.2f, textDur, LeanTweenType.easeOutQuad);
                }
            }

            // 円縮小のタイミングで非表示にする

            LeanTween.scale(container, Vector3.one * 0.4f, line.Duration * 0.2f).setEase(Param.EaseBasic).setDelay(textDur * 0.8f)
                .setOnComplete(() =>
                {
                    // With a 5 s line, the shrink runs from 3.2 s to 4.2 s and the text is hidden
                    // at 4.2 s. The turn aside then starts at 5 s.
                    mesh.Alpha = 0;
                });

            // 2行めの前に、歌詞表示部分を横にそらす

            LeanTween.rotateZ(container, 90, 0.5f).setEase(Param.EaseBasic).setDelay(line.Duration);

            // 歌詞がよけたあとも継続する演出

            int num = 10;
            for (int i = 0; i < num; i++)
            {
                var shape = Shape.Create<Shape>(container.transform, ForegroundColor);
                if (Random.value < 0.4f)
                {
                    shape.builder.LineDash = Param.LineDash;
                }
                // Each line is drawn symmetrically about its centre, so the full length is twice
                // this value, up to about 1600 units.
                float length = Random.Range(400, 800);

                // ライン
                float x = Random.Range(-Screen.width, Screen.width);
                float y = Random.Range(-Screen.height, Screen.height);
                float size = 2;

                // The lines are scattered up to one screen size in each direction and at random
                // depths inside the container, so they turn with it.
                shape.transform.Translate(x, y, Random.Range(0, -_cameraZ));

                LeanTween.value(gameObject, 0, 1, line.Duration).setEase(Param.EaseBasic)
                    .setOnUpdate(value =>
                    {
                        shape.DrawLine(Vector2.up * length * value, Vector2.down * length * value, size);
                    });

                // 歌詞がよけてから消える

                LeanTween.value(gameObject, 1, 0, 0.5f).setEase(Param.EaseBasic).setDelay(line.Duration)
                    .setOnUpdate(value =>
                    {
                        // The collapse takes the same 0.5 s, starting at the same moment as the
                        // container's 90° turn.
                        shape.DrawLine(Vector2.up * length * value, Vector2.down * length * value, size);
                    });
            }

            return container;
        }

        void AddEffectLine1Complete(float duration)
        {
            // The burst is doubled in size, rotated 90° and placed 100 units toward the front.
            var rect = Shape.Create<RectAndCircle>(transform, EffectColor);
            Transform tr = rect.transform;
            tr.localScale = Vector3.one * 2;
            tr.Rotate(0, 0, 90);
            tr.Translate(0, 0, -100);

            rect.Distance = 800;
            rect.AnimateOut(duration, 0.5f);

            var startColor = EffectColor;
            var endColor = BackgroundColor;
            // The colours are captured when the burst is created. Once AnimateOut's duration has
            // passed, the colour blends to the background colour over 0.5 s.
            LeanTween.value(gameObject, 0, 1, 0.5f).setEase(Param.EaseBasic).setDelay(duration)
                .setOnUpdate(value =>
                {
                    rect.color = Color.Lerp(startColor, endColor, value);
                });
        }

        LyricTextMesh AddSecondLine(Core.LyricElement line, SDFFontSubsetAtlas atlas)
        {
            var container = Shape.Create(transform);

            bool isJapanese = Motion.IsJapanese(line.Data);
            var mesh = CreateMesh(line, atlas, 100, isJapanese ? 500 : 0);
            // Parented while keeping its world transform, unlike the first part.
            mesh.transform.SetParent(container.transform);
            mesh.Align(HorizontalAlign.Center, VerticalAlign.Middle);
            if (isJapanese) Motion.ResizeKana(mesh, 0.7f, VerticalAlign.Middle);

            var tr = mesh.transform;
            tr.localScale *= Motion.GetAspect(mesh, 0.8f, 0.3f);

            foreach (var element in mesh)
            {
                if (isJapanese)
                {
                    foreach (var m in element)
                    {
                        // Each character fades in over 1 s, starting at its own sung offset within
                        // the part.
                        Motion.FadeIn(m, m.Element.Start - line.Start, 1, LeanTweenType.easeOutCirc);
                    }
                }
                else
                {
                    // Non-Japanese text fades per element, using each element's own start offset.
                    Motion.FadeIn(element, element.Element.Start - line.Start, 1, LeanTweenType.easeOutCirc);
                }
            }

            // Timeline: from 0 to 0.5 s the container scales up from zero and moves to z = −800.
            // From 0.5 to 1 s the text slides from one visible width right back to x = 0. From 1
            // to 1.5 s the container returns to z = 0, and the extra shapes appear as that last
            // move starts.
            container.transform.localScale = Vector3.zero;
            LeanTween.scale(container, Vector3.one, 0.5f).setEase(Param.EaseBasic);
            LeanTween.moveLocalZ(container, -800, 0.5f).setEase(Param.EaseBasic);

            tr.Translate(mesh.VisibleWidth, 0, 0);
            LeanTween.moveLocalX(mesh.gameObject, 0, 0.5f).setEase(Param.EaseBasic).setDelay(0.5f);
            LeanTween.moveLocalZ(container, 0, 0.5f).setDelay(1).setOnStart(() => AddSecondEffect(container.transform)).setEase(Param.EaseBasic);

            // Kept so that Remove can scale this container away.
            lastContainer = container;

            return mesh;
        }

        void AddSecondEffect(Transform parent)
        {
            // 後ろからくるやつ

            var rect = Shape.Create<ConcentricRectangles>(parent, EffectColor);
            // The two rectangle sets sit at opposite corners, upper-right and lower-left, each at
            // a random depth between −600 and −50.
            rect.transform.Translate(Screen.width * 0.25f, Screen.height * 0.25f, Random.Range(-600, -50));
            rect.size = 100;
            rect.SetDefaultProp();

            var rect2 = Shape.Create<ConcentricRectangles>(parent, EffectColor);
            rect2.transform.Translate(Screen.width * -0.25f, Screen.height * -0.25f, Random.Range(-600, -50));
            rect2.size = 100;
            rect2.SetDefaultProp();

            // 継続するやつ

            var circle = Shape.Create<Shape>(parent, EffectColor);
            circle.transform.Translate(Screen.width * -0.25f, Screen.height * 0.25f, Random.Range(-600, -50));
            // The circles take the other two corners. Each is drawn once and not tweened, so it
            // stays until the container is removed.
            circle.DrawCircle(100, 1, false);

            var circle2 = Shape.Create<Shape>(parent, EffectColor);
            circle2.transform.Translate(Screen.width * 0.25f, Screen.height * -0.25f, Random.Range(-600, -50));
            circle2.DrawCircle(100, 1, false);
        }
    }
}
