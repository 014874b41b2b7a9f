/*
 * Runs the waiting animation: three gradient bars, each in its own container on the front layer,
 * sweep the screen in a repeating random pattern while shown. The constructor builds and starts
 * all three hidden. StartAnimation shows them and EndAnimation hides them. Each shown bar runs a
 * two-step LeanTween chain that restarts itself while its show flag is set, and every Update call
 * drifts each container left by that bar's random speed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.Happy {

    internal class HpyMotionWait : HpySubMotion {
        private List<HpyMotionWaitShape> _shapes;

        public HpyMotionWait(Happy parent) : base(parent) {
            this._type = HpyMotionType.WAIT;
            _shapes = new List<HpyMotionWaitShape>();
            // Three bars, each built hidden by its own Start.
            for (int i = 0, l = 3; i < l; i++) {
                HpyMotionWaitShape shape = new HpyMotionWaitShape(i, this._parent);
                shape.Start();
                _shapes.Add(shape);
            }
        }

        public override void StartAnimation(LyricEventArgs ev) {
            foreach (HpyMotionWaitShape shape in _shapes) {
                shape.Show();
            }
        }

        public void EndAnimation() {
            foreach (HpyMotionWaitShape shape in _shapes) {
                shape.Hide();
            }
        }

        public override void Update() {
            // Dispose sets the list to null, so later Update calls do nothing.
            if (_shapes != null) {
                foreach (HpyMotionWaitShape shape in _shapes) {
                    shape.Update();
                }
            }
        }

        public override void Dispose() {
            if (_shapes != null) {
                foreach (HpyMotionWaitShape shape in _shapes) {
                    shape.Dispose();
                }
                _shapes = null;
            }
            // Shapes go first, then the base clears the shared container, parent and event.
            base.Dispose();
        }
    }

    /// <summary>
    /// One slanted bar plus its container; Show starts a random sweep that repeats until Hide.
    /// </summary>
    internal class HpyMotionWaitShape {
        private HpyShapeBox _shape;
        private GameObject _frontContainer;
        private Happy _hpy;
        /// <summary>
        /// Read when a sweep ends to choose between starting again and hiding.
        /// </summary>
        private bool _isShow;
        private float _scale = 1.0f;
        /// <summary>
        /// Units the container moves left on each Update call.
        /// </summary>
        private float _speed = 1.0f;

        public HpyMotionWaitShape(int id, Happy hpy) {
            _hpy = hpy;
        }

        public void Dispose() {
            if (_shape != null) {
                _shape.Dispose();
                _shape = null;
            }
            if (_frontContainer != null) {
                UnityEngine.Object.Destroy(_frontContainer);
                _frontContainer = null;
            }
            _hpy = null;
        }

        public void Start() {
            _frontContainer = new GameObject("WAIT_frontContainer");
            _frontContainer.transform.SetParent(_hpy.transform);
            _frontContainer.layer = this._hpy.frontObjID;
            _frontContainer.AddComponent<HpyAutoDispose>();
            // Bar half the screen wide and twice the screen tall, so after the slant it still
            // spans the screen height.
            this._shape = new HpyShapeBox(new Rect(0, 0, HpyUtil.ScreenSize().x * 0.5f, HpyUtil.ScreenSize().y * 2.0f),
                              _frontContainer, HpyShapeColorType.GRD_TOP_BOTTOM, HpyOrigin.CENTER, 1.0f, 0.5f);

            // Hidden until Show.
            this._frontContainer.SetActive(false);
        }

        public void Show() {
            // A chain still running from an earlier show is stopped, so only one chain moves the bar.
            LeanTween.cancel(this._shape.gameObject);
            this._isShow = true;
            this._frontContainer.SetActive(true);
            this._SetAnimation();
        }

        /// <summary>
        /// A running chain is not cancelled here; when its last step ends it sees the cleared flag
        /// and does not repeat.
        /// </summary>
        public void Hide() {
            this._isShow = false;
            this._frontContainer.SetActive(false);
        }

        private void _SetAnimation() {
            // Clears the left drift added by Update, so each sweep starts from the container's
            // origin.
            this._frontContainer.transform.localPosition = new Vector3();
            Vector2 screen = HpyUtil.ScreenSize();
            // With screen width 1000 and a random 0.3, the bar enters at 1300, stops at 300, then
            // leaves toward a point between -1000 and 0.
            Vector3 tg1 = new Vector3(screen.x * UnityEngine.Random.Range(0f, 1f), 0f, 0f);
            Vector3 tg2 = new Vector3(-screen.x * UnityEngine.Random.Range(0f, 1f), 0f, 0f);
            Vector3 defPos = new Vector3(tg1.x + screen.x, 0f, 0f);
            float time = UnityEngine.Random.Range(0.75f, 2.0f);
            float delay = UnityEngine.Random.Range(0f, 0.5f);
            this._scale = UnityEngine.Random.Range(0.1f, 0.75f);
            this._speed = UnityEngine.Random.Range(1f, 10f);
            // Hidden until the random delay passes, so it does not sit still at the entry point.
            this._shape.gameObject.SetActive(false);
            this._shape.transform.rotation = Quaternion.Euler(0, 0, -25);
            this._shape.transform.localPosition = defPos;
            this._shape.transform.localScale = new Vector3(this._scale, 1f, 1f);
            // First step slides the bar in from the right to the random stop point.
            LeanTween.moveLocalX(this._shape.gameObject, tg1.x, Mathf.Max(0f, time)).setEase(LeanTweenType.easeInOutExpo).setDelay(delay)
                    .setOnStart(
            () => {
                this._shape.gameObject.SetActive(true);
            })
            .setOnComplete(
            () => {
                // Second step moves x to the exit point while the bar's x scale shrinks to 0, so
                // the bar narrows away.
                LeanTween.value(this._shape.gameObject, new Vector2(tg1.x, this._scale), new Vector2(tg2.x, 0f), Mathf.Max(0f, time)).setEase(LeanTweenType.easeInOutExpo).setOnUpdate(
                (Vector2 value) => {
                    this._shape.transform.localPosition = new Vector3(value.x, 0f, 0f);
                    this._shape.transform.localScale = new Vector3(value.y, 1f, 1f);
                }).setOnComplete(
                () => {
                    if (this._isShow) _SetAnimation();
                    else this._frontContainer.SetActive(false);
                });
            });
        }

        /// <summary>
        /// Moves by a fixed amount per call, so the drift speed depends on how often Update is
        /// called.
        /// </summary>
        public void Update() {
            this._frontContainer.transform.localPosition = new Vector3(this._frontContainer.transform.localPosition.x - this._speed,
                    this._frontContainer.transform.localPosition.y,
                    this._frontContainer.transform.localPosition.z);
        }
    }
}
