using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.RaiseLine
{
    /// <summary>
    /// RAISE-LINE MODE for line-synced lyrics: the words of each line come in one after another
    /// at random depths, spinning slowly and sometimes drifting up. Before the first line and in
    /// long gaps a WaitMotion rises through the screen; each wait screen created while others are
    /// still waiting is turned a further quarter about Y, and the camera rig turns to face it.
    /// </summary>
    public class RaiseLine : LyricLayer
    {
        // The rise lasts Offset × waitMotionSpeed from the line end, so gaps at least this long
        // hold it with time to spare.
        private const float WAIT_GAP = 6.0f;
        private const float WORD_DELAY = 0.2f;
        private const float FADE_TIME = 1.0f;

        public float waitMotionSpeed = 4.0f;

        private LyricData _data;
        private Sequencer _sequencer;
        private SDFFontSubsetAtlas _atlas;
        private Transform _cameraRig;
        private readonly List<WaitMotion> _waitMotions = new List<WaitMotion>();

        public Sequencer sequencer
        {
            get { return _sequencer; }
        }

        public override void Init(LyricData data)
        {
            base.Init();

            _data = data;
            _data.RemoveEmptyLines();

            _sequencer = new Sequencer(_data);
            _sequencer.Offset = 1.0f;
            _sequencer.LineStart += OnLineStart;
            _sequencer.LineEnd += OnLineEnd;

            _cameraRig = NewGameObject("CameraRig").transform;
            _camera.transform.SetParent(_cameraRig, false);
            _camera.farClipPlane = 10000.0f;

            SDFFontLoader.Load(_data.Language == "ja" ? FontNames.A_OTF_A1_MINCHO_STD_BOLD : FontNames.HOEFLER_TXT_ROMAN,
                _data.AllText, OnFontLoaded);
        }

        private void OnFontLoaded(SDFFontSubsetAtlas atlas)
        {
            _atlas = atlas;
            NewWaitMotion(0.0f, true);
        }

        /// <summary>
        /// The waits created so far that have not reached their stage-in.
        /// </summary>
        public int NoShowedWaitNum()
        {
            return _waitMotions.FindAll(w => w._isWait).Count;
        }

        internal void TurnTo(float rot, float duration)
        {
            LeanTween.cancel(_cameraRig.gameObject);
            LeanTween.rotateLocal(_cameraRig.gameObject, new Vector3(0.0f, rot, 0.0f), duration).setEase(LeanTweenType.easeInOutCubic);
        }

        private void NewWaitMotion(float offset, bool isFirst)
        {
            var wait = NewGameObject("WaitMotion").AddComponent<WaitMotion>();
            _waitMotions.Add(wait);
            wait.StartMotion(this, offset, isFirst);
        }

        private void OnLineStart(object sender, LyricEventArgs ev)
        {
            _waitMotions.RemoveAll(w => w == null);
            foreach (var wait in _waitMotions)
            {
                wait.Hide();
            }

            var line = ev.Element;
            var group = NewGameObject("Line");
            group.transform.rotation = _cameraRig.rotation;

            var mesh = LyricTextMesh.Create(line, _atlas, 100, LyricTextMeshOrigin.TopLeft);
            mesh.gameObject.layer = ID;
            mesh.transform.SetParent(group.transform, false);
            var rows = Layout.PackIntoRect(mesh, (float)Screen.width / Screen.height);
            var isMultiLine = rows != null && rows.Length > 1;
            Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);
            mesh.transform.localScale *= Mathf.Min(Screen.width * 0.8f / mesh.VisibleWidth, Screen.height * 0.6f / mesh.VisibleHeight);

            // Each word shows WORD_DELAY after the one before and fades out a line's length later.
            var delay = 0.0f;
            foreach (var word in mesh)
            {
                var words = word.gameObject.AddComponent<Words>();
                words.SetUpMotion(delay, isMultiLine);
                word.Alpha = 0.0f;
                LeanTween.value(word.gameObject, 0.0f, 1.0f, FADE_TIME).setDelay(delay)
                    .setOnUpdate((float value) => word.Alpha = value);
                words.SetFadeOut(FADE_TIME, delay + line.Duration);
                delay += WORD_DELAY;
            }
            Destroy(group, delay + line.Duration + FADE_TIME);
        }

        private void OnLineEnd(object sender, LyricEventArgs ev)
        {
            var line = ev.Element;
            // The event comes Offset early, so the wait starts rising when the line really ends.
            if (line.Next != null && line.Next.Start - line.End >= WAIT_GAP)
            {
                NewWaitMotion(_sequencer.Offset, false);
            }
        }

        void Update()
        {
            if (_atlas == null) return;
            if (!_pausing)
            {
                _sequencer.Update();
            }
        }

        public override void OnDestroy()
        {
            _data = null;

            _sequencer.LineStart -= OnLineStart;
            _sequencer.LineEnd -= OnLineEnd;
            _sequencer = null;
            _waitMotions.Clear();

            // Null when the font never finished loading.
            if (_atlas != null) _atlas.Destroy();
            _atlas = null;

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
