/*
 * Splits a lyric line into one text mesh per space-separated word, laid left to right, and
 * animates the words in and out. On Show, each word receives a WordAnimator after a random delay.
 * That animator starts the word offset, drifting on Perlin noise and fading in, then eases it onto
 * its target while shrinking and darkening, and finally removes itself. Hide cancels pending work,
 * strips the animators, fades the words out and deactivates the line after 0.5 s. The static
 * timing and scale values set by TextTriangle control the pace.
 */
using System;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Motions.TextTriangle
{
	class WordAnimator : MonoBehaviour
	{
		/// <summary>
		/// White at zero alpha, the starting colour for the fade-in.
		/// </summary>
		public static readonly Color Clear = new Color(1, 1, 1, 0);
		public static readonly Color Black = new Color(0,0,0,1);

		SDFTextMesh _word;
		/// <summary>
		/// Four random seeds, one pair per Perlin sample.
		/// </summary>
		float[] _offset;
		/// <summary>
		/// Settle progress: 0 means full drift, 1 means resting on TargetPosition.
		/// </summary>
		float _alpha;

		public Vector3 TargetPosition { get; set; }
		public Boolean StartImmediate { get; set; }

		void Awake()
		{
			_word = GetComponent<SDFTextMesh>();
			_word.Color = Clear;
			_offset = new float[] {Random.value * 1000f, Random.value * 1000f, Random.value * 1000f, Random.value * 1000f};
		}

		void Start()
		{
			{
				Vector3 pos = TargetPosition;
				pos.x += Random.Range(300f, 1000f);
				pos.y += 120f;
				pos.z += -Random.Range(0f, 30f);
				transform.localPosition = pos;
				// Starts at 3 / BASE_SCALE and is tweened down to 1 once settling begins.
				transform.localScale = Vector3.one * 3f / TextTriangle.BASE_SCALE;
			}

			float value = Random.Range(0.85f, 0.99f);
			var white = new Color(value, value, value, 1);

			LeanTween
				.value(gameObject, Clear, white, 1f)
				.setEase(LeanTweenType.easeInSine)
				.setOnUpdate(color =>
				{
					_word.Color = color;
				});

			LeanTween
				.delayedCall(gameObject, StartImmediate ? Random.value : TextTriangle._lineDuration * 2f, () =>
				{
					LeanTween
						.value(gameObject, 0f, 1f, TextTriangle._lineDuration)
						.setEase(LeanTweenType.easeInOutSine)
						.setOnUpdate(v => _alpha = v);

					LeanTween
						.scale(gameObject, Vector3.one, TextTriangle._lineDuration)
						.setEase(LeanTweenType.easeInOutSine);

					LeanTween
						.value(gameObject, white, Black, TextTriangle._lineDuration * 5f)
						.setEase(LeanTweenType.easeInOutSine)
						.setOnUpdate(color =>
						{
							_word.Color = color;
						})
						.setOnComplete(() =>
						{
							// Removes only this component; its OnDestroy snaps the word to its
							// target.
							Destroy(this);
						});
				});
		}

		void Update()
		{
			// The drift fades with _alpha: x shifts up to ±500 and y between -100 and -250.
			float neg = 1 - _alpha;

			Vector3 pos = TargetPosition;
			pos.x += (Mathf.PerlinNoise(_offset[0], _offset[1]) - 0.5f) * 1000 * neg;
			pos.y += (-100 - Mathf.PerlinNoise(_offset[2], _offset[3] - 0.3f) * 150) * neg;
			transform.localPosition = pos;

			_offset[0] += 0.0015f;
			_offset[2] += 0.001f;
		}

		void OnDestroy()
		{
			transform.localScale = Vector3.one;
			transform.localPosition = TargetPosition;
			// Also cancels any tweens still running on the word's object.
			LeanTween.cancel(gameObject);

			_word = null;
		}
	}

	class LineAnimator : MonoBehaviour
	{
		List<SDFTextMesh> _meshes;
		List<Vector3> _initialPositions;

		float _width;

		public float Width => _width;

		public void Init(string text, SDFFontSubsetAtlas atlas)
		{
			name = text;

			_meshes           = new List<SDFTextMesh>();
			_initialPositions = new List<Vector3>();

			float spacingWidth = atlas.Fonts[0].GetWhitespaceWidth();
			float currentX     = 0;

			var words = text.Split(' ');
			foreach (var word in words)
			{
				var mesh = SDFTextMesh.Build(atlas);
				mesh.name = word;
				mesh.gameObject.layer = gameObject.layer;
				mesh.transform.SetParent(transform, false);
				mesh.Size = 100f;
				mesh.HorizontalAlign = HorizontalAlign.Left;
				mesh.VerticalAlign = VerticalAlign.Baseline;
				mesh.Tracking = -10f;
				mesh.Text = word;
				mesh.Color = new Color(1,1,1,0);
				mesh.BuildMesh();

				_meshes.Add(mesh);
				_initialPositions.Add(new Vector3(currentX, 0, 0));
				// The cursor advances past the word's right edge plus one space, scaled by 100 to
				// match the mesh size.
				currentX += mesh.Bounds.max.x + spacingWidth * 100;
			}

			_width = currentX;
			gameObject.SetActive(false);
		}

		public void Show(float lineDuration, bool startImmediate, bool withoutTween = false)
		{
			// Passing false skips completion callbacks, so a pending hide cannot deactivate a line
			// being shown again.
			LeanTween.cancel(gameObject, false);

			gameObject.SetActive(true);

			for (int i = 0; i < _meshes.Count; i++)
			{
				var word = _meshes[i];
				var position = _initialPositions[i];

				if (withoutTween)
				{
					word.transform.localPosition = position;
					word.Color = WordAnimator.Black;
				}
				else
				{
					// Destroy is deferred, and the new animator is added only after the delay.
					Destroy(word.GetComponent<WordAnimator>());

					float delay = Random.Range(0f, startImmediate ? 0.5f : lineDuration);
					LeanTween.delayedCall(gameObject, delay, () =>
					{
						var animator = word.gameObject.AddComponent<WordAnimator>();
						animator.TargetPosition = position;
						animator.StartImmediate = startImmediate;
					});
				}
			}
		}

		public void Hide(bool withoutTween = false)
		{
			LeanTween.cancel(gameObject, false);

			for (int i = 0; i < _meshes.Count; i++)
			{
				var word = _meshes[i];
				LeanTween.cancel(word.gameObject);

				var wordAnimator = word.gameObject.GetComponent<WordAnimator>();
				// DestroyImmediate runs the animator's OnDestroy now, snapping the word to its
				// target before the fade starts.
				DestroyImmediate(wordAnimator);

				if (withoutTween)
				{
					word.Color = Color.clear;
				}
				else
				{
					LeanTween
						.value(word.gameObject, Color.black, Color.clear, 0.5f)
						.setEase(LeanTweenType.easeInOutSine)
						.setOnUpdate(color =>
						{
							word.Color = color;
						});
				}
			}

			// Deactivates the line once the 0.5 s fade is done.
			LeanTween.delayedCall(gameObject, 0.5f, () =>
			{
				gameObject.SetActive(false);
			});
		}

		void OnDestroy()
		{
			for (int i = 0; i < _meshes.Count; i++)
			{
				Destroy(_meshes[i].gameObject);
			}

			_meshes.Clear();
			_meshes = null;

			_initialPositions.Clear();
			_initialPositions = null;
		}
	}
}
