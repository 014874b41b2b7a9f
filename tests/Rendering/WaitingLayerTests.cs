/*
 * Steps a WaitingLayer through its three drawing styles and checks the frame timings. The layer
 * stays inactive after Init until SetStyle shows it. Stroke builds a wireframe child on the same
 * Unity layer, and Fill later drives the fill material's _White from 1 to 0. Hidden turns the
 * layer off after about a second and leaves _White back at 1.
 */
using System.Linq;
using LyricSpeaker.Motions.Waiting;
using LyricSpeaker.Rendering;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Rendering
{
	public class WaitingLayerTests
	{
		public WaitingLayerTests()
		{
			EngineLoop.Reset();
		}

		[Fact]
		public void StrokeThenFillThenHiddenTurnsTheLayerOff()
		{
			var compositor = new GameObject("Main").AddComponent<Compositor>();
			// The name "WaytingLayer" is passed as is; the layer uses Unity layer 8 and depth
			// bound float.MinValue.
			var layer = compositor.Add<WaitingLayer>("WaytingLayer", 8, float.MinValue);
			layer.Init();
			Assert.False(layer.gameObject.activeSelf);
			var fill = layer._icosa.GetComponent<MeshRenderer>().sharedMaterial;

			layer.SetStyle(DrawingStyle.Stroke, 0f, 1f);
			Frames.Run(1f);
			Assert.True(layer.gameObject.activeSelf);
			var wireframe = layer._icosa.transform.Find("Wireframe");
			Assert.Equal(8, wireframe.gameObject.layer);
			var v = wireframe.GetComponent<MeshFilter>().sharedMesh.vertices;
			// The wireframe mesh is read as vertex pairs; at least one pair must differ, so the
			// wireframe is not collapsed to zero-length segments.
			Assert.Contains(Enumerable.Range(0, v.Length / 2), i => v[2 * i] != v[2 * i + 1]);
			Assert.Equal(1f, fill.GetFloat("_White"));

			layer.SetStyle(DrawingStyle.Fill, 0.5f, 1f);
			// With arguments 0.5 and 1, _White is still 1 at 0.4 s and has reached 0 by 3.8 s,
			// with the wireframe fully transparent.
			Frames.Run(0.4f);
			Assert.Equal(1f, fill.GetFloat("_White"));
			Frames.Run(3.4f);
			Assert.Equal(0f, fill.GetFloat("_White"));
			Assert.Equal(0f, wireframe.GetComponent<MeshRenderer>().sharedMaterial.color.a);

			layer.SetStyle(DrawingStyle.Hidden, 0f, 1f);
			// The layer is still active at 0.9 s and inactive by 1.1 s.
			Frames.Run(0.9f);
			Assert.True(layer.gameObject.activeSelf);
			Frames.Run(0.2f);
			Assert.False(layer.gameObject.activeSelf);
			Assert.Equal(1f, fill.GetFloat("_White"));
		}
	}
}
