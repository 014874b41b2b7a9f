using System;
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using Xunit;

namespace LyricSpeaker.Tests.Motions
{
	/// <summary>
	/// A song for the motions: lines of one to seven words, each word naming its line ("L3W0"),
	/// with tight, short and long gaps; and a run through it that notes when each line's first word
	/// first shows.
	/// </summary>
	public static class Song
	{
		static readonly int[] Gaps = { 300, 0, 1500, 7000, 600, 200 };

		public static Lyrics.Line[] Lines(int count)
		{
			var lines = new Lyrics.Line[count];
			for (int i = 0, start = 2000; i < count; i++)
			{
				int words = 1 + i * 3 % 7;
				lines[i] = new Lyrics.Line(start, 1200 + words * 400, string.Join(" ", Enumerable.Range(0, words).Select(w => "L" + i + "W" + w)));
				start += lines[i].Duration + Gaps[i % Gaps.Length];
			}
			return lines;
		}

		/// <summary>
		/// Plays the motion from 0 to past the song's end and returns per line the song time at which
		/// shown() first held its first word (NaN if never). Nothing may throw on the way.
		/// </summary>
		public static float[] FirstShown(Type motion, LyricData data, Func<IEnumerable<string>> shown, Action<MotionRun, float> eachFrame = null)
		{
			Fonts.Init();
			var first = Enumerable.Repeat(float.NaN, data.Lines.Length).ToArray();
			using (var run = new MotionRun(motion, data))
			{
				run.Play(data.Duration + 3f, t =>
				{
					var texts = shown().ToList();
					for (int i = 0; i < first.Length; i++)
						if (float.IsNaN(first[i]) && texts.Any(s => s.StartsWith("L" + i + "W0")))
							first[i] = t;
					eachFrame?.Invoke(run, t);
				});
				Assert.Empty(run.Exceptions);
			}
			return first;
		}

		/// <summary>Each line first shows between lead seconds before its start and its start.</summary>
		public static void AssertShownAsLinesStart(LyricData data, float[] first, float lead)
		{
			for (int i = 0; i < first.Length; i++)
				Assert.InRange(first[i], data.Lines[i].Start - lead - Frames.Step, data.Lines[i].Start + Frames.Step);
		}
	}
}
