/*
 * Shows a paragraph as horizontally scrolling rows on a black background. StartAnimation measures
 * each word to break the paragraph into rows at 80% of the screen width. It records when each row
 * starts and how long it lasts, then hands the rows to HpyMotionHLine. When a row's first word
 * begins to move, _eStart tweens the shared container so that row comes into view. _OnUpdate
 * stores the tweened point in _conPos, and Update, called each frame, adds a decaying leftward
 * drift and writes the container position.
 */
using System.Collections.Generic;

using UnityEngine;

using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
    class HpyMotionH : HpySubMotion
    {
        private GameObject _backContainer;
        private HpyShapeBox _bg;
        private List<HpyMotionHLine> _lines;

        /// <summary>
        /// Tweened base position of the container; Update adds _conOffsetPos to it.
        /// </summary>
        private Vector3 _conPos = new Vector3();
        private Vector3 _conOffsetPos = new Vector3();

        public HpyMotionH(Happy parent) : base(parent)
        {
            this._type = HpyMotionType.H;
            this._CreateContainer(HpyOrigin.TOP_LEFT);
            this._lines = new List<HpyMotionHLine>();
        }

        public override void StartAnimation(LyricEventArgs ev)
        {
            this._parent.IsBgBlack = true;

            var width = HpyUtil.ScreenSize().x * 0.8f;//テキストの幅
            var height = Random.Range(80f, 200f);//テキストの大きさ
            var list = new List<string>();//１行の単語
            var row = new List<List<string>>();//１段落の行
            var lastTimes = new List<float>();//１段落の最後のCharToWordのイベントタイムズ
            lastTimes.Add(0f);

            var wordTimes = new List<float>();//１行の最後のCharToWordのイベントタイムズ
            var lastStart = ev.Element.Start;

            var rowWidth = 0f;//テキストの横幅

            var par = ev.Element;
            var total = par.Children.Length;
            for (var i = 0; i < total; i++)
            {
                // A throwaway mesh is built only to measure the word and is destroyed below.
                var text = HpyUtil.SDFText(par.Children[i].Data, this._parent.atlas, height, null, this._parent.tracking);
                // Closes the row when the word would reach the width limit: with a 1536 limit and
                // words 600 wide, the third word (1200 + 600) starts a new row. lastTimes gets the
                // new row's start relative to the paragraph, and wordTimes gets the length of the
                // row just closed.
                if (rowWidth + text.MaxWidth >= width)
                {
                    lastTimes.Add(par.Children[i].Start - par.Start);
                    row.Add(new List<string>(list));
                    wordTimes.Add(par.Children[i].Start - lastStart);
                    lastStart = par.Children[i].Start;
                    rowWidth = 0f;
                    list = new List<string>();
                }

                list.Add(text.Text);
                rowWidth += text.MaxWidth;
                GameObject.Destroy(text.gameObject);
            }
            row.Add(new List<string>(list));
            // The final row lasts until the last word ends, so wordTimes and lastTimes both end up
            // with one entry per row.
            wordTimes.Add(par.Children[total - 1].End - lastStart);


            var size = new Rect(0, 0, width, height);

            var rowIndex = 0;

            foreach (var words in row)
            {
                // Line ids equal their list index, which _eStart relies on.
                var line = new HpyMotionHLine(this._lines.Count, size, words, wordTimes[rowIndex], lastTimes[rowIndex], this._container, this._parent);
                line.Start(this._eStart);
                this._lines.Add(line);
                rowIndex++;

                this._num++;
            }

            this._BgBlack();
        }

        private void _eStart(int id)
        {
            var line = this._lines[id];

            // Resets the drift. _conPos is then read from the current position, which already
            // includes the drift, so the container does not jump.
            this._conOffsetPos.x = 0.0f;
            this._conOffsetPos.y = 0.0f;

            var r = new Vector2(0f, Random.Range(-line.height * 0.75f, line.height * 0.75f));
            // Lines are placed (id + 1) screen widths plus 0.6 to the right. This target therefore
            // leaves line id 0.1 screen widths right of the parent origin. It is raised by half a
            // screen height plus a random amount within 0.75 of the line height.
            LeanTween.value(this._container, this._container.transform.localPosition, new Vector3(-(id + 1) * HpyUtil.ScreenSize().x - HpyUtil.ScreenSize().x * 0.5f + r.x, HpyUtil.ScreenSize().y * 0.5f + r.y), line.time * 0.5f).setDelay(line.time * 0.1f).setEase(LeanTweenType.easeOutExpo).setOnUpdateVector3(this._OnUpdate);

            this._conPos.x = this._container.transform.localPosition.x;
            this._conPos.y = this._container.transform.localPosition.y;

            this.Update();
        }

        private void _BgBlack()
        {
            if (this._backContainer != null)
            {
                // The background is created only once.
                return;
            }

            this._backContainer = this._CreateGameObject(this._parent.backObjID);
            //背景
            this._bg = new HpyShapeBox(new Rect(0, 0, HpyUtil.ScreenSize().x, HpyUtil.ScreenSize().y), this._backContainer, HpyShapeColorType.BLACK, HpyOrigin.CENTER, 1);
        }

        private void _OnUpdate(Vector3 value)
        {
            this._conPos.x = value.x;     
            this._conPos.y = value.y;
        }

        public override void Update()
        {
            // Each call moves the drift 0.75 left and damps it by 0.995, so it settles near
            // -149.25 (0.75 × 0.995 / 0.005).
            this._conOffsetPos.x -= 0.75f;
            this._conOffsetPos.y -= 0;
            this._conOffsetPos.x *= 0.995f;

            this._container.transform.localPosition = new Vector3(this._conPos.x + this._conOffsetPos.x, this._conPos.y + this._conOffsetPos.y, this._conPos.z);
        }

        public override void Dispose()
        {
            if (this._bg != null)
            {
                this._bg.Dispose();
                this._bg = null;
            }

            if (this._backContainer != null)
            {
                Object.Destroy(this._backContainer);
                this._backContainer = null;
            }

            if (this._lines != null)
            {
                foreach (var line in this._lines)
                {
                    line.Dispose();
                }
                this._lines = null;
            }
            base.Dispose();
        }

    }
}
