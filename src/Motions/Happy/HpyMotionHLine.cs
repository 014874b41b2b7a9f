/*
 * Builds one row of motion H as stacked copies of its words. Start measures the joined words at
 * the row width to get the font size, then makes several copies: the first opaque and the rest
 * faint. Each word of each copy tweens to its own height, with copies alternating below and above
 * the first. The first word tween to start calls the callback passed to Start once, with the row
 * id. The row's container is placed to the right of the screen, one screen width further per id,
 * for HpyMotionH to scroll to.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
    class HpyMotionHLine
    {
        private int _id;
        private List<String> _words;

        private Happy _hpy;
        private GameObject _parent;
        private GameObject _container;

        private float _time;
        private float _delay;

        /// <summary>
        /// The width is the row width from the caller; Start sets the height to the fitted font
        /// size.
        /// </summary>
        private Rect _fontSize = new Rect();
        /// <summary>
        /// Bounds of the measured text, read through width and height.
        /// </summary>
        private Rect _baseSize = new Rect();

        private onStart _onStart;
        private bool _startFlg;

        public HpyMotionHLine(int id, Rect fontSize, List<String> words, float time, float delay, GameObject parent, Happy hpy)
        {
            this._id = id;
            this._words = words;
            this._fontSize = fontSize;
            this._time = time;
            this._delay = delay;
            this._parent = parent;
            this._hpy = hpy;
        }

        public float time
        {
            get
            { return this._time; }
        }

        public float width
        {
            get
            { return this._baseSize.width; }
        }

        public float height 
        {
            get
            { return this._baseSize.height; }
        }

        public void Dispose()
        {
            if (this._container != null)
            {
                UnityEngine.Object.Destroy(this._container);
                this._container = null;
            }
            this._onStart = null;
            this._parent = null;
            this._hpy = null;
        }

        public delegate void onStart(int id);

        public void Start(onStart callback)
        {
            this._onStart += callback;

            this._container = new GameObject();
            this._container.layer = this._parent.layer;
            this._container.transform.SetParent(this._parent.transform);
            this._container.AddComponent<HpyAutoDispose>();
            var text = HpyUtil.SDFTextFromWidth(string.Join(string.Empty, this._words.ToArray()), this._hpy.atlas, this._fontSize.width, this._container, this._hpy.tracking);
            this._baseSize.width = text.Bounds.size.x;
            this._baseSize.height = text.Bounds.size.y;
            this._fontSize.height = text.Size;
            GameObject.Destroy(text.gameObject);

            // Makes enough copies to fill the screen height plus two: 1080 / 100 gives 12. If
            // copies times words reaches 350, only one copy is made, as with 12 × 30 = 360.
            var row = Mathf.FloorToInt(HpyUtil.ScreenSize().y / this._baseSize.height) + 2;
            var total = 350;
            if (row * this._words.Count >= total) row = 1;
            var tt = new HpyMotionTime(this._time * .75f, 0.9f, row);

            var cNext = new List<float>();
            var cBack = new List<float>();
            for (var i = 0; i < row; i++)
            {
                // The first copy is opaque; the others get a random alpha from 0.2 to 0.3.
                var container = this._MakeTextMesh(i != 0 ? UnityEngine.Random.Range(0.2f, 0.3f) : 1);
                container.transform.localPosition = new Vector3(-this.width * 0.5f, 0);

                var j = 0;
                foreach (Transform child in container.transform)
                {
                    if (cNext.Count <= j) { cNext.Add(0f); cBack.Add(0f); }
                    // For each word column, odd copies take the running offset below and even
                    // copies the running offset above. After each copy, the other list moves one
                    // text height plus up to 20% of the screen height further out. So copy 1 lands
                    // below copy 0, copy 2 above, and copy 3 further below.
                    var y = (i % 2 != 0) ? cBack[j] : cNext[j];
                    if (i == 0) y = 0f;
                    child.localPosition = new Vector3(child.localPosition.x, 0f);
                    // Words start at y 0 and tween out. Copy i waits i times tt.delay plus up to
                    // 0.1 s, so the copies fan out in turn. Copy 0 does not move, but its tweens
                    // still fire _OnStart.
                    LeanTween.moveLocalY(child.gameObject, child.localPosition.y + y, this._time * 0.4f).setEase(LeanTweenType.easeInOutExpo).setDelay(this._delay + UnityEngine.Random.Range(0f, 0.1f) + (tt.delay * i)).setOnStart(this._OnStart);

                    var offsetY = this.height + UnityEngine.Random.Range(0f, HpyUtil.ScreenSize().y * 0.2f);
                    if (i % 2 != 0) cNext[j] += offsetY;
                    else cBack[j] -= offsetY;

                    j++;
                }
            }

            // Each line sits one screen width further right than the one before, matching the
            // target used by HpyMotionH._eStart.
            this._container.transform.localPosition = new Vector3((this._id + 1) * HpyUtil.ScreenSize().x + HpyUtil.ScreenSize().x * 0.6f, -HpyUtil.ScreenSize().y * 0.5f);
        }
        private GameObject _MakeTextMesh(float alpha = 1)
        {
            var container = new GameObject();
            container.layer = this._container.layer;
            container.transform.SetParent(this._container.transform);
            container.AddComponent<HpyAutoDispose>();

            var pos = new Vector3();
            foreach (var data in this._words)
            {
                var mesh = HpyUtil.SDFText(data, this._hpy.atlas, this._fontSize.height, container, this._hpy.tracking);
                mesh.transform.localPosition = pos;
                mesh.SharedMaterial.SetFloat("_Alpha", alpha);
                mesh.Color = Color.white;
                // Advances by the word width plus tracking in thousandths of the font size:
                // tracking 50 at size 100 adds 5.
                pos.x += mesh.MaxWidth + this._hpy.tracking / 1000f * mesh.Size;
            }
            return container;
        }

        private void _OnStart()
        {
            // The flag limits the callback to the first tween that starts.
            if (!this._startFlg)
            {
                this._startFlg = true;
                this._onStart(this._id);
            }
        }

    }
}
