/*
 * Draws ShapeCount flat shapes with a private camera into a 1024×1024 render texture, shown
 * through this object's MeshRenderer. The shapes sit on a layer that only that camera renders.
 * Update turns the object slowly with Perlin noise and, away from beats, sometimes re-tweens the
 * shapes. Beat records its time, moves the shapes and spins the object at bar heads. UpdateShapes
 * rebuilds the shapes from a pattern and returns with no effect until Start has built the
 * builders. OnDestroy frees the meshes, the materials and the texture.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Rendering;

namespace LyricSpeaker.Motions
{
	/// <summary>
	/// 四方八方に飛んで来るやつを描画する
	/// </summary>
	public class ShapeRenderer : MonoBehaviour
	{
		static readonly int ShapeCount = 8;
		/// <summary>
		/// A layer number past Compositor.MAX_LAYER_ID; the render camera's culling mask selects
		/// only this layer.
		/// </summary>
		static readonly int LAYER_ID = Compositor.MAX_LAYER_ID + 1;

		#region Serialized Objects
		[SerializeField]
		MeshRenderer _renderer; // 表示面の Renderer
		[SerializeField]
		float _lastBeat;
		#endregion Serialized Objects

		#region Private Attributes
		Camera _camera; // 現シーン描画のためのカメラ
		RenderTexture _renderTexture; // 描画領域
		List<GameObject> _shapes; // 図形のリスト
		List<ShapeMeshBuilder> _builders;
		#endregion Private Attributes

		#region MonoBehaviour methods
		void Start()
		{
			if (_renderer == null)
				_renderer = GetComponent<MeshRenderer>();

			// Render target の用意
			_renderTexture = new RenderTexture(1024, 1024, 0);
			_renderTexture.antiAliasing = 1;
			_renderTexture.wrapMode = TextureWrapMode.Repeat;

			var obj = new GameObject("RenderCamera");
			_camera = obj.AddComponent<Camera>();
			obj.transform.parent = transform;
			_camera.cullingMask = 1 << LAYER_ID;
			_camera.clearFlags = CameraClearFlags.SolidColor;
			// Shapes are drawn over a white background.
			_camera.backgroundColor = Color.white;
			_camera.targetTexture = _renderTexture;

			// 表示領域に Render target を表示
			_renderer.material.mainTexture = _renderTexture;

			// 図形の作成
			_shapes = new List<GameObject>();
			_builders = new List<ShapeMeshBuilder>();
			for (int i = 0; i < ShapeCount; i++)
			{
				var newShape = new ShapeMeshBuilder();
				_builders.Add(newShape);
				_shapes.Add(MakeShapeMesh(newShape));
			}

			UpdateShapes();
			MoveTween(0.18f);
		}

		void Update()
		{
			// The 0.1 factor makes the noise drift slowly. Each axis samples its own noise row,
			// centred near zero. After scaling by 0.3, this gives roughly ±0.15° per axis per
			// frame.
			var time = Time.time * 0.1f;
			var rot = new Vector3(
				Mathf.PerlinNoise(0.12f, time) - 0.5f,
				Mathf.PerlinNoise(0.47f, time) - 0.5f,
				Mathf.PerlinNoise(0.93f, time) - 0.5f
			);
			transform.Rotate(rot * 0.3f);

			// ビート中にいちいち動かない
			if (Time.unscaledTime - _lastBeat < 1.0f)
				return;

			// Idle moves fall on frames that are multiples of 60 or 43, such as 43, 60, 86, 120
			// and 129, so the spacing is uneven.
			if (Time.frameCount % 60 == 0 || Time.frameCount % 43 == 0 )
				MoveTween(0.09f);
		}

		GameObject MakeShapeMesh(ShapeMeshBuilder shape)
		{
			var obj = new GameObject("shape");
			obj.layer = LAYER_ID;
			var tr = obj.transform;
			tr.SetParent(_camera.transform, false);
			// Depth 100 in front of the render camera; MoveTween keeps z at 100.
			tr.localPosition = new Vector3(0, 0, 100);
			// Each shape gets its own material, and OnDestroy destroys them.
			var mat = new Material(Shader.Find("Lyric Speaker/Blend Invert"));
			var rend = obj.AddComponent<MeshRenderer>();
			rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			rend.receiveShadows = false;
			rend.sharedMaterial = mat;
			rend.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
			rend.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
			var mf = obj.AddComponent<MeshFilter>();
			mf.sharedMesh = shape.Mesh;
			return obj;
		}
		#endregion MonoBehaviour methods

		#region 図形の描画
		/// <summary>
		/// から拍を検知
		/// </summary>
		/// <param name="beat"></param>
		public void Beat(BeatInfo beat)
		{
			_lastBeat = Time.unscaledTime;
			MoveTween(0.18f);

			// バーの頭でグルッと回す
			if ((beat.Count % beat.CountsInBar) == 1)
			{
				// Adds up to ±180° on each axis to the current angles and turns there over 0.25 s.
				var rot = transform.localEulerAngles + new Vector3(
					Random.Range(-180f, 180f),
					Random.Range(-180f, 180f),
					Random.Range(-180f, 180f)
				);
				LeanTween.rotateLocal(gameObject, rot, 0.25f).setEase(LeanTweenType.easeInOutCirc);
			}
		}

		public enum ShapePattern
		{
			Triangles1,
			Mix1,
			Mix2
		}
			
		/// <summary>
		/// パターンランダムで図形を更新
		/// </summary>
		public void UpdateShapes()
		{
			var patterns = System.Enum.GetValues(typeof(ShapePattern)).Cast<ShapePattern>().ToArray();
			var pattern = patterns[Random.Range(0, patterns.Length)];
			UpdateShapes(pattern);
		}

		/// <summary>
		/// パターン指定して図形を更新
		/// </summary>
		/// <param name="pattern">パターン番号</param>
		public void UpdateShapes(ShapePattern pattern)
		{
			if (_builders == null)
				return;

			foreach (var shape in _builders)
			{
				shape.Clear();
				if (pattern == ShapePattern.Triangles1)
				{
					// Repeated entries act as weights: 3/5 of shapes are small outline triangles
					// and 2/5 are large filled ones. Each Mix pattern below gives 1/6, 2/6, 1/6
					// and 2/6.
					var fig = WeightedRandom(0,0,0,1,1);
					switch (fig)
					{
					case 0: DrawTriangle(shape, Random.Range(15f, 20f), false); break;
					case 1: DrawTriangle(shape, Random.Range(40f, 80f)); break;
					}
				}
				else if (pattern == ShapePattern.Mix1)
				{
					var fig = WeightedRandom(0,1,1,2,3,3);
					switch (fig)
					{
					case 0: DrawTriangle(shape, Random.Range(20f, 40f), false); break;
					case 1: DrawTriangle(shape, Random.Range(10f, 20f)); break;
					case 2: DrawCircle(shape, Random.Range(20f, 40f), false); break;
					case 3: DrawCircle(shape, Random.Range(10f, 20f)); break;
					}
				}
				else if (pattern == ShapePattern.Mix2)
				{
					var fig = WeightedRandom(0,1,1,2,3,3);
					switch (fig)
					{
					case 0: DrawTriangle(shape, Random.Range(15f, 30f), false); break;
					case 1: DrawTriangle(shape, Random.Range(40f, 80f)); break;
					case 2: DrawCircle(shape, Random.Range(15f, 30f), false); break;
					case 3: DrawCircle(shape, Random.Range(40f, 80f)); break;
					}
				}
	
				shape.Update();
			}
		}
				
		void DrawTriangle(ShapeMeshBuilder shape, float size, bool filled = true)
		{
			shape.Filled = filled;
			// Filled shapes get line width 0 and outlines get 1.25.
			shape.LineWidth = !filled ? 1.25f : 0;
			// The apex sits at √3/2·size and the base corners at ±size/2, so the triangle is
			// equilateral with side size and its base on y = 0.
			var h = Vector2.up * 0.866f * size;
			var l = Vector2.left * 0.5f * size;
			var r = Vector2.right * 0.5f * size;
			shape.Triangle(h.x, h.y, l.x, l.y, r.x, r.y);
		}

		void DrawCircle(ShapeMeshBuilder shape, float size, bool filled = true)
		{
			shape.Filled = filled;
			shape.LineWidth = !filled ? 1.25f : 0;
			shape.Circle(0, 0, size);
		}

		void MoveTween(float duration = 0.18f)
		{
			foreach (var obj in _shapes)
			{
				// A coin flip moves each shape along x only (±70) or along y only (±50). The
				// integer range −3..2 turns it to a multiple of 60° between −180° and 120°.
				var isX = Random.value > 0.5f;
				var x = isX ? Random.Range(-70f, 70f) : 0;
				var y = isX ? 0 : Random.Range(-50f, 50f);
				var to = new Vector3(x, y, 100f);
				LeanTween.moveLocal(obj, to, duration).setEase(LeanTweenType.easeOutCirc);
				LeanTween.rotateZ(obj, Random.Range(-3, 3) * 60, duration).setEase(LeanTweenType.easeOutCirc);
			}
		}
		#endregion 図形の描画

		void OnDestroy()
		{
			foreach (var obj in _shapes)
			{
				// Each shape's mesh and material are destroyed first, then the render texture is
				// released and destroyed.
				Destroy(obj.GetComponent<MeshFilter>().sharedMesh);
				Destroy(obj.GetComponent<MeshRenderer>().sharedMaterial);
			}
			_renderTexture.Release();
			Destroy(_renderTexture);
		}

		/// <summary>
		/// Returns one entry chosen uniformly, so repeating a value raises its chance.
		/// </summary>
		static int WeightedRandom(params int[] indexes)
		{
			return indexes[Random.Range(0, indexes.Length)];
		}
	}
}
