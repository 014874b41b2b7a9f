/*
 * Shows a lyric line as white words on black bars, one bar per packed group, with each bar
 * sweeping open to the left. The text and bars draw only inside a mask that covers the union of
 * the bars, and a jittered grid of circles sits over that area. OnLineStart and OnWordStart both
 * wait the same 0.4 s, so word events line up with the deferred Setup that fills _groupInfo and
 * _rects. Cleanup grows the circles and then destroys the object.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Util;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Spark
{
	class BlackBlockCircleMask : BaseMotion
	{
		private List<ShapeMesh> _rects;
		/// <summary>
		/// Each entry lists the word indices of one packed group, and _rects holds that group's bar
		/// at the same position.
		/// </summary>
		private int[][] _groupInfo;
		private List<GameObject> _circles;

		public override void OnLineStart(LyricElement el)
		{
			DefaultCamera.backgroundColor = Color.gray;
			LeanTween.delayedCall(gameObject, 0.4f, () => Setup(el));
		}

		private void Setup(LyricElement el)
		{
			// The packing height is 1.38 H and vMargin is half the extra; H = 100 gives a height
			// of 138 and a vMargin of 19.
			float height = H * 1.38f;
			float vMargin = (height - H) * 0.5f;

			LyricTextMesh text = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopRight, 0);
			SetParent(text.gameObject, null);

			// If packing returns null, every word goes into a single group.
			_groupInfo = Layout.PackIntoRect(text, 1, HorizontalAlign.Right, height) ?? new int[][] { text.Select((w, n) => n).ToArray() };

			// Fits 80% of the width and 800 units of height, capped at 2.7. With aspect 16/9 and
			// text 1000 wide by 200 high this gives min(1.14, 4, 2.7) = 1.14. The scale goes on
			// the whole motion, so the text's offsets stay unscaled.
			float scale = Mathf.Min(
				800 * DefaultCamera.aspect * 0.8f / text.VisibleWidth,
				800f / text.VisibleHeight,
				2.7f
			);
			transform.localScale = Vector3.one * scale;
			text.transform.localPosition = -text.VisibleGlyphBounds.center;
			text.Mask = MaterialLibrary.GetNextMaskId();

			_rects = new List<ShapeMesh>();
			Bounds visibleGlyphBounds = default(Bounds);

			for (int i = 0; i < _groupInfo.Length; i++)
			{
				Bounds bound = default(Bounds);
				for (int j = 0; j < _groupInfo[i].Length; j++)
				{
					var word = text[_groupInfo[i][j]];
					word.Color = Color.white;
					foreach (var letter in word) letter.Color = Color.white;
					Bounds bounds = word.VisibleGlyphBounds;

					Bounds rectBounds = new Bounds();
					{
						Vector3 min = bounds.min;
						// Horizontal extent comes from the word, but vertical extent comes from T
						// and H, so every bar has the same height.
						rectBounds.SetMinMax(new Vector3(min.x, -(T + H)), new Vector3(word.VisibleGlyphBounds.max.x, -T));
					}
					// Expand grows the size, so each side gains vMargin; with H = 100 a bar is 138
					// tall, matching the packing height.
					rectBounds.Expand(vMargin * 2f);
					rectBounds.center += word.transform.localPosition;

					if (j == 0) bound = rectBounds;
					else bound.Encapsulate(rectBounds);
				}

				if (i == 0) visibleGlyphBounds = bound;
				else visibleGlyphBounds.Encapsulate(bound);

				var rectMesh = NewShapeMesh("Rect");
				rectMesh.Mask = text.Mask;
				rectMesh.Color = Color.black;
				rectMesh.Filled = true;
				// Drawn leftward from its origin and placed at the group's bottom-right corner, so
				// the zero X scale collapses it onto its right edge.
				rectMesh.Rectangle(-bound.size.x, 0f, bound.size.x, bound.size.y);
				rectMesh.transform.localPosition =
					new Vector3(bound.max.x, bound.min.y) + text.transform.localPosition;
				rectMesh.transform.localScale = new Vector3(0f, 1f, 1f);
				_rects.Add(rectMesh);
			}

			// Uses the text's mask id, which the text and every bar also carry.
			var maskMesh = NewShapeMesh("Mask", MaterialLibrary.CreateMask(text.Mask));
			maskMesh.Color = Color.yellow;
			maskMesh.Filled = true;
			maskMesh.Rectangle(
				visibleGlyphBounds.min.x,
				visibleGlyphBounds.min.y,
				visibleGlyphBounds.size.x,
				visibleGlyphBounds.size.y
			);
			maskMesh.transform.localPosition = text.transform.localPosition;

			var circleMesh = NewShapeMesh("Circle", MaterialLibrary.CreateMask(-1));
			circleMesh.SharedMaterial.SetFloat("_ZWrite", 1f);
			circleMesh.Color = Color.white;
			circleMesh.Filled = true;
			circleMesh.Circle(0f, 0f, 40f);
			circleMesh.UpdateShape();

			visibleGlyphBounds.center += text.transform.localPosition;
			_circles = new List<GameObject>();
			// Steps of 50 that run 30 past the far edge: a 200-wide span gives columns at offsets
			// 0, 50, 100, 150 and 200.
			for (float y = visibleGlyphBounds.min.y; y < visibleGlyphBounds.max.y + 30f; y += 50f)
			{
				for (float x = visibleGlyphBounds.min.x; x < visibleGlyphBounds.max.x + 30f; x += 50f)
				{
					var obj = UnityEngine.Object.Instantiate(circleMesh.gameObject);
					SetParent(obj, null);
					obj.transform.localPosition = new Vector3(x + UnityEngine.Random.Range(-15f, 15f), y + UnityEngine.Random.Range(-15f, 15f), -5f);
					obj.transform.localScale = Vector3.zero;
					_circles.Add(obj);
				}
			}
			circleMesh.gameObject.SetActive(false);
		}

		public override void OnWordStart(LyricElement el)
		{
			LeanTween.delayedCall(gameObject, 0.4f, () =>
			{
				for (int i = 0; i < _groupInfo.Length; i++)
				{
					// Only a group's first word starts that group's bar.
					if (el.Index != _groupInfo[i][0]) continue;
					LeanTween.scaleX(_rects[i].gameObject, 1f, 0.2f).setEase(LeanTweenType.easeOutSine);
					break;
				}
			});
		}

		public override void Cleanup(Spark.MotionInfo nextMotionInfo)
		{
			float pre = nextMotionInfo?.Pre ?? 0;
			float delay = Mathf.Max(0, 0.15f - pre);

			LeanTween.delayedCall(gameObject, delay, () =>
			{
				foreach (var circle in _circles)
				{
					LeanTween.scale(circle, Vector3.one * 1.3f, 0.3f)
						.setEase(LeanTweenType.easeOutSine)
						.setDelay(UnityEngine.Random.value * 0.25f);
				}
				// 0.55 s covers the 0.3 s scale plus the largest 0.25 s random delay.
				LeanTween.delayedCall(gameObject, 0.55f, () => UnityEngine.Object.Destroy(gameObject));
			});
			// Without the next motion's Pre, so the base's teardown never cuts the circles short.
			base.Cleanup();
		}

		private void Update()
		{
			// Grows 0.03% per frame, so the speed depends on frame rate.
			var s = transform.localScale;
			s *= 1.0003f;
			transform.localScale = s;
		}
	}
}
