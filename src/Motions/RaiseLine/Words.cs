/*
 * Drives one lyric word's frame-by-frame drift and spin. SetUpMotion picks a random upward speed
 * (or none), a random depth and a small yaw rate, and starts the drift only after the given delay.
 * Update then applies the speed and rotation on every frame. SetFadeOut needs the
 * LyricTextMeshElement that SetUpMotion looks up. The LTDescr properties only store tween handles
 * for other code to use.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using System.Timers;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.RaiseLine {
    public class Words : MonoBehaviour
    {
        private Vector3 _rot = new Vector3();
        private Vector3 _speed;
        private bool _isMove = false;
        private bool _isMoveRot = true;
        private LTDescr _zId;
        private LTDescr _rotId;
        private LyricTextMeshElement _mesh;

        /// <summary>
        /// Setter only. External code can stop or restart the drift but cannot read its state.
        /// </summary>
        public bool isMove
        {
            set { this._isMove = value; }
        }

        public bool isMoveRot
        {
            set { this._isMoveRot = value; }
        }

        public LTDescr zId
        {
            get
            {
                return _zId;
            }

            set
            {
                _zId = value;
            }
        }

        public LTDescr rotId
        {
            get
            {
                return _rotId;
            }

            set
            {
                _rotId = value;
            }
        }

        public Vector3 startPos => _startPos;
        private Vector3 _startPos;

        /// <summary>
        /// Must run before SetFadeOut, because it is the only place _mesh is assigned.
        /// </summary>
        public void SetUpMotion(float delay, bool isMultiLine)
        {
            _mesh = gameObject.GetComponent<LyricTextMeshElement>();
            // A 0.1 s dummy tween is used only as a delayed trigger. Its onStart turns on the
            // drift after the delay, while rotation runs from the first frame because _isMoveRot
            // starts true.
            LeanTween.value(gameObject, 0.0f, 1.0f, 0.1f).setDelay(delay).setOnStart(() =>
            {
                _isMove = true;
            });
            //speed
            if (Utils.Hit(2))
            {
                // The speed is in units per frame. The word is pushed down by 80–100 frames' worth
                // of travel, so it rises back through its layout position. For example, a speed of
                // 0.8 moves it down 64–80 units.
                var speedVal = !isMultiLine ? 0.8f : 0.25f;
                _speed = new Vector3(0.0f, UnityEngine.Random.Range(0.5f, 1.0f) * speedVal, 0.0f);       
                var pos = transform.localPosition;
                pos.y -= UnityEngine.Random.Range(80.0f, 100.0f) * _speed.y;
                transform.localPosition = pos;
            }
            else
            {
                this._speed = new Vector3();
            }

            //position
            var screenHeight = Utils.ScreenSize().height;
            _startPos = transform.localPosition;
            // Only the depth is randomized, within ±screen height. x and y keep the possibly
            // lowered position from above.
            _startPos.z = UnityEngine.Random.Range(-screenHeight, screenHeight);
            transform.localPosition = _startPos;

            //rotation
            this._rot.y = UnityEngine.Random.Range(-0.1f, 0.1f) * 0.8f;
        }

        /// <summary>
        /// Does nothing if SetUpMotion has not run or the object has no LyricTextMeshElement.
        /// </summary>
        public void SetFadeOut(float duration, float delay)
        {
            if (_mesh != null)
            {
                LeanTween.value(gameObject, 1.0f, 0.0f, duration)
                    .setOnUpdate((float val) => { _mesh.Alpha = val; })
                    .setDelay(delay);
            }
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (_isMove)
            {
                // Movement is per frame, not scaled by deltaTime, so the rise speed follows the
                // frame rate. The same holds for the Rotate call below, whose yaw is within ±0.08°
                // per frame.
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + this._speed.y, transform.localPosition.z);
            }
            if (_isMoveRot)
            {
                transform.Rotate(this._rot);
            }
        }

        void OnDestroy()
        {
            _mesh = null;
            _zId = null;
            _rotId = null;
        }
    }
}
