/*
 * Checks Excite with a fixed random seed. After LineTimes.Play runs it over eight lines, the data
 * holds seven, with the second and third joined and upper-cased. Each line is first seen by its
 * start, and last seen no earlier than 0.2 s before its end and no later than 2 s after the next
 * line starts.
 */
using System.Linq;
using LyricSpeaker.Motions.Excite;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Motions
{
	public class ExciteTests
	{
		[Fact]
		public void ExciteShowsEachCombinedLineUntilTheNextHasTakenOver()
		{
			// The fixed seed makes the motion's random choices repeat on every run.
			Random.InitState(5);
			var data = Lyrics.Load(Lyrics.CharacterSync(
				new Lyrics.Line(3000, 2000, "Hello Bright World"), new Lyrics.Line(5300, 2000, "Running Fast Tonight"),
				new Lyrics.Line(7800, 1000, "and nothing stops us"), new Lyrics.Line(9600, 2000, "Open Your Eyes"),
				new Lyrics.Line(13200, 2000, "Every Single Day"), new Lyrics.Line(19000, 2000, "Far Away Now"),
				new Lyrics.Line(21500, 2000, "Close To You"), new Lyrics.Line(28000, 2000, "The Last Words")));
			var (first, last, exceptions) = LineTimes.Play(typeof(Excite), data);

			Assert.Empty(exceptions);
			Assert.Equal("RUNNING FAST TONIGHT AND NOTHING STOPS US", data.Lines[1].Data.Trim());
			Assert.Equal(7, data.Lines.Length);
			for (int i = 0; i < data.Lines.Length; i++)
			{
				Assert.InRange(first[i], 0f, data.Lines[i].Start);
				// A line closes as the next one comes in; the last one stays.
				var goneBy = i + 1 < data.Lines.Length ? data.Lines[i + 1].Start + 2f : float.MaxValue;
				Assert.InRange(last[i], data.Lines[i].End - 0.2f, goneBy);
			}
		}
	}
}
