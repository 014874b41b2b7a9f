using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Motions
{
	public class SadTests
	{
		public SadTests()
		{
			EngineLoop.Reset();
			Random.InitState(1);
		}

		[Fact]
		public void EachLineGetsItsOwnSubMotionWhichShowsItAsItStartsAndLeavesForTheNext()
		{
			var data = Lyrics.Load(Lyrics.CharacterSync(Song.Lines(36)));
			var made = new List<string>();
			var known = new HashSet<Transform>();
			int live = 0;
			var first = Song.FirstShown(typeof(LyricSpeaker.Motions.Sad.Sad), data, MotionRun.Texts, (run, t) =>
			{
				var motions = run.Layer.transform.Cast<Transform>().Where(c => c.name.StartsWith("Motion")).ToList();
				made.AddRange(motions.Where(known.Add).Select(c => c.name));
				live = motions.Count;
			});

			Song.AssertShownAsLinesStart(data, first, 0.3f);
			Assert.Equal(36, made.Count);
			// Both pools are drawn from, and a type never follows itself.
			Assert.Equal(11, made.Distinct().Count());
			Assert.DoesNotContain(true, made.Zip(made.Skip(1), (a, b) => a == b));
			// Each motion is destroyed once it has left; only the last line's stays.
			Assert.Equal(1, live);
		}
	}
}
