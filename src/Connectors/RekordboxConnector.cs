/*
 * Connects the app to rekordbox over OSC. Once Ready is called, it waits half a second and reports
 * fixed firmware, device, network, upgrade and playing status through the base-class notifiers. It
 * then sends /ls/ready with the build number and starts a heartbeat loop. ProcessMessage routes
 * incoming /rb/ messages to the screen-size, time-scale and start events, to play-status and time
 * notifications, or to the frame rate and microphone BPM. Each received /rb/heartbeat refreshes
 * _lastHeartbeat, which the heartbeat coroutine checks against Config.General.HeartbeatTimeout
 * about once per real-time second, and the application quits when the gap reaches that timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LyricSpeaker.Audio;
using LyricSpeaker.Core;
using LyricSpeaker.Net;
using UnityEngine;
using UnityOSC;
using Debug = UnityEngine.Debug;
using log4net;

namespace LyricSpeaker.Connectors
{
    public class RekordboxConnector : OSCConnector
    {
        #region Fields
        private static readonly ILog log = LogManager.GetLogger(typeof(OSCConnector));

        /// <summary>
        /// Unscaled time of the last heartbeat from rekordbox, or of startup. The heartbeat loop
        /// measures its timeout from this value.
        /// </summary>
        float _lastHeartbeat;
        /// <summary>
        /// Sequence number attached to each outgoing heartbeat. It is post-incremented, so the
        /// first heartbeat carries 0.
        /// </summary>
        int _heartbeatCount;
        #endregion

        #region Properties
        public string ScreenName { get; set; }
        #endregion

        #region Events
        /// <summary>
        /// The add and remove accessors are synchronized, so subscribers can attach or detach from
        /// other threads without losing a delegate from the combined field.
        /// </summary>
        public event Action<string, string, float> OnStart
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._onStart += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._onStart -= value;
            }
        }
        private Action<string, string, float> _onStart;

        public event Action<int, int> OnScreenSizeChange {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this._onScreenSizeChange += value;
            }
            
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this._onScreenSizeChange -= value;
            }
        }
        private Action<int, int> _onScreenSizeChange;

        public event Action<float> OnTimeScaleChange {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this._onTimeScaleChange += value;
            }
            
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this._onTimeScaleChange -= value;
            }
        }
        private Action<float> _onTimeScaleChange;
        #endregion

        #region Classes
        /// <summary>
        /// Builds its deadline from realtimeSinceStartup when it is constructed. Because of that,
        /// the wait lasts the same real time whatever Time.timeScale is set to, including when
        /// /rb/timescale sets a scale of zero.
        /// </summary>
        class WaitForSecondsRealtime : CustomYieldInstruction
        {
            private readonly float waitTime;

            public WaitForSecondsRealtime( float time )
            {
                this.waitTime = Time.realtimeSinceStartup + time;
            }

            public override bool keepWaiting
            {
                get
                {
                    return Time.realtimeSinceStartup < this.waitTime;
                }
            }
        }
        #endregion

        #region Public Methods
        public override void Ready()
        {
            StartCoroutine(_SendStartupEvents());
        }

        public override void LEDOff() {}
        public override void Reboot() {}
        public override void Shutdown() {}
        public override void GetFirmwareInfo() {}
        #endregion

        #region Private Methods
        /// <summary>
        /// The order matters. Status notifications go out first, then /ls/ready, and only after
        /// that does the heartbeat check begin.
        /// </summary>
        IEnumerator _SendStartupEvents()
        {
            yield return new WaitForSeconds(0.5f);

            var info = new FirmwareInfo();
            info.ls_ver = "1000";
            info.proxy_ver = "999";
            NotifyOnFirmwareInfo(info);
            NotifyOnDeviceID("000000000000");
            NotifyOnNetworkStatus(new NetworkStatus("1#1,1#2,0#3,0#4,0", "rekordbox"));

            var upgradeInfo = new UpgradeInfo();
            upgradeInfo.state = UpgradeState.NoUpdate;
            NotifyOnUpgradeInfo(upgradeInfo);
            NotifyOnPlayStatus(PlayStatus.Playing);

            _client.Send(new OSCMessage("/ls/ready", Config.General.Manifest.buildNumber));
            log.Debug("Sent /ls/ready");

            // Resetting the timestamp here keeps the first timeout check from measuring against a
            // stale or zero value and quitting at once.
            _lastHeartbeat = Time.unscaledTime;
            StartCoroutine(_SendAndCheckHeartbeat());
        }

        /// <summary>
        /// Each case reads its arguments by position from packet.Data with direct casts, so the
        /// payload types must match the casts exactly. Any address not listed here is ignored.
        /// </summary>
        protected override void ProcessMessage(OSCConnector.ReceivedMessage message)
        {
            OSCPacket packet = message.packet;

            switch (packet.Address)
            {
            case "/rb/screensize":
            {
                int width  = (int)packet.Data[0];
                int height = (int)packet.Data[1];
                this._onScreenSizeChange(width, height);
                break;
            }
            case "/rb/timescale":
            {
                float timeScale = (float)packet.Data[0];
                this._onTimeScaleChange(timeScale);
                break;
            }
            case "/rb/start":
            {
                string motionType = packet.Data[0].ToString();
                string dataPath = packet.Data[1].ToString();
                int duration = (int)packet.Data[2];
                // rekordbox sends the duration in milliseconds, and subscribers receive seconds,
                // for example 2500 becomes 2.5.
                this._onStart(motionType, dataPath, duration / 1000f);
                break;
            }
            case "/rb/stop":
            {
                NotifyOnPlayStatus(PlayStatus.Stopped);
                break;
            }
            case "/rb/current-time":
            {
                int milliseconds  = (int)packet.Data[0];
                // Same millisecond-to-second conversion: 90500 becomes 90.5 seconds.
                NotifyOnTimeUpdate( milliseconds / 1000f );
                break;
            }
            case "/rb/fps":
            {
                int fps = (int)packet.Data[0];
                // Limits the requested rate to the range 1 to 60, so 120 becomes 60 and 0 or a
                // negative value becomes 1.
                Application.targetFrameRate = Mathf.Clamp(fps, 1, 60);
                break;
            }
            case "/rb/bpm":
            {
                int bpm = (int)packet.Data[0];
                MicrophoneInput.BPM = bpm;
                break;
            }
            case "/rb/heartbeat":
            {
                _lastHeartbeat = Time.unscaledTime;
                break;
            }
            }
        }

        /// <summary>
        /// Sends a heartbeat, waits one real second, then checks how long ago rekordbox last
        /// answered. For example, with a timeout of 5, the loop continues while fewer than 5
        /// unscaled seconds have passed since the last /rb/heartbeat.
        /// </summary>
        IEnumerator _SendAndCheckHeartbeat()
        {
            bool parentAlive = true;
            while ( parentAlive )
            {
                var msg = new OSCMessage("/rb/heartbeat");
                msg.Append(ScreenName);
                msg.Append(_heartbeatCount++);
                _client.Send(msg);

                // Uses the real-time wait so that a changed time scale cannot stretch or freeze
                // the heartbeat interval.
                yield return new WaitForSecondsRealtime(1f);
                parentAlive = ( Time.unscaledTime - _lastHeartbeat ) < Config.General.HeartbeatTimeout;
            }

            log.WarnFormat("Did not receive heartbeat from rekordbox within {0} secs. LS-Unity quit now.", 
                              Config.General.HeartbeatTimeout);
            Application.Quit();
        }
        #endregion
    }
}
