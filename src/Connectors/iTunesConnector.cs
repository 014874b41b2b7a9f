/*
 * Drives the app from iTunes through iTunesHelper. Status changes to Playing or Paused become
 * source, play-status and metadata notifications. Once _Ready has run, Update reports the player
 * position each frame. Ready, GetFirmwareInfo and the LeftAlt key combinations feed fixed device,
 * network, upgrade and firmware data, or shutdown and reboot requests, into the base-class
 * notifiers.
 */
using System.Collections;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Net;
using UnityEngine;
using log4net;

namespace LyricSpeaker.Connectors
{
    public class iTunesConnector : BaseConnector
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(iTunesConnector));

        /// <summary>
        /// Becomes true only after the three-second delay in _Ready. Until then, Update reports no
        /// positions.
        /// </summary>
        private bool _isConnected;
        private float _previousTime;
        /// <summary>
        /// Unscaled time of the last position report. Update uses it to repeat an unchanged
        /// position about once per second.
        /// </summary>
        private float _previousSendTime;

        void Start()
        {
            iTunesHelper.Init();
            // Removing the handler before adding it keeps a single subscription if Start runs more
            // than once.
            iTunesHelper.OnStatusChanged -= OnStatusChanged;
            iTunesHelper.OnStatusChanged += OnStatusChanged;
        }

        void OnStatusChanged(string status)
        {
            log.Debug("OnStatusChanged: " + status);
            switch (status)
            {
            case "Playing":
                NotifyOnSourceChange(SourceType.AirPlay);
                NotifyOnPlayStatus(PlayStatus.Playing);
                // Clearing the stored position makes the next differing position count as a
                // change.
                _previousTime = 0f;
                NotifyOnMetadata( iTunesHelper.CurrentArtist,
                                  iTunesHelper.CurrentAlbum,
                                  iTunesHelper.CurrentTitle,
                                  (int)(iTunesHelper.Duration * 1000f) );
                break;
            case "Paused":
                NotifyOnPlayStatus(PlayStatus.Paused);
                break;
            }
        }

        void Update()
        {
            if (_isConnected)
            {
                float playerPosition = iTunesHelper.PlayerPosition;
                var unscaledTime = Time.unscaledTime;
                // Reports when the position differs from the last one reported or more than one
                // second has passed. A paused track therefore still sends its position roughly
                // once per second.
                if (!playerPosition.Equals(_previousTime) || unscaledTime - _previousSendTime > 1f)
                {
                    _previousTime = playerPosition;
                    _previousSendTime = unscaledTime;
                    NotifyOnTimeUpdate( playerPosition );
                }
            }

            // Left Alt with S or R sends a shutdown or reboot notification once per press; S wins
            // if both are pressed in the same frame.
            if (Input.GetKey(KeyCode.LeftAlt))
            {
                if (Input.GetKeyDown(KeyCode.S))
                {
                    NotifyOnShutdown();
                }
                else if (Input.GetKeyDown(KeyCode.R))
                {
                    NotifyOnReboot();
                }
            }
        }

        public override void Ready()
        {
            StartCoroutine(_Ready());
        }

        IEnumerator _Ready()
        {
            yield return new WaitForSeconds(3f);
            _isConnected = true;

            NotifyOnDeviceID("D8F710C01572");

            var upgradeInfo = new UpgradeInfo();
            upgradeInfo.state = UpgradeState.NoUpdate;
            NotifyOnUpgradeInfo(upgradeInfo);

            NotifyOnNetworkStatus(new NetworkStatus("1#1,1#2,0#3,0#4,0", "iTunes"));
        }

        public override void LEDOff()
        {
            Debug.Log("LED OFF!");
        }

        public override void Reboot()
        {
            Debug.Log("REBOOT!");
        }

        public override void Shutdown()
        {
            Debug.Log("SHUTDOWN!");
        }

        public override void GetFirmwareInfo()
        {
            StartCoroutine(_GetFirmwareInfo());
        }

        IEnumerator _GetFirmwareInfo()
        {
            yield return new WaitForSeconds(1f);
            // JsonUtility turns the text into a FirmwareInfo with fixed ls_ver, proxy_ver and rssi
            // values.
            string json = "{\n                \"ls_ver\": \"iTunes\",\n                \"proxy_ver\": \"9999\",\n                \"rssi\": \"-100\"\n                }";
            NotifyOnFirmwareInfo(JsonUtility.FromJson<FirmwareInfo>(json));
        }

        void OnApplicationQuit()
        {
            // Detaches the handler before cleanup so no status callback reaches this component
            // afterwards.
            iTunesHelper.OnStatusChanged -= OnStatusChanged;
            iTunesHelper.Cleanup();
        }
    }
}
