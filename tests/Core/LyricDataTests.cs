/*
 * Builds lyric data with the Lyrics helpers, where a Line takes a start and a length in
 * milliseconds, then loads it and checks the parsed tree in seconds. The checks cover lines, words
 * and characters, their Next and Parent links, chorus marks, beats, segments, and how CombineLines
 * merges lines.
 */
using System.Linq;
using LyricSpeaker.Core;
using Xunit;
using static LyricSpeaker.Tests.Lyrics;

namespace LyricSpeaker.Tests.Core
{
	public class LyricDataTests
	{
		[Fact]
		public void TextDataKeepsLinesInOrderWithoutTimes()
		{
			// A chorus from 0 s holds the untimed lines' midpoints, yet text lines have no words to mark.
			var data = Load(Lyrics.Text("first line", "second line").WithMotion("spark").WithStructure(500, 0, new[] { 0, 5000 }));

			Assert.Equal(LyricType.Text, data.Type);
			Assert.Equal(new[] { "first line", "second line" }, data.Lines.Select(l => l.Data));
			Assert.Same(data.Lines[1], data.Lines[0].Next);
			Assert.Null(data.Lines[0].Children);
			Assert.Equal("spark", data.Motion.TypeName);
			Assert.Equal("en", data.Language);
		}

		[Fact]
		public void LineSyncDataGivesWordsWithUntimedCharacters()
		{
			var data = Load(LineSync(new Line(1000, 2000, "hello big world")));

			var line = data.Lines.Single();
			Assert.Equal(LyricType.LineSync, data.Type);
			// Line(1000, 2000) starts at 1 s and ends at 3 s. Every word takes the line's start,
			// while characters stay at 0.
			Assert.Equal(1f, line.Start);
			Assert.Equal(3f, line.End);
			Assert.Equal(new[] { "hello ", "big ", "world" }, line.Children.Select(w => w.Data));
			Assert.All(line.Children, w => Assert.Equal(1f, w.Start));
			Assert.Equal("world", string.Concat(line.Children[2].Children.Select(c => c.Data)));
			Assert.All(line.Children[2].Children, c => Assert.Equal(0f, c.Start));
			Assert.Null(data.Motion);
		}

		[Fact]
		public void CharacterSyncDataTimesWordsAndCharactersAndMarksChorusLines()
		{
			var result = CharacterSync(new Line(1000, 2000, "one two"), new Line(10000, 2000, "chorus line"))
				.WithStructure(500, 40, new[] { 9000, 5000 });

			var data = Load(result);

			Assert.Equal(LyricType.CharacterSync, data.Type);
			var first = data.Lines[0];
			// The line's 2 s are split evenly over its two words rather than by their length: "one
			// " covers 1 to 2 s and "two" covers 2 to 3 s.
			Assert.Equal(new[] { 1f, 2f }, first.Children.Select(w => w.Start));
			Assert.Equal(new[] { 2f, 3f }, first.Children.Select(w => w.End));
			Assert.Equal(4, first.Children[0].Children.Length);
			// Characters divide their word's second evenly: "one " has 4 characters, so the second
			// starts at 1 + 1/4 = 1.25 s.
			Assert.Equal(1.25f, first.Children[0].Children[1].Start, 3);
			Assert.Same(first.Children[0], first.Children[0].Children[0].Parent);
			Assert.False(first.IsChorus);
			// The chorus line at 10 s lies inside the segment from 9 to 13 s, while the first line
			// at 1 s does not.
			Assert.True(data.Lines[1].IsChorus);
			Assert.All(data.Lines[1].Children.SelectMany(w => w.Children), c => Assert.True(c.IsChorus));
			Assert.Equal(40, data.Beats.Length);
			// Beats are 500 ms apart starting from 0, so the second beat is at 0.5 s and counts 2.
			Assert.Equal(0.5f, data.Beats[1].Time);
			Assert.Equal(2, data.Beats[1].Count);
			Assert.Equal(9f, data.Segments.Single().Start);
			Assert.Equal(13f, data.Segments.Single().End);
		}

		[Fact]
		public void CombineLinesFoldsContinuationsIntoThePreviousLine()
		{
			var data = Load(CharacterSync(
				new Line(1000, 1000, "Walk on"), new Line(2000, 1000, "through the rain"),
				new Line(3000, 1000, "and"), new Line(4000, 1000, "I know"), new Line(5000, 500, " "),
				new Line(6000, 1000, "Stop"), new Line(7000, 1000, "I run")));

			data.CombineLines();

			Assert.Equal(new[] { "Walk on through the rain and I know", "Stop", "I run" }, data.Lines.Select(l => l.Data));
			var merged = data.Lines[0];
			Assert.Equal(5f, merged.End);
			Assert.Equal(8, merged.Children.Length);
			Assert.Equal("on ", merged.Children[1].Data);
			Assert.Same(merged.Children[2], merged.Children[1].Next);
			Assert.Equal(new[] { 0, 1, 2 }, data.Lines.Select(l => l.Index));
			Assert.Same(data.Lines[1], merged.Next);
		}
	}
}
