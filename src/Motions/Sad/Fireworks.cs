/*
 * Draws a thick ring with a line running outward from its edge along lineDir, on a child shape
 * that is dashed by default. Property setters flag needsRedraw. Pulse spawns three expanding rings
 * while fading every color and shrinking the line and ring width to zero; ThinOut shrinks only the
 * ring width. Both are LeanTween tweens on this game object, which OnDestroy cancels.
 */
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{

	internal class Fireworks : Shape
	{
		private Shape line;
		private float circleLineWidth;

		private float _radius = 60.0f;
		private float _lineLength = 1000.0f;
		public float _lineWidth = 1.0f;

		public bool _dashed = true;

		private Vector2 _lineDir = Vector2.down;


		public float Radius
		{
			get { return _radius; }
			set { _radius = value; needsRedraw = true; }
		}

		public float LineLength
		{
			get { return _lineLength; }
			set { _lineLength = value; needsRedraw = true; }
		}

		public float LineWidth
		{
			get { return _lineWidth; }
			set { _lineWidth = value; needsRedraw = true; }
		}

		public bool Dashed
		{
			get { return _dashed; }
			set { _dashed = value; needsRedraw = true; }
		}

		public Vector2 lineDir
		{
			get { return _lineDir; }
			set { _lineDir = value; needsRedraw = true; }
		}

		void Start()
		{
			circleLineWidth = Radius;
			line = Shape.Create<Shape>(transform, default(Color));
			line.color = color;
			line.builder.Filled = false;
			// Dashed is read only here, so setting it later only flags a redraw.
			if (Dashed)
			{
				line.builder.LineDash = Param.LineDash;
			}

			needsRedraw = true;
		}

		void OnDestroy()
		{
			LeanTween.cancel(gameObject);
			line = null;
		}

		void Update()
		{
			if (!needsRedraw) return;

			// The path radius is pulled in by half the width, so with a stroke centred on the path
			// the outer edge stays at Radius. With the starting width equal to Radius (60), the
			// stroke spans 0 to 60.
			DrawCircle(Radius - (circleLineWidth * 0.5f), circleLineWidth);

			line.color = color;
			// Runs from the ring edge to LineLength along lineDir; with the defaults, from 60 to
			// 1000 units downward.
			line.DrawLine(lineDir * Radius, lineDir * LineLength, LineWidth);

			needsRedraw = true;
		}

		public void Pulse(float finalRadius, float duration, Color fadeColor)
		{
			Shape[] shapes = new Shape[] {
				Shape.Create<Shape>(transform, default(Color)),
				Shape.Create<Shape>(transform, default(Color)),
				Shape.Create<Shape>(transform, default(Color))
			};
			var fromColor = color;

			var startLineLength = LineLength;
			var startCircleLineWidth = circleLineWidth;

			shapes[2].builder.LineDash = Param.LineDash;

			LeanTween.value(gameObject, 0, 1, duration)
				.setEase(Param.EaseBasic)
				.setOnUpdate((float value) =>
				{
					var newColor = Color.Lerp(fromColor, fadeColor, value);
					color = newColor;
					line.color = newColor;
					shapes[0].color = newColor;
					shapes[1].color = newColor;
					shapes[2].color = newColor;
					// With Radius 60 and finalRadius 200, the three rings grow to 260, 160 and
					// 100.
					shapes[0].DrawCircle(Mathf.Lerp(Radius, finalRadius + Radius, value), LineWidth);
					shapes[1].DrawCircle(Mathf.Lerp(Radius, (finalRadius * 0.5f) + Radius, value), LineWidth);
					shapes[2].DrawCircle(Mathf.Lerp(Radius, (finalRadius * 0.2f) + Radius, value), LineWidth);
					LineLength = Mathf.Lerp(startLineLength, 0, value);
					circleLineWidth = Mathf.Lerp(startCircleLineWidth, 0, value);

					needsRedraw = true;
				});
		}

		public void ThinOut(float duration, bool destroyOnFinish = false)
		{
			// Starts from Radius, not the current ring width. With destroyOnFinish, LeanTween
			// destroys the game object at the end.
			float startCircleLineWidth = Radius;

			var tween = LeanTween.value(gameObject, 0, 1, duration)
				.setEase(Param.EaseBasic)
				.setOnUpdate((float value) =>
				{
					circleLineWidth = Mathf.Lerp(startCircleLineWidth, 0, value);

					needsRedraw = true;
				});

			if (destroyOnFinish)
			{
				tween.setDestroyOnComplete(true);
			}
		}
	}

} // namespace LyricSpeaker.Motions.Sad
