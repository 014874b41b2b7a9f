using log4net;
using LyricSpeaker.Connectors;
using LyricSpeaker.Core;
using LyricSpeaker.Net;
using UnityEngine;

namespace LyricSpeaker.UI {
    /// <summary>
    /// The on-screen UI of the status layer (Unity layer 5): notifications, the sound-only screen,
    /// the debug overlay and the time, credit, app name, source, repeat/shuffle, volume and
    /// brightness displays. Units are those of the screen: 1920 x 1080, origin at the centre.
    /// </summary>
    public class UIManager : MonoBehaviour {
        private const int UI_LAYER = 5;
        private const float WIDTH = 1920f, HEIGHT = 1080f;
        private const float VOLUME_DISPLAY_DURATION = 3f;

        private static readonly ILog log = LogManager.GetLogger(typeof(UIManager));

        public static UIManager Instance { get; private set; }

        public DebugInfo DebugInfo { get; private set; }

        private SoundOnlyLayer _soundOnlyLayer;
        private UnityEngine.UI.Text _time, _credit, _castAppName, _source, _repeatShuffle, _volume, _brightness;
        private float _currentTime, _duration, _timeSetAt;
        private bool _updateTime;
        private int _volumeTimer = -1;

        /// <summary>
        /// Builds the UI once, in front of the status camera so that it fills its view.
        /// NotificationManager works as soon as this returns.
        /// </summary>
        public static void Init(Camera statusCamera) {
            var root = NewObject("UI", statusCamera.transform);
            root.GetComponent<RectTransform>().sizeDelta = new Vector2(WIDTH, HEIGHT);
            // At this distance one unit is one pixel of the 1080-high view.
            root.transform.localPosition = new Vector3(0f, 0f, HEIGHT / 2f / Mathf.Tan(statusCamera.fieldOfView * 0.5f * Mathf.Deg2Rad));
            Instance = root.AddComponent<UIManager>();
            Instance.Build();
            log.Info("UI built");
        }

        private static GameObject NewObject(string name, Transform parent) {
            var go = new GameObject(name);
            go.layer = UI_LAYER;
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            return go;
        }

        // A box anchored at the top right of the screen; it grows left and down from there.
        private NotificationBox NewNotificationBox(string name) {
            var rt = NewObject(name, transform).GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = new Vector2(-60f, -60f);
            return rt.gameObject.AddComponent<NotificationBox>();
        }

        private UnityEngine.UI.Text NewText(string name, Transform parent, Vector2 anchor, Vector2 position) {
            var rt = NewObject(name, parent).GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = rt.pivot = anchor;
            rt.sizeDelta = new Vector2(600f, 120f);
            rt.anchoredPosition = position;
            var text = rt.gameObject.AddComponent<UnityEngine.UI.Text>();
            text.raycastTarget = false;
            return text;
        }

        private void Build() {
            var statusBox = NewObject("StatusBox", transform).AddComponent<StatusBox>();
            var notificationBox = NewNotificationBox("NotificationBox");
            var manager = NewObject("NotificationManager", transform).AddComponent<NotificationManager>();
            manager.NotificationBox = notificationBox;
            manager.StatusBox = statusBox;

            // The white quad covers the screen from its bottom-left corner; its own box draws above it.
            var soundOnly = NewObject("SoundOnlyLayer", transform);
            soundOnly.transform.localPosition = new Vector3(-WIDTH / 2f, -HEIGHT / 2f, 0f);
            _soundOnlyLayer = soundOnly.AddComponent<SoundOnlyLayer>();
            _soundOnlyLayer.BuildMesh(WIDTH, HEIGHT);
            _soundOnlyLayer.NotificationBox = NewNotificationBox("SoundOnlyNotificationBox");

            var debug = NewObject("DebugInfo", transform);
            var topLeft = new Vector2(0f, 1f);
            string[] parts = { "Track", "Version", "State", "Source", "Time" };
            for (int i = 0; i < parts.Length; i++) {
                NewText(parts[i], debug.transform, topLeft, new Vector2(-WIDTH / 2f + 20f, HEIGHT / 2f - 20f - 130f * i));
            }
            // Awake has run while active, so State and UpdateVersion work while it is hidden.
            DebugInfo = debug.AddComponent<DebugInfo>();
            debug.SetActive(false);

            _time = NewText("Time", transform, Vector2.zero, new Vector2(-WIDTH / 2f + 40f, -HEIGHT / 2f + 40f));
            _credit = NewText("Credit", transform, new Vector2(1f, 0f), new Vector2(WIDTH / 2f - 40f, -HEIGHT / 2f + 40f));
            _castAppName = NewText("CastAppName", transform, new Vector2(0f, 1f), new Vector2(-WIDTH / 2f + 40f, HEIGHT / 2f - 40f));
            _source = NewText("Source", transform, new Vector2(0f, 1f), new Vector2(-WIDTH / 2f + 40f, HEIGHT / 2f - 80f));
            _repeatShuffle = NewText("RepeatShuffle", transform, new Vector2(0f, 1f), new Vector2(-WIDTH / 2f + 40f, HEIGHT / 2f - 120f));
            _volume = NewText("Volume", transform, new Vector2(0.5f, 0f), new Vector2(0f, -HEIGHT / 2f + 40f));
            _brightness = NewText("Brightness", transform, new Vector2(0.5f, 0f), new Vector2(0f, -HEIGHT / 2f + 80f));
            foreach (var text in new[] { _time, _credit, _volume, _brightness }) {
                text.gameObject.SetActive(false);
            }
        }

