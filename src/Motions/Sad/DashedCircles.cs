/*
 * Draws three outlined arcs that sweep open and then close: this shape plus two gray children.
 * AnimateInOut writes start and end angles into props through two back-to-back tweens. Update
 * redraws only while needsRedraw is set, pairing props[i] with shapes[i]; both arrays hold three
 * entries.
 */
using LyricSpeaker.Graphics;
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{

	internal class DashedCircles : Shape
	{
		/// <summary>
		/// scale multiplies size to give the radius, so with size 100 the arcs get radii 100, 120
		/// and 120.
		/// </summary>
		public struct Prop
		{
			public float scale;
			public float start;
			public float end;
		}

		public List<Shape> shapes;
		public float size = 100.0f;
		Prop[] props;


		public DashedCircles()
		{
			props = new Prop[] {
				new Prop() { scale = 1f, start = 0.0f, end = 0.0f },
				new Prop() { scale = 1.2f, start = 0.0f, end = 0.0f },
				new Prop() { scale = 1.2f, start = 0.0f, end = 0.0f },
			};
		}

		/// <summary>
		/// When built through Shape.Create, builder and material are assigned only after
		/// AddComponent returns, so only Start touches them.
		/// </summary>
		void Awake()
		{
			shapes = new List<Shape>();
			shapes.Add(this);
			shapes.Add(Shape.Create<Shape>(transform, Color.gray));
			shapes.Add(Shape.Create<Shape>(transform, Color.gray));
		}

		void Start()
		{
			for (int i = 0; i < shapes.Count; i++)
			{
				var shape = shapes[i];
				shape.color = color;
				shape.builder.LineDash = Param.LineDash;
				shape.builder.LineWidth = 1.0f;
			}
			// These rotations shift where each arc begins: shapes[0] by 90 degrees, shapes[1] by
			// 180, shapes[2] not at all.
			shapes[0].transform.localEulerAngles = new Vector3(0, 0, 90);
			shapes[1].transform.localEulerAngles = new Vector3(0, 0, 180);

			needsRedraw = true;
		}

		void OnDestroy()
		{
			props = null;
			shapes.Clear();
			shapes = null;
		}

		void Update()
		{
			if (!needsRedraw) return;

			for (int i = 0; i < shapes.Count; i++)
			{
				var shape = shapes[i];
				var prop = props[i];
				shape.DrawArc(size * prop.scale, prop.start, prop.end);
			}

			needsRedraw = false;
		}

		public void AnimateInOut(float duration)
		{
			// In the first half the ends grow from 0 to 270 (inner arc) and 90 (outer arcs). In
			// the second half the starts catch up, so each arc retracts from its start side.
			LeanTween.value(gameObject, 0, 1, duration * 0.5f)
				.setEase(LeanTweenType.easeOutSine)
				.setOnUpdate((float value) =>
				{
					props[0].start = props[1].start = props[2].start = 0.0f;
					props[0].end = value * 270f;
					props[1].end = props[2].end = value * 90f;
					needsRedraw = true;
				});

			LeanTween.value(gameObject, 0, 1, duration * 0.5f)
				.setDelay(duration * 0.5f)
				.setEase(LeanTweenType.easeInSine)
				.setOnUpdate((float value) =>
				{
					props[0].start = value * 270f;
					props[1].start = props[2].start = value * 90f;

					props[0].end = 270f;
					props[1].end = props[2].end = 90f;

					needsRedraw = true;
				});
		}

	}

} // namespace LyricSpeaker.Motions.Sad
