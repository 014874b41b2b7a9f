using System;
using log4net;
using LyricSpeaker.Connectors;
using LyricSpeaker.Net;

namespace LyricSpeaker.Core
{
    /// <summary>
    /// Turns a connector's network, play, metadata, upgrade, reboot and shutdown events into the
    /// events MainController acts on. Stop() and MotionStarted() are taken in every state, since
    /// rekordbox sends no metadata and starts each motion with Stop() then MotionStarted().
    /// </summary>
    public class StateMachine
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(StateMachine));

        /// <summary>
        /// The states from Idle to Paused are connected; Loading, Playing and Paused have a track.
        /// </summary>
        enum State { Inited, Setup, Disconnected, Idle, Loading, Playing, Paused, Upgrading, Rebooting, ShuttingDown }

        #region Fields
        State _state = State.Inited;
        bool _connected;
        bool _firstConnect = true;
        // The device's last play status was Playing, or a motion has started since.
        bool _isPlaying;
        // CurrentTrack still has to be loaded once playing.
        bool _pending;
        #endregion

        #region Events
        public event Action OnSetup;
        public event Action<UpgradeInfo> OnUpgrade;
        public event Action<string, bool> OnConnected;
        public event Action<string> OnDisconnected;
        public event Action<LyricSearchQuery> OnStartLoading;
        public event Action OnCancelLoading;
        public event Action OnPause;
        public event Action OnUnpause;
        public event Action OnStop;
        public event Action OnReboot;
        public event Action OnShutdown;
        public event Action<string> OnStateChanged;
        #endregion

        #region Properties
        public bool IsUpgrading { get { return _state == State.Upgrading; } }
        /// <summary>
        /// The last metadata, duration in milliseconds; empty until metadata arrives.
        /// </summary>
        public LyricSearchQuery CurrentTrack { get; private set; }
        public string ConnectedSSID { get; private set; }
        public string ClientID { get; set; }
        public string AppName { get; set; }
        public SourceType SourceType { get; set; }

        bool Ending { get { return _state == State.Rebooting || _state == State.ShuttingDown; } }
        bool HasTrack { get { return _state == State.Loading || _state == State.Playing || _state == State.Paused; } }
        #endregion

        public StateMachine(BaseConnector connector)
        {
            CurrentTrack = new LyricSearchQuery();
            ClientID = "(Unknown)";
            AppName = "(Unknown)";
            connector.OnNetworkStatus += OnNetworkStatus;
            connector.OnNetworkConfigStatus += OnNetworkConfigStatus;
            connector.OnPlayStatus += OnPlayStatus;
            connector.OnMetadata += OnMetadata;
            connector.OnUpgradeInfo += OnUpgradeInfo;
            connector.OnReboot += Reboot;
            connector.OnShutdown += () => End(State.ShuttingDown, OnShutdown);
        }

        #region Public Methods
        /// <summary>
        /// Ends the track's motion; does nothing while no track is loading or playing.
        /// </summary>
        public void Stop()
        {
            if (HasTrack)
            {
                Leave(State.Idle, false);
                Raise(OnStop);
            }
        }

        /// <summary>
        /// A motion layer runs now. A paused track stays paused; upgrading and ending are kept.
        /// </summary>
        public void MotionStarted()
        {
            if (_state != State.Paused && !IsUpgrading && !Ending)
            {
                _pending = false;
                _isPlaying = true;
                SetState(State.Playing);
            }
        }

        /// <summary>
        /// Raises OnReboot, or nothing when a reboot or shutdown has already begun.
        /// </summary>
        public void Reboot()
        {
            End(State.Rebooting, OnReboot);
        }

        public void StartUpgrading()
        {
            if (!Ending)
            {
                Leave(State.Upgrading, true);
            }
        }

        public void CancelUpgrading()
        {
            if (IsUpgrading)
            {
                SetState(_connected ? State.Idle : State.Disconnected);
                LoadIfPlaying();
            }
        }
        #endregion

        #region Private Methods
        void OnNetworkStatus(NetworkStatus status)
        {
            log.InfoFormat("Network status {0} in {1}", status, _state);
            if (Ending)
            {
                return;
            }
            if (status.IsConnected)
            {
                // A repeated status for the same network changes nothing.
                if (_connected && status.SSID == ConnectedSSID)
                {
                    return;
                }
                _connected = true;
                ConnectedSSID = status.SSID;
                if (_state < State.Idle)
                {
                    SetState(State.Idle);
                }
                bool first = _firstConnect;
                _firstConnect = false;
                if (OnConnected != null) OnConnected(status.SSID, first);
                LoadIfPlaying();
            }
            else
            {
                _connected = false;
                if (_state != State.Setup && _state != State.Disconnected && !IsUpgrading)
                {
                    Leave(State.Disconnected, true);
                    if (OnDisconnected != null) OnDisconnected(status.SSID);
                }
            }
        }

        void OnNetworkConfigStatus(NetworkConfigStatus status)
        {
            if (status == NetworkConfigStatus.Initializing && _state != State.Setup && !IsUpgrading && !Ending)
            {
                _connected = false;
                Leave(State.Setup, true);
                Raise(OnSetup);
            }
        }

        void OnUpgradeInfo(UpgradeInfo info)
        {
            log.InfoFormat("Upgrade {0} in {1}", info, _state);
            // Only the steps of a running upgrade enter Upgrading; every step is passed on.
            if (UpgradeState.StartDownloading <= info.state && info.state <= UpgradeState.UpdateProgress && !IsUpgrading && !Ending)
            {
                Leave(State.Upgrading, true);
            }
            if (OnUpgrade != null) OnUpgrade(info);
        }

        void OnPlayStatus(PlayStatus status)
        {
            log.InfoFormat("Play status {0} in {1}", status, _state);
            _isPlaying = status == PlayStatus.Playing;
            switch (status)
            {
                case PlayStatus.Playing:
                    if (_state == State.Paused && !_pending)
                    {
                        SetState(State.Playing);
                        Raise(OnUnpause);
                    }
                    else
                    {
                        LoadIfPlaying();
                    }
                    break;
                case PlayStatus.Paused:
                    if (_state == State.Loading || _state == State.Playing)
                    {
                        // A track paused while loading is loaded again on resume.
                        Leave(State.Paused, _state == State.Loading);
                        Raise(OnPause);
                    }
                    break;
                case PlayStatus.Stopped:
                    Stop();
                    break;
            }
        }

        void OnMetadata(string artist, string album, string title, int duration)
        {
            var query = new LyricSearchQuery { artist = artist, album = album, title = title, duration = duration };
            log.InfoFormat("Metadata {0} in {1}", query, _state);
            // The device repeats the metadata on resume; only Idle loads the same track again.
            if (_state != State.Idle && SameTrack(query, CurrentTrack))
            {
                return;
            }
            CurrentTrack = query;
            _pending = true;
            LoadIfPlaying();
        }

        void LoadIfPlaying()
        {
            if (_isPlaying && _pending && State.Idle <= _state && _state <= State.Paused)
            {
                // CurrentTrack and the state are set first: the handler may start a motion at once.
                _pending = false;
                Leave(State.Loading, false);
                if (OnStartLoading != null) OnStartLoading(CurrentTrack);
            }
        }

        /// <summary>
        /// Moves to the next state, cancelling a load in progress. With reload, a track that had
        /// been loading or playing is loaded again once connected and playing.
        /// </summary>
        void Leave(State next, bool reload)
        {
            if (reload && HasTrack)
            {
                _pending = true;
            }
            if (_state == State.Loading)
            {
                Raise(OnCancelLoading);
            }
            SetState(next);
        }

        void End(State state, Action notify)
        {
            if (!Ending)
            {
                Leave(state, false);
                Raise(notify);
            }
        }

        void SetState(State state)
        {
            if (_state != state)
            {
                log.InfoFormat("State {0} -> {1}", _state, state);
                _state = state;
                if (OnStateChanged != null) OnStateChanged(state.ToString());
            }
        }

        static void Raise(Action action)
        {
            if (action != null) action();
        }

        static bool SameTrack(LyricSearchQuery a, LyricSearchQuery b)
        {
            return a.artist.Normalize() == b.artist.Normalize() && a.album.Normalize() == b.album.Normalize()
                && a.title.Normalize() == b.title.Normalize() && a.duration == b.duration;
        }
        #endregion
    }
}
