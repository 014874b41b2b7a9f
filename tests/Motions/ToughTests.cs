using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Motions.Tough;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Motions
{
	public class ToughTests
	{
		public ToughTests()
		{
			Random.InitState(7);
		}

		[Fact]
		public void ToughTilesLinesAndRunsOverlaysForChorusesAndGaps()
		{
			var data = Lyrics.Load(Lyrics.CharacterSync(
				new Lyrics.Line(3000, 2000, "first tile line"), new Lyrics.Line(5500, 2000, "second tile line"),
				new Lyrics.Line(8000, 2000, "chorus down one"), new Lyrics.Line(10500, 2000, "chorus down two"),
				new Lyrics.Line(13000, 2000, "after the chorus"),
				new Lyrics.Line(19000, 2000, "slanted chorus one"), new Lyrics.Line(21500, 2000, "slanted chorus two"),
				new Lyrics.Line(24000, 2000, "slanted chorus three"),
				new Lyrics.Line(30000, 2000, "the very end")).WithStructure(500, 60, new[] { 8000, 5000 }, new[] { 19000, 8000 }));
			// Tiles go when the first overlay ends, FlyDown lines when the chorus does, SlantedTextBack
			// shows one line at a time, FlyBack blinks its line out 2.4 s after the line ends.
			var goneBy = new[] { 13f, 13f, 13f, 13f, 17f, 21.5f, 24.5f, 28f, 34f };
			var made = new HashSet<string>();
			var layers = new HashSet<int>();
			var (first, last, exceptions) = LineTimes.Play(typeof(Tough), data, made, layers);

			Assert.Empty(exceptions);
			for (int i = 0; i < goneBy.Length; i++)
			{
				Assert.InRange(first[i], 0f, data.Lines[i].Start);
				Assert.InRange(last[i], data.Lines[i].End - 0.2f, goneBy[i]);
			}
			Assert.Superset(new HashSet<string> { "Tiling", "FlyDownMotion", "SlantedTextBack", "FlyBackMotion" }, made);
			// Five overlays cycle through the four layers above the compositor's.
			Assert.Equal(Enumerable.Range(Compositor.MAX_LAYER_ID + 1, 4).Select(l => 1 << l), layers.OrderBy(m => (uint)m));
		}

		[Fact]
		public void ToughLineStartsEveryWordAndTogglesChorusOnLongGapsWithoutSegments()
		{
			var data = Lyrics.Load(Lyrics.LineSync(
				new Lyrics.Line(3000, 2000, "line one here"), new Lyrics.Line(5500, 2000, "line two here"),
				new Lyrics.Line(11500, 2000, "line three here"), new Lyrics.Line(14000, 2000, "line four here"),
				new Lyrics.Line(16500, 2000, "line five here")));
			var made = new HashSet<string>();
			var shownWords = new List<float>();
			var (first, last, exceptions) = LineTimes.Play(typeof(ToughLine), data, made, null, (run, t) =>
			{
				if (Mathf.Abs(t - 4f) < Frames.Step / 2)
					shownWords.AddRange(Object.FindObjectsOfType<LyricTextMesh>().Single().Select(w => w.Alpha));
			});

			Assert.Empty(exceptions);
			var goneBy = new[] { 11f, 11f, 17f, 17f, 20.5f };
			for (int i = 0; i < goneBy.Length; i++)
			{
				Assert.InRange(first[i], 0f, data.Lines[i].Start);
				Assert.InRange(last[i], data.Lines[i].End - 0.2f, goneBy[i]);
			}
			Assert.Equal(new[] { 1f, 1f, 1f }, shownWords);
			// The gap before line three starts a chorus: FlyDown.
			Assert.Contains("FlyDownMotion", made);
		}

		[Fact]
		public void ToughLineFliesEachWordInOnceAlsoWithCharacterSyncedData()
		{
			var data = Lyrics.Load(Lyrics.CharacterSync(new Lyrics.Line(3000, 3000, "line one here")));
			// A word flies in from the right: its x jumps up once, then eases back.
			var flights = new int[3];
			float[] xs = null;
			var exceptions = LineTimes.Play(typeof(ToughLine), data, null, null, (run, t) =>
			{
				var words = Object.FindObjectsOfType<LyricTextMesh>().SingleOrDefault()?.Select(w => w.transform.localPosition.x).ToArray();
				for (int i = 0; words != null && xs != null && i < words.Length; i++)
					flights[i] += words[i] > xs[i] + 100f ? 1 : 0;
				xs = words;
			}).exceptions;

			Assert.Empty(exceptions);
			// The first word may fly in the frame its line is set, so only the later ones are counted.
			Assert.Equal(new[] { 1, 1 }, flights.Skip(1));
		}
	}
}
