using System.Linq;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Depressed
{
	/// <summary>
	/// Base of the plain line motions. As in Motion1A the line follows the camera and its words
	/// (characters with per-character animation) fade in as they start. The words are broken
	/// into up to _parts rows; a row, or with _byWord each word, slides in along the direction
	/// given to Init when its first word starts, and every row slides out along the direction
	/// given to Dispose before the mesh is destroyed.
	/// </summary>
	abstract class MotionGroups : SubMotion
	{
		// Slide length in mesh units (the font is built at size 100).
		const float DISTANCE = 200f;

		readonly int _parts;
		readonly bool _byWord;
		readonly bool _alternate; // odd rows come in from the other side
		int[][] _groups;

		protected MotionGroups(int parts, bool byWord, bool alternate)
		{
			_parts = parts;
			_byWord = byWord;
			_alternate = alternate;
		}

		#region SubMotion
		public override void Dispose(Vector2 direction)
		{
			var mesh = _mesh;
			var offset = new Vector3(direction.x, direction.y, 0f) * DISTANCE;
			for (int i = 0; i < _groups.Length; i++)
			{
				foreach (var index in _groups[i])
				{
					var go = mesh[index].gameObject;
					LeanTween.cancel(go);
					LeanTween.moveLocal(go, go.transform.localPosition + offset, 0.4f).setDelay(i * 0.1f).setEase(LeanTweenType.easeInCubic);
				}
			}
			LeanTween.value(mesh.gameObject, mesh.Alpha, 0f, 0.4f + _groups.Length * 0.1f).setEase(LeanTweenType.easeInCubic).
				setOnUpdate((float v) => { mesh.Alpha = v; }).setDestroyOnComplete(true);
			base.Dispose(direction);
		}
		#endregion SubMotion

		#region シーケンサからのイベント
		public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
		{
			base.OnLineStart(line, atlas);
			var mesh = _mesh;
			// BreakToLines can leave a row empty when the first word is much longer than the rest.
			_groups = Layout.BreakToLines(mesh, _parts).Where(g => g.Length > 0).ToArray();
			Layout.Align(mesh, _groups, HorizontalAlign.Center);
			Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);

			// カメラに追従
			var tr = mesh.transform;
			tr.SetParent(_parent.CameraTransform, false);
			tr.localPosition = new Vector3(0f, 0f, Depressed.CameraZ);
			tr.localScale *= GetAspect(mesh) * 0.62f;

			foreach (var word in mesh)
				foreach (var character in word)
					character.Alpha = 0f;
		}

		public override void OnWordStart(LyricElement word)
		{
			base.OnWordStart(word);
			for (int i = 0; i < _groups.Length; i++)
			{
				if (_byWord && _groups[i].Contains(word.Index))
					SlideIn(new[]{ word.Index }, i, word.Duration);
				else if (_groups[i][0] == word.Index)
					SlideIn(_groups[i], i, word.Parent.End - word.Start);
			}

			if (CharacterAnimation)
				return;
			foreach (var character in WordMesh(word))
				FadeIn(character, Mathf.Clamp(word.Duration, 0.1f, 0.5f), 0f, LeanTweenType.easeOutCubic);
		}

		public override void OnCharacterStart(LyricElement character)
		{
			base.OnCharacterStart(character);
			if (CharacterAnimation)
				FadeIn(CharMesh(character), Mathf.Clamp(character.Duration, 0.1f, 0.5f), 0f, LeanTweenType.easeOutCubic);
		}
		#endregion シーケンサからのイベント

		void SlideIn(int[] indices, int row, float duration)
		{
			var side = _alternate && row % 2 == 1 ? -1f : 1f;
			var offset = new Vector3(_prevDirection.x, _prevDirection.y, 0f) * (DISTANCE * side);
			foreach (var index in indices)
			{
				var go = _mesh[index].gameObject;
				var to = go.transform.localPosition;
				go.transform.localPosition = to - offset;
				LeanTween.moveLocal(go, to, Mathf.Clamp(duration, 0.3f, 1f)).setEase(LeanTweenType.easeOutExpo);
			}
		}
	}
}
