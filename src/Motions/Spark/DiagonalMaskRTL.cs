/*
 * Shows two consecutive lyric lines split by a 50° slanted edge. A gradient parallelogram slides
 * in from the left, the first line appears in a masked area to its right, and the second line
 * appears in white on the left. Every word is set 1000 units right of its slot and OnWordStart
 * slides it back, so words enter as they are sung. The first Setup call records the first line's
 * index, which OnWordStart uses to choose the text, and the second call slides the first line out.
 * Cleanup pushes the shape off to the right and destroys the object.
 */
using System;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using System.Linq;
using LyricSpeaker.Util;

namespace LyricSpeaker.Motions.Spark
{
	class DiagonalMaskRTL : BaseMotion
	{
		private ShapeMesh _shape;
		private LyricTextMesh _rightText, _leftText;
		bool _isFirstLineStart = true;
		int _firstLineIndex;

		public override void OnLineStart(LyricElement el)
		{
			LeanTween.delayedCall(gameObject, 0.4f, () => Setup(el));
		}

		private void Setup(LyricElement el)
		{
			// 540 / tan 50° ≈ 453, so the shape's slanted side runs from x -453 at the top to 453
			// at the bottom of the 1080-high frame.
			float x0 = 540 / Mathf.Tan(50 * Mathf.Deg2Rad);
			float x1 = 1080 * DefaultCamera.aspect;
			float height = H * 1.1f;
			float t = Mathf.Tan(50 * Mathf.Deg2Rad);

			if (_isFirstLineStart)
			{
				_isFirstLineStart = false;
				_firstLineIndex = el.Index;

				var mat = new Material(Shader.Find("Lyric Speaker/Spark/LinearGrad"));

				_shape = NewShapeMesh("Black", mat);
				_shape.Filled = true;
				_shape.MoveTo(-x0, 540f);
				_shape.LineTo(x0, -540f);
				_shape.LineTo(x0 - x1, -540f);
				_shape.LineTo(-x0 - x1, 540f);
				_shape.Close();

				// The gradient starts at the shape's top-left corner and heads toward -140°.
				var angle = -140 * Mathf.Deg2Rad;
				var t1 = new Vector3(-x0, 540f);
				var t2 = t1 + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * 1000f;
				mat.SetMatrix("_GradMatrix", MaterialLibrary.CreateGradationMatrix(t1, t2));
				_shape.transform.localPosition = new Vector3(-x1, 0f, 0f);

				// Has the same slant as the shape's right side but extends one screen width
				// further right; the first line draws only inside it.
				var mask = NewShapeMesh("RightMask", MaterialLibrary.CreateMask(-1));
				mask.Filled = true;
				mask.MoveTo(-x0, 540f);
				mask.LineTo(-x0 + x1, 540f);
				mask.LineTo(x0 + x1, -540f);
				mask.LineTo(x0, -540f);
				mask.Close();

				_rightText = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopLeft);
				_rightText.Mask = mask.Mask;
				SetParent(_rightText.gameObject, null);
				int[][] lineInfo = Layout.PackIntoRect(_rightText, 1, HorizontalAlign.Left, height) ?? new int[][] { _rightText.Select((w, n) => n).ToArray() };

				// Bounds is a struct, so this holds the size before the per-line shifts below.
				Bounds bounds = _rightText.MeshBounds;
				for (int i = 0; i < lineInfo.Length; i++)
				{
					// Each line shifts a further height / tan 50° so lines follow the slant; H =
					// 100 gives about 92 per line. The extra 1000 is taken back word by word in
					// OnWordStart.
					float xOffset = (i + 0.5f) * height / t + 1000;
					for (int w = 0; w < lineInfo[i].Length; w++)
					{
						var word = _rightText[lineInfo[i][w]];
						Vector3 pos = word.transform.localPosition;
						pos.x += xOffset;
						word.transform.localPosition = pos;
					}
				}

				// Sizes the unshifted text to 30% of the screen width.
				float scale = 1080 * DefaultCamera.aspect * 0.3f / bounds.size.x;
				_rightText.transform.localScale = Vector3.one * scale;

				float xBound = -(bounds.size.y - height) * 0.5f * scale / t;
				_rightText.transform.localPosition = new Vector3(xBound + 70, -bounds.center.y * scale, -5f);
				// Drifts 70 units left over the time until the next element starts.
				LeanTween.moveLocalX(
					_rightText.gameObject,
					xBound,
					el.Next.Start - el.Start).setDelay(0.1f);
				LeanTween.moveLocalX(_shape.gameObject, 0f, 0.1f).setDelay(0.1f);
			}
			else
			{
				_leftText = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.TopLeft);
				SetParent(_leftText.gameObject, null);
				int[][] lineInfo = Layout.PackIntoRect(_leftText, 1, HorizontalAlign.Right, height) ?? new int[][] { _leftText.Select((w, n) => n).ToArray() };

				Bounds bounds = _leftText.MeshBounds;
				for (int i = 0; i < lineInfo.Length; i++)
				{
					float xOffset = (i + 0.5f) * height / t + 1000;
					for (int w = 0; w < lineInfo[i].Length; w++)
					{
						var word = _leftText[lineInfo[i][w]];
						word.Color = Color.white;
						Vector3 pos = word.transform.localPosition;
						pos.x += xOffset;
						word.transform.localPosition = pos;
						foreach (var letter in word) letter.Color = Color.white;
					}
				}

				float scale = 1080 * DefaultCamera.aspect * 0.3f / bounds.size.x;
				_leftText.transform.localScale = Vector3.one * scale;

				float xBound = -bounds.size.x * scale - (bounds.size.y + height) * 0.5f * scale / t - 50;
				_leftText.transform.localPosition = new Vector3(xBound + 70, -bounds.center.y * scale, -5f);
				LeanTween.moveLocalX(_leftText.gameObject, xBound, el.Duration + 1);

				var text = _rightText;
				_rightText = null;
				// The first line slides 1000 further left and is destroyed once the slide ends;
				// the field has already been cleared.
				LeanTween.moveLocalX(text.gameObject, text.transform.localPosition.x - 1000, 0.2f)
					.setDestroyOnComplete(true);
			}
		}

		public override void OnWordStart(LyricElement el)
		{
			LeanTween.delayedCall(gameObject, 0.4f, delegate
			{
				// Words of the first line belong to _rightText and all others to _leftText. The
				// 1000 slide undoes the offset Setup gave the word.
				var word = (el.Parent.Index == _firstLineIndex ? _rightText : _leftText)[el.Index];
				Vector3 pos = word.transform.localPosition;
				LeanTween.moveLocalX(word.gameObject, pos.x - 1000, 0.2f);
			});
		}

		public override void Cleanup(Spark.MotionInfo nextMotionInfo)
		{
			float pre = nextMotionInfo?.Pre ?? 0;
			float x1 = 1080 * DefaultCamera.aspect;
			// The shape leaves to twice the screen width after 0.5 s less the next motion's Pre,
			// and when it finishes the object is destroyed.
			LeanTween.moveLocalX(_shape.gameObject, x1 * 2, 0.2f).setDelay(0.5f - pre).setOnComplete(delegate
			{
				UnityEngine.Object.Destroy(gameObject);
			});
			base.Cleanup(nextMotionInfo);
		}
	}
}
