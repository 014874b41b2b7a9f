/*
 * Lays each lyric line out as a tile to the right of the previous one, with random scale,
 * 90-degree flip and depth, and glides a camera base to frame each new tile. Placements share
 * _maxX (the next left edge) and _prevBounds (the last tile's rectangle). OnLineStart and AddEmpty
 * update both the same way; AddEmpty uses a random blank size in place of text. OnWordStart
 * reveals words of the newest tile, so it needs an earlier OnLineStart. Layer and DefaultCamera
 * must be set before Start runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Tough
{
	class TilingMotion : BaseMotion
	{
		GameObject  _particle;
		GameObject  _cameraBase;
		/// <summary>
		/// Tiles in creation order. The last one receives word events, and OnLineStart keeps at
		/// most ten.
		/// </summary>
		List<LyricTextMesh> _tiles;
		/// <summary>
		/// X of the next tile's left edge; each placement advances it by that tile's width.
		/// </summary>
		float _maxX;
		/// <summary>
		/// Rectangle of the last tile in local space. It starts as a zero box at the origin, so the
		/// first tile is placed around y 0.
		/// </summary>
		Bounds _prevBounds;

#pragma warning disable 0169, 0414

		void Awake()
		{
			_tiles = new List<LyricTextMesh>();
			_prevBounds = new Bounds();
		}

		void Start()
		{
			var prefab = Resources.Load<GameObject>("Motions/Particles/Floating Dots");
			_particle = Object.Instantiate(prefab);
			_particle.layer = Layer;
			// The particle instance rides on the camera, 3500 units ahead, so it stays in view
			// while the camera travels.
			_particle.transform.SetParent(DefaultCamera.transform, false);
			_particle.transform.localPosition = new Vector3(0, 0, 3500);

			// Camera setup
			_cameraBase = NewGameObject("CameraBase");
			// WobbleCam overwrites the camera's local position every frame. The tweens therefore
			// move this parent base, and the wobble adds on top of it.
			DefaultCamera.transform.SetParent(_cameraBase.transform, false);
			DefaultCamera.transform.localPosition = Vector3.zero;
			DefaultCamera.gameObject.AddComponent<WobbleCam>();
		}
#pragma warning restore 0169, 0414

		public override void OnLineStart(LyricElement el)
		{
			// When true, the tile is rotated 90 degrees and the camera rolls to match.
			bool flip = Random.value < 0.5f;
			var textMesh = LyricTextMesh.Create(el, Font, 100);
			textMesh.gameObject.layer = Layer;
			textMesh.transform.SetParent(transform, false);

			// Glyphs start hidden; OnWordStart fades each one in.
			foreach (var glyph in textMesh)
			{
				glyph.Alpha = 0.0f;
			}

			{
				// Resizing
				var packed = Layout.PackIntoRect(textMesh, 2f, HorizontalAlign.Left, float.NaN);
				if (packed != null)
				{
					var linesBounds = packed
						.Select((indices, n) =>
						        {
									// Line bounds are built in the mesh's space by shifting each
									// glyph's bounds by its local position.
									var lineBounds = textMesh[indices[0]].VisibleGlyphBounds;
									lineBounds.center += textMesh[indices[0]].transform.localPosition;
									for (var i = 1; i < indices.Length; ++i)
									{
										var bounds2 = textMesh[indices[i]].VisibleGlyphBounds;
										bounds2.center += textMesh[indices[i]].transform.localPosition;
										lineBounds.Encapsulate(bounds2);
									}

									return lineBounds;
								})
						.ToArray();

					var maxWidth = linesBounds.Max(b => b.size.x);
					var yPos = 0f;

					for (var n = 0; n < packed.Length; ++n)
					{
						var k = maxWidth/linesBounds[n].size.x;
						for (var i = 0; i < packed[n].Length; ++i)
						{
							var glyph = textMesh[packed[n][i]];
							glyph.transform.localScale = Vector3.one*k;
							var p = glyph.transform.localPosition;
							p.x = p.x*k;
							p.y = yPos;
							glyph.transform.localPosition = p;
						}

						yPos -= linesBounds[n].size.y*k;
					}

					// Bounds are refreshed after the glyphs moved and before VisibleWidth and
					// VisibleHeight are read below.
					textMesh.UpdateBounds();
				}
			}

			var scale = Random.Range(0.5f, 1.5f);
			textMesh.transform.localScale = Vector3.one*scale;
			var textWidth  = textMesh.VisibleWidth*scale;
			var textHeight = textMesh.VisibleHeight*scale;

			// The new y is later blended between prevMinY and prevMaxY. An upright tile hangs down
			// from its position and a flipped one extends up, so each range is widened by
			// textHeight on the matching side.
			var prevMaxY = _prevBounds.max.y + textHeight;
			var prevMinY = _prevBounds.min.y;

			if (flip)
			{
				textMesh.transform.localEulerAngles = new Vector3(0, 0, 90);
				textWidth   = textMesh.VisibleHeight*scale;
				textHeight  = textMesh.VisibleWidth*scale;

				prevMaxY = _prevBounds.max.y;
				prevMinY = _prevBounds.min.y - textHeight;
			}

			var prevCenterZ = _prevBounds.center.z;

			var zOffset = Random.Range(-400f, 400f);

			// The horizontal half-FOV comes from tan(hx) = tan(hy) × aspect. With fov 40 and
			// aspect 16/9: tan 20° ≈ 0.364, times 1.778 ≈ 0.647, giving hx ≈ 32.9°.
			var halfFov = DefaultCamera.fieldOfView * 0.5f * Mathf.Deg2Rad;
			var tanY    = Mathf.Tan(halfFov);
			var halfFovX = Mathf.Atan(tanY * DefaultCamera.aspect);

			// This is the distance at which the tile exactly fills the tighter axis, times 1.6 to
			// 2.5, so the tile spans about 62% down to 40% of the view.
			var zDist = Mathf.Max(
				(textMesh.VisibleGlyphBounds.size.x * scale * 0.5f) / Mathf.Tan(halfFovX),
				(textMesh.VisibleGlyphBounds.size.y * scale * 0.5f) / tanY) * Random.Range(1.6f, 2.5f);

			var fovWidthX  = zDist * Mathf.Tan(halfFovX) * 2;
			var fovHeightX = zDist * tanY * 2;

			// The framing is shifted by at most a fifth of the free margin.
			var xOffset = (fovWidthX  - textMesh.VisibleWidth  * scale) * Random.Range(-0.2f, 0.2f);
			var yOffset = (fovHeightX - textMesh.VisibleHeight * scale) * Random.Range(-0.2f, 0.2f);
			// The camera rolls 90 degrees for flipped tiles, so screen-axis offsets become the
			// other world axis.
			if (flip)
			{
				var tmp = xOffset;
				xOffset = yOffset;
				yOffset = tmp;
			}

			// The factor reduces to zOffset / zDist. With zDist 2000, zOffset 400, textWidth 1000
			// and xOffset 50, _maxX drops by 0.2 × 550 = 110, so deeper tiles start further left
			// and nearer ones further right.
			_maxX -= ((zDist + zOffset)/zDist-1)*(textWidth*0.5f + xOffset);
			// yDelta is 0.1–0.3 or 0.7–0.9, never central. With prevMin −300, prevMax 600 and
			// yDelta 0.8, y = −240 + 120 = −120.
			var yDelta = Random.Range(0.2f, 0.4f)*(Random.value < 0.5f ? 1 : -1) + 0.5f;
			textMesh.transform.localPosition = new Vector3(_maxX, prevMinY*yDelta + prevMaxY*(1f - yDelta), prevCenterZ+zOffset);

			_maxX += textWidth;

			// The box spans from the tile's position to its opposite corner, upward for flipped
			// tiles. Its center z is the tile's z, which the next placement builds on.
			var bounds = new Bounds();
			bounds.center = textMesh.transform.localPosition;
			bounds.Encapsulate(textMesh.transform.localPosition + new Vector3(textWidth, flip ? textHeight : -textHeight));

			_prevBounds = bounds;

			var newPos = _cameraBase.transform.localPosition;
			newPos.x = bounds.center.x + xOffset;
			newPos.y = bounds.center.y + yOffset;
			// The camera sits zDist in front of the tile, on the lower-z side.
			newPos.z = textMesh.transform.localPosition.z - zDist;

			// Duration is 0.7–1.0 s and delay 0.1–0.4 s; easeInOutQuint is used about 70% of the
			// time.
			var t = Random.Range(0.7f, 1.0f);
			var delay = Random.Range(0.1f, 0.4f);
			var ease  = Random.value < 0.7f ? LeanTweenType.easeInOutQuint : LeanTweenType.easeOutCubic;

			LeanTween.moveLocal(_cameraBase.gameObject, newPos, t).setDelay(delay).setEase(ease);
			LeanTween.rotateZ(_cameraBase.gameObject, (flip ? 90 : 0) + Random.Range(-15f, 15f), t).setDelay(delay).setEase(ease);

			_tiles.Add(textMesh);

			// Once an eleventh tile is added, the oldest is destroyed.
			if (_tiles.Count > 10)
			{
				textMesh = _tiles[0];
				_tiles.RemoveAt(0);
				Destroy(textMesh.gameObject);
			}
		}

		/// <summary>
		/// Advances the tiling by a blank slot 300–500 wide and high, times a 0.5–1.5 scale,
		/// without a mesh. The camera moves over 0.8 s with no delay.
		/// </summary>
		public void AddEmpty()
		{
			bool flip = Random.value < 0.5f;
			float scale = Random.Range(0.5f, 1.5f);
			float width = Random.Range(300f, 500f);
			float height = Random.Range(300f, 500f);
			var textWidth = width * scale;
			var textHeight = height * scale;

			var prevMaxY = _prevBounds.max.y + textHeight;
			var prevMinY = _prevBounds.min.y;

			if (flip)
			{
				textHeight = width * scale;
				textWidth = height * scale;
				prevMaxY = _prevBounds.max.y;
				prevMinY = _prevBounds.min.y - textHeight;
			}

			var prevCenterZ = _prevBounds.center.z;

			var zOffset = Random.Range(-400f, 400f);

			var halfFov = DefaultCamera.fieldOfView * 0.5f * Mathf.Deg2Rad;
			var tanY = Mathf.Tan(halfFov);
			var halfFovX = Mathf.Atan(tanY * DefaultCamera.aspect);
			var zDist = Mathf.Max(
				(width * scale * 0.5f) / Mathf.Tan(halfFovX),
				(height * scale * 0.5f) / tanY) * Random.Range(1.6f, 2.5f);

			var fovWidthX = zDist * Mathf.Tan(halfFovX) * 2;
			var fovHeightX = zDist * tanY * 2;

			var xOffset = (fovWidthX - width * scale) * Random.Range(-0.2f, 0.2f);
			var yOffset = (fovHeightX - height * scale) * Random.Range(-0.2f, 0.2f);
			if (flip)
			{
				var tmp = xOffset;
				xOffset = yOffset;
				yOffset = tmp;
			}

			_maxX -= ((zDist + zOffset) / zDist - 1) * (textWidth * 0.5f + xOffset);
			var yDelta = Random.Range(0.2f, 0.4f)*(Random.value < 0.5f ? 1 : -1) + 0.5f;
			var pos = new Vector3(_maxX, prevMinY * yDelta + prevMaxY * (1f - yDelta), prevCenterZ + zOffset);

			_maxX += textWidth;

			var bounds = new Bounds();
			bounds.center = pos;
			bounds.Encapsulate(pos + new Vector3(textWidth, flip ? textHeight : -textHeight));

			_prevBounds = bounds;

			var newPos = _cameraBase.transform.localPosition;
			newPos.x = bounds.center.x + xOffset;
			newPos.y = bounds.center.y + yOffset;
			newPos.z = pos.z - zDist;

			var ease = LeanTweenType.easeInOutQuint;

			LeanTween.moveLocal(_cameraBase.gameObject, newPos, 0.8f).setEase(ease);
			LeanTween.rotateZ(_cameraBase.gameObject, (flip ? 90 : 0) + Random.Range(-15f, 15f), 0.8f).setEase(ease);
		}

		/// <summary>
		/// el.Index selects a glyph of the newest tile. Enumerable.Last throws when _tiles is
		/// empty.
		/// </summary>
		public override void OnWordStart(LyricElement el)
		{
			var textMesh = _tiles.Last();
			var word = textMesh[el.Index];

			LeanTween.value(word.gameObject, 0f, 1f, 1.0f)
				.setEase(LeanTweenType.easeInCubic)
				.setOnUpdate(a => word.Alpha = a);
			
			// Each word fades in over 1 s. It jumps right by the tile width (at least 700) and
			// slides back to basePos.
			var basePos = word.transform.localPosition;
			var newPos = basePos;
			newPos.x += Mathf.Max(textMesh.VisibleWidth, 700f);
			word.transform.localPosition = newPos;

			LeanTween.moveLocalX(word.gameObject, basePos.x, 1.0f)
				.setEase(LeanTweenType.easeInOutCubic);
		}

		/// <summary>
		/// Only the meshes go; _maxX and _prevBounds remain, so the next tile continues from the
		/// last placement.
		/// </summary>
		public void ClearAll()
		{
			foreach (var mesh in _tiles)
			{
				Destroy(mesh.gameObject);
			}
			_tiles.Clear();
		}
	}
}
