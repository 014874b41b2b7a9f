using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Motions.TextSprint
{
	/// <summary>
	/// The surface under the TextSprint column, as Sprint's NoiseMesh: a hex grid of flat, randomly
	/// coloured triangles with noise depth and a travelling wave, flattened near every line's
	/// collider instead of near one.
	/// </summary>
	internal class TextNoiseMesh : MonoBehaviour
	{
		private Mesh _mesh;
		private List<Vector3> _vertices;
		private List<Vector3> _originalVertices;
		private List<Color> _colors;
		private Material _material;
		private AnimationCurve _waveCurve;

		private readonly float _falloff = 3f;
		private float _modifierStrength;
		private float _noiseStrength;

		public float _waveIntervalSecs = 2f;
		private float _waveRotation;
		private float _waveWidth = 5f;
		private float _waveMovingRange = 20f;
		private float _waveStrength = 1f;
		private float _waveAmplifier = 1f;
		private float _prevT = float.MinValue;

		/// <summary>
		/// The body over the line colliders; the wave is centred on the point of their box nearest
		/// to this surface.
		/// </summary>
		public Rigidbody RootModifier { get; set; }
		/// <summary>
		/// One collider per line; the depth flattens within the falloff of any of them.
		/// </summary>
		public List<BoxCollider> Modifier { get; set; }
		public Camera MirrorCamera { get; set; }
		public Texture MirrorTexture { get; set; }
		public bool Inverted { get; set; }
		public bool MeshEnabled { get; private set; }

		public Bounds Bounds
		{
			get { return _mesh.bounds; }
		}

		/// <summary>
		/// Builds the grid around TextSprint.WORLD_BOUNDS with a 6-unit margin. Lattice points are
		/// jittered once and shared by the cells around them, and each cell has 4 unindexed
		/// triangles around its centre, so every triangle keeps its own flat colour.
		/// </summary>
		private void Start()
		{
			_waveRotation = Random.value * Mathf.PI;
			_vertices = new List<Vector3>();
			_colors = new List<Color>();

			float step = 0.6f * Mathf.Tan(Mathf.PI / 6f);
			float height = step * 2f;
			int width = Mathf.CeilToInt((TextSprint.WORLD_BOUNDS.size.x + 6) / 1.2f);
			int count = Mathf.CeilToInt((TextSprint.WORLD_BOUNDS.size.y + 6) / height);
			float startX = -(width - 1) * 1.2f * 0.5f;
			float startY = -(count - 1) * height * 0.5f;

			// centres[i, j + 1] is the centre of cell (i, j); sides[i + 1, j + 1] is the point
			// right of it and step above, which is shared with the cell to the right.
			var centres = new Vector3[width, count + 1];
			var sides = new Vector3[width + 1, count + 1];
			for (int i = 0; i <= width; i++)
			{
				for (int j = 0; j <= count; j++)
				{
					if (i < width)
						centres[i, j] = NewVertex(startX + i * 1.2f, startY + (j - 1) * height);
					sides[i, j] = NewVertex(startX + (i - 1) * 1.2f + 0.6f, startY + (j - 1) * height + step);
				}
			}
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < count; j++)
				{
					Vector3 c = centres[i, j + 1], below = centres[i, j];
					Vector3 upperLeft = sides[i, j + 1], lowerLeft = sides[i, j], upperRight = sides[i + 1, j + 1], lowerRight = sides[i + 1, j];
					AddTriangle(upperLeft, c, lowerLeft);
					AddTriangle(lowerLeft, c, below);
					AddTriangle(below, c, lowerRight);
					AddTriangle(lowerRight, c, upperRight);
				}
			}

			var indices = new int[_vertices.Count];
			for (int i = 0; i < indices.Length; i++)
				indices[i] = i;

			// Rest shape. Update always rebuilds from it, so deformations never accumulate.
			_originalVertices = new List<Vector3>(_vertices);
			_mesh = new Mesh();
			_mesh.SetVertices(_vertices);
			_mesh.SetIndices(indices, MeshTopology.Triangles, 0);
			_mesh.SetColors(_colors);
			_mesh.MarkDynamic();
			_mesh.RecalculateBounds();
			_mesh.RecalculateNormals();
			gameObject.AddComponent<MeshFilter>().sharedMesh = _mesh;

			_material = new Material(Shader.Find("Lyric Speaker/Motions/Sprint/Reflection"));
			_material.SetFloat("_Inverted", System.Convert.ToSingle(this.Inverted));
			LeanTween.value(gameObject, 0f, 1f, 1f).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float v) => _material.SetFloat("_Alpha", v));
			gameObject.AddComponent<MeshRenderer>().sharedMaterial = _material;

			_waveCurve = new AnimationCurve();
			_waveCurve.AddKey(new Keyframe(0, 0, 0, 0));
			_waveCurve.AddKey(new Keyframe(0.2088f, 0.9981f, 0, 0));
			_waveCurve.AddKey(new Keyframe(0.4406f, 0.0710f, -2.5336f, -2.5336f));
			_waveCurve.AddKey(new Keyframe(1, 0, -0.0239f, -0.0239f));

			// Noise depth ramps in after the fade; until then z is flattened to 0.
			LeanTween.value(gameObject, 0f, 1f, 2f).setDelay(1f).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float v) => _noiseStrength = v);
		}

		private Vector3 NewVertex(float x, float y)
		{
			return new Vector3(x + Random.Range(-0.2f, 0.2f), y + Random.Range(-0.2f, 0.2f), -0.5f - Random.value);
		}

		private void AddTriangle(Vector3 a, Vector3 b, Vector3 c)
		{
			var color = new Color(Random.value, Random.value, Random.value, 1);
			_vertices.Add(a);
			_vertices.Add(b);
			_vertices.Add(c);
			_colors.Add(color);
			_colors.Add(color);
			_colors.Add(color);
		}

		public void EnableModifier()
		{
			MeshEnabled = true;
			TweenModifier(1f);
		}

		public void DisableModifier()
		{
			MeshEnabled = false;
			TweenModifier(0f);
		}

		/// <summary>
		/// Tweens from the current strength, so a toggle mid-transition does not jump. The modifier
		/// and wave strengths always sum to 1.
		/// </summary>
		private void TweenModifier(float to)
		{
			LeanTween.value(gameObject, _modifierStrength, to, 1f).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float v) =>
			{
				_modifierStrength = v;
				_waveStrength = 1f - v;
			});
		}

		private void Update()
		{
			var boxes = Modifier.ConvertAll(m => m.bounds);
			Vector3 centre = RootModifier.ClosestPointOnBounds(transform.position);
			float fsqr = _falloff * _falloff;
			// A drop in t marks a new interval, which picks new wave parameters.
			float t = ((Time.time % _waveIntervalSecs) / _waveIntervalSecs) - 0.5f;
			if (t < _prevT)
			{
				_waveAmplifier = Random.Range(0.5f, 1.5f);
				_waveRotation += Random.Range(-0.5f, 0.5f);
				_waveWidth = Random.Range(5f, 10f);
			}
			_prevT = t;

			float moving = t * _waveMovingRange;
			float sin = Mathf.Sin(_waveRotation);
			float cos = Mathf.Cos(_waveRotation);
			float ws = _waveStrength * _waveAmplifier * Mathf.Clamp01((1f - (Mathf.Abs(t) / 0.5f)) * 2f);

			for (int i = 0; i < _originalVertices.Count; i++)
			{
				Vector3 v = _originalVertices[i];
				if (_modifierStrength > 0)
				{
					float dist = float.MaxValue;
					foreach (var box in boxes)
						dist = Mathf.Min(dist, box.SqrDistance(v));
					if (dist <= fsqr)
						v.z *= 1f - ((1f - Mathf.Sqrt(dist) / _falloff) * _modifierStrength);
				}
				v.z *= _noiseStrength;

				Color c = _colors[i];
				c.g = 0;
				if (_waveStrength > 0)
				{
					float rx = (v.x - centre.x) * cos - (v.y - centre.y) * sin;
					float waveOffset = rx - moving;
					if (-_waveWidth < waveOffset && waveOffset < _waveWidth)
					{
						c.g = 1 - (Mathf.Abs(waveOffset) / _waveWidth);
						float w = _waveCurve.Evaluate(-waveOffset / _waveWidth * 0.5f + 0.5f) * ws;
						v.z *= 1 - w * 0.2f;
						v.z += w * 0.3f;
					}
				}
				_vertices[i] = v;
				_colors[i] = c;
			}

			_mesh.SetVertices(_vertices);
			_mesh.SetColors(_colors);
			_mesh.RecalculateNormals();
		}

		/// <summary>
		/// _TexRange is the world rectangle the mirror camera sees on the z = 0 plane, recomputed
		/// only after the camera moves.
		/// </summary>
		private void LateUpdate()
		{
			if (MirrorCamera.transform.hasChanged)
			{
				Vector3 camPos = MirrorCamera.transform.position;
				float halfH = Mathf.Tan(Mathf.Deg2Rad * MirrorCamera.fieldOfView / 2) * Mathf.Abs(camPos.z);
				float halfW = halfH * MirrorCamera.aspect;
				_material.SetVector("_TexRange", new Vector4(camPos.x - halfW, camPos.y - halfH, camPos.x + halfW, camPos.y + halfH));
				_material.SetTexture("_MirrorTex", this.MirrorTexture);
				MirrorCamera.transform.hasChanged = false;
			}
		}

		/// <summary>
		/// The runtime mesh and material do not go away with the GameObject.
		/// </summary>
		private void OnDestroy()
		{
			LeanTween.cancel(gameObject);
			Destroy(_material);
			_material = null;
			Destroy(_mesh);
			_mesh = null;
		}
	}
}
