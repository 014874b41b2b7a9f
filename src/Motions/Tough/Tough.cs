/*
 * Lyric layer that drives the motions from a sequencer. Init starts loading a font for the lyric
 * text. OnFontLoaded then subscribes to line and word events and creates the tiling motion. Each
 * line start either feeds the tiling motion or starts an overlay motion, and line-end and word
 * events go to whichever is active. Update advances the sequencer only after the atlas has
 * arrived.
 */
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Tough
{
    public class Tough : LyricLayer
    {
		LyricData		_data;
		Sequencer       _sequencer;
		SDFFontSubsetAtlas _atlas;

		TilingMotion	_tilingMotion;
		BaseMotion		_overlayMotion;
		/// <summary>
		/// Cycles overlay layers; see NewOverlayMotion.
		/// </summary>
		int				_layerCount = 1;

		bool			_autoChorusDetection;
		bool			_inChorus;
		int				_chorusCount;

		public override void Init(LyricData data)
		{
            base.Init();

			_data = data;
			_data.RemoveEmptyLines();

			// Without segments, chorus state is guessed from gaps between lines.
			_autoChorusDetection = _data.Segments == null;

			_sequencer = new Sequencer(_data);
			_sequencer.Offset = 1.0f;

			var fontName = FontNames.HOEFLER_TXT_ROMAN;
			// Japanese lyrics use the Mincho font; all others use Hoefler.
			if (_data.Language == "ja")
			{
				fontName = FontNames.A_OTF_A1_MINCHO_STD_BOLD;
			}

			SDFFontLoader.Load(fontName, _data.AllText, OnFontLoaded);
		}

		void OnFontLoaded(SDFFontSubsetAtlas atlas)
		{
			// A layer destroyed while the font loaded frees the atlas at once.
			if (this == null) { atlas.Destroy(); return; }
			_atlas = atlas;

			_sequencer.LineStart  += OnLineStart;
			_sequencer.LineEnd    += OnLineEnd;
			_sequencer.WordStart  += OnWordStart;

			var go = NewGameObject("Tiling");
			_tilingMotion = go.AddComponent<TilingMotion>();
			_tilingMotion.Layer = ID;
			_tilingMotion.DefaultCamera = _camera;
			_tilingMotion.Font = _atlas;
			_tilingMotion.Init();
		}

		protected virtual void OnLineStart(object sender, LyricEventArgs ev)
		{
			var prevInChorus = _inChorus;
			if (_autoChorusDetection)
			{
				// A gap of more than 3 between the previous line's end and this line's start
				// toggles chorus state; for example, end 40 and start 44 toggles. The first line
				// never toggles.
				if ((ev.Element.Previous != null) && (ev.Element.Start - ev.Element.Previous.End) > 3)
					_inChorus = !_inChorus;
			}
			else
			{
				_inChorus = ev.Element.IsChorus;
			}

			// A fly-back overlay lasts one line, and leaving the chorus also ends the overlay.
			// Cleanup clears the tiling tiles as well.
			if ((_overlayMotion != null && _overlayMotion.TypeName == "FlyBackMotion") ||
			    (prevInChorus && !_inChorus))
				CleanupOverlayMotion();

			// The last line, or one followed by a gap over 3, gets a fly-back; this takes
			// precedence over chorus entry.
			if (ev.Element.Next == null || ev.Element.Next.Start - ev.Element.End > 3)
			{
				_overlayMotion = NewOverlayMotion<FlyBackMotion>();
			}
			else if (!prevInChorus && _inChorus)
			{
				// Chorus entries alternate: count 0 gives FlyDown, 1 gives SlantedTextBack, 2
				// gives FlyDown again.
				if (_chorusCount++%2 == 0)
				{
					_overlayMotion = NewOverlayMotion<FlyDownMotion>();
				}
				else
				{
					_overlayMotion = NewOverlayMotion<SlantedTextBack>();
				}
			}

			if (_overlayMotion != null)
			{
				_overlayMotion.OnLineStart(ev.Element);
				// While an overlay shows the line, the tiling still advances its camera and leaves
				// a blank slot.
				_tilingMotion.AddEmpty();
			}
			else
			{
				_tilingMotion.OnLineStart(ev.Element);
			}
		}

		BaseMotion NewOverlayMotion<T>() where T : BaseMotion
		{
			// Only one overlay exists at a time.
			CleanupOverlayMotion();

			var go = NewGameObject(typeof(T).Name);
			var motion = go.AddComponent<T>();
			motion.LyricData = _data;
			// Overlays cycle through four layers above MAX_LAYER_ID (+1, +2, +3, +4, then back to
			// +1), so consecutive overlays never share a layer.
			motion.Layer = Compositor.MAX_LAYER_ID + 1 + (_layerCount++ - 1)%4;
			motion.DefaultCamera = _camera;
			motion.Font = _atlas;
			motion.Init();

			return motion;
		}

		void CleanupOverlayMotion()
		{
			if (_overlayMotion != null)
			{
				_overlayMotion.Cleanup();
				_overlayMotion = null;

				_tilingMotion.ClearAll();
			}
		}

		void OnLineEnd(object sender, LyricEventArgs ev)
		{
			if (_overlayMotion != null)
				_overlayMotion.OnLineEnd(ev.Element);
			else
				_tilingMotion.OnLineEnd(ev.Element);
		}

		protected virtual void OnWordStart(object sender, LyricEventArgs ev)
		{
			if (_overlayMotion != null)
				_overlayMotion.OnWordStart(ev.Element);
			else
				_tilingMotion.OnWordStart(ev.Element);
		}

		void Update()
		{
			// Before the font loads there is no tiling motion, so no events may fire.
			if (_atlas == null) return;
			if (!_pausing)
			{
				_sequencer.Update();
			}
		}

		public override void OnDestroy()
		{
			_data = null;

			_sequencer.LineStart  -= OnLineStart;
			_sequencer.LineEnd    -= OnLineEnd;
			_sequencer.WordStart  -= OnWordStart;
			_sequencer            = null;

			// The atlas may still be null if the layer is destroyed before loading finishes.
			_atlas?.Destroy();
			_atlas			= null;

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