        private void Update() {
            float current = _updateTime ? _currentTime + (Time.time - _timeSetAt) : _currentTime;
            _time.text = string.Format("{0} / {1}", FormatTime(Mathf.Min(current, _duration)), FormatTime(_duration));
        }

        private static string FormatTime(float seconds) {
            int s = Mathf.Max(0, Mathf.FloorToInt(seconds));
            return string.Format("{0}:{1:00}", s / 60, s % 60);
        }

        public void ToggleDebugInfo() {
            DebugInfo.gameObject.SetActive(!DebugInfo.gameObject.activeSelf);
        }

        public void UpdateDebugInfo(LyricSearchQuery query) {
            DebugInfo.Track = query;
            DebugInfo.Source = query.sourceType.ToString();
        }

        #region Time

        /// <summary>
        /// Both in seconds. While updating is enabled the shown time runs on from here.
        /// </summary>
        public void SetTime(float current, float duration) {
            _currentTime = current;
            _duration = duration;
            _timeSetAt = Time.time;
            DebugInfo.CurrentTime = current;
        }

        public void EnableUpdateTime() {
            _updateTime = true;
            _timeSetAt = Time.time;
        }

        /// <summary>
        /// Freezes the shown time where it has run to.
        /// </summary>
        public void DisableUpdateTime() {
            if (_updateTime) {
                _currentTime += Time.time - _timeSetAt;
            }
            _updateTime = false;
        }

        public void ShowTime() {
            _time.gameObject.SetActive(true);
        }

        public void HideTime() {
            _time.gameObject.SetActive(false);
        }

        #endregion

        #region Track and device

        /// <summary>
        /// Null (no lyric data) hides the credit.
        /// </summary>
        public void SetCredit(LyricData data) {
            if (data == null) {
                HideCredit();
                return;
            }
            _credit.text = string.Format("{0} / {1}\nWriter: {2}\nPublisher: {3}\n{4}", data.Title, data.Artist, data.Writer, data.Publisher, data.License);
            _credit.gameObject.SetActive(true);
        }

        public void HideCredit() {
            _credit.gameObject.SetActive(false);
        }

        public void SetCastAppName(string appName) {
            _castAppName.text = appName;
        }

        public void SetSourceType(SourceType sourceType) {
            _source.text = sourceType.ToString();
            DebugInfo.Source = sourceType.ToString();
        }

        public void SetRepeatShuffle(RepeatState repeat, ShuffleState shuffle) {
            _repeatShuffle.text = string.Format("{0} {1}", repeat, shuffle);
        }

        /// <summary>
        /// 0..1; shown for a few seconds after each change.
        /// </summary>
        public float Volume {
            set {
                _volume.text = string.Format("Volume: {0}%", Mathf.RoundToInt(value * 100f));
                _volume.gameObject.SetActive(true);
                Timer.ClearTimeout(_volumeTimer);
                _volumeTimer = Timer.SetTimeout(VOLUME_DISPLAY_DURATION, () => _volume.gameObject.SetActive(false));
            }
        }

        /// <summary>
        /// 0..1; shown until HideBrightnessDisplay.
        /// </summary>
        public float Brightness {
            set {
                _brightness.text = string.Format("Brightness: {0}%", Mathf.RoundToInt(value * 100f));
                _brightness.gameObject.SetActive(true);
            }
        }

        public void HideBrightnessDisplay() {
            _brightness.gameObject.SetActive(false);
        }

        #endregion

        #region Sound only

        public void StartSoundOnlyLayer() {
            _soundOnlyLayer.Show("Sound only");
        }

        public void RemoveSoundOnlyLayer() {
            _soundOnlyLayer.Hide();
        }

        #endregion
    }
}
