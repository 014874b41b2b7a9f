/*
 * Runs ScriptingLyricLayer with Lua scripts. Start builds a Compositor, adds and inits the layer,
 * then steps zero-length frames until no SDFFontLoader remains, so fonts are ready before song
 * time moves. The fixture collects Unity exception logs through OnLog and log4net events from the
 * ScriptingBridge assembly in a MemoryAppender, and unhooks both on Dispose. One test checks the
 * shout script's timing, one removes a layer while its font loads, and one checks that Lua errors
 * are logged without stopping play.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using LyricSpeaker.Core;
using LyricSpeaker.MotionScript;
using LyricSpeaker.Rendering;
using LyricSpeaker.Tests.Motions;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.MotionScript
{
	public class ScriptingLyricLayerTests : IDisposable
	{
		readonly List<string> _exceptions = new List<string>();
		readonly MemoryAppender _log = new MemoryAppender();
		readonly Hierarchy _logs = (Hierarchy)LogManager.GetRepository(typeof(ScriptingBridge).Assembly);

		public ScriptingLyricLayerTests()
		{
			EngineLoop.Reset();
			Fonts.Init();
			ScriptingBridge.Init();
			Application.logMessageReceived += OnLog;
			_logs.Root.AddAppender(_log);
			// An unconfigured log4net hierarchy treats every level as disabled, so without this
			// the appender would receive no events.
			_logs.Configured = true;
		}

		public void Dispose()
		{
			_logs.Root.RemoveAppender(_log);
			Application.logMessageReceived -= OnLog;
			EngineLoop.Reset();
		}

		void OnLog(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Exception)
				_exceptions.Add(condition);
		}

		/// <summary>As MainController.StartMotionScriptLayer and StartLayer do; waits (no song time) for the script's fonts.</summary>
		static ScriptingLyricLayer Start(string directory, LyricData data)
		{
			var compositor = new GameObject("Main").AddComponent<Compositor>();
			var layer = compositor.Add<ScriptingLyricLayer>(string.Format("Lyric ({0})", data.Title), -1, 0);
			layer.Init(data, directory);
			layer.CurrentTime = 0;
			// Waits up to 1000 × 5 ms of real time; Step(0f) lets the loader callbacks run while
			// song time stays at 0.
			for (int i = 0; i < 1000 && UnityEngine.Object.FindObjectsOfType<SDFFontLoader>().Length > 0; i++)
			{
				Thread.Sleep(5);
				EngineLoop.Step(0f);
			}
			return layer;
		}

		[Fact]
		public void ShoutShowsEachLineAtItsStartAndFadesItAway()
		{
			var data = Lyrics.Load(Lyrics.CharacterSync(Song.Lines(6)));
			var layer = Start(Path.Combine(Application.streamingAssetsPath, "shout"), data);
			// NaN marks a line not yet seen; last keeps the latest frame the line was shown in.
			var first = Enumerable.Repeat(float.NaN, data.Lines.Length).ToArray();
			var last = new float[data.Lines.Length];
			float t = 0;
			Frames.Run(data.Duration + 1f, () =>
			{
				t += Frames.Step;
				layer.CurrentTime = t;
				var texts = MotionRun.Texts();
				for (int i = 0; i < first.Length; i++)
					if (texts.Contains(data.Lines[i].Data))
					{
						first[i] = float.IsNaN(first[i]) ? t : first[i];
						last[i] = t;
					}
			});

			// Shown from its start; faded over 0.3 s from its end, then gone.
			for (int i = 0; i < first.Length; i++)
			{
				// A line must first appear between one step before its start and two steps after
				// it.
				Assert.InRange(first[i], data.Lines[i].Start - Frames.Step, data.Lines[i].Start + 2 * Frames.Step);
				// It must last be seen after its end but within the 0.3 s fade plus two steps.
				Assert.InRange(last[i], data.Lines[i].End, data.Lines[i].End + 0.3f + 2 * Frames.Step);
			}
			// One second past the song's end every line has faded out.
			Assert.Empty(MotionRun.Texts());
			Assert.Empty(_exceptions);
		}

		[Fact]
		public void LayerRemovedWhileItsFontLoadsLeavesNoError()
		{
			var compositor = new GameObject("Main").AddComponent<Compositor>();
			var layer = compositor.Add<ScriptingLyricLayer>("Lyric (x)", -1, 0);
			layer.Init(Lyrics.Load(Lyrics.CharacterSync(Song.Lines(1))), Path.Combine(Application.streamingAssetsPath, "shout"));
			// The layer is removed and destroyed before any frame runs, so the font loader
			// finishes after its layer is gone.
			compositor.Remove(layer);
			UnityEngine.Object.Destroy(layer.gameObject);
			for (int i = 0; i < 1000 && UnityEngine.Object.FindObjectsOfType<SDFFontLoader>().Length > 0; i++)
			{
				EngineLoop.Step(0f);
				Thread.Sleep(5);
			}

			Assert.DoesNotContain(_log.GetEvents(), e => e.Level >= log4net.Core.Level.Error);
			Assert.Empty(_exceptions);
		}

		[Fact]
		public void ScriptErrorsAreLoggedAndPlayGoesOn()
		{
			var dir = Directory.CreateTempSubdirectory().FullName;
			// The script loads a font, then raises an error naming the line's text at every line
			// start.
			File.WriteAllText(Path.Combine(dir, "main.lua"),
				"Font('a-otf-gothic-mb101-pro-b', 'x', function(f) end)\nfunction line_start(line) error('bad ' .. line.Data) end");
			var data = Lyrics.Load(Lyrics.CharacterSync(new Lyrics.Line(100, 500, "one"), new Lyrics.Line(1000, 500, "two")));
			Start(dir, data);

			// Two seconds cover both lines, which start at 0.1 s and 1.0 s.
			Frames.Run(2f);

			var errors = _log.GetEvents().Where(e => e.Level == log4net.Core.Level.Error && e.LoggerName == typeof(ScriptingBridge).FullName).Select(e => e.RenderedMessage).ToList();
			// One error per line, the second from "two", shows play went on after the first error.
			Assert.Equal(2, errors.Count);
			Assert.Contains("bad two", errors[1]);
			Assert.Empty(_exceptions);
			Directory.Delete(dir, true);
		}
	}
}
