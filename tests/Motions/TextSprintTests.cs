using System.Linq;
using LyricSpeaker.Motions.TextSprint;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Motions
{
	public class TextSprintTests
	{
		public TextSprintTests()
		{
			EngineLoop.Reset();
			Fonts.Init();
			UnityEngine.Random.InitState(6);
		}

		/// <summary>
		/// Every line is set in one column over the surface, and the column scrolls so that each
		/// line reaches the surface's centre as it starts (lines evenly spaced from 8 s to 11 s
		/// before the end, as the scroll is).
		/// </summary>
		[Fact]
		public void ColumnHoldsEveryLineAndBringsEachToTheCentreAsItStarts()
		{
			var lines = Enumerable.Range(0, 5).Select(i => new Lyrics.Line(8000 + i * 2000, 1500, "Line number " + i)).ToArray();
			var result = Lyrics.CharacterSync(lines).WithStructure(500, 60);
			result["duration"] = 29000;
			var data = Lyrics.Load(result);
			using (var run = new MotionRun(typeof(TextSprintDarkside), data))
			{
				run.Play(data.Duration, t =>
				{
					var meshes = run.Layer.GetComponentsInChildren<SDFTextMesh>();
					Assert.Equal(lines.Select(l => l.Text), meshes.Select(m => m.Text));
					var current = lines.LastOrDefault(l => l.Start / 1000f + 0.1f <= t && t < l.Start / 1000f + 0.5f);
					if (current == null)
						return;
					float centre = run.Layer.transform.Find("Mesh").GetComponent<MeshFilter>().sharedMesh.bounds.center.y;
					var nearest = meshes.OrderBy(m => Mathf.Abs(m.transform.TransformPoint(m.Bounds.center).y - centre)).First();
					Assert.Equal(current.Text, nearest.Text);
				});
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
