#if !(UNITY_IOS || UNITY_WSA) && LYRIC_SPEAKER_ENABLE_PREVIEW
using System;
using System.Linq;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Excite
{
    public class Excite : Rendering.LyricLayer
    {
        private bool _firstLine = true;
        private bool _zoomByInterval = true;
        private LyricData _data;
        private Sequencer _sequencer;
        private SDFFontSubsetAtlas _atlas;
        private LineGroup _currentLine;

        private bool _zooming;
        private float _lastZoomChange;
        private MotionBlender _blender;

        public Excite() { }

        public override void Init(LyricData data)
        {
            base.Init();

            _data = data;
            _data.CombineLines((prev, next) => LyricData.IsLowerOrConjunctions(prev, next) || (next.Start - prev.Start) < 2, true);
            _data.ToUpper();
            _zoomByInterval = _data.Segments == null;

            _sequencer = new Sequencer(_data);
            _sequencer.Offset = 2;
            _sequencer.LineStart += OnLineStart;
            _sequencer.WordStart += OnWordStart;

            SDFFontLoader.Load(FontNames.A_OTF_GOTHIC_MB101_PRO_B, _data.AllText, atlas =>
            {
                // A layer destroyed while the font loaded frees the atlas at once.
                if (this == null) { atlas.Destroy(); return; }
                _atlas = atlas;

                LyricEventArgs ev = new LyricEventArgs();
                ev.Element = _data.Lines[0];
                OnLineStart(this, ev);
            });

            _camera.fieldOfView = 15;
            _blender = _camera.gameObject.AddComponent<MotionBlender>();
        }

        private void OnLineStart(object sender, LyricEventArgs ev)
        {
            // zoom in to first line
            if (_firstLine && _currentLine != null)
            {
                _currentLine.OnLineStart();
                _firstLine = false;
                return;
            }

            var currentNormalLine = ev.Element;
            var activeObject = NewGameObject(currentNormalLine.Data);
            activeObject.transform.position = Vector3.zero;
            var prevLine = _currentLine;
            var currentLine = _currentLine = activeObject.AddComponent<LineGroup>();

            // first line
            if (prevLine == null)
            {
                currentLine.Init(_atlas, ev.Element, 1000);
                _blender.Next = _blender.Previous = currentLine.MotionReference;
                _blender.Alpha = 0f;
                return;
            }

            var interval = currentNormalLine.Start - prevLine.Element.End;
            var position = Vector3.zero;
            var rotation = Vector3.zero;

            // under previous line
            if (interval < 3f)
            {
                currentLine.Init(_atlas, ev.Element, ((!_zoomByInterval ? ev.Element.IsChorus : _zooming)) ? 600 : 1000);
                var offsetX = 0f;
                if (interval > 0.7f)
                {
                    offsetX = (prevLine.Width + currentLine.Width) * 0.5f + 200;
                    if (UnityEngine.Random.value < 0.5f)
                        offsetX *= -1;
                    if (interval < 1.4f)
                        offsetX *= 0.3f;
                }

                position.Set(offsetX, -(prevLine.Height + (interval < 1f ? 50 : 300)), 0);
            }
            // zoom to previous line
            else
            {
                if (currentNormalLine.Start - _lastZoomChange > 10)
                {
                    _zooming = !_zooming;
                    _lastZoomChange = currentNormalLine.Start;
                }
                currentLine.Init(_atlas, ev.Element, ((!_zoomByInterval ? ev.Element.IsChorus : _zooming)) ? 600 : 1000);
                var right = UnityEngine.Random.value < 0.5f;
                if (right)
                {
                    position.Set(prevLine.Width * 0.5f + 300, -(prevLine.Height + 200), -1000);
                    rotation.Set(0, 90, 0);
                }
                else
                {
                    position.Set(-(prevLine.Width * 0.5f + 300), -(prevLine.Height + 200), -1000);
                    rotation.Set(0, -90, 0);
                }
            }

            currentLine.transform.position = prevLine.transform.TransformPoint(position);
            currentLine.transform.localEulerAngles = prevLine.transform.localEulerAngles + rotation;
            currentLine.OnLineStart();

            var duration = Mathf.Min(2.0f, Mathf.Max(1.5f, interval));
            LeanTween.delayedCall(gameObject, 2 - duration, () =>
            {
                prevLine.Close();
                _blender.Previous = prevLine.MotionReference;
                _blender.Next = _currentLine.MotionReference;

                _blender.Alpha = 0f;
                LeanTween.value(_currentLine.gameObject, 0f, 1f, duration).setEase(LeanTweenType.easeInOutCubic).setOnUpdate((float v) =>
                {
                    _blender.Alpha = v;
                });
            });
        }

        private void OnWordStart(object sender, LyricEventArgs ev)
        {
            if (_currentLine == null) return;
            _currentLine.OnWordStart(ev.Element);
        }

        private void Update()
        {
            if (_sequencer == null || _atlas == null) return;
            if (!_pausing)
                _sequencer.Update();
        }

        public override void OnDestroy()
        {
            LeanTween.cancel(gameObject);
            foreach (var t in GetComponentsInChildren<Transform>())
                LeanTween.cancel(t.gameObject);
            _data = null;
            _sequencer.LineStart -= OnLineStart;
            _sequencer.WordStart -= OnWordStart;
            _sequencer = null;
            if (_atlas != null) _atlas.Destroy();
            _atlas = null;
            _currentLine = null;

            base.OnDestroy();
        }

        public override float CurrentTime
        {
            set
            {
                _sequencer.CurrentTime = value;
            }
        }
    }

}
#endif
