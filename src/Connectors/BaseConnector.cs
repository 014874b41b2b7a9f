/*
 * Defines the events and commands shared by device connectors, as a Unity component. Each event
 * has a protected Notify method that subclasses use to raise it. Each Notify method checks for
 * subscribers first, so raising an event that nobody listens to does nothing. The five command
 * methods are virtual and throw NotImplementedException here, so a subclass must override every
 * command its callers use. Consumers subscribe on whichever connector instance is in use and never
 * see how device messages arrive.
 */
using System;
using UnityEngine;

using LyricSpeaker.Net;

namespace LyricSpeaker.Connectors
{
    public class BaseConnector : MonoBehaviour
    {
        #region Events

        /// <summary>
        /// Handlers run synchronously on whatever thread calls the Notify method. In the OSC
        /// connector that is Unity's Update, so handlers run on the main thread.
        /// </summary>
        public event Action<NetworkStatus> OnNetworkStatus;
        protected void NotifyOnNetworkStatus(NetworkStatus status) { if (OnNetworkStatus != null) OnNetworkStatus(status); }

        public event Action<NetworkConfigStatus> OnNetworkConfigStatus;
        protected void NotifyOnNetworkConfigStatus(NetworkConfigStatus status) { if (OnNetworkConfigStatus != null) OnNetworkConfigStatus(status); }

        public event Action<SourceType> OnSourceChange;
        protected void NotifyOnSourceChange(SourceType source) { if (OnSourceChange != null) OnSourceChange(source); }

        public event Action<PlayStatus> OnPlayStatus;
        protected void NotifyOnPlayStatus(PlayStatus status) { if (OnPlayStatus != null) OnPlayStatus(status); }

        /// <summary>
        /// Arguments come in the order artist, album, title, then duration. Subscribers must keep
        /// that order, because the three strings share one type and a swap would still compile.
        /// </summary>
        public event Action<string, string, string, int> OnMetadata;
        protected void NotifyOnMetadata(string artist, string album, string title, int duration) { if (OnMetadata != null) OnMetadata(artist, album, title, duration); }

        public event Action<RepeatState, ShuffleState> OnRepeatShuffleState;
        protected void NotifyOnRepeatShuffleState(RepeatState repeat, ShuffleState shuffle) { if (OnRepeatShuffleState != null) OnRepeatShuffleState(repeat, shuffle); }

        public event Action<int> OnVolumeChange;
        protected void NotifyOnVolumeChange(int volume) { if (OnVolumeChange != null) OnVolumeChange(volume); }

        public event Action<int> OnBrightnessChange;
        protected void NotifyOnBrightnessChange(int brightness) { if (OnBrightnessChange != null) OnBrightnessChange(brightness); }

        /// <summary>
        /// The OSC connector divides an integer millisecond count by 1000 before raising this. The
        /// dummy connector passes its counter through unchanged.
        /// </summary>
        public event Action<float> OnTimeUpdate;
        protected void NotifyOnTimeUpdate(float time) { if (OnTimeUpdate != null) OnTimeUpdate(time); }

        public event Action OnReboot;
        protected void NotifyOnReboot() { if (OnReboot != null) OnReboot(); }

        public event Action OnShutdown;
        protected void NotifyOnShutdown() { if (OnShutdown != null) OnShutdown(); }

        public event Action<FirmwareInfo> OnFirmwareInfo;
        protected void NotifyOnFirmwareInfo(FirmwareInfo info) { if (OnFirmwareInfo != null) OnFirmwareInfo(info); }

        public event Action<string> OnDeviceID;
        protected void NotifyOnDeviceID(string deviceID) { if (OnDeviceID != null) OnDeviceID(deviceID); }

        public event Action<string, string> OnClientInfo;
        protected void NotifyOnClientInfo(string clientId, string appName) { if (OnClientInfo != null) OnClientInfo(clientId, appName); }

        public event Action<string> OnCountryCode;
        protected void NotifyOnCountryCode(string country) { if (OnCountryCode != null) OnCountryCode(country); }

        public event Action<UpgradeInfo> OnUpgradeInfo;
        protected void NotifyOnUpgradeInfo(UpgradeInfo info) { if (OnUpgradeInfo != null) OnUpgradeInfo(info); }

        public event Action<int> OnError;
        protected void NotifyOnError(int code) { if (OnError != null) OnError(code); }

        #endregion

        /// <summary>
        /// Calling any of these on a connector that does not override it throws. The dummy
        /// connector overrides only Ready and GetFirmwareInfo, so LEDOff, Reboot and Shutdown throw
        /// there.
        /// </summary>
        public virtual void Ready() { throw new NotImplementedException(); }
        public virtual void LEDOff() { throw new NotImplementedException(); }
        public virtual void Reboot() { throw new NotImplementedException(); }
        public virtual void Shutdown() { throw new NotImplementedException(); }
        public virtual void GetFirmwareInfo() { throw new NotImplementedException(); }
    }
}
