/*
 * Builds one animated lyric line from a string. Start measures the whole string once, lays out one
 * text mesh per character inside a new container under the parent, and gives each character a main
 * HpyMotionICharacter plus faint shadow copies. Each of these swings its glyph along a half-circle
 * into its laid-out place. Even and odd line ids mirror the swing, pivoting about the line's right
 * or left edge. The container, size and lists exist only between Start and Dispose, so width,
 * height, rect and transform need Start first, and a LeanTween on the container reports the line's
 * start once through the callback given to Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LyricSpeaker.Text;
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.Happy {

    internal class HpyMotionILine {
        /// <summary>
        /// Receives the line id once, when the line's start tween begins.
        /// </summary>
        public delegate void onStart(int id);

        private int _id;
        private string _data;
        private Happy _hpy;
        private GameObject _parent;
        private GameObject _container;
        private List<SDFTextMesh> _mesh;
        private List<HpyMotionICharacter> _chara;

        private float _delay;
        private Rect _size = new Rect();
        private Rect _sdfFontSize;
        /// <summary>
        /// Shadow copies per character; Start drops it to 1 when character count times copies
        /// reaches 350.
        /// </summary>
        private int _shadowNum = 5;
        private float _time;
        private onStart _onStart;
        /// <summary>
        /// Set by the first start notification so the callback runs only once.
        /// </summary>
        private bool _startFlg;

        public HpyMotionILine(int id, string data, float delay, GameObject parent, Happy hpy,
                              Rect sdfFontSize, float time) {
            _id = id;
            _data = data;
            _delay = delay;
            _parent = parent;
            _hpy = hpy;
            _sdfFontSize = sdfFontSize;
            _time = time;
        }

        public float time {
            get { return this._time; }
        }

        /// <summary>
        /// Unscaled width measured in Start, times the container's current x scale.
        /// </summary>
        public float width {
            get { return _size.width * _container.transform.localScale.x; }
        }

        public float height {
            get { return _size.height * _container.transform.localScale.y; }
        }

        /// <summary>
        /// Box in the parent's local space: the container's local x and y as origin, with the
        /// scaled width and height.
        /// </summary>
        public Rect rect {
            get {
                Vector3 local = _container.transform.localPosition;
                return new Rect(local.x, _container.transform.localPosition.y, width, height);
            }
        }

        public Transform transform {
            get { return _container.transform; }
        }

        /// <summary>
        /// Every part is checked or cleared, so a call before Start or a second call does no
        /// further work; each character's Dispose cancels its own tweens.
        /// </summary>
        public void Dispose() {
            if (_container != null) {
                UnityEngine.Object.Destroy(_container);
                _container = null;
            }
            if (_chara != null) {
                foreach (HpyMotionICharacter chara in _chara) {
                    chara.Dispose();
                }
                _chara = null;
            }
            _onStart = null;
            _mesh = null;
            _parent = null;
            _hpy = null;
        }

        public void Start(onStart callback) {
            _onStart += callback;
            _chara = new List<HpyMotionICharacter>();
            _mesh = new List<SDFTextMesh>();
            _container = new GameObject();
            _container.layer = _parent.layer;
            _container.transform.SetParent(_parent.transform);
            _container.AddComponent<HpyAutoDispose>();

            // With 5 copies, a 70-character line gives 350, so copies become 1; at 400 characters
            // the text is also cut to its first 349 characters.
            int length = _data.Length * _shadowNum;
            if (length >= 350) {
                this._shadowNum = 1;
                if (_data.Length * _shadowNum >= 350) {
                    _data = _data.Substring(0, 350 - 1);
                }
            }

            // The whole line is built once only to measure it; the height field takes the size the
            // mesh reports, and every later glyph uses that size.
            SDFTextMesh sdfTextMeshFull = HpyUtil.SDFText(_data, _hpy.atlas, _sdfFontSize.height, _container, _hpy.tracking);
            _sdfFontSize.height = sdfTextMeshFull.Size;
            _size.width = sdfTextMeshFull.Bounds.size.x;
            _size.height = sdfTextMeshFull.Bounds.size.y;
            UnityEngine.Object.Destroy(sdfTextMeshFull.gameObject);

            Vector3 pos = new Vector3();
            // Glyphs go left to right from x = 0. Each step adds the glyph's MaxWidth plus
            // tracking/1000 of its size, so tracking 50 at size 80 adds 4 units.
            for (int i = 0, l = _data.Length; i < l; i++) {
                string ch = _data.Substring(i, 1);
                SDFTextMesh m = HpyUtil.SDFText(ch, this._hpy.atlas, _sdfFontSize.height, _container, _hpy.tracking);
                m.transform.localPosition = pos;
                pos.x += m.MaxWidth + (_hpy.tracking / 1000.0f) * m.Size;
                _mesh.Add(m);
            }

            // Runs after layout because each character's swing is computed from its laid-out
            // position.
            _SetCharaAnimation();
        }

        private void _SetCharaAnimation() {
            // Even ids pivot about the line's right edge, odd ids about x = 0.
            float w = this._id % 2 == 0 ? this.width : 0f;
            Vector2 center = new Vector2(w, 0);

            // The count is read before the loop, so the shadow meshes appended to _mesh below are
            // not themselves copied.
            int l = _mesh.Count;
            int shaNum = this._shadowNum;
            // Only the delay of this timing is used, as the spacing between successive shadow
            // copies.
            HpyMotionTime hTime = new HpyMotionTime(this._time * 0.5f, 0.9f, shaNum);
            for (int i = 0; i < l; i++) {
                SDFTextMesh mesh = this._mesh[i];
                for (int j = 0; j < shaNum; j++) {
                    // A separate mesh with the same glyph at the same spot, drawn faint so it
                    // trails the main glyph.
                    SDFTextMesh m = HpyUtil.SDFText(mesh.Text, this._hpy.atlas, this._sdfFontSize.height, this._container, _hpy.tracking);
                    m.transform.localPosition = mesh.transform.localPosition;
                    this._mesh.Add(m);
                    m.SharedMaterial.SetFloat("_Alpha", 0.15f);
                    HpyMotionICharacter shadow = new HpyMotionICharacter(this._id, i, m, center, this._hpy, this._id, this._time, l);
                    // Copy j starts (j+1) steps after the main glyph, so copy 0 trails by one step
                    // and the last by shaNum steps.
                    shadow.Start(_delay + (j + 1) * hTime.delay);
                    this._chara.Add(shadow);
                }
                HpyMotionICharacter chara = new HpyMotionICharacter(_id, i, mesh, center, _hpy, _id, _time, l);
                chara.Start(_delay);
                _chara.Add(chara);
            }

            // Empty value tween used only for its delayed start, which fires when the line's first
            // characters begin.
            LeanTween.value(_container, 0f, 1f, 1.0f).setDelay(_delay).setOnStart(_OnStart);
        }

        private void _OnStart() {
            if (!_startFlg) {
                _startFlg = true;
                _onStart(_id);
            }
        }

        /// <summary>
        /// World position of the first inner element found, or zero when every group is empty.
        /// </summary>
        private Vector2 _FirstPos(LyricTextMesh mesh) {
            foreach (LyricTextMeshElement m0 in mesh) {
                foreach (LyricTextMeshElement m1 in m0) {
                    return new Vector2(m1.transform.position.x, m1.transform.position.y);
                }
            }
            return new Vector2();
        }

        private float _CharaWidth(LyricTextMesh mesh) {
            foreach (LyricTextMeshElement m0 in mesh) {
                foreach (LyricTextMeshElement m1 in m0) {
                    return m1.Width;
                }
            }
            return 0f;
        }

        /// <summary>
        /// World position of the last inner element over all groups, or zero when there is none.
        /// </summary>
        private Vector2 _EndPos(LyricTextMesh mesh) {
            Vector2 v = new Vector2();
            foreach (LyricTextMeshElement m0 in mesh) {
                foreach (LyricTextMeshElement m1 in m0) {
                    v = new Vector2(m1.transform.position.x, m1.transform.position.y);
                }
            }
            return v;
        }
    }

    /// <summary>
    /// Moves one glyph from a mirrored start point along a half-circle to the position it had when
    /// Start was called.
    /// </summary>
    internal class HpyMotionICharacter {
        private int _parentLineId;
        private int _charaId;
        private SDFTextMesh _mesh;
        private Vector2 _centerBase;
        private Vector2 _center;
        private float _radius;
        private Vector3 _p = new Vector3();
        private float _time;
        private int _total;

        public HpyMotionICharacter(int lineId, int charaId, SDFTextMesh mesh, Vector2 centerBase, Happy hpy, int parentLineId, float time, int total) {
            this._charaId = charaId;
            this._mesh = mesh;
            this._centerBase = centerBase;
            this._parentLineId = parentLineId;
            this._time = time;
            this._total = total;
        }

        public SDFTextMesh mesh {
            get { return _mesh; }
        }

        public void Dispose() {
            if (_mesh != null) {
                LeanTween.cancel(_mesh.gameObject);
                _mesh = null;
            }
        }

        /// <summary>
        /// Even line, width 300, glyph at x 100: radius 200, centre x 300, start at x 500, end at x
        /// 100. Odd line, glyph at x 100: radius 100, centre x 0, from x -100 to 100.
        /// </summary>
        public void Start(float delay = 0f) {
            this._center.Set(_centerBase.x - _mesh.transform.localPosition.x, 0);
            this._radius = (float)Math.Sqrt(this._center.x * this._center.x + this._center.y * this._center.y);
            // Animation time is at least 0.5: a line time of 0.6 gives 0.5, a line time of 3 gives
            // 1.5.
            HpyMotionTime hTime = new HpyMotionTime(Mathf.Max(this._time * 0.5f, 0.5f), 0.5f, this._total);
            this._center.Set(_mesh.transform.localPosition.x + (this._parentLineId % 2 == 0 ? this._radius : -this._radius), _mesh.transform.localPosition.y);
            // Even lines sweep 90° to 270° through 180°, so the arc dips below the row; odd lines
            // sweep -90° to 90° through 0°, so it rises above.
            float endDeg = this._parentLineId % 2 == 0 ? 270f : 90f;
            float startDeg = this._parentLineId % 2 == 0 ? 90f : -90f;
            // Hidden until its staggered delay passes, so the glyph is not seen at the start point
            // early.
            _mesh.gameObject.SetActive(false);
            float rotZ = 90f;
            _SetPos(startDeg, rotZ);
            // The x component is the arc angle and y the z rotation, easing from 90° to upright.
            // The delay adds one step per character index.
            LeanTween.value(_mesh.gameObject, new Vector3(startDeg, rotZ, 0f), new Vector3(endDeg, 0.0f, 0.25f), hTime.anm).setEase(LeanTweenType.easeOutExpo).setDelay(delay + _charaId * hTime.delay).setOnStart(
                () => {
                    _mesh.gameObject.SetActive(true);
                }).setOnUpdateVector3(_OnUpdate1);
        }

        private void _OnUpdate1(Vector3 value) {
            _SetPos(value.x, value.y, value.z);
        }

        /// <summary>
        /// Angle 0 is straight above the centre, and positive angles go toward +x; the glyph's z is
        /// kept.
        /// </summary>
        private void _SetPos(float degPos = 0f, float defRot = 0f, float alpha = 0f) {
            float cr = (float)(degPos * (Math.PI / 180));
            float pX = (float)(_center.x + Math.Sin(cr) * this._radius);
            float pY = (float)(_center.y + Math.Cos(cr) * this._radius);
            float pZ = this._mesh.transform.localPosition.z;
            this._p.Set(pX, pY, pZ);
            this._mesh.transform.localPosition = _p;
            this._mesh.transform.localRotation = Quaternion.Euler(0, 0, defRot);
        }
    }
}
