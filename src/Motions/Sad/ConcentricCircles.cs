using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{

	/// <summary>
	/// Three concentric circles: this shape plus two children, each drawn from the props entry
	/// with the same index as a disc (fill) or as an arc from 0 to angle degrees.
	/// </summary>
	internal class ConcentricCircles : Shape
	{
		public struct Prop
		{
			public bool fill;
			public float angle;
			public float scale;
		}

		public Shape[] shapes;
		public Prop[] props;
		public float lineWidth = 1.0f;
		private float _size = 100.0f;
		private float _sweep = 1.0f;


		public ConcentricCircles()
		{
			props = new Prop[] {
				new Prop() { fill = false, angle = 360, scale = 1.0f },
				new Prop() { fill = false, angle = 270, scale = 0.8f },
				new Prop() { fill = false, angle = 90, scale = 0.6f },
			};
		}

		/// <summary>
		/// Radius of the outer circle; setting it redraws.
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
				var prop = props[i];
				if (prop.fill)
				{
					shapes[i].DrawCircle(size * prop.scale * _sweep, lineWidth, true);
				}
				else
				{
					shapes[i].DrawArc(size * prop.scale, 0, prop.angle * _sweep, true, lineWidth);
				}
			}

			needsRedraw = false;
		}

		/// <summary>
		/// The arcs sweep open from angle 0 while the colour comes out of from (the background
		/// colour) into this shape's own.
		/// </summary>
		public void AnimateIn(float duration, Color from)
		{
			var to = color;
			_sweep = 0;
			color = from;
			LeanTween.value(gameObject, 0, 1, duration)
				.setEase(Param.EaseBasic)
				.setOnUpdate((float value) =>
				{
					color = Color.Lerp(from, to, value);
					_sweep = value;
					needsRedraw = true;
				});
		}

	} // class ConcentricCircles

} // namespace LyricSpeaker.Motions.Sad
