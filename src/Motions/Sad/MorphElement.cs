/*
 * Stacks four circle-to-square morph figures and redraws all of them every frame from morph: this
 * shape filled, three children outlined, one of them dashed. Each layer scales morph differently,
 * so they reach the square at different times. Because Vector2.Lerp clamps the rate, morph 0.87
 * already makes the 1.15 layer fully square.
 */
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{

	internal class MorphElement : Shape
	{
		private float _morph;

		[Range(0.0f, 1.0f)]
		public float morph;

		public Shape[] shapes;

		public float size = 100.0f;
		public float lineWidth = 1.0f;


		void Awake()
		{
			shapes = new Shape[] {
				this,
				Shape.Create<Shape>(transform, default(Color)),
				Shape.Create<Shape>(transform, default(Color)),
				Shape.Create<Shape>(transform, default(Color)),
			};
		}

		void Start()
		{
			shapes[0].builder.Filled = true;
			shapes[2].builder.LineDash = Param.LineDash;
			for (int i = 1; i < shapes.Length; i++)
			{
				shapes[i].transform.Rotate(0, 0, Random.Range(0.0f, 90.0f));
				shapes[i].color = color;
				shapes[i].builder.Filled = false;
			}
			_morph = -1.0f;
		}

		void OnDestroy()
		{
			shapes = null;
		}

		void Update()
		{
			shapes[0].DrawMorphCircle2Square(size * 0.8f, morph * 1.1f, lineWidth, true);
			shapes[1].DrawMorphCircle2Square(size * 0.9f, morph, lineWidth);
			shapes[2].DrawMorphCircle2Square(size * 0.87f, morph * 1.08f, lineWidth);
			shapes[3].DrawMorphCircle2Square(size * 1.0f, morph * 1.15f, lineWidth);

			_morph = morph;
		}

		/// <summary>
		/// Grows size from 0 to the given size over 30% of duration, then drifts the three children
		/// to random offsets within 0.3 * size. With size 100 and duration 1, that is 0.3 s of
		/// growth and up to 30 units of drift.
		/// </summary>
		public void AnimateIn(float duration, float size)
		{
			this.size = 0;
			LeanTween.value(gameObject, 0, size, duration * 0.3f)
				.setEase(Param.EaseBasic)
				.setOnUpdate((float value) =>
				{
					this.size = value;
				});

			var moveness = new Vector3[] {
				UnityEngine.Random.insideUnitCircle * 0.3f * size,
				UnityEngine.Random.insideUnitCircle * 0.3f * size,
				UnityEngine.Random.insideUnitCircle * 0.3f * size,
			};
			LeanTween.value(gameObject, 0, 1, duration * 0.7f)
				.setDelay(duration * 0.3f)
				.setEase(Param.EaseBasic)
				.setOnUpdate((float value) =>
				{
					shapes[1].transform.localPosition = moveness[0] * value;
					shapes[2].transform.localPosition = moveness[1] * value;
					shapes[3].transform.localPosition = moveness[2] * value;
				});
		}

	} // class MorphElement

} // namespace LyricSpeaker.Motions.Sad
