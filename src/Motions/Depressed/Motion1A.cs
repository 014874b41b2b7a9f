/*
 * Shows one lyric line as a mesh pinned CameraZ in front of the camera, swaying in for the length
 * of the line. Each character fades in as it starts. When the line ends, the mesh fades out over
 * 0.25 s while its characters spread sideways. Word starts (non-Japanese) or character starts
 * (Japanese) add two rotating dashed squares around the glyphs.
 */
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Depressed
{
	/// <summary>
	/// 歌詞を流す
	/// </summary>
	class Motion1A : SubMotion
	{
		public Motion1A() : base() {}

		#region シーケンサからのイベント
		public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
		{
			base.OnLineStart(line, atlas);
			// Uses the _mesh left by the base OnLineStart.
			var mesh = _mesh;
			AlignXHeightMiddle(mesh);

			// カメラに追従
			var tr = mesh.transform;
			tr.SetParent(_parent.CameraTransform, false);
			tr.localPosition = new Vector3(0f, 0f, Depressed.CameraZ);
			tr.localScale *= GetAspect(mesh) * 0.62f;

			// スウェイっぽく動かす
			SwayIn(tr.gameObject, line.Duration);

			// The fade starts only after line.Duration. When it completes, the mesh object is
			// destroyed.
			LeanTween.value(mesh.gameObject, 1f, 0f, 0.25f).setDelay(line.Duration).setEase(LeanTweenType.easeInCubic).
				setOnUpdate((v) => { mesh.Alpha = v; }).setDestroyOnComplete(true);
			foreach (var word in mesh)
			{
				foreach (var character in word)
				{
					// Characters start invisible; OnCharacterStart fades each one in.
					character.Alpha = 0f;
					var to = character.transform.localPosition;
					// Adds 20% of the character's x in the mesh's own space, so outer characters
					// travel farthest. This takes 0.2375 s, just inside the 0.25 s fade.
					to.x += tr.InverseTransformPoint(character.transform.position).x * 0.2f;
					LeanTween.moveLocalX(character.gameObject, to.x, 0.25f * 0.95f).
						setDelay(line.Duration).setEase(LeanTweenType.easeInCubic);
				}
			}
		}
		#endregion シーケンサからのイベント

		#region Private Methods
		public override void OnWordStart(LyricElement word)
		{
			base.OnWordStart(word);
			// Japanese lyrics get the effect per character instead.
			if (_parent.CharacterAnimation)
				return;

			var mesh = WordMesh(word);
			// Gives a floor of 0.3 s. For a 1 s word, the small square runs 0–0.9 s and the large
			// one runs 0.28–0.98 s.
			var duration = Mathf.Max(0.3f, word.Duration);
			DrawRectEffect(mesh, 0.8f, duration * 0.9f, 0f);
			DrawRectEffect(mesh, 1.2f, duration * 0.7f, duration * 0.28f);
		}
			
		public override void OnCharacterStart(LyricElement character)
		{
			base.OnCharacterStart(character);
			var charMesh = CharMesh(character);
			// The fade-in is capped at 1 s even for long characters.
			var duration = Mathf.Min(1f, character.Duration);
			LeanTween.value(charMesh.gameObject, 0f, 1f, duration).
				setEase(LeanTweenType.easeOutCubic).setOnUpdate((value) => { charMesh.Alpha = value; });

			// 単体アニメーションは日本語歌詞のときだけ
			if (!_parent.CharacterAnimation || string.IsNullOrEmpty(character.Data.Trim()))
				return;

			duration = Mathf.Max(0.3f, character.Duration);
			DrawRectEffect(charMesh, 0.8f, duration * 0.9f, 0f);
			DrawRectEffect(charMesh, 1.2f, duration * 0.7f, duration * 0.28f);
		}

		/// <summary>
		/// Draws a black 4-unit outline square, parented to the camera, at the glyph-bounds point
		/// (extents.x, -extents.y) of the mesh. A dash pattern then reveals the square while it
		/// turns.
		/// </summary>
		void DrawRectEffect(LyricTextMeshElement mesh, float scale, float duration, float delay)
		{
			#region 準備
			var bounds = mesh.GlyphBounds;
			var go = new GameObject();
			var tr = go.transform;
			var shape = MakeShape(go, Color.black, ShaderType.Color);
			shape.Filled = false;
			shape.LineWidth = 4f;
			shape.LineJoin = ShapeMeshBuilder.LineJoins.Miter;

			tr.SetParent(_parent.CameraTransform, false);
			tr.position = mesh.transform.TransformPoint(new Vector3(bounds.extents.x, -bounds.extents.y, 0f));
			#endregion 準備

			// The side is the larger bound times scale, and the dash pattern uses the perimeter.
			// Example: bounds 50×80 at scale 0.8 give side 64 and perimeter 256; at value 0.5 the
			// pattern is dash 128, gap 128.
			var length = Mathf.Max(bounds.size.x, bounds.size.y) * scale;
			var totalLength = length * 4;
			System.Action<float> onUpdate = (value) =>
			{
				shape.Clear();
				shape.LineDash = new float[]{ totalLength * value, totalLength * (1f - value) };
				shape.Rectangle(- length * 0.5f, - length * 0.5f, length, length);
				// The angle runs from 270° to 355.5°. The value stops at 0.95, so the outline
				// never fully closes before the object is destroyed.
				tr.localEulerAngles = new Vector3(0f, 0f, 270f + 90f * value);
				shape.Update();
			};
			LeanTween.value(go, 0f, 0.95f, duration).setDelay(delay).setEase(LeanTweenType.easeOutCirc).
				setOnUpdate(onUpdate).setDestroyOnComplete(true);
		}
		#endregion Private Methods
	}
}
