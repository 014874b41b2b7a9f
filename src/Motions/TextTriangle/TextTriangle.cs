/*
 * Lays each lyric line out as a LineAnimator stepped 120 down and 250 back per index, then moves
 * the camera target along that diagonal with playback time. Lines are revealed one per frame as
 * the target passes them and hidden in the same way when it moves back. The camera eases toward
 * the target, and lines above it shrink. Font loading fills _atlas and _lines; Update does nothing
 * until then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.TextTriangle
{
	public class TextTriangle : LyricLayer
	{
		static public readonly float LINE_HEIGHT = 120;
		/// <summary>
		/// Read by WordAnimator and set once the font has loaded.
		/// </summary>
		static public float BASE_SCALE = 1;
		int _currentLineIndex = -1;
		LyricData _data;
		GameObject _lyrics;
		SDFFontSubsetAtlas _atlas;
		float _yStart, _yEnd;
		float _zStart, _zEnd;
		float _tStart, _tEnd;
		/// <summary>
		/// Read by WordAnimator, so every word's timing follows the most recent Init.
		/// </summary>
		static public float _lineDuration;
		float _lastTimestamp;
		float _originTime;
		List<LineAnimator> _lines;
		Vector3 _initialCamera;
		Vector3 _cameraTarget;

		public override void Init(LyricData data)
		{
			base.Init();

			_data = data;

			BuildLyrics();

			_camera.fieldOfView = 30;
			_camera.transparencySortMode = TransparencySortMode.Orthographic;

			_camera.transform.localEulerAngles = new Vector3(0.0f, -30, 0);
			// The camera starts 2200 to the side, turned -30 degrees to face the text.
			_cameraTarget.Set(2200, 0, 0);
			_camera.transform.localPosition = _cameraTarget;

			//
			// Make animations to look down the entire text.
			//
			_yStart = 0;
			_yEnd = _data.Lines.Length * -LINE_HEIGHT;
			_zStart = 0;
			_zEnd = _data.Lines.Length * -250;
			_tStart = 8;
			_tEnd = _data.Duration - 11;
			_lineDuration = (_tEnd - _tStart) / _data.Lines.Length;
			_originTime = Time.time;
		}

		void BuildLyrics()
		{
			_lyrics = NewGameObject("Lines");

			CompositeFontOption[] option;
			if (_data.Language == "ja")
			{
				option = new[]
				{
					new CompositeFontOption{
						CharType = CharType.Default,
						FontName = FontNames.A_OTF_A1_MINCHO_STD_BOLD,
					},
					new CompositeFontOption{
						CharType = CharType.Alphabet,
						FontName = FontNames.PIETRO_TEXT_REGULAR,
						BaseScale = 1.15f,
						BaseLine = -0.02f,
					},
					new CompositeFontOption{
						CharType = CharType.Number,
						FontName = FontNames.PIETRO_TEXT_REGULAR,
						BaseScale = 1.15f,
						BaseLine = -0.02f,
					}
				};
			}
			else
			{
				option = new[]{
					new CompositeFontOption{
						FontName = FontNames.PIETRO_TEXT_REGULAR,
					}
				};
			}

			
			SDFFontLoader.Load(option, _data.AllText, delegate(SDFFontSubsetAtlas atlas)
			{
				// A layer destroyed while the font loaded frees the atlas at once.
				if (this == null) { atlas.Destroy(); return; }
				_atlas = atlas;
				_atlas.SharedMaterial.SetColor("_Color", Color.black);

				_lines = new List<LineAnimator>();
				float maxWidth = 0;
				for (int i = 0; i < _data.Lines.Length; i++)
				{
					var obj = NewGameObject("GameObject");
					var line = obj.AddComponent<LineAnimator>();
					line.Init(_data.Lines[i].Data, _atlas);
					line.transform.localPosition = new Vector3(0, i * -LINE_HEIGHT, i * -250);
					_lines.Add(line);
					if (line.Width > maxWidth)
						maxWidth = line.Width;
				}

				// scale for overflow
				BASE_SCALE = Mathf.Min(1, 1950 / maxWidth);
				if (BASE_SCALE < 1)
					for (int i = 0; i < _lines.Count; i++)
						_lines[i].transform.localScale = Vector3.one * 0.85f;
			});
		}

		void Update()
		{
			if (_atlas == null)
				return;

			if (!_pausing)
			{
				// Runs 5 s ahead of playback, so lines appear before they are reached.
				float time = _lastTimestamp + (Time.time - _originTime) + 5;
				_cameraTarget.y = MathUtils.Map(time, _tStart, _tEnd, _yStart, _yEnd) + 130;
				_cameraTarget.z = MathUtils.Map(time, _tStart, _tEnd, _zStart, _zEnd) - 2200;

				// Example: at _tStart the target y is 130, and (600 - 130) / 120 = 3.9 gives index
				// 3.
				int targetLineIndex = Mathf.FloorToInt((600 - _cameraTarget.y) / LINE_HEIGHT);
				if (targetLineIndex > _currentLineIndex)
				{
					// Steps one line per frame; a catch-up reveals words quickly, and a gap over
					// five skips the tweens.
					_currentLineIndex++;
					if (0 <= _currentLineIndex && _currentLineIndex < _lines.Count)
						_lines[_currentLineIndex].Show(_lineDuration * 0.7f, _currentLineIndex != targetLineIndex, Mathf.Abs(_currentLineIndex - targetLineIndex) > 5);
				}
				else if (targetLineIndex < _currentLineIndex)
				{
					if (0 <= _currentLineIndex && _currentLineIndex < _lines.Count)
						_lines[_currentLineIndex].Hide(Mathf.Abs(_currentLineIndex - targetLineIndex) > 5);
					_currentLineIndex--;
				}
			}

			// Closes 3% of the remaining gap each frame.
			var cur = Vector3.Lerp(_camera.transform.position, _cameraTarget, 0.03f);
			_camera.transform.position = cur;

			for (int i = 0; i < _lines.Count; i++)
			{
				var ln = _lines[i];
				// Positive for lines above cur.y - 200; those shrink linearly, so at dist 2000 the
				// factor is 0.55.
				float dist = i * -LINE_HEIGHT - (cur.y - 200);
				float s = BASE_SCALE;
				if (dist > 0){
					s *= MathUtils.Map (dist, 0, 4000, 1, 0.1f);
				}

				ln.transform.localScale = Vector3.one * s;
			}
		}

		override public void OnDestroy()
		{
			_data = null;
			if (_atlas != null)
				_atlas.Destroy();
			_atlas = null;
			if (_lines != null)
			{
				for (int i = 0; i < _lines.Count; i++)
					Destroy(_lines[i].gameObject);
				_lines.Clear();
				_lines = null;
			}

			Destroy(_lyrics);
			_lyrics = null;

			base.OnDestroy();
		}

		override public float CurrentTime
		{
			set
			{
				// Example: set to 30 when Time.time is 100, and at 102 Update uses 32 + 5.
				_lastTimestamp = value;
				_originTime = Time.time;
			}
		}
	}
}
