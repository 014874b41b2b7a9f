/*
 * Shows one lyric line whose words are hidden under white strips and revealed word by word. Two
 * fields of striped black triangles drift in opposite directions around the text. OnLineStart
 * resets the lists and runs Setup 0.4 s later. OnWordStart waits the same 0.4 s and then removes
 * that word's six strips, which relies on _textMasks holding exactly six entries per word in text
 * order. Cleanup turns the triangles, slides both fields off screen and destroys the object.
 */
using LibTessDotNet;
using UnityEngine;
using System;
using System.Collections.Generic;
using LyricSpeaker.Text;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Spark
{

    class StripeMaskWithTriangles : BaseMotion
    {

        private GameObject      _right;
        private GameObject      _left;

        private List<ShapeMesh> _textMasks;
        private List<GameObject> _triangles;

        public override void OnLineStart(LyricElement el)
        {
            // The lists are created at once, while Setup fills them only after the 0.4 s delay.
            _textMasks = new List<ShapeMesh>();
            _triangles = new List<GameObject>( );

            LeanTween.delayedCall(gameObject, 0.4f, 
            ( ) => {
                this.Setup(el);
            });
        }

        protected void Setup(LyricElement el)
        {
            _right = this.NewGameObject("Right");

            var textGroup = this.NewGameObject("TextGroup");
            SetParent(textGroup, _right.transform);

            var text = LyricTextMesh.Create(el, Font, 100.0f, 
                LyricTextMeshOrigin.TopLeft);

            SetParent(text.gameObject, textGroup.transform);

            // PackIntoRect lays the words into lines of height 1.1 H with a 4:1 aspect ratio.
            var height = H * 1.1f;
            const float aspectRatio = 4.0f;
            Layout.PackIntoRect(text, aspectRatio, HorizontalAlign.Left, height);

            text.transform.localPosition = new Vector3(0, 0, 0.1f);
            // The scale is capped at 3.5 and at 70% of the screen width. For example, a width of
            // 1920 and text 800 wide give 1344 / 800 = 1.68.
            var s = Mathf.Min(3.5f, 
                    this.DefaultScreenWidth * 0.7f / text.MeshBounds.size.x);

            textGroup.transform.localScale = Vector3.one * s;
            // Puts the scaled text's left edge at -0.2 W - 30 and its top edge 30 units below the
            // top of the screen.
            textGroup.transform.localPosition = new Vector3(
                    - 0.2f * this.DefaultScreenWidth 
                    - text.MeshBounds.min.x * s 
                    - 30, 
                    0.5f * this.DefaultScreenHeight 
                    - text.MeshBounds.max.y * s 
                    - 30, 
                    0.0f);

            foreach (var e in text) 
            {
                var b = e.MeshBounds;
                // Word bounds are moved into textGroup space and grown by 5% around their centre.
                b.center += e.transform.localPosition;
                b.size  *= 1.05f;

                const int kNum = 6;
                // Each word is covered by six horizontal strips. Even strips are anchored at the
                // left edge and odd strips at the right edge, so scaling X to zero shrinks
                // neighbouring strips toward opposite sides.
                float interval = b.size.y / kNum;
                for (int i = 0; i < kNum; ++i)
                {
                    var shape = this.NewShapeMesh("ShapeMesh");
                    SetParent(shape.gameObject, textGroup.transform);

                    shape.Filled = true;
                    shape.Color = Color.white;
                    if ((i % 2) == 0)
                    {
                        shape.transform.localPosition = new Vector3(b.min.x, b.min.y + i * interval, 0);
                        shape.Rectangle(0, 0, b.size.x, interval);
                    }
                    else 
                    {
                        shape.transform.localPosition = new Vector3(b.max.x, b.min.y + i * interval, 0);
                        shape.Rectangle(- b.size.x, 0, b.size.x, interval);
                    }

                    _textMasks.Add(shape);
                }
            }

            /**
             * Right 
             */
            var interval_r = DefaultScreenWidth * 0.23f;

            var off = - DefaultScreenWidth * 0.2f - 30;
            // Rows of the right field fill the height left below the text. For example, H 1080,
            // text 300 high and interval_r 441.6 (W 1920) give ceil(720 / 441.6) = 2 rows of four
            // triangles.
            for(int m = 0, mEnd = Mathf.CeilToInt((DefaultScreenHeight - text.MeshBounds.size.y * s - 60) / interval_r); m < mEnd; ++m)
            {
                for (int i = 0; i < 4; ++i)
                {

                    // The right field starts just below the text; odd columns sit 0.4 interval
                    // lower to stagger the rows.
                    var y = DefaultScreenHeight * 0.5f - text.MeshBounds.size.y * s - 60 + interval_r * 0.4f;
                    if ((i % 2) == 1)
                        y -= interval_r * 0.4f;

                    this.AddTriangle(_right, off + (i+1) * interval_r, y - (m+1) * interval_r, interval_r, 0);
                }
            }

            /**
             * Left 
             */
            _left = this.NewGameObject("Left");
            {
                var interval_l = DefaultScreenWidth * 0.2f;
                off = - DefaultScreenWidth * 0.2f - 60;
                // num_x is ceil(0.3 W / 0.2 W) = 2 columns whatever the screen width. The row
                // count is ceil(H / 0.2 W), for example 3 for 1080 × 1920.
                var num_x = Mathf.CeilToInt(DefaultScreenWidth * 0.3f  / interval_l);
                {
                    for(int m = 0, mEnd = Mathf.CeilToInt(DefaultScreenHeight / interval_l); m < mEnd; ++m)
                    {
                        for (int i = 0; i < num_x; ++i)
                        {
                            var y = DefaultScreenHeight * 0.6f;

                            if ((i % 2) == 1)
                                y -= interval_l * 0.4f;

                            this.AddTriangle(_left, off - i * interval_l, y - m * interval_l, interval_l, 90);
                        }
                    }
                }
            }

            // The right field drifts down and the left field drifts up at 15 units per second for
            // the line's duration plus 3 s, capped at 10000. For example, a 4 s line gives 7 s and
            // 105 units.
            var dur = el.Duration + 3;
            var v = Mathf.Min(10000, dur * 15);
            LeanTween.moveLocalY(_right.gameObject, -v, dur);
            LeanTween.moveLocalY(_left.gameObject,  v,  dur);
        }

        protected void AddTriangle(GameObject parent, float x, float y, float size, float angle)
        {
            var tri = this.NewGameObject("Triangle");
            SetParent(tri, parent.transform);

            // The triangle is scaled 0.3–0.9 and shifted left and down at random by up to (1.2 −
            // s) × size.
            var s = UnityEngine.Random.Range(0.3f, 0.9f);

            tri.transform.localPosition = 
                new Vector3(x - UnityEngine.Random.value * (1.0f - s + 0.2f) * size, 
                        y - UnityEngine.Random.value * (1.0f - s + 0.2f) * size);
            tri.transform.localScale = Vector3.one * s;
            tri.transform.localEulerAngles = new Vector3(0, 0, angle);

            var shape = this.NewShapeMesh("ShapeMesh");
            SetParent(shape.gameObject, tri.transform);

            shape.transform.localPosition = new Vector3(0, 0, 0.1f);
            shape.Filled = true;
            shape.Color = Color.black;
            // A right triangle with its corner at the origin and its legs along +y and −x.
            shape.MoveTo(0,     0);
            shape.LineTo(0,     size);
            shape.LineTo(-size, 0);

            var delay = UnityEngine.Random.value * 0.3f;

            var kNum    = 6;
            var interv  = size / kNum;

            // Six strips cover the triangle, each 2 units larger on every side so no edges show.
            // Even strips shrink toward x = 0 and odd strips toward x = −size. They share a random
            // per-triangle delay of up to 0.3 s plus up to 0.2 s of their own, and each strip is
            // destroyed when its tween ends.
            for (int i = 0; i < kNum; ++i)
            {
                var s_i = this.NewShapeMesh("ShapeMesh");
                SetParent(s_i.gameObject, tri.transform);

                s_i.Filled = true;

                s_i.Color = Color.white;
                if ((i % 2) == 0)
                {
                    s_i.Rectangle(-size - 2, i * interv - 2, size + 4, interv + 4);
                }
                else 
                {
                    s_i.Rectangle(-2, i * interv - 2, size + 4, interv + 4);
                    s_i.transform.localPosition = new Vector3(-size, 0, 0);
                }

                LeanTween.scaleX(s_i.gameObject, 0, 0.15f)
                .setDelay(delay + UnityEngine.Random.value * 0.2f)
                .setDestroyOnComplete(true);
            }

            // Kept so Cleanup can turn every triangle.
            _triangles.Add(tri);
        }

        public override void OnWordStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.4f, 
            ( ) => {
                for (int i = 0; i < 6; ++i)
                {
                    // el.Index selects this word's block of six strips, so it must count words in
                    // the order Setup iterated them.
                    LeanTween.scaleX(_textMasks[el.Index * 6 + i].gameObject, 0, 0.1f)
                    .setDelay(UnityEngine.Random.value * 0.3f)
                    .setDestroyOnComplete(true);
                }
            });
        }

        public override void Cleanup(Spark.MotionInfo nextMotionInfo = null)
        {
            var pre = nextMotionInfo == null ? 0 : nextMotionInfo.Pre;
            // Starts teardown about 0.2 s out, minus the next motion's lead-in, never below zero;
            // e.g. next Pre 0.3 gives 0, no next motion gives 0.2.
            var wait = Mathf.Max(0, 0.2f - pre);

            LeanTween.delayedCall(gameObject, wait, 
            () => {

                foreach (var tri in _triangles)
                {
                    // Triangles turn between 0 and 90 degrees: the right field's upright ones go
                    // to 90 and the left field's 90-degree ones go back to 0.
                    LeanTween.rotateZ(tri.gameObject, tri.transform.localEulerAngles.z > 45 ? 0 : 90, 0.1f);
                }

                // 0.3 s later the drift tweens are cancelled and each field slides one screen
                // height further along its direction in 0.25 s. The left field's completion
                // destroys the motion object.
                LeanTween.delayedCall(gameObject, 0.3f, () => {
                
                    LeanTween.cancel(_right.gameObject);
                    LeanTween.moveLocalY(_right.gameObject, _right.gameObject.transform.localPosition.y - DefaultScreenHeight, 0.25f);

                    LeanTween.cancel(_left.gameObject);
                    LeanTween.moveLocalY(_left.gameObject, _left.gameObject.transform.localPosition.y + DefaultScreenHeight, 0.25f)
                    .setOnComplete(() => {
                        GameObject.Destroy(gameObject);
                    });
                });

            });

            base.Cleanup(nextMotionInfo);
        }
    }
}
