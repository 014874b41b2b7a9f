/*
 * Builds one lyric line for the `Excite` motion. Its words are broken into randomly shifted rows,
 * each given a `WordMotion`, and a line strip plus one or two translucent triangles are stretched
 * between random points on the visible characters. `Update` rebuilds both meshes every frame from
 * the anchors' current transforms, so the strokes follow the drifting words. A tilted `Y-Motion`
 * child is tweened downward across the line's duration, and a child of it offers a camera
 * reference placed back along z. `Close` fades everything out and destroys the object; `OnDestroy`
 * frees the meshes and materials.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Rendering;
using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Excite
{
	/// <summary>
	/// A point given in a transform's local space. When `transform` is null, `position` is used
	/// directly as a coordinate in the owning `LineGroup`'s space.
	/// </summary>
	class Anchor
	{
		public Transform transform;
		public Vector3 position;

		public Vector3 Current
		{
			get
			{
				return transform.TransformPoint(position);
			}
		}

		/// <summary>
		/// Copies the transform reference and the position, so the clone follows the same character
		/// but can take its own position.
		/// </summary>
		public Anchor Clone()
		{
			return new Anchor()
			{
				transform = transform,
				position = position
			};
		}
	}

	class LineGroup : MonoBehaviour
	{
		/// <summary>
		/// Shared by every `LineGroup` and built lazily on the first `OnLineStart`.
		/// </summary>
		static AnimationCurve YMotionCurve;

		LyricTextMesh _text;
		Mesh _lineMesh;
		int[] _lineIndices;
		List<Anchor> _lineAnchors;
		Vector3 _firstVertex;
		Material _lineMaterial;
		Mesh _triangleMesh;
		int[] _triangleIndices;
		List<Anchor> _triangleAnchors;
		Material _triangleMaterial;
		Color[] _triangleColors;
		Transform _yMotion;
		/// <summary>
		/// Vertical speed, at most −200. `Init` uses it for the start height and `OnLineStart` for
		/// the travel past the text.
		/// </summary>
		float _vy;
		Transform _motionReference;

		public LyricElement Element { get { return _text.Element; } }
		public Transform MotionReference { get { return _motionReference; } }
		public float Width { get { return _text.Width; } }
		public float Height { get { return _text.Height; } }

		public void Init(SDFFontSubsetAtlas atlas, LyricElement element, float maxLineWidth)
		{
			_lineAnchors = new List<Anchor>();
			_text = LyricTextMesh.Create(element, atlas, 100, LyricTextMeshOrigin.Center);
			_text.gameObject.layer = gameObject.layer;
			_text.transform.SetParent(transform, false);
			// The requested row count is the text width divided by `maxLineWidth`, rounded up.
			// Each row gets a random horizontal shift of up to ±100 applied to all its words.
			foreach (var line in Layout.BreakToLines(_text, Mathf.CeilToInt(_text.Width / maxLineWidth), 150))
			{
				var offsetX = Random.Range(-100f, 100f);
				for (var i = 0; i < line.Length; i++)
				{
					var word = _text[line[i]];
					var wp = word.transform.localPosition;
					wp.x += offsetX;
					word.transform.localPosition = wp;
					word.gameObject.AddComponent<WordMotion>();
					for (var j = 0; j < word.ChildCount; j++)
					{
						var character = word.transform.GetChild(j);
						// Only characters whose text is not blank after trimming become anchors,
						// so spaces never pull the strokes.
						if (!string.IsNullOrEmpty(character.GetComponent<LyricTextMeshElement>().Element.Data.Trim()))
						{
							_lineAnchors.Add(new Anchor()
							{
								transform = character,
							});
						}
					}
				}
			}
			_text.UpdateBounds();
			// Bounds are refreshed after the random shifts, then the text is recentered
			// horizontally on its glyphs.
			_text.transform.localPosition = new Vector3(-_text.GlyphBounds.center.x, 0);
			// Create line
			if (_lineAnchors.Count > 1)
			{
				// A strip through one anchor has nothing to connect, so both meshes need at least
				// two anchors.
				BuildLineMesh();
				BuildTriangles();
			}
			// Y motion
			_yMotion = new GameObject("Y-Motion").transform;
			_yMotion.SetParent(transform, false);
			// Example: height 450 over 1 second gives −400, so the start height is 400. Over 4
			// seconds the value would be −100, so the −200 floor applies.
			_vy = Mathf.Min(-(_text.Height - 50) / element.Duration, -200);
			_yMotion.localPosition = new Vector3(0, -_vy);
			// Parallax motion
			var rx = Random.Range(15, 30);
			// Tilts are whole degrees from 15 to 29, each with a random sign.
			if (Random.value < 0.5f) rx = -rx;
			var ry = Random.Range(15, 30);
			if (Random.value < 0.5f) ry = -ry;
			_yMotion.localEulerAngles = new Vector3(rx, ry, 0);
			_motionReference = new GameObject("Motion").transform;
			_motionReference.SetParent(_yMotion, false);
			// The distance grows with the text width plus 200, so wider lines put the reference
			// further back.
			var distance = (_text.Width + 200) * 0.5f / Mathf.Tan(0.20751266f);
			_motionReference.localPosition = new Vector3(0, 0, -distance);
			_motionReference.localRotation = Quaternion.identity;
		}

		void BuildLineMesh()
		{
			// Mesh
			_lineMesh = new Mesh();
			_lineMesh.MarkDynamic();
			gameObject.AddComponent<MeshFilter>().sharedMesh = _lineMesh;
			// Renderer
			var renderer = gameObject.AddComponent<MeshRenderer>();
			renderer.shadowCastingMode = ShadowCastingMode.Off;
			renderer.receiveShadows = false;
			renderer.lightProbeUsage = LightProbeUsage.Off;
			renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
			_lineMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
			_lineMaterial.SetColor("_Color", Color.clear);
			_lineMaterial.SetInt("_ZWrite", 0);
			renderer.sharedMaterial = _lineMaterial;
			// Fades the strip from transparent to opaque black over 1.5 seconds.
			LeanTween.value(gameObject, 0, 1, 1.5f)
				.setEase(LeanTweenType.easeInOutSine)
				.setOnUpdate((float value) =>
				{
					_lineMaterial.SetColor("_Color", new Color(0, 0, 0, value));
				});
			// Anchor
			_firstVertex = new Vector3(Random.Range(-1500, 1500), 1500);
			for (var i = 0; i < _lineAnchors.Count; i++)
			{
				var bounds = _lineAnchors[i].transform.GetComponent<LyricTextMeshElement>().MeshBounds;
				_lineAnchors[i].position = new Vector3(
					Random.Range(bounds.min.x, bounds.max.x),
					Random.Range(bounds.min.y, bounds.max.y));
			}
			// Index
			_lineIndices = new int[_lineAnchors.Count + 1];
			// Sequential indices through the extra vertex and every anchor, one longer than the
			// anchor list.
			for (var i = 0; i < _lineIndices.Length; i++)
			{
				_lineIndices[i] = i;
			}
		}

		void BuildTriangles()
		{
			var obj = new GameObject("Triangles");
			obj.layer = gameObject.layer;
			obj.transform.SetParent(transform, false);
			// Mesh
			_triangleMesh = new Mesh();
			_triangleMesh.MarkDynamic();
			obj.AddComponent<MeshFilter>().sharedMesh = _triangleMesh;
			// Renderer
			var renderer = obj.AddComponent<MeshRenderer>();
			renderer.shadowCastingMode = ShadowCastingMode.Off;
			renderer.receiveShadows = false;
			renderer.lightProbeUsage = LightProbeUsage.Off;
			renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
			_triangleMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
			_triangleMaterial.SetColor("_Color", Color.clear);
			_triangleMaterial.SetInt("_ZWrite", 0);
			renderer.sharedMaterial = _triangleMaterial;
			// The triangles only reach 0.3 opacity. `Close` uses the same factor when fading them.
			LeanTween.value(obj, 0, 0.3f, 1.5f)
				.setEase(LeanTweenType.easeInOutSine)
				.setOnUpdate((float value) =>
				{
					_triangleMaterial.SetColor("_Color", new Color(0, 0, 0, value));
				});
			// Anchor
			var permutation = new List<int>(_lineAnchors.Count);
			for (var i = 0; i < _lineAnchors.Count; i++) permutation.Add(i);
			// Fisher-Yates
			for (var i = 0; i < _lineAnchors.Count; i++)
			{
				var r = Random.Range(i, permutation.Count);
				var t = permutation[r];
				permutation[r] = permutation[i];
				permutation[i] = t;
			}
			// Divide into triangles
			var triangles = Mathf.Max(1, Mathf.Min(2, _lineAnchors.Count / 20));
			_triangleAnchors = new List<Anchor>();
			_triangleIndices = new int[triangles * 3];
			_triangleColors = new Color[triangles * 3];
			int nextAnchor = 0, vertex = 0;
			for (var i = 0; i < triangles; i++)
			{
				// `GetAnchor` clones the anchor and picks a new random point inside its character,
				// so the corner differs from the strip's vertex there.
				_triangleAnchors.Add(GetAnchor(permutation[nextAnchor++]));
				_triangleIndices[vertex] = vertex;
				_triangleColors[vertex++] = new Color(0, 0, 0, Random.value);

				_triangleAnchors.Add(GetAnchor(permutation[nextAnchor++]));
				_triangleIndices[vertex] = vertex;
				_triangleColors[vertex++] = new Color(0, 0, 0, Random.value);

				// Place a center on the circle
				var angle = Random.value * Mathf.PI * 2;
				// Third corner on a circle of radius 1500 with no transform, so it stays fixed
				// while the other two follow their characters. Its vertex alpha is 0.
				_triangleAnchors.Add(new Anchor() { position = new Vector3(Mathf.Cos(angle) * 1500, Mathf.Sin(angle) * 1500) });
				_triangleIndices[vertex] = vertex;
				_triangleColors[vertex++] = new Color(0, 0, 0, 0);
			}
		}

		Anchor GetAnchor(int index)
		{
			var anchor = _lineAnchors[index].Clone();
			var bounds = anchor.transform.GetComponent<LyricTextMeshElement>().MeshBounds;
			anchor.position = new Vector3(
				Random.Range(bounds.min.x, bounds.max.x),
				Random.Range(bounds.min.y, bounds.max.y));
			return anchor;
		}

		void Update()
		{
			// Line
			if (_lineMesh != null)
			{
				_lineMesh.Clear();
				var pos = new List<Vector3>(_lineAnchors.Count + 1);
				pos.Add(_firstVertex);
				for (var i = 0; i < _lineAnchors.Count; i++)
				{
					// Converts each anchor's world position into this object's local space, so the
					// strip follows words moved by `WordMotion`.
					pos.Add(transform.InverseTransformPoint(_lineAnchors[i].Current));
				}
				_lineMesh.vertices = pos.ToArray();
				_lineMesh.SetIndices(_lineIndices, MeshTopology.LineStrip, 0);
			}
			// Triangle
			if (_triangleMesh != null)
			{
				_triangleMesh.Clear();
				var pos = new Vector3[_triangleAnchors.Count];
				for (var i = 0; i < _triangleAnchors.Count; i++)
				{
					var anchor = _triangleAnchors[i];
					// Fixed circle points are used as they are. Transform-bound points are
					// converted like the strip's.
					pos[i] = anchor.transform == null ? anchor.position : transform.InverseTransformPoint(anchor.Current);
				}
				_triangleMesh.vertices = pos;
				_triangleMesh.triangles = _triangleIndices;
				_triangleMesh.colors = _triangleColors;
			}
		}

		public void OnLineStart()
		{
			if (YMotionCurve == null)
			{
				YMotionCurve = new AnimationCurve();
				YMotionCurve.AddKey(new Keyframe(0, 0, 1.1125f, 1.1125f));
				YMotionCurve.AddKey(new Keyframe(0.8019f, 0.8921f, 1.081f, 1.081f));
				YMotionCurve.AddKey(new Keyframe(1f, 1f, 0, 0));
			}
			// After one second, lowers `Y-Motion` to −(height − 50) plus half of `_vy` over the
			// line's duration plus 2 seconds. With height 450 and `_vy` −400, it moves from 400 to
			// −600.
			LeanTween.moveLocalY(_yMotion.gameObject, -(_text.Height - 50) + _vy * 0.5f, _text.Element.Duration + 2)
					 .setDelay(1f)
					 .setEase(YMotionCurve);
		}

		public void OnWordStart(LyricElement word)
		{
			// Ignores words that belong to other lines.
			if (word.Parent == Element)
			{
				_text[word.Index].GetComponent<WordMotion>().Open(word.Parent.Duration);
			}
		}

		public void Close()
		{
			// After a 2-second hold, fades over 1 second and then destroys this object, which
			// triggers `OnDestroy`.
			LeanTween.value(gameObject, 1, 0, 1)
					 .setDelay(2)
					 .setEase(LeanTweenType.easeInOutSine)
					 .setOnUpdate((float value) =>
					 {
						 _text.Alpha = value;
						 if (_lineMaterial != null)
						 {
							 // Both materials are created together in `Init`, so one null check
							 // covers both.
							 _lineMaterial.SetColor("_Color", new Color(0, 0, 0, value));
							 _triangleMaterial.SetColor("_Color", new Color(0, 0, 0, value * 0.3f));
						 }
					 })
					 .setOnComplete(() =>
					 {
						 Object.Destroy(gameObject);
					 });
		}

		// Clear resources
		void OnDestroy()
		{
			// Stops tweens on this GameObject so their update callbacks no longer touch the
			// resources freed below.
			LeanTween.cancel(gameObject);
			// Text
			Object.Destroy(_text.gameObject);
			_text = null;
			// Line
			if (_lineMesh != null)
			{
				Object.Destroy(_lineMesh);
				_lineMesh = null;
				_lineIndices = null;
				_lineAnchors = null;
				Object.Destroy(_lineMaterial);
				_lineMaterial = null;
			}
			// Triangles
			if (_triangleMesh != null)
			{
				Object.Destroy(_triangleMesh);
				_triangleMesh = null;
				_triangleIndices = null;
				_triangleAnchors = null;
				Object.Destroy(_triangleMaterial);
				_triangleMaterial = null;
				_triangleColors = null;
			}
		}
	}
}
