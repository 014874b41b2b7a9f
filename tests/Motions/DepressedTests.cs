using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LyricSpeaker.Core;
using LyricSpeaker.Motions.Depressed;
using Xunit;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Tests.Motions
{
	public class DepressedTests
	{
		public DepressedTests()
		{
			UnityEngine.EngineLoop.Reset();
		}

		/// <summary>
		/// Character-sync lines of one to nine words, a 7 s gap, a chorus segment (47.6 s to
		/// 64.6 s), another 7 s gap and a second verse; a beat every 0.5 s.
		/// </summary>
		internal static LyricData Song()
		{
			string[] verse1 = { "Gone", "Rain falls", "Under the grey sky tonight", "Still", "Cold hands", "Nothing left to lose",
				"We walked along the river until the morning came", "Alone", "Wait for me", "Empty rooms", "Every door is closed", "Why",
				"Say it again", "Fading" };
			string[] chorus = { "Hold on to the light", "Do not let it go", "Hold on", "We will rise again tonight", "Stay with me" };
			string[] verse2 = { "Sleep", "Broken glass", "The night goes on and on", "Gone again", "Silence", "Tell me where you are", "Home" };
			var lines = verse1.Select((s, i) => new Lyrics.Line(2000 + i * 2800, s.Length < 4 ? 1500 : 2200, s))
				.Concat(chorus.Select((s, i) => new Lyrics.Line(47600 + i * 3500, 3000, s)))
				.Concat(verse2.Select((s, i) => new Lyrics.Line(71600 + i * 2800, 2200, s)));
			return Lyrics.Load(Lyrics.CharacterSync(lines.ToArray()).WithStructure(500, 185, new[] { 47600, 17000 }));
		}

		/// <summary>
		/// Plays the song to its end; returns the words ("line: word") that no frame showed whole within
		/// their line's time (from 0.5 s before its start, as events come early, to its end).
		/// </summary>
		internal static List<string> Unshown(MotionRun run, LyricData data, Func<IEnumerable<string>> texts, Action<float> eachFrame = null)
		{
			var unseen = data.Lines.SelectMany(l => l.Children.Select(w => Tuple.Create(l, w.Data.Trim()))).ToList();
			run.Play(data.Lines.Last().End + 1f, t =>
			{
				var shown = new HashSet<string>(texts().SelectMany(s => s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)));
				unseen.RemoveAll(u => t >= u.Item1.Start - 0.5f && t <= u.Item1.End && shown.Contains(u.Item2));
				eachFrame?.Invoke(t);
			});
			return unseen.Select(u => u.Item1.Data + ": " + u.Item2).ToList();
		}

		[Fact]
		public void PlaysASongPickingEachLineMotionFromThePoolForItsWordCount()
		{
			var data = Song();
			var motionField = typeof(Depressed).GetField("_motion", BindingFlags.Instance | BindingFlags.NonPublic);
			var picks = new List<Tuple<float, string>>();
			using (var run = new MotionRun(typeof(Depressed), data))
			{
				var unshown = Unshown(run, data, MotionRun.Texts, t =>
				{
					// The interlude's idle moves draw random numbers on frame counts, which run on
					// across tests; from the first beat on they wait for beats, so seed then.
					if (picks.Count == 0)
						Random.InitState(4);
					var name = motionField.GetValue(run.Layer).GetType().Name;
					if (picks.Count == 0 || picks.Last().Item2 != name)
						picks.Add(Tuple.Create(t, name));
				});
				Assert.Empty(run.Exceptions);
				Assert.Empty(unshown);
			}

			// Line motions (internal types, so by name): the digit is the number of parts shown.
			var line = picks.Where(p => char.IsDigit(p.Item2[6]))
				.Select(p => Tuple.Create(Math.Min(data.Lines.Last(l => l.Start - 0.4f <= p.Item1).Children.Length, 3), p.Item2[6] - '0')).ToList();
			Assert.All(line, p => Assert.InRange(p.Item2, p.Item1 == 1 ? 1 : p.Item1 - 1, p.Item1));
			Assert.Equal(new[] { 1, 2, 3 }, line.Select(p => p.Item1).Distinct().OrderBy(n => n));
			Assert.Equal(new[] { "Motion1A", "Motion1B", "Motion1C", "Motion2A", "Motion2B", "Motion2C", "Motion3A", "Motion3B" },
				picks.Where(p => p.Item1 < 40f && p.Item2.Length == 8).Select(p => p.Item2).Distinct().OrderBy(n => n, StringComparer.Ordinal));
			Assert.Contains("MotionChorus", picks.Select(p => p.Item2));
			Assert.Equal("MotionInterlude", picks.Last().Item2);
		}

		[Fact]
		public void TheInterludeHidesTheChorusParticlesAfterAPauseOutlastedTheChorusLineFadeOut()
		{
			// The chorus line is followed 5.5 s later, so the interlude takes over at its end.
			var data = Lyrics.Load(Lyrics.CharacterSync(new Lyrics.Line(2000, 2000, "Hold on to the light"), new Lyrics.Line(9500, 2000, "Rain falls"))
				.WithStructure(500, 30, new[] { 1500, 3000 }));
			using (var run = new MotionRun(typeof(Depressed), data))
			{
				run.Play(3f);
				var particles = ((Depressed)run.Layer).Particles.gameObject;
				Assert.True(particles.activeSelf);
				run.Layer.Pause();
				Frames.Run(7f);
				run.Layer.CurrentTime = run.SongTime;
				run.Layer.Unpause();
				run.Play(2f);
				Assert.Empty(run.Exceptions);
				Assert.False(particles.activeSelf);
			}
		}
	}
}
