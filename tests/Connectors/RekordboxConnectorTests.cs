/*
 * Runs a RekordboxConnector on a Main object beside MicrophoneInput, with the shipped mac.yaml
 * config loaded, and plays the rekordbox host over loopback. Osc.Send delivers /rb/ messages to
 * the connector's port, and the _rekordbox socket receives what the connector sends back. The
 * tests check the order in which host messages reach connector events and a StateMachine, and
 * whether the player quits once heartbeats go unanswered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LyricSpeaker.Audio;
using LyricSpeaker.Connectors;
using LyricSpeaker.Core;
using UnityEngine;
using UnityOSC;
using Xunit;

namespace LyricSpeaker.Tests.Connectors
{
	public class RekordboxConnectorTests : IDisposable
	{
		readonly int _port = Osc.FreePort();
		/// <summary>
		/// Port 0 lets the system pick a free port; the constructor reads it back from
		/// LocalEndPoint and passes it to Init as the port to send to.
		/// </summary>
		readonly UdpClient _rekordbox = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		readonly RekordboxConnector _connector;

		public RekordboxConnectorTests()
		{
			EngineLoop.Reset();
			Config.Load(Path.Combine(Application.streamingAssetsPath, "config/mac.yaml"));
			var main = new GameObject("Main");
			main.AddComponent<MicrophoneInput>();
			_connector = main.AddComponent<RekordboxConnector>();
			_connector.Init(_port, ((IPEndPoint)_rekordbox.Client.LocalEndPoint).Port, "127.0.0.1");
			_connector.ScreenName = "Main";
			_connector.Ready();
		}

		public void Dispose()
		{
			Application.Quit();
			EngineLoop.Reset();
			_rekordbox.Close();
		}

		[Fact]
		public void HostMessagesStartAndStopMotionsAndTuneTheScreen()
		{
			var seen = new List<string>();
			_connector.OnPlayStatus += s => seen.Add(s.ToString());
			var stateMachine = new StateMachine(_connector);
			// As MainController: each start stops the running motion and starts the next, with no metadata.
			_connector.OnStart += (type, path, seconds) =>
			{
				// The message carries milliseconds and the event seconds: 215000 arrives as 215
				// and prints as 215000 again.
				seen.Add($"start {type} {path} {seconds * 1000}");
				stateMachine.Stop();
				stateMachine.MotionStarted();
			};
			_connector.OnTimeUpdate += t => seen.Add("time " + t * 1000);
			stateMachine.OnStop += () => seen.Add("stop");
			Frames.Run(1f);

			Osc.Send(_port, "/rb/start", "spark", "/data/a", 215000);
			Osc.Send(_port, "/rb/current-time", 65500);
			Osc.Send(_port, "/rb/start", "shout", "/data/b", 1000);
			Osc.Send(_port, "/rb/stop");
			Osc.Send(_port, "/rb/fps", 120);
			Osc.Send(_port, "/rb/bpm", 128);
			Osc.Until(() => MicrophoneInput.BPM == 128f);

			// Only the second start adds a "stop" before its own entry, because at the first start
			// no motion is running yet. /rb/stop then yields "Stopped" from the connector and
			// "stop" from the state machine.
			Assert.Equal(new[] { "Playing", "start spark /data/a 215000", "time 65500", "start shout /data/b 1000", "stop", "Stopped", "stop" }, seen);
			Assert.Equal(60, Application.targetFrameRate);
		}

		[Fact]
		public void QuitsWhenHeartbeatsStop()
		{
			float start = Time.realtimeSinceStartup, timeout = Config.General.HeartbeatTimeout;
			while (!EngineLoop.QuitRequested && Time.realtimeSinceStartup - start < timeout + 3f)
				Frames.Once();

			Assert.InRange(Time.realtimeSinceStartup - start, timeout, timeout + 2f);
		}

		[Fact]
		public void StaysWhileTheHostAnswersHeartbeats()
		{
			var received = new List<string>();
			// With a heartbeat timeout of T seconds, this answers heartbeats for 2T seconds. For
			// example, T = 5 needs at least 9 heartbeats in 10 s, and the player must not have
			// quit.
			Frames.Run(Config.General.HeartbeatTimeout * 2, () =>
			{
				Thread.Sleep(1);
				while (_rekordbox.Available > 0)
				{
					IPEndPoint from = null;
					var packet = OSCPacket.Unpack(_rekordbox.Receive(ref from));
					received.Add(packet.Address);
					if (packet.Address == "/rb/heartbeat")
						Osc.Send(_port, "/rb/heartbeat");
				}
			});

			Assert.False(EngineLoop.QuitRequested);
			Assert.Equal("/ls/ready", received[0]);
			Assert.True(received.Count(a => a == "/rb/heartbeat") >= Config.General.HeartbeatTimeout * 2 - 1);
		}
	}
}
