using System;
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Motions.Happy;
using LyricSpeaker.Text;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Tests.Motions
{
	public class HappyTests
	{
		public HappyTests()
		{
			UnityEngine.EngineLoop.Reset();
		}

		[Fact]
		public void PlaysASongWaitingInTheGapAndWithChorusMotionsInTheSegment()
		{
			Random.InitState(3);
			var data = DepressedTests.Song();
			var types = new List<Tuple<float, HpyMotionType>>();
			using (var run = new MotionRun(typeof(Happy), data))
			{
				var happy = (Happy)run.Layer;
				// Motions A, H and I draw their text with SDFTextMesh, one per word or character: the
				// characters under one parent are read together, without the copies I trails at 0.15 alpha.
				var unshown = DepressedTests.Unshown(run, data, () => Object.FindObjectsOfType<SDFTextMesh>().Where(m => m.SharedMaterial.GetFloat("_Alpha") != 0.15f)
					.GroupBy(m => m.Text.Length > 1 ? m : (object)m.transform.parent).Select(g => string.Concat(g.Select(m => m.Text))).Concat(MotionRun.Texts()),
					t => types.Add(Tuple.Create(t, happy.nowMotionType)));
				Assert.Empty(run.Exceptions);
				Assert.Empty(unshown);
			}

			// The 7 s gap before the chorus, and the chorus segment (events come 0.5 s early).
			Assert.Contains(HpyMotionType.WAIT, types.Where(p => p.Item1 > 40.6f && p.Item1 < 47f).Select(p => p.Item2));
			Assert.All(types.Where(p => p.Item1 > 47.2f && p.Item1 < 64.6f), p => Assert.Contains(p.Item2, new[] { HpyMotionType.H, HpyMotionType.I }));
			Assert.Equal(Enum.GetValues(typeof(HpyMotionType)).Cast<HpyMotionType>(), types.Select(p => p.Item2).Distinct().OrderBy(t => t));
		}

		[Fact]
		public void AGapAfterACallSegmentTurnsTheChorusOnAndFGlyphsSettleWhereLaidOut()
		{
			Random.InitState(0);
			// The first line gets motion F with this seed. A call segment covers the second line; the third
			// is followed by a 4.8 s gap, which turns the chorus on for the fourth.
			var song = Lyrics.CharacterSync(new Lyrics.Line(2000, 2200, "Go 2gether now"), new Lyrics.Line(12000, 3000, "Hold on tight"),
				new Lyrics.Line(22000, 2200, "Sing it loud"), new Lyrics.Line(29000, 2200, "World")).WithStructure(500, 64, new[] { 12000, 4000 });
			// In Japanese the number font's BaseLine of -0.06 lays the "2" of "2gether" out below its letters.
			((Dictionary<string, object>)song["lyrics"])["lang"] = "ja";
			using (var run = new MotionRun(typeof(Happy), Lyrics.Load(song)))
			{
				var happy = (Happy)run.Layer;
				run.Play(5.5f);
				Assert.Equal(HpyMotionType.F, happy.nowMotionType);
				Assert.All(Object.FindObjectsOfType<LyricTextMeshElement>().Where(e => e.Element != null && e.Element.Data == "2gether "),
					w => Assert.True(w[0].transform.localPosition.y < w[1].transform.localPosition.y));
				run.Play(24.5f);
				Assert.Contains(happy.nowMotionType, new[] { HpyMotionType.H, HpyMotionType.I });
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
