/*
 * Tests Compositor layer bookkeeping on a fresh engine loop. Layers come from Compositor.Add, and
 * motion layers also need Init(null). The first test checks that each layer gets its own ID, a
 * camera that culls only that ID and renders into the shared RenderTexture, depth ordering, and
 * reuse of a freed ID. The second checks the promise returned by FadeOut.
 */
using LyricSpeaker.Rendering;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Rendering
{
	public class CompositorTests
	{
		private readonly Compositor _compositor;

		public CompositorTests()
		{
			EngineLoop.Reset();
			_compositor = new GameObject("Main").AddComponent<Compositor>();
		}

		private LyricLayer AddMotion(string name)
		{
			var layer = (LyricLayer)_compositor.Add(typeof(LyricLayer), name);
			layer.Init(null);
			return layer;
		}

		[Fact]
		public void LayersGetOwnIdsAndCamerasDrawingIntoTheSharedTextureInPriorityOrder()
		{
			// The status layer is given Unity layer 5 and depth bound float.MaxValue; its camera
			// must still sort below that bound.
			var status = _compositor.Add<Layer>("StatusLayer", 5, float.MaxValue);
			status.Init();
			var a = AddMotion("a");
			var b = AddMotion("b");

			Assert.Equal(5, status.gameObject.layer);
			Assert.NotEqual(a.ID, b.ID);
			// Every ID's neighbours lie within 9 to MAX_LAYER_ID − 1, so the IDs themselves fall
			// in 10 to MAX_LAYER_ID − 2.
			Assert.All(new[] { a.ID - 1, a.ID + 1, b.ID - 1, b.ID + 1 }, id => Assert.InRange(id, 9, Compositor.MAX_LAYER_ID - 1));
			// b.ID is neither a.ID + 1 nor a.ID + 2, so the two layers' ID ranges never touch.
			Assert.DoesNotContain(a.ID + 1, new[] { b.ID - 1, b.ID });
			Assert.Equal(1 << a.ID, a.Camera.cullingMask);
			Assert.Same(a.transform, a.Camera.transform.parent);
			Assert.Same(_compositor.RenderTexture, a.Camera.targetTexture);
			Assert.Equal(CameraClearFlags.Depth, a.Camera.clearFlags);
			// The camera depths increase in order a, b, status, with a gap of more than 1 between
			// b and status.
			Assert.True(a.Camera.depth < b.Camera.depth && b.Camera.depth + 1 < status.Camera.depth && status.Camera.depth < float.MaxValue);

			_compositor.Remove(a);
			Object.Destroy(a.gameObject);
			// The ID only becomes free again after a frame has processed the destroy.
			Frames.Once();
			Assert.Equal(a.ID, AddMotion("c").ID);
		}

		[Fact]
		public void FadeOutResolvesWhenTheFadeEnds()
		{
			var layer = AddMotion("a");
			bool done = false;
			layer.FadeOut(0.5f).Done(() => done = true);
			Frames.Run(0.4f);
			Assert.False(done);
			Frames.Run(0.2f);
			Assert.True(done);
			Assert.False(layer.Camera.enabled);

			bool now = false;
			// A zero-length fade resolves at once, before any frame runs.
			AddMotion("b").FadeOut(0f).Done(() => now = true);
			Assert.True(now);
		}
	}
}
