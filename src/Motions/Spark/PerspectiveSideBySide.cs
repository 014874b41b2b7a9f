/*
 * Shows one lyric line on a panel tilted 30° about Y on the right, with a black panel sliding
 * across behind it. The next line appears on a panel tilted -30° on the left while the first line
 * slides out and is destroyed. Every hook defers its work by the same 0.5 s, so the calls keep
 * their relative order. Characters start pushed half a screen to the right, and OnWordStart pulls
 * each word back as it is sung. _isFirstLine decides which text those word events address. Cleanup
 * drops the left text and black panel and then destroys the motion.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Spark
{
    class PerspectiveSideBySide : BaseMotion
    {
        LyricTextMesh _rightText;
        LyricTextMesh _leftText;
        ShapeMesh _black;

        /// <summary>
        /// Cleared 0.5 s after each OnLineEnd, so word events after the first line go to _leftText.
        /// </summary>
        bool _isFirstLine = true;

        public PerspectiveSideBySide() : base() {}

        public override void OnLineStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.5f, () => {
                // Only the first call builds the right side. Any later line goes through
                // SetupLeft, and _leftText then holds the newest text.
                if (_rightText == null) {
                    SetupRight(el);
                }
                else {
                    SetupLeft(el);
                }
            });
        }

        private void SetupRight(LyricElement el)
        {
            var go = NewGameObject("Right");
            // [ 右の行 ] ---------------------------------------------
            _rightText = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopLeft, 0);
            // The text, every word and every character are all set to white.
            _rightText.Color = Color.white;
            foreach (var wel in _rightText) {
                wel.Color = Color.white;
                foreach (var cel in wel) {
                    cel.Color = Color.white;
                }
            }
            SetParent(_rightText.gameObject, go.transform);

            // 行を折り返す
            float H = this.H * 1.1f;
            // This local H shadows the field with a value 1.1 times larger.
            Layout.PackIntoRect(_rightText, 1, HorizontalAlign.Left, lineHeight: H);

            // 行の高さを一定にする
            var scale = Mathf.Min((1080f * DefaultCamera.aspect) * 0.40f / _rightText.Width, (756f / _rightText.Height));
            _rightText.transform.localScale = Vector3.one * scale;
            // The time until the next line starts. A 2 s gap puts the text 20 units right, and it
            // slides to x = 0 over 2.1 s.
            float beat = el.Next.Start - el.Start;
            // With the TopLeft origin, raising the text by half its scaled height centres it
            // vertically on the parent.
            _rightText.transform.localPosition = new Vector3(beat * 10f, _rightText.Height * 0.5f * scale);

            LeanTween.moveLocalX(_rightText.gameObject, 0f, beat + 0.1f);

            // [ 遠近法 ] -----------------------------------------------
            var eulerRight = new Vector3(0, 30, 0);
            go.transform.localEulerAngles = eulerRight;

            // パースを考慮した x 座標
            float x1px = 1080f * DefaultCamera.aspect * 0.5f;
            // Iterating the text yields the same word elements that OnWordStart indexes by
            // el.Index.
            foreach (var cel in _rightText) {
                var pos = cel.transform.localPosition;
                pos.x += x1px;
                cel.transform.localPosition = pos;
            }

            // [ 背景 ] ------------------------------------------------
            _black = NewShapeMesh("Black", null);
            _black.SharedMaterial.SetInt("_ZWrite", 0);
            _black.Filled = true;
            _black.Color = Color.black;
            var width = 1080f * DefaultCamera.aspect;
            var left = width * 0.5f;
            // The rectangle is one screen wide and centred on its own origin. Starting at -left it
            // covers the left half, and the tween to +left moves it over the right half. It is
            // parented to the motion itself, not to the rotated container.
            _black.Rectangle(-left, -1080f * 0.5f, width, 1080f);
            _black.transform.localPosition = new Vector3(-left, 0, 0f);

            LeanTween.moveLocalX(_black.gameObject, left, 0.15f);
        }

        public void SetupLeft(LyricElement el)
        {
            var go = NewGameObject("Left");
            // [ 左の行 ] ---------------------------------------------
            _leftText = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopLeft, 0);
            SetParent(_leftText.gameObject, go.transform);

            Layout.PackIntoRect(_leftText, 1, HorizontalAlign.Right, lineHeight: H * 1.1f);
            var scale = Mathf.Min((1080f * DefaultCamera.aspect) * 0.40f / _leftText.Width, (756f / _leftText.Height));
            _leftText.transform.localScale = Vector3.one * scale;
            // Falls back to the line's own end time when there is no next line.
            var beat = (el.Next != null ? el.Next.Start : el.End) - el.Start;

            // The left text first moves left by its own scaled visible width in 0.15 s. It then
            // drifts a further beat * 10 units over the length of the beat.
            var outx = -_leftText.VisibleWidth * scale;

            _leftText.transform.localPosition = new Vector3(0f, _leftText.Height * 0.5f * scale);
            LeanTween.moveLocalX(_leftText.gameObject, outx, 0.15f).setOnComplete(() => {
            LeanTween.moveLocalX(_leftText.gameObject, outx - beat * 10f, beat);
            });

            // [ 行を退場させる ] -------------------------------------------
            LeanTween.moveLocalX(_rightText.gameObject, -1080f * DefaultCamera.aspect * 0.5f, 0.15f).setDestroyOnComplete(true);

            // [ 遠近法 ] -----------------------------------------------
            var eulerLeft = new Vector3(0, -30, 0);
            go.transform.localEulerAngles = eulerLeft;

            // パースを考慮した x 座標
            float x1px = 1080f * DefaultCamera.aspect * 0.5f;
            foreach (var cel in _leftText) {
                var pos = cel.transform.localPosition;
                pos.x += x1px;
                cel.transform.localPosition = pos;
            }
        }

        public override void OnWordStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.5f, () => {
                // パースを考慮した x 座標
                float x1px = 1080f * DefaultCamera.aspect * 0.5f;
                // 文字を中央にずらす
                var word = (!_isFirstLine ? _leftText : _rightText)[el.Index];

                // Undoes the half-screen shift from setup for this word only, measured from its
                // current position.
                LeanTween.moveLocalX(word.gameObject, word.transform.localPosition.x - x1px, 0.1f);
            });
        }

        public override void OnLineEnd(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.5f, () => {
                _isFirstLine = false;
            });
        }

        public override void Cleanup(Spark.MotionInfo nextMotionInfo)
        {
            float nextPre = nextMotionInfo != null ? nextMotionInfo.Pre : 0f;
            // Next Pre 0.2 gives 0.3 s. A Pre of 0.5 or more gives 0 s, and no next motion gives
            // 0.5 s.
            float delay = Mathf.Max(0f, 0.5f - nextPre);

            LeanTween.delayedCall(gameObject, delay, () => {
                // Sends the text up to y 1620 and the black panel down one screen height. The
                // motion is destroyed when the black panel finishes.
                LeanTween.moveLocalY(_leftText.gameObject, 1620f, 0.2f);
                LeanTween.moveLocalY(_black.gameObject, -1080f, 0.2f).setOnComplete(() => {
                    Destroy(gameObject);
                });
            });

            // The base call also schedules its own Destroy on a separate timer.
            base.Cleanup(nextMotionInfo);
        }
    }
}
