/*
 * Gives TextRibbon eight untimed lines and checks, from the SDF meshes with nonzero alpha, that
 * each line first shows in its time slot and that the last line ends near the camera's x.
 */
using System.Linq;
using LyricSpeaker.Motions.TextRibbon;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Motions
{
	public class TextRibbonTests
	{
		public TextRibbonTests()
		{
			EngineLoop.Reset();
		}

		[Fact]
		public void SetsTheLinesInOneRibbonThatShowsEachAtItsTurnAndBringsItIntoView()
		{
			var data = Lyrics.Load(Lyrics.Text(Song.Lines(8).Select(l => l.Text).ToArray()));
			float offCentre = float.NaN;
			var first = Song.FirstShown(typeof(TextRibbon), data,
				() => Object.FindObjectsOfType<SDFTextMesh>().Where(m => m.Color.a > 0).Select(m => m.Text), (run, t) =>
				{
					var last = Object.FindObjectsOfType<SDFTextMesh>().Single(m => m.Text == data.Lines[7].Data);
					// Overwritten every frame, so the final check sees the last line's position at
					// the end.
					offCentre = last.transform.TransformPoint(last.Bounds.center).x - run.Layer.Camera.transform.position.x;
				});

			// Text data has no times: the lines are spread from 8 s to 11 s before the end.
			for (int i = 0; i < 8; i++)
				Assert.InRange(first[i], 8 + (data.Duration - 19) * i / 8, 8 + (data.Duration - 19) * i / 8 + 3 * Frames.Step);
			Assert.InRange(offCentre, -1, 1);
		}
	}
}
