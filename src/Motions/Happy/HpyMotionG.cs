/*
 * Shows a lyric line as two text lines on a centred container, with IsBgBlack turned off. Each
 * line is built by HpyMotionGLine with its own masks and shapes. StartAnimation creates and starts
 * the lines, Update forwards each frame to them so their front shapes track the masks, and Dispose
 * tears down the lines before the base container.
 */
using System.Collections.Generic;

using UnityEngine;

using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
    class HpyMotionG : HpySubMotion
    {
        private List<HpyMotionGLine> _lines;

        public HpyMotionG(Happy parent) : base(parent)
        {
            this._type = HpyMotionType.G;
            this._CreateContainer(HpyOrigin.CENTER);
            this._lines = new List<HpyMotionGLine>();
        }

        public override void StartAnimation(LyricEventArgs ev)
        {
            this._parent.IsBgBlack = false;

            var total = 2;
            for (var i = 0; i < total; i++)
            {
                var mesh = base.CreateText(ev, LyricTextMeshOrigin.TopLeft, 100f);

                // The final line is fitted to 70% of the screen width. The line before it is
                // stretched to twice the screen width, so it overflows the view.
                var width = (i == total - 1) ? HpyUtil.ScreenSize().x * 0.7f : HpyUtil.ScreenSize().x * 2f;
                HpyUtil.ResizeLyricMeshFromWidth(mesh, width);

                // Passing total lets the line know whether it is the last one, which changes its
                // placement and when it is covered again.
                var line = new HpyMotionGLine(i, mesh, this._container, this._parent, total);
                line.Start();
                this._lines.Add(line);
            }

        }

        public override void Update()
        {
            if (this._lines != null)
            {
                foreach (var line in this._lines)
                {
                    line.Update();
                }
            }
        }

        public override void Dispose()
        {
            if (this._lines != null)
            {
                foreach (var line in this._lines)
                {
                    line.Dispose();
                }
                // Nulling the list also makes later Update calls do nothing.
                this._lines = null;
            }
            base.Dispose();
        }

    }
}
