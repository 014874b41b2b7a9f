using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Motions.TextSprint;
using LyricSpeaker.Motions.Tough;
using LyricSpeaker.Rendering;
using UnityEngine;
using Xunit;
using SparkMotion = LyricSpeaker.Motions.Spark.Spark;
using ExciteMotion = LyricSpeaker.Motions.Excite.Excite;

namespace LyricSpeaker.Tests.Motions
{
	/// <summary>
	/// Plays spark once over a song of short and long lines, tight and long gaps and beats, and keeps
	/// what each frame showed: the lyric texts at checkpoints and the sub-motion made for each line.
	/// </summary>
	public class SparkRun
	{
		public static readonly int[] Gaps = { 300, 100, 1200, 2600, 400, 0, 800, 150, 3000, 450, 250 };
		public readonly List<Lyrics.Line> Lines = new List<Lyrics.Line>();
		public readonly Dictionary<(int line, string when), string[]> Seen = new Dictionary<(int, string), string[]>();
		public readonly List<(int line, string type)> Picks = new List<(int, string)>();
		public readonly HashSet<string> Made = new HashSet<string>();
		/// <summary>For each BlackBlockCircleMask, the smallest circle scale in the last frame it was alive.</summary>
		public readonly Dictionary<GameObject, float> CircleCover = new Dictionary<GameObject, float>();
		public List<string> Exceptions, Left;

		public SparkRun()
		{
			EngineLoop.Reset();
			// With this seed every sub-motion is picked at least once.
			Random.InitState(50);
			for (int i = 0, start = 3000; i < 44; i++)
			{
				int words = 1 + i * 5 % 7;
				Lines.Add(new Lyrics.Line(start, 900 + words * 450, string.Join(" ", Enumerable.Range(0, words).Select(w => "L" + i + "W" + w))));
				start += Lines[i].Duration + Gaps[i % Gaps.Length];
			}
			var data = Lyrics.Load(Lyrics.CharacterSync(Lines.ToArray()).WithStructure(500, 400));
			var checks = new List<(float time, int line, string when)>();
			for (int i = 0; i < Lines.Count; i++)
			{
				checks.Add((Start(i) + 0.15f, i, "start"));
				if (i > 0)
					checks.Add((Start(i - 1) - 0.8f, i, "before"));
				checks.Add((GoneBy(i), i, "after"));
			}
			using (var run = new MotionRun(typeof(SparkMotion), data))
			{
				var known = new HashSet<GameObject>();
				run.Play(data.Duration + 3f, t =>
				{
					foreach (Transform child in run.Layer.transform)
					{
						if (!known.Add(child.gameObject) || child.name == "Camera")
							continue;
						Made.Add(child.name);
						if (child.name != "Interlude")
							Picks.Add((Enumerable.Range(0, Lines.Count).OrderBy(i => Mathf.Abs(Start(i) - 0.7f - t)).First(), child.name));
					}
					foreach (Transform mask in run.Layer.transform.Cast<Transform>().Where(m => m.name == "BlackBlockCircleMask"))
						CircleCover[mask.gameObject] = mask.Cast<Transform>().Where(c => c.name == "Circle(Clone)").Select(c => c.localScale.x).DefaultIfEmpty(0f).Min();
					foreach (var c in checks.Where(c => c.time <= t && c.time > t - Frames.Step))
						Seen[(c.line, c.when)] = MotionRun.Texts().Select(s => s.Trim()).ToArray();
				});
				Left = MotionRun.Texts();
				Exceptions = run.Exceptions;
			}
		}

		public float Start(int i) => Lines[i].Start / 1000f;
		public float End(int i) => (Lines[i].Start + Lines[i].Duration) / 1000f;
		public float GapAfter(int i) => i + 1 < Lines.Count ? Start(i + 1) - End(i) : 10f;

		/// <summary>
		/// A line's motion is cleaned up when the line after it (or after its partner line) starts,
		/// or at its end before a gap over 2 s; teardown takes at most 1.2 s from events 0.7 s early.
		/// </summary>
		public float GoneBy(int i)
		{
			if (GapAfter(i) > 2f)
				return End(i) + 0.6f;
			return (GapAfter(i + 1) > 2f ? End(i + 1) : Start(i + 2)) + 0.6f;
		}
	}

	public class SparkTests : IClassFixture<SparkRun>
	{
		private readonly SparkRun _run;

		public SparkTests(SparkRun run)
		{
			_run = run;
		}

		private string[] Words(int i)
		{
			return _run.Lines[i].Text.Split(' ');
		}

