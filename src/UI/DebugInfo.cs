/*
 * Shows debug text in five child UI Text elements: track metadata, version and device details from
 * Config.General, playback state, source, and an estimated playback time that Update moves forward
 * every frame from the last reported position.
 */
using UnityEngine;
using UnityEngine.UI;
using static LyricSpeaker.Core.Config;
using LyricSpeaker.Net;

namespace LyricSpeaker.UI {
    public class DebugInfo : MonoBehaviour {
        private UnityEngine.UI.Text _track, _version, _state, _source, _time;

        private void Awake() {
            // Requires child objects named Track, Version, State, Source and Time, each with a UI
            // Text component.
            _track = transform.Find("Track").GetComponent<UnityEngine.UI.Text>();
            _track.text = string.Empty;
            _version = transform.Find("Version").GetComponent<UnityEngine.UI.Text>();
            _version.text = string.Empty;
            _state = transform.Find("State").GetComponent<UnityEngine.UI.Text>();
            _state.text = "State: Inited";
            _source = transform.Find("Source").GetComponent<UnityEngine.UI.Text>();
            _source.text = string.Empty;
            _time = transform.Find("Time").GetComponent<UnityEngine.UI.Text>();
            _time.text = string.Empty;
        }

        private void Start() {
            UpdateVersion();
        }

        private void Update() {
            // Extrapolates from the last report; e.g. CurrentTime set to 12.0 at Time.time 100
            // shows 12.500 at Time.time 100.5.
            float predictedTime = _lastTimestamp + (Time.time - _lastReceived);
            _time.text = string.Format("Current time: {0:F3}", predictedTime);
        }

        public LyricSearchQuery Track {
            set {
                _track.text = string.Format("Artist: {0}\nAlbum: {1}\nTrack: {2}\nDuration: {3}", value.artist,
                    value.album, value.title, value.duration);
            }
        }

        /// <summary>
        /// Format index 4 prints Country after LibreVersion, and index 3 prints DeviceID on the
        /// last line.
        /// </summary>
        public void UpdateVersion() {
            _version.text = string.Format("LS-Unity: {0}\nLS-Proxy: {1}\nLS9: {2}/{4}\nDevice ID: {3}",
                General.Manifest.buildNumber,
                General.ProxyVersion,
                General.LibreVersion,
                General.DeviceID,
                General.Country);
        }

        public string State {
            set { _state.text = string.Format("State: {0}", value); }
        }

        public string Source {
            set { _source.text = string.Format("Source: {0}", value); }
        }

        /// <summary>
        /// Write-only; records the reported position together with the local Time.time so Update
        /// can extrapolate from both.
        /// </summary>
        public float CurrentTime {
            set {
                _lastTimestamp = value;
                _lastReceived = Time.time;
            }
        }

        private float _lastTimestamp;
        private float _lastReceived;
    }
}
