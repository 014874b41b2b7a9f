/*
 * Sends /ls/ messages to an OSCConnector over loopback and records every StateMachine event and
 * connector error as a short string in _seen, so each test compares the exact sequence. Tests wait
 * on _seen with Osc.Until before asserting.
 */
using System;
using System.Collections.Generic;
using LyricSpeaker.Connectors;
using LyricSpeaker.Core;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Connectors
{
	/// <summary>
	/// The speaker's /ls/ messages through an OSCConnector into a StateMachine.
	/// </summary>
	public class SpeakerStateMachineTests : IDisposable
	{
		readonly int _port = Osc.FreePort();
		readonly OSCConnector _connector;
		readonly StateMachine _stateMachine;
		readonly List<string> _seen = new List<string>();

		public SpeakerStateMachineTests()
		{
			EngineLoop.Reset();
			_connector = new GameObject("Main").AddComponent<OSCConnector>();
			// The reply port is a second free port that no test reads.
			_connector.Init(_port, Osc.FreePort(), "127.0.0.1");
			_stateMachine = new StateMachine(_connector);
			_stateMachine.OnConnected += (ssid, first) => _seen.Add($"connected {ssid} {first}");
			_stateMachine.OnStartLoading += q => _seen.Add($"load {q.artist}/{q.title} {q.duration}");
			_stateMachine.OnPause += () => _seen.Add("pause");
			_stateMachine.OnUnpause += () => _seen.Add("unpause");
			_stateMachine.OnStop += () => _seen.Add("stop");
			_stateMachine.OnUpgrade += i => _seen.Add($"upgrade {i.state} {i.progress}");
			_stateMachine.OnReboot += () => _seen.Add("reboot");
			_stateMachine.OnShutdown += () => _seen.Add("shutdown");
			_connector.OnError += code => _seen.Add("error " + code);
		}

		public void Dispose()
		{
			Application.Quit();
			EngineLoop.Reset();
		}

		void Send(string address, params object[] args)
		{
			Osc.Send(_port, address, args);
		}

		[Fact]
		public void PlaybackLoadsPausesResumesAndStops()
		{
			Send("/ls/network-status", "1#1,1#2,0#3,0#4,0", "Home");
			Send("/ls/play-state", (int)PlayStatus.Playing);
			Send("/ls/metadata", "Artist", "Album", "Title", 200000);
			Osc.Until(() => _seen.Count == 2);
			// The state machine is told a motion runs only after the load event has been recorded.
			_stateMachine.MotionStarted();
			Send("/ls/play-state", (int)PlayStatus.Paused);
			Send("/ls/play-state", (int)PlayStatus.Playing);
			// Resent on resume: the playing track is not loaded again.
			Send("/ls/metadata", "Artist", "Album", "Title", 200000);
			Send("/ls/play-state", (int)PlayStatus.Stopped);
			Osc.Until(() => _seen.Count == 5);

			// The second Playing and the resent metadata add only "unpause". The first
			// /ls/metadata gives "load" with the artist, the title and the duration 200000
			// unchanged.
			Assert.Equal(new[] { "connected Home True", "load Artist/Title 200000", "pause", "unpause", "stop" }, _seen);
		}

		[Fact]
		public void UpgradeErrorsAndRebootReachTheirEvents()
		{
			Send("/ls/upgrade-progress", "total-progress", 40);
			Osc.Until(() => _seen.Count == 1);
			Assert.True(_stateMachine.IsUpgrading);

			Send("/ls/raw-luci", 0xE0, "12");
			Send("/ls/raw-luci", 0xE0, "13");
			Send("/ls/request-reboot");
			Send("/ls/request-reboot");
			Send("/ls/request-shutdown");
			Send("/ls/error", 5);
			Osc.Until(() => _seen.Contains("error 5"));

			// Of the six messages sent after the upgrade, only the first raw-luci code, the first
			// reboot request and /ls/error add entries; code 13, the second reboot and the
			// shutdown add none.
			Assert.Equal(new[] { "upgrade UpdateProgress 40", "error 12", "reboot", "error 5" }, _seen);
		}
	}
}
