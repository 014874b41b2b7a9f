using System.Linq;
using LyricSpeaker.Motions.TextTriangle;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Motions
{
	public class TextTriangleTests
	{
		public TextTriangleTests()
		{
			EngineLoop.Reset();
			Fonts.Init();
			UnityEngine.Random.InitState(6);
		}

		/// <summary>
		/// Each line of the staircase is set word by word and shown before it starts, and the
		/// camera slides down so that the line at its height is the one playing (lines evenly
		/// spaced from 8 s to 11 s before the end, as the slide is).
		/// </summary>
		[Fact]
		public void StaircaseShowsEachLineAndTheCameraReachesItAsItStarts()
		{
			var lines = Enumerable.Range(0, 6).Select(i => new Lyrics.Line(8000 + i * 4000, 3500, "Line number " + i)).ToArray();
			var result = Lyrics.CharacterSync(lines);
			result["duration"] = 43000;
			var data = Lyrics.Load(result);
			using (var run = new MotionRun(typeof(TextTriangle), data))
			{
				run.Play(data.Duration, t =>
				{
					var current = lines.LastOrDefault(l => l.Start / 1000f + 0.1f <= t && t < l.Start / 1000f + 0.5f);
					if (current == null)
						return;
					// The line objects are the layer's children that hold word meshes; they are active once shown.
					var shown = run.Layer.transform.Cast<Transform>().Where(c => c.gameObject.activeSelf && c.GetComponentsInChildren<SDFTextMesh>().Length > 0).ToList();
					var line = shown.Single(l => l.name == current.Text);
					Assert.Equal(current.Text, string.Join(" ", line.GetComponentsInChildren<SDFTextMesh>().Select(w => w.Text)));
					var camera = run.Layer.Camera.transform.position;
					Assert.Same(line, shown.OrderBy(l => Mathf.Abs(l.position.y - camera.y)).First());
				});
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
