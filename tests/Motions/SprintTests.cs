using System;
using System.Linq;
using LyricSpeaker.Motions.Sprint;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Motions
{
	public class SprintTests
	{
		public SprintTests()
		{
			EngineLoop.Reset();
			Fonts.Init();
			UnityEngine.Random.InitState(6);
		}

		/// <summary>
		/// Each line shows from its start (its LineStart comes 1 s early) until the next line has
		/// hidden it (1.5 s after the next LineStart, then a 0.5 s shrink); the last line goes 2 s
		/// after its end. Lightside only sets the surface shader's _Inverted.
		/// </summary>
		[Theory]
		[InlineData(typeof(SprintDarkside), 0f)]
		[InlineData(typeof(SprintLightside), 1f)]
		public void ShowsEachLineFromItsStartUntilTheNextHidesIt(Type type, float inverted)
		{
			var lines = new[] { new Lyrics.Line(3000, 3000, "First line here"), new Lyrics.Line(8000, 3000, "Second words now"), new Lyrics.Line(13000, 3000, "Third row ends") };
			var data = Lyrics.Load(Lyrics.CharacterSync(lines).WithStructure(500, 40));
			using (var run = new MotionRun(type, data))
			{
				run.Play(data.Duration + 3f, t =>
				{
					var texts = MotionRun.Texts().Select(w => w.Trim()).ToList();
					for (int i = 0; i < lines.Length; i++)
					{
						float start = lines[i].Start / 1000f, end = start + lines[i].Duration / 1000f;
						float gone = i + 1 < lines.Length ? lines[i + 1].Start / 1000f + 1.2f : end + 2f;
						var words = lines[i].Text.ToUpper().Split(' ');
						if (start <= t && t <= end)
							Assert.All(words, w => Assert.Contains(w, texts));
						if (t >= gone || t < start - 1.1f)
							Assert.All(words, w => Assert.DoesNotContain(w, texts));
					}
				});
				Assert.Empty(run.Exceptions);
				Assert.Equal(inverted, run.Layer.transform.Find("Mesh").GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Inverted"));
			}
		}
	}
}
