/*
 * Drives the speaker display from start-up to shutdown: Awake loads the YAML config, sets up
 * logging, the connector, the state machine, HTTP settings and the render layers, then tells the
 * connector it is ready. Connector events (track start, time updates, brightness, errors) and
 * state-machine events (setup, upgrade, connect, pause, stop, reboot) both land here and update
 * notifications, the UI and the single current motion layer. A lyric search or an OnStart message
 * yields LyricData, and StartLyricMotion picks a factory test, built-in motion, script motion or
 * visualizer layer for it. Timestamp fields shared by OnTimeUpdate, SearchLyric and StartLayer
 * keep the layer's playback clock smooth across updates and seeks.
 */
using BestHTTP;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using LyricSpeaker.Audio;
using LyricSpeaker.Connectors;
using LyricSpeaker.Dev;
using LyricSpeaker.Motions.Inst1;
using LyricSpeaker.Motions.FactoryTest;
using LyricSpeaker.Motions.Waiting;
using LyricSpeaker.MotionScript;
using LyricSpeaker.Net;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using LyricSpeaker.UI;
using LyricSpeaker.Util;
using Stateless;
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Core
{
	[RequireComponent(typeof(AudioListener))]
	[RequireComponent(typeof(MicrophoneInput))]
	public class MainController : MonoBehaviour
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(MainController));

		/// <summary>
		/// Constructed in InitStateMachine with _connector, so it only exists after InitConnector
		/// has run.
		/// </summary>
		private StateMachine _stateMachine;
		
		private BaseConnector _connector;

		private LyricLoader _lyricLoader;
		/// <summary>
		/// Time.time when the current lyric search began; the setup-time reports measure from here.
		/// </summary>
		private float _loadingStartTime;
		
		/// <summary>
		/// True until the first time update after a search; SearchLyric sets it back so the next
		/// update recalibrates the offset.
		/// </summary>
		private bool _firstTimestamp = true;
		/// <summary>
		/// Raw value of the previous time update, before any smoothing or offset.
		/// </summary>
		private float _lastRawTimestamp;
		/// <summary>
		/// Adjusted time (offset included) last handed to the lyric layer; StartLayer extrapolates
		/// from it.
		/// </summary>
		private float _lastTimestamp;
		/// <summary>
		/// Time.time at which the previous time update arrived.
		/// </summary>
		private float _lastTimestampReceived;
		/// <summary>
		/// Added to incoming times before they reach the lyric layer; reset to 0 per search and
		/// recalculated on the first update or after a seek.
		/// </summary>
		private float _timestampOffset;
		/// <summary>
		/// Time.time of the last search request, used for the one-second window in OnTimeUpdate.
		/// </summary>
		private float _lastMetadataReceived;
		/// <summary>
		/// Handle of the pending Wi-Fi failure timeout; -1 means none has been set yet.
		/// </summary>
		private int _wacFailureDetectTimer = -1;

		private Camera _clearCamera;
		private Compositor _compositor;
		private Layer _currentLayer;
		/// <summary>
		/// Priority given to the next script or visualizer layer; post-incremented so each one gets
		/// a new, larger value.
		/// </summary>
		private int _nextLayerPriority;

		/// <summary>
		/// Path from the previous OnStart, compared so track info is shown only when the file
		/// changes.
		/// </summary>
		private string _currentDataPath;
		private LyricData _currentTrackData;
		
		private void Awake()
		{
			// The order of the steps below matters: Config.Load must come before InitLog4Net,
			// which reads Config.General. InitConnector must come before InitStateMachine, which
			// passes _connector to the StateMachine constructor. InitLayers casts _connector, and
			// Ready is called only after every handler is attached.
			Application.targetFrameRate = 60;
			NativeWindowUtil.Visible(false);
			NativeWindowUtil.SetWindowPosition(0, 0, 1920, 1080);
			
			var platform = "mac";
			var yaml = string.Format("{0}/config/{1}.yaml", Application.streamingAssetsPath, platform);
			Debug.LogFormat("Load config from {0}", yaml);
			Config.Load(yaml);
			InitLog4Net();
			log.InfoFormat("Application started with config: {0}", yaml);
			log.InfoFormat("User agent: {0}", Config.General.UserAgent);
			
			InitConnector();
			InitStateMachine();
			InitHTTPManager();
			SDFFontCache.Init();
			ScriptingBridge.Init();
			InitLayers();
			
			_connector.Ready();
			_connector.GetFirmwareInfo();

			NotificationManager.ShowStatus("Starting Lyric speaker...", string.Empty, false, 0, 1, false);
			WaitingLayer.Instance.SetStyle(DrawingStyle.Stroke, 0.0f, 1.0f);
		}
		
		private void Update()
		{
			// Keyboard shortcuts: Escape quits, Space toggles the debug overlay, D logs a dump of
			// the game objects.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				Application.Quit();
			}
			if (Input.GetKeyDown(KeyCode.Space))
			{
				UIManager.Instance.ToggleDebugInfo();
			}
			if (Input.GetKeyDown(KeyCode.D))
			{
				log.Debug("\n" + DebugUtil.DumpGameObjects());
			}
			
			CheckMotionOverride();
		}

		/// <summary>
		/// Each frame, a key listed in OverrideInfo forces LyricLoader to use its mapped motion
		/// script type. Alpha0 is checked after the loop, so on a frame where it also matches, the
		/// override ends up null.
		/// </summary>
		private void CheckMotionOverride()
		{
			foreach (KeyCode key in MotionScriptManager.OverrideInfo.Keys)
			{
				if (Input.GetKeyDown(key))
				{
					LyricLoader.MotionScriptOverride = MotionScriptManager.OverrideInfo[key];
					log.DebugFormat("Override motion type to {0}", LyricLoader.MotionScriptOverride);
				}
			}
			
			if (Input.GetKeyDown(KeyCode.Alpha0))
			{
				LyricLoader.MotionScriptOverride = null;
				log.Debug("Disable overriding motion type");
			}
		}

		private void OnApplicationQuit()
		{
			log.Info("Quitting unity...");
		}

		/// <summary>
		/// Runs after Config.Load because the log path, screen name and level come from
		/// Config.General. Example: with a font directory of /a/b/fonts and screen name Main, the
		/// log goes to /a/b/Logs/LS-Unity-Main.log.
		/// </summary>
		private void InitLog4Net()
		{
			var hierarchy = (log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository();
			var patternLayout = new PatternLayout();
			patternLayout.ConversionPattern = "[%date{yyyy-MM-dd HH:mm:ss.fff}] %-5level %logger - %message%newline";
			patternLayout.ActivateOptions();
			var roller = new RollingFileAppender();
			// The file is truncated on each start. It rolls by size at 10MB and keeps up to five
			// backups under a fixed active file name.
			roller.AppendToFile = false;
			roller.File = System.IO.Path.Combine(System.IO.Directory.GetParent(Config.General.FontDirectoryPath).FullName, string.Format("Logs/LS-Unity-{0}.log", Config.General.ScreenName));
			roller.Encoding = Encoding.UTF8;
			roller.Layout = patternLayout;
			roller.MaxSizeRollBackups = 5;
			roller.MaximumFileSize = "10MB";
			roller.RollingStyle = RollingFileAppender.RollingMode.Size;
			roller.StaticLogFileName = true;
			roller.ActivateOptions();
			hierarchy.Root.AddAppender(roller);
			hierarchy.Root.Level = Config.General.LogLevel;
			hierarchy.Configured = true;
		}
		
		/// <summary>
		/// Only wires handlers here; they run later, when the state machine raises its events.
		/// </summary>
		private void InitStateMachine()
		{
			_stateMachine = new StateMachine(_connector);

			_stateMachine.OnSetup += delegate()
			{
				RemoveMotionLayer();
				NotificationManager.ShowStatus("Please setup the speaker network\nwith Lyric speaker's app.");
				UIManager.Instance.DisableUpdateTime();
			};

			_stateMachine.OnUpgrade += delegate(UpgradeInfo info)
			{
				// Any upgrade event cancels the pending Wi-Fi failure message from
				// OnNetworkConfigStatus.Stop.
				Timer.ClearTimeout(_wacFailureDetectTimer);
				switch (info.state)
				{
					case UpgradeState.StartDownloading:
						RemoveMotionLayer();
						WaitingLayer.Instance.SetStyle(DrawingStyle.Stroke, 0.5f, 1.0f);
						NotificationManager.ShowStatus("Downloading updates...\nDo not power off.");
						break;
					case UpgradeState.DownloadProgress:
						// Download progress of 0 leaves the existing "Downloading" text in place;
						// update progress is always written.
						if (0 < info.progress)
						{
							NotificationManager.Replace(string.Format("Downloading updates...({0}%)\nDo not power off.", info.progress));
						}
						break;
					case UpgradeState.StartUpdating:
						RemoveMotionLayer();
						WaitingLayer.Instance.SetStyle(DrawingStyle.Stroke, 0.5f, 1.0f);
						NotificationManager.ShowStatus("Now updating...\nDo not power off.");
						break;
					case UpgradeState.UpdateProgress:
						NotificationManager.Replace(string.Format("Now updating...({0}%)\nDo not power off.", info.progress));
						break;
					case UpgradeState.Complete:
						_stateMachine.CancelUpgrading();
						WaitingLayer.Instance.SetStyle(DrawingStyle.Fill, 0.0f, 1.0f);
						NotificationManager.Hide();
						break;
					case UpgradeState.RebootRequired:
						_stateMachine.Reboot();
						break;
					case UpgradeState.Error:
						NotificationManager.ShowStatus("Update failed.", "Please restart the speaker and try again.", true);
						break;
				}

				// Progress events are not reported, so only state transitions reach
				// ActionReporter.
				if (info.state != UpgradeState.DownloadProgress && info.state != UpgradeState.UpdateProgress)
				{
					ActionReporter.LogLS9UpgradeState(info);
				}
			};

			_stateMachine.OnConnected += delegate(string SSID, bool firstConnect)
			{
				// Cancels a pending Wi-Fi failure timeout so its message cannot appear after a
				// successful connection.
				Timer.ClearTimeout(_wacFailureDetectTimer);
				firstConnect = false;
				if (firstConnect)
				{
					_stateMachine.StartUpgrading();
					CheckUpdate();
				}
				else
				{
					WaitingLayer.Instance.SetStyle(DrawingStyle.Fill, 0.0f, 1.0f);
					NotificationManager.ShowMessage(string.Format("Connected to “{0}”.", SSID), string.Empty, false, 0, 1.7f);
				}
			};

			_stateMachine.OnDisconnected += delegate(string SSID)
			{
				RemoveMotionLayer();
				WaitingLayer.Instance.SetStyle(DrawingStyle.Stroke, 0.5f, 1.0f);
				NotificationManager.ShowStatus(string.Format("Cannot connect to “{0}”.", SSID), "Push Wi-Fi button on the back of the speaker\nto set up the Wi-Fi.", true, 0, 1);
			};

			// The loading handlers receive the search query from the state machine; see
			// SearchLyric and CancelLyricLoading.
			_stateMachine.OnStartLoading += SearchLyric;
			_stateMachine.OnCancelLoading += CancelLyricLoading;

			_stateMachine.OnPause += delegate()
			{
				// Only lyric layers are paused; a visualizer or other layer keeps running, and
				// only the notification and UI clock react.
				if (_currentLayer as LyricLayer != null)
				{
					((LyricLayer)_currentLayer).Pause();
				}
				NotificationManager.ShowMessage("Pausing.", string.Empty, false, 0, 0.5f);
				UIManager.Instance.DisableUpdateTime();
				ActionReporter.LogPlayControl(ActionReporter.Action.Pause, _stateMachine.CurrentTrack);
			};
			
			_stateMachine.OnUnpause += delegate()
			{
				if (_currentLayer as LyricLayer != null)
				{
					((LyricLayer)_currentLayer).Unpause();
				}
				NotificationManager.Hide();
				UIManager.Instance.EnableUpdateTime();
				ActionReporter.LogPlayControl(ActionReporter.Action.Unpause, _stateMachine.CurrentTrack);
			};

			_stateMachine.OnStop += delegate()
			{
				// The waiting layer returns in Fill style, replacing the motion layer that fades
				// out.
				RemoveMotionLayer();
				WaitingLayer.Instance.SetStyle(DrawingStyle.Fill, 0.5f, 1.0f);
				NotificationManager.Hide();
				UIManager.Instance.DisableUpdateTime();
				UIManager.Instance.HideTime();
			};
			
			_stateMachine.OnReboot += RebootSpeaker;
			_stateMachine.OnShutdown += ShutdownSpeaker;

			_stateMachine.OnStateChanged += delegate(string state)
			{
				UIManager.Instance.DebugInfo.State = state;
			};
		}

		private void InitHTTPManager()
		{
			HTTPManager.MaxConnectionPerServer = 1;
			HTTPManager.KeepAliveDefaultValue = false;
			HTTPManager.ConnectTimeout = TimeSpan.FromSeconds(5);
			// The configured timeout is in milliseconds and has a floor of 3000. Example: a
			// configured 1500 gives 3 seconds.
			HTTPManager.RequestTimeout = TimeSpan.FromMilliseconds(Math.Max((float)Config.Proxy.RequestTimeout, 3000));
			log.InfoFormat("HTTPManager: ConnectTimeout={0}, RequestTimetout={1}, IsCacheDisabled={2}", HTTPManager.ConnectTimeout, HTTPManager.RequestTimeout, HTTPManager.IsCachingDisabled);

			HTTPManager.IsCachingDisabled = !Config.Proxy.UseCache;
			log.InfoFormat("HTTPCacheService: CacheSize={0} bytes, CacheEntityCount={1}, MaxDays={2} days, MaxSize={3} MB", BestHTTP.Caching.HTTPCacheService.GetCacheSize(), BestHTTP.Caching.HTTPCacheService.GetCacheEntityCount(), Config.Proxy.CacheDays, Config.Proxy.CacheSize);
			// CacheSize is in megabytes and is converted to bytes. Example: 100 becomes 104857600.
			BestHTTP.Caching.HTTPCacheService.BeginMaintainence(new BestHTTP.Caching.HTTPCacheMaintananceParams(TimeSpan.FromDays(Config.Proxy.CacheDays), Config.Proxy.CacheSize * 1024 * 1024));

			if (!string.IsNullOrEmpty(Config.Proxy.HTTP))
			{
				log.InfoFormat("Using HTTP Proxy: {0}", Config.Proxy.HTTP);
				var proxy = new BestHTTP.HTTPProxy(new Uri(Config.Proxy.HTTP));
				// When a proxy URL is configured, every request goes through it as a transparent
				// proxy.
				proxy.IsTransparent = true;
				HTTPManager.Proxy = proxy;
			}
			
			var logger = new HTTPLogger();
			// Information is the default. log4net levels missing from the chain below, such as
			// Debug, keep it, and Fatal maps to Exception.
			logger.Level = BestHTTP.Logger.Loglevels.Information;
			if (Level.Compare(Config.General.LogLevel, Level.All) == 0)
			{
				logger.Level = BestHTTP.Logger.Loglevels.All;
			}
			else if (Level.Compare(Config.General.LogLevel, Level.Info) == 0)
			{
				logger.Level = BestHTTP.Logger.Loglevels.Information;
			}
			else if (Level.Compare(Config.General.LogLevel, Level.Warn) == 0)
			{
				logger.Level = BestHTTP.Logger.Loglevels.Warning;
			}
			else if (Level.Compare(Config.General.LogLevel, Level.Error) == 0)
			{
				logger.Level = BestHTTP.Logger.Loglevels.Error;
			}
			else if (Level.Compare(Config.General.LogLevel, Level.Fatal) == 0)
			{
				logger.Level = BestHTTP.Logger.Loglevels.Exception;
			}
			else if (Level.Compare(Config.General.LogLevel, Level.Off) == 0)
			{
				logger.Level = BestHTTP.Logger.Loglevels.None;
			}
			HTTPManager.Logger = logger;
		}
		
		private void InitConnector()
		{
			// Subscribes every connector event before _connector is assigned and before Awake
			// calls Ready.
			var connector = InitRekordboxConnector();
			connector.OnNetworkConfigStatus += OnNetworkConfigStatus;
			connector.OnFirmwareInfo += delegate(FirmwareInfo info)
			{
				Config.General.ProxyVersion = info.proxy_ver;
				Config.General.LibreVersion = info.ls_ver;
				UIManager.Instance.DebugInfo.UpdateVersion();
			};
			connector.OnDeviceID += delegate(string deviceId)
			{
				// Overwrites DeviceID only when the config still holds the fixed value compared
				// here; otherwise the configured ID wins.
				if (Config.General.DeviceID == "000000000000")
				{
					Config.General.DeviceID = deviceId;
				}
				InitAnalytics();
				UIManager.Instance.DebugInfo.UpdateVersion();
			};
			connector.OnClientInfo += delegate(string clientId, string appName)
			{
				_stateMachine.ClientID = clientId;
				_stateMachine.AppName = appName;
				UIManager.Instance.SetCastAppName(appName);
			};
			connector.OnCountryCode += delegate(string country)
			{
				Config.General.Country = country;
				UIManager.Instance.DebugInfo.UpdateVersion();
			};
			connector.OnSourceChange += delegate(SourceType sourceType)
			{
				// A source change clears the client identity until OnClientInfo arrives. While
				// AppName is "(Unknown)", no app-specific offset branch in OnTimeUpdate matches.
				_stateMachine.ClientID = "(Unknown)";
				_stateMachine.AppName = "(Unknown)";
				_stateMachine.SourceType = sourceType;
				UIManager.Instance.SetSourceType(sourceType);
			};
			connector.OnRepeatShuffleState += delegate(RepeatState repeat, ShuffleState shuffle)
			{
				UIManager.Instance.SetRepeatShuffle(repeat, shuffle);
			};
			connector.OnVolumeChange += delegate(int volume)
			{
				// The connector reports volume as 0–100 and the UI takes 0–1. Example: 75 becomes
				// 0.75.
				UIManager.Instance.Volume = volume / 100f;
			};
			connector.OnBrightnessChange += OnBrightnessChange;
			connector.OnTimeUpdate += OnTimeUpdate;
			connector.OnError += OnError;
			_connector = connector;
		}
		
		private RekordboxConnector InitRekordboxConnector()
		{
			var connector = gameObject.AddComponent<RekordboxConnector>();
			// args[0] is the executable path, so args[1] is the first user argument and overrides
			// the receive port. If it is not an integer, TryParse writes 0 into speakerPort.
			int speakerPort = Config.Proxy.OSCReceivePort;
			string[] args = Environment.GetCommandLineArgs();
			if (1 < args.Length)
			{
				int.TryParse(args[1], out speakerPort);
			}
			connector.Init(speakerPort, Config.Proxy.OSCSendPort, Config.Proxy.OSCSendHost);

			connector.OnStart += delegate(string motionType, string dataPath, float duration)
			{
				// Captures the previous path before replacing it, for the track-info check further
				// down.
				string prevDataPath = _currentDataPath;
				_currentDataPath = dataPath;
				_stateMachine.Stop();
				// A missing or absent data file yields null track data. StartLyricMotion then runs
				// the factory test or the visualizer, so playback still gets a layer.
				if (string.IsNullOrEmpty(dataPath) || !System.IO.File.Exists(dataPath))
				{
					_currentTrackData = null;
					StartLyricMotion();
					return;
				}
				
				var encrypted = System.IO.File.ReadAllBytes(dataPath);
				var blowfish = new Blowfish("BLOWFISH_KEY_PLACEHOLDER");

				// The decrypted bytes are a MessagePack map whose "result" entry holds the lyric
				// data. Duration and motion type from the message then override the file's values.
				var data = LyricData.FromMessagePackObject(MsgPack.Unpacking.UnpackObject(blowfish.Decrypt(encrypted)).Value.AsDictionary()["result"].AsDictionary());
				data.Duration = duration;
				data.Motion.TypeName = motionType;
				// The "shout" motion type loads its scripts from the streaming assets folder
				// instead of the data's own directory.
				if (motionType == "shout")
				{
					data.Motion.Directory = System.IO.Path.Combine(Application.streamingAssetsPath, "shout");
				}
				_currentTrackData = data;
				
				// Restarting the same file skips the track-info banner and credit refresh;
				// StartLyricMotion still sets the credit.
				if (prevDataPath != _currentDataPath)
				{
					NotificationManager.ShowTrackInfo(data.Title, data.Artist, data.Album);
					UIManager.Instance.SetCredit(data);
				}
				StartLyricMotion(data);
			};
			
			connector.OnTimeScaleChange += delegate(float scale)
			{
				Time.timeScale = scale;
			};
			
			connector.OnScreenSizeChange += delegate(int width, int height)
			{
			};

			return connector;
		}

		private void InitLayers()
		{
			// This camera renders no layers (culling mask 0). At the lowest depth it clears the
			// compositor's render texture to white before anything else draws.
			var cameraObj = new GameObject("ClearCamera");
			_clearCamera = cameraObj.AddComponent<Camera>();
			_clearCamera.clearFlags = CameraClearFlags.SolidColor;
			_clearCamera.backgroundColor = Color.white;
			_clearCamera.cullingMask = 0;
			_clearCamera.fieldOfView = 30;
			_clearCamera.nearClipPlane = 100;
			_clearCamera.farClipPlane = 1000;
			_clearCamera.depth = float.MinValue;
			_clearCamera.useOcclusionCulling = false;

			_compositor = gameObject.AddComponent<Compositor>();
			_clearCamera.targetTexture = _compositor.RenderTexture;

			// The third argument looks like a priority, matching the priority slot used by Add
			// elsewhere. The status layer gets float.MaxValue and the waiting layer
			// float.MinValue. UIManager draws through the status layer's transparent camera.
			var statusLayer = _compositor.Add<Layer>("StatusLayer", 5, float.MaxValue);
			statusLayer.Init();
			statusLayer.Camera.backgroundColor = Color.clear;
			UIManager.Init(statusLayer.Camera);

			var waitingLayer = _compositor.Add<WaitingLayer>("WaytingLayer", 8, float.MinValue);
			waitingLayer.Init();
			
			// A second empty camera at maximum depth carries FunnelSender, which is given the
			// compositor's render texture and the screen name.
			cameraObj = new GameObject("Funnel");
			var funnelCamera = cameraObj.AddComponent<Camera>();
			funnelCamera.cullingMask = 0;
			funnelCamera.depth = float.MaxValue;
			var sender = cameraObj.AddComponent<FunnelSender>();
			sender.TargetTexture = _compositor.RenderTexture;
			sender.ScreenName = Config.General.ScreenName;

			((RekordboxConnector)_connector).ScreenName = Config.General.ScreenName;
		}

		private void InitAnalytics()
		{
		}

		private void OnNetworkConfigStatus(NetworkConfigStatus status)
		{
			log.InfoFormat("NetworkConfigStatus: {0}", status);
			switch (status)
			{
				case NetworkConfigStatus.Initializing:
					Timer.ClearTimeout(_wacFailureDetectTimer);
					NotificationManager.ShowStatus("Please setup the speaker network\nwith Lyric speaker's app.", string.Empty, false, 0, 0, true);
					break;
				case NetworkConfigStatus.ConfigurationReceived:
					NotificationManager.ShowStatus("Setting up the Wi-Fi network...");
					break;
				case NetworkConfigStatus.Stop:
					// A stop status does not fail at once; the failure message appears after 20
					// seconds unless Initializing, an upgrade event or a connection clears the
					// timer first.
					_wacFailureDetectTimer = Timer.SetTimeout(20f, () => NotificationManager.ShowStatus("Failed to connect to Wi-Fi network.", "Push Wi-Fi button on the back of the speaker\nto set up the Wi-Fi.", true));
					break;
				case NetworkConfigStatus.Error:
				case NetworkConfigStatus.WACTimeoutMessageTimeout:
				case NetworkConfigStatus.WACMessageConfigFailed:
				case NetworkConfigStatus.SACFailed:
					NotificationManager.ShowStatus("Failed to connect to Wi-Fi network.", "Push Wi-Fi button on the back of the speaker\nto set up the Wi-Fi.", true);
					break;
			}
		}

		private void OnBrightnessChange(int brightness)
		{
			// -1 hides the brightness display and matches neither branch below, so the sound-only
			// layer is left as it was. Example: 50 sets 0.5 and removes that layer; 5 sets 0.05
			// and starts it.
			if (brightness == -1)
			{
				UIManager.Instance.HideBrightnessDisplay();
			}
			else
			{
				UIManager.Instance.Brightness = brightness / 100f;
			}
			
			if (10 < brightness)
			{
				UIManager.Instance.RemoveSoundOnlyLayer();
			}
			else if (0 <= brightness && brightness <= 10)
			{
				UIManager.Instance.StartSoundOnlyLayer();
			}
		}
		
		/// <summary>
		/// The UI clock gets the raw or smoothed time, and the lyric layer gets that time plus
		/// _timestampOffset. Normally the time is smoothed against the clock. Example: 10.0
		/// received at Time 100.0, then raw 10.4 at 100.3 with offset 0. Then expected is 10.3,
		/// diff is 0.1, and time becomes 10.3. A raw 30 instead gives diff 19.7, which counts as a
		/// seek.
		/// </summary>
		private void OnTimeUpdate(float time)
		{
			float updated = Time.time;
			float original = time;
			if (_firstTimestamp)
			{
				// Calibration runs only if the first update comes within one second of the search.
				// For an AirPlay app name, raw times strictly between 2 and 5 get an offset of -2;
				// for example, 3 maps to 1. For iTunes, the smaller of this time and the raw time
				// left from before, if under 1, is subtracted; for example, 0.4 and 0.7 give -0.4.
				if (updated - _lastMetadataReceived < 1.0f)
				{
					if (_stateMachine.AppName.IndexOf("AirPlay") >= 0)
					{
						_timestampOffset = 2 < time && time < 5 ? -2 : 0;
					}
					else if (_stateMachine.AppName.IndexOf("iTunes") >= 0)
					{
						float prev = Mathf.Min(time, _lastRawTimestamp);
						_timestampOffset = prev < 1.0f ? -prev : 0;
					}
				}
				_firstTimestamp = false;
				log.InfoFormat("First timestamp: time={0}, offset={1}, adjusted={2}", time, _timestampOffset, time + _timestampOffset);
			}
			else
			{
				// A repeated raw value skips smoothing and passes through as-is.
				if (!time.Equals(_lastRawTimestamp))
				{
					float expected = _lastTimestamp + updated - _lastTimestampReceived;
					float diff = time + _timestampOffset - expected;
					if (Mathf.Abs(diff) > 0.5f)
					{
						if (_stateMachine.AppName.IndexOf("AirPlay") >= 0)
						{
							// For AirPlay, a backward jump of nearly the whole track counts as a
							// restart and reapplies the start offset; other seeks clear it.
							// Example: a 200000 ms track needs diff below -195.
							if (-diff > _stateMachine.CurrentTrack.duration / 1000f - 5)
							{
								_timestampOffset = 2 < time && time < 5 ? -2 : 0;
							}
							else
							{
								_timestampOffset = 0;
							}
						}
						else if (_stateMachine.AppName.IndexOf("iTunes") >= 0)
						{
							_timestampOffset = -0.345f;
						}
						log.InfoFormat("Seek detected: expected={0}, actual={1}, diff={2}, offset={3}", expected, time + _timestampOffset, diff, _timestampOffset);
					}
					else
					{
						// Small drift is replaced by the clock-extrapolated value, with the offset
						// removed again because it is added below.
						time = expected - _timestampOffset;
					}
				}
			}
			UIManager.Instance.SetTime(time, _currentTrackData != null ? _currentTrackData.Duration : _stateMachine.CurrentTrack.duration / 1000f);
			time += _timestampOffset;
			if (_currentLayer as LyricLayer != null)
			{
				((LyricLayer)_currentLayer).CurrentTime = time;
			}
			_lastRawTimestamp = original;
			_lastTimestamp = time;
			_lastTimestampReceived = updated;
		}
		
		private void OnError(int code)
		{
			// Network errors are not shown while an upgrade is in progress.
			if (!_stateMachine.IsUpgrading)
			{
				NotificationManager.ShowMessage("Network error.", string.Format("Please check your network and try to connect again. (code:{0})", code), false, 0, 3, true);
			}
		}

		private void CheckUpdate()
		{
			float start = Time.time;
			int prev = -1;
			var updater = AppUpdater.Init();
			updater.OnStart += delegate()
			{
				NotificationManager.ShowStatus("Now updating...\nDo not power off.");
			};
			updater.OnProgress += delegate(int current, int total)
			{
				// Replaces the text only when the percentage changes; prev is captured by the
				// closures. Example: 37 of 200 gives 3700 / 200 = 18.
				int percent = Mathf.RoundToInt(current * 100 / total);
				if (prev != percent)
				{
					NotificationManager.Replace(string.Format("Now updating...({0}%)\nDo not power off.", percent));
					prev = percent;
				}
			};
			updater.OnComplete += delegate(bool needsReboot)
			{
				log.InfoFormat("Updater completed. Needs reboot? {0}", needsReboot);
				if (needsReboot)
				{
					ActionReporter.LogLIVAUpgradeState(true, Time.time - start);
					_stateMachine.Reboot();
				}
				else
				{
					ActionReporter.LogLIVAUpgradeState(false, Time.time - start);
					_stateMachine.CancelUpgrading();
					WaitingLayer.Instance.SetStyle(DrawingStyle.Fill, 0.0f, 1.0f);
					NotificationManager.ShowMessage(string.Format("Connected to “{0}”.", _stateMachine.ConnectedSSID), string.Empty, false, 0, 1.7f);
				}
				// Both the completion and the error paths call Cleanup after reporting the elapsed
				// time since start.
				updater.Cleanup();
			};
			updater.OnError += delegate(string message)
			{
				log.ErrorFormat("Something went wrong during update. {0}", message);
				ActionReporter.LogLIVAUpgradeState(false, Time.time - start);
				_stateMachine.CancelUpgrading();
				WaitingLayer.Instance.SetStyle(DrawingStyle.Fill, 0.0f, 1.0f);
				NotificationManager.ShowMessage(string.Format("Connected to “{0}”.", _stateMachine.ConnectedSSID), string.Empty, false, 0, 1.7f);
				updater.Cleanup();
			};
			updater.CheckUpdate(Config.General.DeviceID);
		}
		
		private void SearchLyric(LyricSearchQuery query)
		{
			RemoveMotionLayer();
			// Resets the timestamp state, so the next OnTimeUpdate recalibrates the offset, and
			// starts its one-second window here.
			_firstTimestamp = true;
			_timestampOffset = 0;
			_lastMetadataReceived = Time.time;
			_loadingStartTime = Time.time;
			// String.Normalize with no argument uses Unicode form C, so equivalent spellings
			// compare and search the same.
			query.artist = query.artist.Normalize();
			query.album = query.album.Normalize();
			query.title = query.title.Normalize();
			query.sourceType = _stateMachine.SourceType;
			query.clientId = _stateMachine.ClientID;
			NotificationManager.ShowTrackInfo(query.title, query.artist, query.album);
			UIManager.Instance.UpdateDebugInfo(query);
			// Without both artist and title, no search is made and a layer starts at once from
			// null data.
			if (string.IsNullOrEmpty(query.artist) || string.IsNullOrEmpty(query.title))
			{
				StartLyricMotion();
				return;
			}
			// Cancels and drops any earlier loader so only the new one is referenced in
			// _lyricLoader.
			CancelLyricLoading();
			_lyricLoader = new LyricLoader();
			_lyricLoader.OnComplete += delegate(LyricData data)
			{
				_lyricLoader = null;
				log.Info("Search lyric success. " + data);
				StartLyricMotion(data);
				ActionReporter.LogPlayControl(ActionReporter.Action.Start, query);
				ActionReporter.LogLoadingTime("Setup", "Lyrics load succeeded", Time.time - _loadingStartTime);
				ActionReporter.LogSearchResult(true, 0);
			};
			_lyricLoader.OnError += delegate(Exception e)
			{
				_lyricLoader = null;
				log.Error("LyricLoader error", e);
				var ex = e as LyricLoaderException;
				// Code stays 0 for exceptions that are not LyricLoaderException; that 0 is
				// reported in the search result.
				int code = 0;
				if (ex != null)
				{
					code = ex.Code;
					switch (code)
					{
						case 403:
							NotificationManager.ShowMessage("Lyrics are not available due to\ncopyright restrictions.", string.Empty, false, 0, 7);
							break;
						case 404:
							NotificationManager.ShowMessage("No lyrics found.", "Request lyrics from Lyric speaker's app.", false, 7, 7);
							break;
						case 591:
							NotificationManager.ShowMessage("Request aborted.", "Please try to play after some minutes.", false, 7, 7);
							break;
						case 592:
							NotificationManager.ShowMessage("Failed to connect to lyric server. (592)", "Please check your internet connection.", false, 0, 7);
							break;
						case 593:
							NotificationManager.ShowMessage("Failed to get to lyrics. (593)", "Please check your internet connection.", false, 0, 7);
							break;
						default:
							NotificationManager.ShowMessage("We're sorry, but something went wrong...", string.Format("Error code: {0}", ex.Code), false, 0, 7);
							break;
					}
				}
				else
				{
					NotificationManager.ShowMessage("We're sorry, but something went wrong...", e.Message, false, 0, 7);
				}
				// A layer (visualizer or factory test) is still started after a failed search.
				StartLyricMotion();
				ActionReporter.LogPlayControl(ActionReporter.Action.Start, query);
				ActionReporter.LogLoadingTime("Setup", "Lyrics load failed", Time.time - _loadingStartTime);
				ActionReporter.LogSearchResult(false, code);
			};
			_lyricLoader.Search(query);
		}
		
		private void CancelLyricLoading()
		{
			if (_lyricLoader != null)
			{
				_lyricLoader.Cancel();
				_lyricLoader = null;
			}
		}

		/// <summary>
		/// Priority order: factory-test artist first, then the visualizer for null data or motion,
		/// then a built-in type by TypeName, then a script directory, and the visualizer as the
		/// last fallback.
		/// </summary>
		private void StartLyricMotion(LyricData data = null)
		{
			WaitingLayer.Instance.SetStyle(DrawingStyle.Hidden, 0.0f, 1.0f);
			UIManager.Instance.SetCredit(data);
			UIManager.Instance.ShowTime();

			if (_stateMachine.CurrentTrack.artist == FactoryTest.ARTIST)
			{
				StartFactoryTest();
				return;
			}
			if (data == null || data.Motion == null)
			{
				StartVisualizer();
				return;
			}
			Type t;
			if (MotionScriptManager.BuiltInMotions.TryGetValue(data.Motion.TypeName, out t))
			{
				StartMotionLayer(data, t);
			}
			else
			{
				if (string.IsNullOrEmpty(data.Motion.Directory))
				{
					StartVisualizer();
					ActionReporter.LogLoadingTime("Setup", "MotionScript load failed", Time.time - _loadingStartTime);
				}
				else
				{
					StartMotionScriptLayer(data, data.Motion.Directory);
					ActionReporter.LogLoadingTime("Setup", "MotionScript load succeeded", Time.time - _loadingStartTime);
				}
			}
		}
		
		private void StartLayer(Layer layer)
		{
			// Extrapolates the playback position from the last update. Example: 42.0 received at
			// 100.0, started at 101.5, gives 43.5. Before any update this round, it starts at 0.
			float t = !_firstTimestamp ? _lastTimestamp + Time.time - _lastTimestampReceived : 0;
			log.DebugFormat("StartLayer: _lastTimestampReceived={0}, _lastTimestamp={1}, _timestampOffset={2}, t={3}", _lastTimestampReceived, _lastTimestamp, _timestampOffset, t);
			if (layer as LyricLayer != null)
			{
				((LyricLayer)layer).CurrentTime = t;
			}
			UIManager.Instance.SetTime(t, _stateMachine.CurrentTrack.duration / 1000f);
			UIManager.Instance.EnableUpdateTime();
			_currentLayer = layer;
			// The new layer becomes the target for time updates and pause and unpause, and the
			// state machine is told a motion has started.
			_stateMachine.MotionStarted();
		}

		private void StartMotionLayer<T>(LyricData data) where T : LyricLayer
		{
			log.InfoFormat("Start built-in motion {0}", typeof(T).Name);
			var layer = _compositor.Add<T>(string.Format("Lyric ({0})", data.Title));
			layer.Init(data);
			StartLayer(layer);
		}

		private void StartMotionLayer(LyricData data, Type t)
		{
			log.InfoFormat("Start built-in motion {0}", t.Name);
			var layer = (LyricLayer)_compositor.Add(t, string.Format("Lyric ({0})", data.Title));
			layer.Init(data);
			StartLayer(layer);
		}

		private void StartMotionScriptLayer(LyricData data, string scriptPath)
		{
			// Script layers get an explicit, increasing priority; built-in layers use Add's
			// default.
			var layer = _compositor.Add<ScriptingLyricLayer>(string.Format("Lyric ({0})", data.Title), -1, _nextLayerPriority++);
			layer.Init(data, scriptPath);
			StartLayer(layer);
		}

		private void StartVisualizer()
		{
			// The visualizer prefab loads from Resources at Motions/Inst1/Inst1 and registers its
			// Inst1 component with the compositor.
			var vis = Instantiate(Resources.Load<GameObject>(string.Format("Motions/{0}/{0}", "Inst1")));
			var layer = vis.GetComponent<Inst1>();
			_compositor.Add(layer, -1, _nextLayerPriority++);
			layer.Init();
			StartLayer(layer);
		}
		
		private void StartFactoryTest()
		{
			var layer = _compositor.Add<FactoryTest>("FactoryTest");
			layer.Init(_stateMachine.CurrentTrack, _connector);
			StartLayer(layer);
		}

		private void RemoveMotionLayer()
		{
			// _currentLayer is cleared before the fade, so time updates and pause calls stop
			// reaching the old layer. Removal, destruction and asset unloading wait for the fade
			// to finish.
			if (_currentLayer != null)
			{
				var prevLayer = _currentLayer;
				_currentLayer = null;
				prevLayer.FadeOut(0.0f).Done(delegate()
				{
					_compositor.Remove(prevLayer);
					Destroy(prevLayer.gameObject);
					Resources.UnloadUnusedAssets();
				});
			}
			// The credit is hidden even when no layer was active.
			UIManager.Instance.HideCredit();
		}
		
		/// <summary>
		/// The sequence lasts five seconds before the callback: 3 s with the waiting layer shown,
		/// LED off and a 2 s hide of the waiting layer, 1 s, notification hidden, 1 s.
		/// </summary>
		private IEnumerator Shutdown(Action callback)
		{
			log.Info("Start shutting down");
			RemoveMotionLayer();
			// An active status notification keeps the screen; otherwise the waiting layer fills
			// in.
			if (!NotificationManager.IsStatusShown)
			{
				WaitingLayer.Instance.SetStyle(DrawingStyle.Fill, 0.5f, 1.0f);
			}
			yield return new WaitForSeconds(3);
			_connector.LEDOff();
			WaitingLayer.Instance.SetStyle(DrawingStyle.Hidden, 0.0f, 2.0f);
			yield return new WaitForSeconds(1);
			NotificationManager.Hide();
			yield return new WaitForSeconds(1);
			callback();
		}

		private void RebootSpeaker()
		{
			// An already-visible status is reused for the text; otherwise a message is shown
			// instead. ShutdownSpeaker follows the same rule.
			if (NotificationManager.IsStatusShown)
			{
				NotificationManager.ShowStatus("Rebooting...");
			}
			else
			{
				NotificationManager.ShowMessage("Rebooting...", string.Empty, true, 0, 0);
			}
			StartCoroutine(Shutdown(_connector.Reboot));
		}

		private void ShutdownSpeaker()
		{
			if (NotificationManager.IsStatusShown)
			{
				NotificationManager.ShowStatus("Shutting down...");
			}
			else
			{
				NotificationManager.ShowMessage("Shutting down...", string.Empty, true, 0, 0);
			}
			StartCoroutine(Shutdown(_connector.Shutdown));
		}
	}
}