		[Fact]
		public void ShowsEachLineAsItStartsAndRemovesItAfterwardsWithoutErrors()
		{
			Assert.Empty(_run.Exceptions);
			for (int i = 0; i < _run.Lines.Count; i++)
			{
				Assert.All(Words(i), w => Assert.Contains(w, _run.Seen[(i, "start")]));
				Assert.DoesNotContain(_run.Seen[(i, "after")], s => Words(i).Contains(s));
				if (i > 0)
					Assert.DoesNotContain(_run.Seen[(i, "before")], s => Words(i).Contains(s));
			}
			Assert.Empty(_run.Left);
			// Every sub-motion and the interlude were played.
			Assert.Equal(17, _run.Made.Count);
			// BlackBlockCircleMask (followed here by motions with a Pre of 0.3) goes only once its circles have grown over the text.
			Assert.NotEmpty(_run.CircleCover);
			Assert.All(_run.CircleCover.Values, s => Assert.InRange(s, 1.25f, 1.3f));
		}

		[Fact]
		public void PicksFromThePoolTheWordCountAndGapsAllowNeverRepeatingTheLastTwo()
		{
			var twoLine = new[] { "DiagonalMaskRTL", "PerspectiveSideBySide", "TwoLinesCeilAndFloor" };
			for (int p = 0; p < _run.Picks.Count; p++)
			{
				var (i, type) = _run.Picks[p];
				var allowed = new List<string> { "DiagonalMaskOpenClose", "LargeTextFill", "RotateSpotlight", "ThreeAreaSplit", "StripeMaskWithTriangles", "OpeningInvertedDia" };
				if (_run.GapAfter(i) > 0.2f)
					allowed.Add("BlackBlockCircleMask");
				if (Words(i).Length >= 2)
					allowed.AddRange(new[] { "TwoLinesMaskOutFromCenter", "TwoLinesZoomUp", "PerspectiveTwoLines" });
				if (Words(i).Length >= 3)
					allowed.AddRange(new[] { "BlackWhiteThreeLines", "ThreeLinesWithRipples", "OneLastBigWord" });
				if (i + 1 < _run.Lines.Count && _run.GapAfter(i) < 0.5f)
					allowed.AddRange(twoLine);
				Assert.Contains(type, allowed);
				Assert.DoesNotContain(type, _run.Picks.Skip(p - 2).Take(p < 2 ? p : 2).Select(x => x.type));
				// A two-line motion also takes the next line; every other line gets its own pick.
				int next = p + 1 < _run.Picks.Count ? _run.Picks[p + 1].line : _run.Lines.Count;
				Assert.Equal(twoLine.Contains(type) ? i + 2 : i + 1, next);
			}
			Assert.Equal(0, _run.Picks[0].line);
		}

		[Fact]
		public void TwoLineMotionOverTheSongsLastTwoLinesEndsCleanly()
		{
			// With this seed the tight last two lines get PerspectiveSideBySide, whose second line has no Next.
			EngineLoop.Reset();
			Random.InitState(12);
			var data = Lyrics.Load(Lyrics.CharacterSync(new Lyrics.Line(2000, 2000, "ONE TWO THREE"), new Lyrics.Line(5000, 1500, "FOUR FIVE"), new Lyrics.Line(6700, 1500, "SIX SEVEN")));
			using (var run = new MotionRun(typeof(SparkMotion), data))
			{
				bool made = false;
				run.Play(10f, t => made |= run.Layer.transform.Find("PerspectiveSideBySide") != null);
				Assert.True(made);
				Assert.Empty(run.Exceptions);
				Assert.Empty(MotionRun.Texts());
			}
		}

		[Theory]
		[InlineData(typeof(SparkMotion))]
		[InlineData(typeof(Tough))]
		[InlineData(typeof(TextSprintDarkside))]
		[InlineData(typeof(ExciteMotion))]
		public void LayerStoppedBeforeItsFontHasLoadedGoesWithoutError(System.Type type)
		{
			EngineLoop.Reset();
			Fonts.Init();
			var exceptions = new List<string>();
			Application.LogCallback log = (condition, stackTrace, logType) => { if (logType == LogType.Exception) exceptions.Add(condition); };
			Application.logMessageReceived += log;
			var compositor = new GameObject("Main").AddComponent<Compositor>();
			var layer = (LyricLayer)compositor.Add(type, "Lyric");
			layer.Init(Lyrics.Load(Lyrics.CharacterSync(new Lyrics.Line(2000, 2000, "ONE TWO"))));
			// Stopped as MainController stops a layer, but at once, so the font loader has not called back yet.
			compositor.Remove(layer);
			Object.DestroyImmediate(layer.gameObject);
			Frames.Once();
			Application.logMessageReceived -= log;
			Assert.Empty(exceptions);
		}
	}
}
