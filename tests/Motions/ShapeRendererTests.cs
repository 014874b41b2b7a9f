/*
 * Builds the Depressed interlude shapes before each test. It checks that redrawing a pattern under
 * the same seed gives identical child meshes, with no earlier shapes left beside them, and that
 * destroying the object frees its render texture.
 */
using System.Linq;
using LyricSpeaker.Motions;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Motions
{
	/// <summary>
	/// The interlude's shapes, made as Depressed makes them: the Interlude prefab with a ShapeRenderer added.
	/// </summary>
	public class ShapeRendererTests
	{
		private readonly ShapeRenderer _shapes;

		public ShapeRendererTests()
		{
			EngineLoop.Reset();
			_shapes = Object.Instantiate(Resources.Load<GameObject>("Motions/Depressed/Interlude")).AddComponent<ShapeRenderer>();
			// Runs one frame after adding the component, before any test uses it.
			Frames.Once();
		}

		private Vector3[][] Meshes()
		{
			// The renderer's own object is left out, so only the drawn shapes are compared.
			return _shapes.GetComponentsInChildren<MeshFilter>().Where(f => f.gameObject != _shapes.gameObject).Select(f => f.sharedMesh.vertices).ToArray();
		}

		[Fact]
		public void RedrawingAPatternReplacesTheShapesBeforeIt()
		{
			Random.InitState(4);
			_shapes.UpdateShapes(ShapeRenderer.ShapePattern.Mix2);
			var first = Meshes();
			Random.InitState(4);
			_shapes.UpdateShapes(ShapeRenderer.ShapePattern.Mix2);
			Assert.Equal(first, Meshes());
		}

		[Fact]
		public void DestroyingItFreesItsRenderTexture()
		{
			var texture = _shapes.GetComponent<MeshRenderer>().sharedMaterial.mainTexture;
			Assert.True(texture is RenderTexture);
			Object.Destroy(_shapes.gameObject);
			Frames.Once();
			// Unity's == reports a destroyed object as null, which this relies on after the frame
			// just run.
			Assert.True(texture == null);
		}
	}
}
