/*
 * Splits a lyric line into up to three lines and gives each its own band. The first line is white
 * on a black band above, the middle line is black on the background, and the last line is white on
 * a black band below. The text is built once and cloned, and each copy hides every line but its
 * own by setting alpha to zero. Setup runs 0.4 s after OnLineStart. Update then drifts the outer
 * copies right and the middle copy left, and Cleanup swaps the bands across the screen before
 * destroying the object.
 */
using System;
using System.Linq;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Util;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Spark
{
	class BlackWhiteThreeLines : BaseMotion
	{
		private ShapeMesh _upperBlack;
		private LyricTextMesh _upperText, _middleText, _lowerText;
		private ShapeMesh _lowerBlack;

		public override void OnLineStart(LyricElement el)
		{
			LeanTween.delayedCall(gameObject, 0.4f, () => Setup(el));
		}
		private void Setup(LyricElement el)
		{
			// A larger H gives a smaller scale; H = 100 gives 2.5.
			float scale = 1000f / (300f + H);

			var text = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopLeft);
			SetParent(text.gameObject, null);
			int[][] lineInfo = Layout.BreakToLines(text, 3, 150f);
			int lineCount = lineInfo.Length;
			for (int i = 0; i < lineCount; i++)
			{
				// Line index 1 is the middle line and is drawn black; the other lines are white so
				// they show on the black bands.
				var color = (i == 1 ? Color.black : Color.white);
				for (int w = 0; w < lineInfo[i].Length; w++)
				{
					var word = text[lineInfo[i][w]];
					word.Color = color;
					foreach (var letter in word) letter.Color = color;
				}
			}

			Layout.Align(text, lineInfo, HorizontalAlign.Center);

			float xOffset = -text.VisibleWidth * 0.5f;
			float yOffset = 150 + H * 0.5f + T;
			foreach (var w in text)
			{
				Vector3 pos = w.transform.localPosition;
				pos.x += xOffset;
				pos.y += yOffset;
				w.transform.localPosition = pos;
			}
			text.transform.localScale = Vector3.one * scale;

			_upperBlack = NewShapeMesh("Upper");
			_upperBlack.Filled = true;
			_upperBlack.Color = Color.black;
			// The band is 300 units wider than the 1080·aspect screen width and centred on zero.
			// The upper band spans y 203 to 609 and the lower band spans -609 to -203.
			float blackWidth = 1080 * DefaultCamera.aspect + 300f;
			float blackWidthHalf = blackWidth * 0.5f;
			_upperBlack.Rectangle(-blackWidthHalf, 203, blackWidth, 406);

			_upperText = text.Clone(false);
			// Keeping the world position means the clone rides along as the band slides in.
			_upperText.transform.SetParent(_upperBlack.transform, true);

			var visibleGlyphBounds = default(Bounds);
			for (int i = 0; i < lineInfo[0].Length; i++)
			{
				var word = _upperText[lineInfo[0][i]];
				Bounds bounds = word.VisibleGlyphBounds;
				bounds.center += word.transform.localPosition;
				if (i == 0) visibleGlyphBounds = bounds;
				else visibleGlyphBounds.Encapsulate(bounds);
			}
			// Half the free width beside the scaled line. A 1920-wide screen and a 400-wide line
			// at scale 2.5 give 460, so the upper copy starts between -92 and 276.
			float wordXBound = (1080 * DefaultCamera.aspect - visibleGlyphBounds.size.x * scale) * 0.5f;
			_upperText.transform.localPosition = new Vector3(
				UnityEngine.Random.Range(-wordXBound * 0.2f, wordXBound * 0.6f), 0f);
			for (int i = 1; i < lineCount; i++)
				for (int w = 0; w < lineInfo[i].Length; w++)
					_upperText[lineInfo[i][w]].Alpha = 0f;
			_upperBlack.transform.localPosition = new Vector3(-blackWidth, 0f, 0f);
			LeanTween.moveLocalX(_upperBlack.gameObject, 0f, 0.2f);

			_lowerBlack = NewShapeMesh("Lower");
			_lowerBlack.Filled = true;
			_lowerBlack.Color = Color.black;
			_lowerBlack.Rectangle(-blackWidthHalf, -609, blackWidth, 406);

			_lowerText = text.Clone(false);
			_lowerText.transform.SetParent(_lowerBlack.transform, true);
			if (lineCount == 3)
			{
				for (int i = 0; i < lineInfo[2].Length; i++)
				{
					var word = _lowerText[lineInfo[2][i]];
					Bounds bounds = word.VisibleGlyphBounds;
					bounds.center += word.transform.localPosition;
					if (i == 0) visibleGlyphBounds = bounds;
					else visibleGlyphBounds.Encapsulate(bounds);
				}
			}
			wordXBound = (1080 * DefaultCamera.aspect - visibleGlyphBounds.size.x * scale) * 0.5f;
			_lowerText.transform.localPosition = new Vector3(
				UnityEngine.Random.Range(-wordXBound * 0.7f, 0f),
				0f
			);
			for (int i = 0; i < 2; i++)
				for (int w = 0; w < lineInfo[i].Length; w++)
					_lowerText[lineInfo[i][w]].Alpha = 0f;
			_lowerBlack.transform.localPosition = new Vector3(-blackWidth, 0f, 0f);
			LeanTween.moveLocalX(_lowerBlack.gameObject, 0f, 0.2f);

			Bounds rectBounds = default(Bounds);
			for (int i = 0; i < lineInfo[1].Length; i++)
			{
				var word = text[lineInfo[1][i]];
				Bounds bounds = word.VisibleGlyphBounds;
				bounds.center += word.transform.localPosition;
				if (i == 0) rectBounds = bounds;
				else rectBounds.Encapsulate(bounds);
			}

			wordXBound = (1080 * DefaultCamera.aspect - rectBounds.size.x * scale) * 0.5f;
			// The middle copy has no band as parent; it enters from the right screen edge at z 10
			// and slides to a random positive x.
			text.transform.localPosition = new Vector3(1080 * DefaultCamera.aspect, 0f, 10f);
			LeanTween.moveLocalX(text.gameObject, UnityEngine.Random.Range(wordXBound * 0.2f, wordXBound * 0.8f), 0.2f);
			// Assigned after both clones exist, so Update's null check covers all three.
			_middleText = text;
			for (int i = 0; i < lineCount; i++)
			{
				if (i == 1) continue;
				for (int w = 0; w < lineInfo[i].Length; w++)
					text[lineInfo[i][w]].Alpha = 0f;
			}
		}

		public override void Cleanup(Spark.MotionInfo nextMotionInfo)
		{
			float pre = nextMotionInfo?.Pre ?? 0;
			float delay = Mathf.Max(0, 0.55f - pre);

			LeanTween.delayedCall(gameObject, delay, () =>
			{
				// The middle text hides 0.07 s in while the bands cross, the upper one moving down
				// and the lower one up. The object is destroyed when the lower band finishes.
				LeanTween.delayedCall(_middleText.gameObject, 0.07f, () => _middleText.gameObject.SetActive(false));
				LeanTween.moveLocalY(_upperBlack.gameObject, -1620f, 0.15f);
				LeanTween.moveLocalY(_lowerBlack.gameObject, 1620f, 0.15f).setOnComplete(() => UnityEngine.Object.Destroy(gameObject));
			});
			base.Cleanup(nextMotionInfo);
		}

		private void Update()
		{
			// Setup runs 0.4 s late, so until then there is nothing to move.
			if (_middleText == null) return;

			var pos = _upperText.transform.localPosition;
			pos.x += 0.2f;
			_upperText.transform.localPosition = pos;

			pos = _middleText.transform.localPosition;
			pos.x -= 0.2f;
			_middleText.transform.localPosition = pos;

			pos = _lowerText.transform.localPosition;
			pos.x += 0.2f;
			_lowerText.transform.localPosition = pos;
		}
	}
}
