/*
 * A thin black bar, tilted along the screen diagonal, slides in, sweeps up and back, and drags a
 * large mask above it that decides where the lyric text shows. A copy of the bar then rises while
 * the original drops. OnLineStart builds everything at once and chains the tweens. Cleanup sends
 * the bar, and so the mask, upward and destroys the object.
 */
using System;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Util;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Spark
{
	class DiagonalMaskOpenClose : BaseMotion
	{
		private GameObject _maskGroup;
		GameObject _bottom, _upper;

		public override void OnLineStart(LyricElement el)
		{
			_maskGroup = NewGameObject("MaskGroup");

			var bottom = NewShapeMesh("Bottom");
			SetParent(bottom.gameObject, _maskGroup.transform);
			bottom.Color = Color.black;
			bottom.Filled = true;
			bottom.Rectangle(-1500f, -8f, 3000f, 16f);
			bottom.UpdateShape();
			_bottom = bottom.gameObject;

			// Copied before the mask is added as a child, so the copy carries no mask.
			_upper = UnityEngine.Object.Instantiate(bottom.gameObject);
			SetParent(_upper, _maskGroup.transform);
			_upper.SetActive(false);

			var mask = NewShapeMesh("Mask", MaterialLibrary.CreateMask(-1));
			SetParent(mask.gameObject, bottom.transform);
			mask.Filled = true;
			// A child of the bar starting at its top edge, so the visible area follows every move
			// of the bar.
			mask.Rectangle(-1500f, 8f, 3000f, 2000f);
			mask.gameObject.SetActive(false);

			bottom.transform.localPosition = new Vector3(-3000f, 0f, 0f);
			LeanTween.moveLocalX(bottom.gameObject, 0f, 0.3f).setEase(LeanTweenType.easeOutSine).setOnComplete(delegate
			{
				LeanTween.moveLocalY(bottom.gameObject, 500f, 0.15f).setEase(LeanTweenType.easeOutSine).setOnComplete(delegate
				{
					mask.gameObject.SetActive(true);
					LeanTween.moveLocalY(bottom.gameObject, 0f, 0.3f).setEase(LeanTweenType.easeInOutSine).setOnComplete(() =>
					{
						_upper.SetActive(true);
						LeanTween.moveLocalY(_upper, 550f, 0.3f).setEase(LeanTweenType.easeInOutSine);
						LeanTween.moveLocalY(bottom.gameObject, -500f, 0.3f).setEase(LeanTweenType.easeInOutSine);
					});
				});
			});

			// The angle of the screen diagonal, atan(1/aspect); for 16/9 that is about 29.4°.
			_maskGroup.transform.localEulerAngles =
				new Vector3(0f, 0f, Mathf.Atan(1f / DefaultCamera.aspect) * Mathf.Rad2Deg);

			var text = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopLeft);
			SetParent(text.gameObject, null);
			text.Mask = mask.Mask;
			float height = H * 1.1f;
			Layout.PackIntoRect(text, 3, HorizontalAlign.Left, height);
			// Fits 70% of the width and 648 units of height. Because the scale is on the text
			// itself, its centre offset is scaled too.
			float scale = Mathf.Min(
				1080 * DefaultCamera.aspect * 0.7f / text.VisibleWidth,
				648f / text.VisibleHeight
			);
			text.transform.localScale = Vector3.one * scale;
			text.transform.localPosition = -text.VisibleGlyphBounds.center * scale;
		}

		public override void Cleanup(Spark.MotionInfo nextMotionInfo)
		{
			float pre = nextMotionInfo?.Pre ?? 0;
			float delay = Mathf.Max(0, 0.4f - pre);

			LeanTween.delayedCall(gameObject, delay, () =>
			{
				LeanTween.moveLocalY(_bottom.gameObject, 700f, 0.3f).setEase(LeanTweenType.easeInSine).setOnComplete(() =>
				{
					UnityEngine.Object.Destroy(gameObject);
				});
				// The copy goes at 0.25 s, before the 0.3 s bar move ends and destroys everything.
				LeanTween.delayedCall(gameObject, 0.25f, () => UnityEngine.Object.Destroy(_upper));
			});
			base.Cleanup(nextMotionInfo);
		}

		private void Update()
		{
			// Grows 0.03% per frame.
			var s = transform.localScale;
			s *= 1.0003f;
			transform.localScale = s;
		}
	}
}
