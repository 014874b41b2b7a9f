/*
 * Exercises LyricLoader against a local Http stub. Each search points the global
 * Config.API.EndpointURL at the stub, starts the fixed Query and records every OnComplete payload
 * and OnError exception in _events in arrival order. Result waits for the first event and then
 * keeps running frames a little longer, so a second, stray event makes Assert.Single fail. The
 * constructor and Dispose both reset shared static state: the engine loop, the loaded config and
 * the motion script override. Without that reset, one test's endpoint or override would carry into
 * the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LyricSpeaker.Core;
using LyricSpeaker.MotionScript;
using LyricSpeaker.Net;
using LyricSpeaker.Tests.MotionScript;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Net
{
	public class LyricLoaderTests : IDisposable
	{
		/// <summary>
		/// The duration of 3000 shows up verbatim in the request query that
		/// FindsTheLyricsWithTheirMotion checks.
		/// </summary>
		static readonly LyricSearchQuery Query = new LyricSearchQuery { artist = "Artist", album = "Album", title = "Title", duration = 3000 };
		readonly List<object> _events = new List<object>();

		public LyricLoaderTests()
		{
			EngineLoop.Reset();
			Config.Load(Path.Combine(Application.streamingAssetsPath, "config/mac.yaml"));
		}

		public void Dispose()
		{
			// MotionScriptOverride is static, so it is cleared here, or later tests would fetch
			// the overridden motion.
			LyricLoader.MotionScriptOverride = null;
			Config.Load(Path.Combine(Application.streamingAssetsPath, "config/mac.yaml"));
		}

		static byte[] Answer(string motion)
		{
			// The body is a packed map whose "result" is one character-synced line "hello"
			// spanning 0 to 1000, carrying the given motion name.
			return Lyrics.Pack(new Dictionary<string, object> { { "result", Lyrics.CharacterSync(new Lyrics.Line(0, 1000, "hello")).WithMotion(motion) } });
		}

		LyricLoader Search(string url)
		{
			Config.API.EndpointURL = url;
			var loader = new LyricLoader();
			// Both handlers are attached before Search, so an event raised during the call is
			// still recorded.
			loader.OnComplete += data => _events.Add(data);
			loader.OnError += e => _events.Add(e);
			loader.Search(Query);
			return loader;
		}

		object Result(string url)
		{
			_events.Clear();
			Search(url);
			// Osc.Until returns on the first event; the 0.2 s of frames that follow give any
			// duplicate event time to arrive before Assert.Single counts them.
			Osc.Until(() => _events.Count > 0);
			Frames.Run(0.2f);
			return Assert.Single(_events);
		}

		[Fact]
		public void FindsTheLyricsWithTheirMotion()
		{
			using (var server = new Http(path => (200, Answer("sad"))))
			{
				var data = Assert.IsType<LyricData>(Result(server.Url + "lyrics"));

				Assert.Equal("hello", data.Lines[0].Data);
				Assert.Equal("sad", data.Motion.TypeName);
				var request = Assert.Single(server.Requests);
				// Each recorded request is one string: the path, then the query built from every
				// Query field, ending with the configured user agent.
				Assert.StartsWith("/lyrics artist=Artist&album=Album&title=Title&duration=3000", request);
				Assert.EndsWith(Config.General.UserAgent, request);
			}
		}

		[Fact]
		public void AnOverriddenScriptMotionIsFetchedAndAFailedFetchStillCompletes()
		{
			// A GUID-based type name gives each run its own unpacked motion directory.
			var type = "test-" + Guid.NewGuid().ToString("N");
			// The stub serves the motion zip at /m.zip, the lyrics at /lyrics, and 404 for any
			// other path, including /missing.zip used later.
			using (var server = new Http(path => path == "/m.zip" ? (200, MotionScriptManagerTests.Zip()) : path == "/lyrics" ? (200, Answer("sad")) : (404, new byte[0])))
			{
				LyricLoader.MotionScriptOverride = new MotionInfo { TypeName = type, Uri = new Uri(server.Url + "m.zip"), Version = "v1" };
				var data = (LyricData)Result(server.Url + "lyrics");
				Assert.Equal(type, data.Motion.TypeName);
				Assert.True(File.Exists(Path.Combine(data.Motion.Directory, "main.lua")));
				// The unpacked directory is reported on the returned Motion, while the override
				// object itself keeps Directory null.
				Assert.Null(LyricLoader.MotionScriptOverride.Directory);
				Directory.Delete(data.Motion.Directory, true);

				// A 404 for the zip still completes with the override's type name, just with no
				// directory.
				LyricLoader.MotionScriptOverride.Uri = new Uri(server.Url + "missing.zip");
				data = (LyricData)Result(server.Url + "lyrics");
				Assert.Equal(type, data.Motion.TypeName);
				Assert.Null(data.Motion.Directory);
			}
		}

		[Fact]
		public void FailuresCarryTheirCodes()
		{
			using (var server = new Http(path => path == "/none" ? (404, new byte[0]) : (200, new byte[] { 1, 2 })))
			{
				Assert.Equal(404, Assert.IsType<LyricLoaderException>(Result(server.Url + "none")).Code);
				// Any other path returns 200 with two arbitrary bytes, which the loader reports as
				// code 593.
				Assert.Equal(593, Assert.IsType<LyricLoaderException>(Result(server.Url + "garbage")).Code);
			}
			// This runs after the stub is disposed, against a URL built from Http.FreePort(), and
			// is expected to give code 592.
			Assert.Equal(592, Assert.IsType<LyricLoaderException>(Result("http://127.0.0.1:" + Http.FreePort() + "/")).Code);
		}

		[Fact]
		public void NothingFiresAfterCancel()
		{
			// The response is held back until after Cancel, so the reply lands on a cancelled
			// loader.
			var answer = new TaskCompletionSource<(int, byte[])>();
			using (var server = new Http(path => answer.Task))
			{
				var loader = Search(server.Url + "lyrics");
				// Waiting until the stub has seen the request makes the cancel happen while the
				// request is in flight.
				Osc.Until(() => server.Requests.Count > 0);
				loader.Cancel();
				answer.SetResult((200, Answer("sad")));
				// Frames, a real-time sleep and more frames give a background completion time to
				// post back before the check for no events.
				Frames.Run(0.5f);
				Thread.Sleep(100);
				Frames.Run(0.5f);

				Assert.Empty(_events);
			}
		}
	}
}
