using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace LyricSpeaker.Motions.Relax
{
    /// <summary>
    /// RELAX MODE: every line becomes a justified block of text floating in space. A SubMotion
    /// places each block and the camera rig eases to look at it; a new SubMotion (a new group)
    /// starts after a long gap or where the chorus begins or ends.
    /// </summary>
    public abstract class RelaxBase : LyricLayer
    {
        public static readonly float SCREEN_WIDTH = 1680f;

        public static readonly float SCREEN_HEIGHT = 1050f;

        // A gap longer than this between lines starts a new group.
        private const float GROUP_GAP = 3f;

        private LyricData _data;
        private Sequencer _sequencer;
        private SDFFontSubsetAtlas _atlas;

        private SubMotion _motion;
        private int _lastMotion = -1;
        private Transform _cameraContainer;
        private Invert _invertEffect;
        private LyricTextMesh _mesh;

        public Invert InvertEffect
        {
            get { return _invertEffect; }
        }

        /// <summary>
        /// The mesh of the line that started last; null before the first line.
        /// </summary>
        public LyricTextMesh Mesh
        {
            get { return _mesh; }
        }

        public LyricType LyricType
        {
            get { return _data.Type; }
        }

        public bool IsJapanese
        {
            get { return _data.Language == "ja"; }
        }

        /// <summary>
        /// The rig that carries the camera; the camera looks along its forward axis.
        /// </summary>
        public Transform CameraContainer
        {
            get { return _cameraContainer; }
        }

        public override void Init(LyricData data)
        {
            base.Init();

            _data = data;
            _data.RemoveEmptyLines();

            _sequencer = new Sequencer(_data);
            _sequencer.Offset = 0.5f;
            _sequencer.LineStart += OnLineStart;
            _sequencer.WordStart += OnWordStart;

            _cameraContainer = NewGameObject("CameraContainer").transform;
            _camera.transform.SetParent(_cameraContainer, false);
            _camera.transform.localPosition = Vector3.zero;
            _camera.farClipPlane = 20000f;

            _invertEffect = _camera.gameObject.AddComponent<Invert>();
            _invertEffect.enabled = false;

            // The particles ride with the camera and pulse with the beat.
            var particles = NewGameObject("Particles").AddComponent<ParticleSystem>();
            particles.transform.SetParent(_camera.transform, false);
            BeatParticle.Create(particles);

            // Update waits for the atlas, so no line starts before glyphs exist. A layer destroyed
            // while the font loaded frees the atlas at once.
            SDFFontLoader.Load(IsJapanese ? FontNames.A_OTF_A1_MINCHO_STD_BOLD : FontNames.HOEFLER_TXT_ROMAN,
                _data.AllText, atlas => { if (this == null) atlas.Destroy(); else _atlas = atlas; });
        }

        protected virtual void OnLineStart(object sender, LyricEventArgs ev)
        {
            var line = ev.Element;
            var previous = line.Previous;
            if (_motion == null || previous == null || line.Start - previous.End > GROUP_GAP || line.IsChorus != previous.IsChorus)
            {
                NextMotion();
            }

            _mesh = LyricTextMesh.Create(line, _atlas, 100, LyricTextMeshOrigin.TopLeft);
            _mesh.gameObject.layer = ID;
            _mesh.transform.SetParent(transform, false);
            _motion.OnLineStart(line, _mesh);
        }

        protected void OnWordStart(object sender, LyricEventArgs ev)
        {
            _motion.OnWordStart(ev.Element);
        }

        /// <summary>
        /// Replaces the SubMotion by another kind; the lines of the old one fade out on their own.
        /// </summary>
        private void NextMotion()
        {
            if (_motion != null) _motion.Dispose();

            _lastMotion = _lastMotion < 0 ? Random.Range(0, 3) : (_lastMotion + Random.Range(1, 3)) % 3;
            switch (_lastMotion)
            {
                case 0: _motion = new MotionUp(this); break;
                case 1: _motion = new Motion2D(this); break;
                default: _motion = new Motion3D(this); break;
            }
        }

        /// <summary>
        /// Packs the words into a block of the screen's aspect and justifies its rows; returns the
        /// block's width and height, its top-left corner at the mesh origin.
        /// </summary>
        public Vector3 LayoutTile(LyricTextMesh text)
        {
            var groupInfo = Layout.PackIntoRect(text, SCREEN_WIDTH / SCREEN_HEIGHT);
            if (groupInfo == null) return text.VisibleGlyphBounds.size;
            return Layout.JustifyAndResize(text, groupInfo);
        }

        /// <summary>
        /// A world position in front of the camera rig: x and y are fractions of the screen
        /// (0.5, 0.5 is its centre) on the plane where the view is SCREEN_HEIGHT high, z a further
        /// distance along the view.
        /// </summary>
        public Vector3 GetRelativePosition(Vector3 v)
        {
            var distance = SCREEN_HEIGHT * 0.5f / Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((v.x - 0.5f) * SCREEN_WIDTH, (v.y - 0.5f) * SCREEN_HEIGHT, distance + v.z);
            return _cameraContainer.TransformPoint(local);
        }

        /// <summary>
        /// Eases the camera rig to the pose rotation, placed at lookAt (in that pose's axes) from
        /// the target; a new look replaces the one running.
        /// </summary>
        public void TweenLookAt(Transform target, Vector3 lookAt, Quaternion rotation, float duration)
        {
            var rig = _cameraContainer.gameObject;
            LeanTween.cancel(rig);
            LeanTween.move(rig, target.position + rotation * lookAt, duration).setEase(LeanTweenType.easeInOutCirc);
            LeanTween.rotate(rig, rotation.eulerAngles, duration).setEase(LeanTweenType.easeInOutCirc);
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
            _sequencer.WordStart -= OnWordStart;
            _sequencer = null;

            if (_motion != null) _motion.Dispose();
            _motion = null;
            _mesh = null;
            _invertEffect = null;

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
