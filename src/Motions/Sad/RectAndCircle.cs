/*
 * Draws a filled square and a filled circle on opposite sides of this object, joined by a dashed
 * line. Each carries three randomly placed outline copies as children. Property setters flag
 * needsRedraw, and Update then repositions, redraws and rotates. AnimateInOut pulls the two apart
 * to 800 units, then chains AnimateOut, which collapses them, fades the alpha and drifts the
 * children outward.
 */
using LyricSpeaker.Graphics;
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{

	internal class RectAndCircle : Shape
	{
		private float _distance = 800.0f;
		private float _rotation = 0.0f;
		private float _rectRadius = 40.0f;
		private float _circleRadius = 60.0f;

		public Shape rect;
		public Shape circle;
		public List<Shape> rects;
		public List<Shape> circles;
		private Color _lastColor;


		public float Distance
		{
			get { return _distance; }
			set { _distance = value; needsRedraw = true; }
		}

		public float Rotation
		{
			get { return _rotation; }
			set { _rotation = value; needsRedraw = true; }
		}

		public float RectRadius
		{
			get { return _rectRadius; }
			set { _rectRadius = value; needsRedraw = true; }
		}

		public float CircleRadius
		{
			get { return _circleRadius; }
			set { _circleRadius = value; needsRedraw = true; }
		}

		void Awake()
		{
			// This local hides the color property: each child gets its own half-transparent black
			// material until Start copies this shape's color over.
			var color = new Color(0, 0, 0, 0.5f);
			rect = Shape.Create<Shape>(transform, color);
			circle = Shape.Create<Shape>(transform, color);
			rects = new List<Shape>();
			circles = new List<Shape>();
			for (int i = 0; i < 3; i++)
			{
				var c = Shape.Create<Shape>(rect.transform, color)
					.DrawSquare(100.0f, 1, false);
				c.transform.Rotate(0, 0, Random.Range(-90, 90));
				c.transform.localPosition = Random.insideUnitCircle * 80;
				rects.Add(c);

				var d = Shape.Create<Shape>(circle.transform, color).DrawCircle(100.0f, 1, false);
				d.transform.localPosition = Random.insideUnitCircle * 80;
				circles.Add(d);
			}
		}

		void Start()
		{
			// Only this object's builder is dashed, and it draws only the connecting line.
			builder.LineDash = new float[] { 4, 4 };

			UpdateColor();
			needsRedraw = true;
		}

		private void UpdateColor()
		{
			var c = color;
			rect.color = c;
			circle.color = c;
			foreach (var shape in rects) { shape.color = c; }
			foreach (var shape in circles) { shape.color = c; }
			_lastColor = c;
		}

		void OnDestroy()
		{
			rect = null;
			circle = null;
		}

		void Update()
		{
			if (!needsRedraw) return;

			// Distance 800 places the square at +400 and the circle at -400.
			rect.transform.localPosition = new Vector3(Distance * 0.5f, 0.0f, 0.0f);
			circle.transform.localPosition = new Vector3(-Distance * 0.5f, 0.0f, 0.0f);

			rect.DrawSquare(RectRadius, 0, true);
			circle.DrawCircle(CircleRadius, 0, true);

			DrawLine(rect.transform.localPosition, circle.transform.localPosition, 2.0f);
			// Rotate adds Rotation degrees on every redraw rather than setting an absolute angle.
			transform.Rotate(0, 0, Rotation);

			// The color is checked only when a redraw is pending. AnimateOut's fade also sets
			// radii each frame, which flags the redraw that copies the new alpha to the children.
			if (color != this._lastColor)
			{
				UpdateColor();
			}

			needsRedraw = false;
		}

		public void AnimateInOut(float duration)
		{
			// For duration 1: 0.8 s opening, then 0.1 s collapsing and 0.1 s fading.
			var tween = LeanTween.value(gameObject, 0, 1, duration * 0.8f)
					.setEase(Param.EaseBasic)
					.setOnUpdate((float value) =>
					{
						Distance = value * 800.0f;
					});
			tween.setOnComplete(() =>
			{
				AnimateOut(duration * 0.1f, duration * 0.1f);
			});
		}

		public void AnimateOut(float duration1, float duration2)
		{
			LeanTween.value(gameObject, 1, 0, duration1)
					.setEase(LeanTweenType.easeInExpo)
					.setOnUpdate((float value) =>
					{
						Distance = value * 800.0f;
					});

			float childSpeed = 10;
			LeanTween.value(gameObject, 1, 0, duration2)
				.setDelay(duration1)
					.setEase(Param.EaseBasic)
					.setOnUpdate((float value) =>
					{
						// This runs on every frame of the fade, so RectRadius shrinks by 20% per
						// frame and its end value depends on frame rate: 40 becomes about 4.3
						// after 10 frames.
						CircleRadius = 0;
						RectRadius *= 0.8f;
						var c = color;
						c.a = value;
						color = c;
						for (int i = 0; i < rects.Count; i++)
						{
							var tf = rects[i].transform;
							// Each child moves childSpeed * value units per frame along its offset
							// direction, slowing as value falls. Translate uses the child's own
							// axes by default.
							tf.Translate(tf.localPosition.normalized * (childSpeed * value));
							var tf2 = circles[i].transform;
							tf2.Translate(tf2.localPosition.normalized * (childSpeed * value));
						}
					});
		}

	} // class RectAndCircle

} // namespace LyricSpeaker.Motions.Sad
