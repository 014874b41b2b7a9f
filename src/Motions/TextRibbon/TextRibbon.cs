using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.TextRibbon
{
	/// <summary>
	/// Sets the lyric lines one after another along x as a single ribbon of text and slides the
	/// ribbon so that the current line sits in the middle of the view; a line shows once it is
	/// reached. Text data has no line times, so its lines are spread evenly from 8 s into the song
	/// to 11 s before its end, as TextTriangle scrolls.
	/// </summary>
	public class TextRibbon : LyricLayer
	{
		static readonly float SPACE = 100;
		static readonly float MAX_WIDTH = 1800;
		static readonly Color Shown = Color.black;
		static readonly Color Hidden = new Color(0, 0, 0, 0);

		LyricData _data;
		SDFFontSubsetAtlas _atlas;
		GameObject _ribbon;
		List<SDFTextMesh> _lines;
		float[] _starts;
		int _currentLineIndex = -1;
		float _lastTimestamp;
		float _originTime;

		public override void Init(LyricData data)
		{
			base.Init();

			_data = data;
			_ribbon = NewGameObject("Ribbon");

			int count = _data.Lines.Length;
			float tStart = 8, tEnd = _data.Duration - 11;
			_starts = new float[count];
			for (int i = 0; i < count; i++)
				_starts[i] = _data.Type == LyricType.Text ? tStart + (tEnd - tStart) * i / count : _data.Lines[i].Start;

			_originTime = Time.time;

			// Update does nothing until the lines are built here.
			SDFFontLoader.Load(_data.Language == "ja" ? FontNames.A_OTF_A1_MINCHO_STD_BOLD : FontNames.PIETRO_TEXT_REGULAR,
				_data.AllText, OnFontLoaded);
		}

		void OnFontLoaded(SDFFontSubsetAtlas atlas)
		{
			_lines = new List<SDFTextMesh>();
			float x = 0;
			foreach (var line in _data.Lines)
			{
				var mesh = SDFTextMesh.Build(atlas);
				mesh.name = line.Data;
				mesh.gameObject.layer = ID;
				mesh.transform.SetParent(_ribbon.transform, false);
				mesh.Size = 100;
				mesh.Text = line.Data;
				mesh.Color = Hidden;
				mesh.BuildMesh();

				// Lines wider than MAX_WIDTH are shrunk so each fits the view on its own.
				var bounds = mesh.Bounds;
				float scale = Mathf.Min(1, MAX_WIDTH / bounds.size.x);
				mesh.transform.localScale = Vector3.one * scale;
				mesh.transform.localPosition = new Vector3(x - bounds.min.x * scale, -bounds.center.y * scale, 0);
				x += bounds.size.x * scale + SPACE;
				_lines.Add(mesh);
			}
			_atlas = atlas;
		}

		void Update()
		{
			if (_atlas == null || _pausing)
				return;

			// Playback time extrapolated from the last timestamp.
			float time = _lastTimestamp + (Time.time - _originTime);
			int index = -1;
			while (index + 1 < _starts.Length && _starts[index + 1] <= time)
				index++;
			if (index != _currentLineIndex)
				ShowLine(index);
		}

		/// <summary>
		/// Lines before the current one show, later ones hide; the current line fades in while
		/// the ribbon slides its centre to x = 0.
		/// </summary>
		void ShowLine(int index)
		{
			_currentLineIndex = index;
			for (int i = 0; i < _lines.Count; i++)
				_lines[i].Color = i < index ? Shown : Hidden;
			if (index < 0)
				return;

			var line = _lines[index];
			LeanTween.value(line.gameObject, Hidden, Shown, 0.5f).setOnUpdate((Color c) => line.Color = c);

			float center = line.transform.localPosition.x + line.Bounds.center.x * line.transform.localScale.x;
			LeanTween.cancel(_ribbon);
			LeanTween.moveLocalX(_ribbon, -center, 1f).setEase(LeanTweenType.easeInOutSine);
		}

		public override void OnDestroy()
		{
			_data = null;
			if (_atlas != null)
				_atlas.Destroy();
			_atlas = null;
			_lines = null;

			base.OnDestroy();
		}

		/// <summary>
		/// Restarts the extrapolation from the reported timestamp.
		/// </summary>
		public override float CurrentTime
		{
			set
			{
				_lastTimestamp = value;
				_originTime = Time.time;
			}
		}
	}
}
