/*
 * Records each Sequencer event as a tag and advances real frames with Frames.Run, which calls
 * Update each frame. A tag is L, W or C (+ for start, - for end) followed by the element's text, B
 * followed by the beat count, or S+ and S- for segments. Tests check the order of events as time
 * passes or as CurrentTime is set.
 */
using System.Collections.Generic;
using LyricSpeaker.Core;
using UnityEngine;
using Xunit;
using static LyricSpeaker.Tests.Lyrics;

namespace LyricSpeaker.Tests.Core
{
	public class SequencerTests
	{
		private static List<string> Record(Sequencer sequencer)
		{
			var log = new List<string>();
			sequencer.LineStart += (s, e) => log.Add("L+" + e.Element.Data);
			sequencer.LineEnd += (s, e) => log.Add("L-" + e.Element.Data);
			sequencer.WordStart += (s, e) => log.Add("W+" + e.Element.Data);
			sequencer.WordEnd += (s, e) => log.Add("W-" + e.Element.Data);
			sequencer.CharacterStart += (s, e) => log.Add("C+" + e.Element.Data);
			sequencer.CharacterEnd += (s, e) => log.Add("C-" + e.Element.Data);
			sequencer.Beat += (s, e) => log.Add("B" + e.Beat.Count);
			sequencer.SegmentStart += (s, e) => log.Add("S+");
			sequencer.SegmentEnd += (s, e) => log.Add("S-");
			return log;
		}

		private static void Play(Sequencer sequencer, float seconds)
		{
			Frames.Run(seconds, sequencer.Update);
		}

		[Fact]
		public void DispatchesLineWordAndCharacterEventsAsFramesAdvance()
		{
			var sequencer = new Sequencer(Load(CharacterSync(new Line(500, 1000, "ab cd"), new Line(2000, 500, "e"))));
			var log = Record(sequencer);

			Play(sequencer, 0.4f);
			Assert.Empty(log);
			// The first line runs from 0.5 to 1.5 s. Nothing fires by 0.4 s, and by 0.55 s the
			// line, its first word and its first character have started.
			Play(sequencer, 0.15f);
			Assert.Equal(new[] { "L+ab cd", "W+ab ", "C+a" }, log);
			Play(sequencer, 2.5f);

			Assert.Equal(new[]
			{
				"L+ab cd", "W+ab ", "C+a", "C-a", "C+b", "C-b", "C+ ", "C- ", "W-ab ",
				"W+cd", "C+c", "C-c", "C+d", "C-d", "W-cd", "L-ab cd",
				"L+e", "W+e", "C+e", "C-e", "W-e", "L-e"
			}, log);
		}

		[Fact]
		public void DispatchesBeatsAndChorusSegmentsWithLines()
		{
			var sequencer = new Sequencer(Load(LineSync(new Line(1000, 1000, "la")).WithStructure(400, 6, new[] { 900, 1500 })));
			var log = Record(sequencer);

			Play(sequencer, 2.5f);

			// Six beats 0.4 s apart from 0 count 1 to 4 and then start again at 1. The segment
			// opens before the line at 1 s and closes between the beats at 1.2 and 1.6 s.
			Assert.Equal(new[] { "B1", "B2", "B3", "S+", "L+la", "B4", "S-", "B1", "B2", "L-la" }, log);
		}

		[Fact]
		public void BeatsWithoutRepetitiveSegmentsDoNotThrow()
		{
			var sequencer = new Sequencer(Load(LineSync(new Line(300, 200, "x")).WithStructure(250, 4)));
			var log = Record(sequencer);

			Play(sequencer, 1f);

			// With no segments, the four beats at 0, 0.25, 0.5 and 0.75 s interleave with the line
			// from 0.3 to 0.5 s.
			Assert.Equal(new[] { "B1", "B2", "L+x", "B3", "L-x", "B4" }, log);
		}

		[Fact]
		public void SettingCurrentTimeJumpsForwardAndSeeksBack()
		{
			var sequencer = new Sequencer(Load(LineSync(new Line(1000, 1000, "one"), new Line(3000, 1000, "two"), new Line(5000, 1000, "three"))));
			var log = Record(sequencer);

			sequencer.CurrentTime = 3.5f;
			Frames.Once();
			sequencer.Update();
			// Jumping to 3.5 s starts only "two"; line "one", which is passed over, raises
			// nothing.
			Assert.Equal(new[] { "L+two" }, log);
			Play(sequencer, 2f);
			Assert.Equal(new[] { "L+two", "L-two", "L+three" }, log);

			// Back into line "one": the open line ends, "one" is skipped, and "two" starts again.
			sequencer.CurrentTime = 1.2f;
			Play(sequencer, 1.5f);
			Assert.Equal(new[] { "L+two", "L-two", "L+three", "L-three" }, log);
			Play(sequencer, 0.6f);
			Assert.Equal(new[] { "L+two", "L-two", "L+three", "L-three", "L+two" }, log);
		}
	}
}
