/*
 * Shows a paragraph as rows stacked downward that scroll upward, with IsBgBlack turned off.
 * StartAnimation breaks the words into rows of joined text at 80% of the screen width and builds
 * an HpyMotionILine per row, each placed below the previous one. When a row starts, _eStart tweens
 * the shared container upward toward that row, but never back down. _OnUpdate stores the tweened
 * point, and Update, called each frame, adds a slow upward drift and writes the container
 * position.
 */
using UnityEngine;

using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
    class HpyMotionI : HpySubMotion
    {
        private System.Collections.Generic.List<HpyMotionILine> _lines;

        private Vector3 _conPos = new Vector3();
        private Vector3 _conOffsetPos = new Vector3();

        public HpyMotionI(Happy parent) : base(parent)
        {
            this._type = HpyMotionType.I;
            this._CreateContainer(HpyOrigin.CENTER);
            this._lines = new System.Collections.Generic.List<HpyMotionILine>();
        }

        public override void StartAnimation(LyricEventArgs ev)
        {
            this._parent.IsBgBlack = false;

            var width = HpyUtil.ScreenSize().x * 0.8f;
            var height = 130;//テキストの大きさ
            var rowText = "";
            var list = new System.Collections.Generic.List<string>();
            var lastTimes = new System.Collections.Generic.List<float>();
            lastTimes.Add(0f);

            var wordTimes = new System.Collections.Generic.List<float>();//１行の最後のCharToWordのイベントタイムズ
            var lastStart = ev.Element.Start;

            var rowWidth = 0f;//テキストの横幅

            var par = ev.Element;
            var total = par.Children.Length;
            for (var i = 0; i < total; i++)
            {
                var text = HpyUtil.SDFText(par.Children[i].Data, this._parent.atlas, height, null,  this._parent.tracking);
                // Uses the same row break as motion H, except that each row keeps its words joined
                // into one string. With a 1536 limit and 600-wide words, the third word starts a
                // new row.
                if (rowWidth + text.MaxWidth >= width)
                {
                    lastTimes.Add(par.Children[i].Start - par.Start);
                    list.Add(rowText);
                    wordTimes.Add(par.Children[i].Start - lastStart);
                    lastStart = par.Children[i].Start;
                    rowWidth = 0;
                    rowText = string.Empty;
                }

                rowText += text.Text;
                rowWidth += text.MaxWidth;
                GameObject.Destroy(text.gameObject);
            }
            list.Add(rowText);
            wordTimes.Add(par.Children[total - 1].End - lastStart);

            var margin = new Vector2(0f, HpyUtil.ScreenSize().y * 0.1f);
            var size = new Rect(0, 0, width, height);

            var l = 0;
            foreach (var lts in list)
            {
                var line = new HpyMotionILine(this._lines.Count, lts, lastTimes[l], this._container, this._parent, size, wordTimes[l]);
                line.Start(this._eStart);
                if (this._lines.Count > 0) {
                    var before = this._lines[this._lines.Count - 1];
                    // Each row is centred horizontally and sits its own height plus 10% of the
                    // screen height below the previous row.
                    line.transform.localPosition = new Vector3(-line.width * 0.5f, before.transform.localPosition.y - line.height - margin.y);
                } else {
                    line.transform.localPosition = new Vector3(-line.width * 0.5f, 0);
                }
                this._lines.Add(line);
                l++;

                this._num++;
            }
        }

        private void _eStart(int id)
        {
            var line = this._lines[id];

            this._conOffsetPos.x = 0.0f;
            this._conOffsetPos.y = 0.0f;

            // The target y lifts the container by the row's y plus half its height.
            var y = line.transform.localPosition.y * -1 - line.height * 0.5f;
            // Drops any earlier container tween so only one runs.
            LeanTween.cancel(this._container);
            LeanTween.value(this._container, this._container.transform.localPosition, new Vector3(0, y), line.time * 0.5f).setEase(LeanTweenType.easeOutCubic).setOnUpdateVector3(this._OnUpdate);
            this._conPos.x = this._container.transform.localPosition.x;
            this._conPos.y = this._container.transform.localPosition.y;

            // If the container is already above the target, the new tween is cancelled, so the
            // container keeps its current position and drift.
            if (this._container.transform.localPosition.y > y) {
                LeanTween.cancel(this._container);
            }

            this.Update();
        }

        private void _OnUpdate(Vector3 value)
        {
            this._conPos.x = value.x;     
            this._conPos.y = value.y;
        }

        public override void Update()
        {
            // Each call adds 0.75 upward and damps by 0.995, so the drift settles near 149.25.
            // _eStart resets it to 0 after reading the current position into _conPos, so the reset
            // causes no jump.
            this._conOffsetPos.y += 0.75f;
            this._conOffsetPos.y *= 0.995f;
            
            this._container.transform.localPosition = new Vector3(this._conPos.x + this._conOffsetPos.x, this._conPos.y + this._conOffsetPos.y, this._conPos.z);
        }

        public override void Dispose()
        {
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
