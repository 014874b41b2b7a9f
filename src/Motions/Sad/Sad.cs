using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{
	/// <summary>
	/// SAD MODE: one Motion per lyric line, which splits the line into two or three parts and
	/// shows them in turn with line art; the previous motion leaves when the next line starts.
	/// Everything is laid out in screen pixels on the z = 0 plane.
	/// </summary>
	public class Sad : LyricLayer
	{
		// Lines of up to this many words only get the two-part motions.
		private const int TWO_PART_MAX_WORDS = 2;

		private static readonly System.Type[] TWO_PARTS = {
			typeof(Motion2D), typeof(Motion2E), typeof(Motion2F), typeof(Motion2G), typeof(Motion2H), typeof(Motion2I)
		};

		private static readonly System.Type[] THREE_PARTS = {
			typeof(Motion3A), typeof(Motion3B), typeof(Motion3C), typeof(Motion3G), typeof(Motion3H)
		};

		LyricData _data;
		Sequencer _sequencer;
		SDFFontSubsetAtlas _atlas;

		Motion _motion;
		System.Type _lastMotion;
		float _cameraZ;

		public override void Init(LyricData data)
		{
			base.Init();

			_data = data;
			_data.RemoveEmptyLines();

			_sequencer = new Sequencer(_data);
			_sequencer.Offset = 0.3f;
			_sequencer.LineStart += OnLineStart;

			// The camera sees the z = 0 plane exactly one screen high, so one unit is one pixel.
			_cameraZ = Screen.height * 0.5f / Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			_camera.transform.localPosition = new Vector3(0, 0, -_cameraZ);

			// Update waits for the atlas, so no line starts before glyphs exist. A layer destroyed
			// while the font loaded frees the atlas at once.
			SDFFontLoader.Load(_data.Language == "ja" ? FontNames.A_OTF_A1_MINCHO_STD_BOLD : FontNames.HOEFLER_TXT_ROMAN,
				_data.AllText, atlas => { if (this == null) atlas.Destroy(); else _atlas = atlas; });
		}

		void OnLineStart(object sender, LyricEventArgs ev)
		{
			var line = ev.Element;

			// The outgoing motion gets the gap before this line to leave, at least the offset.
			if (_motion != null)
			{
				var gap = line.Previous != null ? line.Start - line.Previous.End : 0;
				_motion.StartCoroutine(_motion.Remove(Mathf.Max(gap, _sequencer.Offset)));
			}

			var type = NextMotionType(line);
			var go = NewGameObject(type.Name);
			_motion = (Motion)go.AddComponent(type);
			_motion._cameraZ = _cameraZ;
			_motion.OnLineStart(line, _atlas);
		}

		/// <summary>
		/// Short lines take a two-part motion, longer ones any; never the same type twice running.
		/// </summary>
		System.Type NextMotionType(LyricElement line)
		{
			var candidate = new List<System.Type>(TWO_PARTS);
			if (line.Children.Length > TWO_PART_MAX_WORDS)
				candidate.AddRange(THREE_PARTS);
			candidate.Remove(_lastMotion);

			_lastMotion = candidate[Random.Range(0, candidate.Count)];
			return _lastMotion;
		}

		void Update()
		{
			if (_atlas == null) return;
			if (!_pausing)
			{
				_sequencer.Update();
			}
		}

		public override void OnDestroy()
		{
			_data = null;

			_sequencer.LineStart -= OnLineStart;
			_sequencer = null;
			_motion = null;

			// Null when the font never finished loading.
			if (_atlas != null) _atlas.Destroy();
			_atlas = null;

			base.OnDestroy();
		}

		public override float CurrentTime
		{
			set
			{
				_sequencer.CurrentTime = value;
			}
		}
	}
}
