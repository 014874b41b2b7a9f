using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{

	/// <summary>
	/// Three concentric squares: this shape plus two children, each drawn from the props entry
	/// with the same index. Nothing is drawn until size or the props are set.
	/// </summary>
	internal class ConcentricRectangles : Shape
	{
		public struct Prop
		{
			public bool fill;
			public float scale;
		}

		public Shape[] shapes;
		public Prop[] props;
		public float lineWidth = 1.0f;
		private float _size = 100.0f;


		public ConcentricRectangles()
		{
			props = new Prop[3];
			Defaults();
		}

		/// <summary>
		/// Half the side of the outer square; setting it redraws.
		/// </summary>
		public float size
		{
			get { return _size; }
			set { _size = value; needsRedraw = true; }
		}

		void Awake()
		{
			shapes = new Shape[] {
				this,
				Shape.Create<Shape>(transform, default(Color)),
				Shape.Create<Shape>(transform, default(Color)),
			};
		}

		void OnDestroy()
		{
			shapes = null;
		}

		void Update()
		{
			// The children follow this shape's colour, so a colour tween on it reaches them.
			for (int i = 1; i < shapes.Length; i++)
			{
				shapes[i].color = color;
			}

			if (!needsRedraw) return;

			for (int i = 0; i < shapes.Length; i++)
			{
				shapes[i].DrawSquare(size * props[i].scale, lineWidth, props[i].fill);
			}

			needsRedraw = false;
		}

		private void Defaults()
		{
			props[0] = new Prop() { fill = false, scale = 1.0f };
			props[1] = new Prop() { fill = false, scale = 0.75f };
			props[2] = new Prop() { fill = false, scale = 0.5f };
		}

		public void SetDefaultProp()
		{
			Defaults();
			needsRedraw = true;
		}

		/// <summary>
		/// Grows from nothing to the current size.
		/// </summary>
		public void AnimateIn(float duration)
		{
			var to = size;
			size = 0;
			LeanTween.value(gameObject, 0, to, duration)
				.setEase(Param.EaseBasic)
				.setOnUpdate((float value) => size = value);
		}

	} // class ConcentricRectangles

} // namespace LyricSpeaker.Motions.Sad
