/*
 * Checks that FactoryTest picks its test from the track title in its search query. One title turns
 * the camera to solid black, another adds a Frame child, and any other title is shown as the text
 * of an SDFTextMesh.
 */
using System.Threading;
using LyricSpeaker.Motions.FactoryTest;
using LyricSpeaker.Net;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Motions
{
	public class FactoryTestTests
	{
		public FactoryTestTests()
		{
			EngineLoop.Reset();
			Fonts.Init();
		}

		[Fact]
		public void TheTrackTitlePicksTheTestAndAnyOtherTitleIsShown()
		{
			var compositor = new GameObject("Main").AddComponent<Compositor>();
			FactoryTest Start(string title)
			{
				var layer = compositor.Add<FactoryTest>("FactoryTest");
				layer.Init(new LyricSearchQuery { artist = FactoryTest.ARTIST, title = title }, null);
				return layer;
			}

			var black = Start("全黒");
			Assert.Equal(CameraClearFlags.SolidColor, black.Camera.clearFlags);
			Assert.Equal(Color.black, black.Camera.backgroundColor);
			Assert.NotNull(Start("枠").transform.Find("Frame"));
			var other = Start("Any Title");
			// The text mesh appears only once its font has loaded, so frames are stepped up to 300
			// times, 5 ms apart.
			for (int i = 0; i < 300 && other.GetComponentInChildren<SDFTextMesh>() == null; i++)
			{
				Thread.Sleep(5);
				Frames.Once();
			}
			Assert.Equal("Any Title", other.GetComponentInChildren<SDFTextMesh>().Text);
			EngineLoop.Reset();
		}
	}
}
