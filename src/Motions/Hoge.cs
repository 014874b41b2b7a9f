/*
 * Drives a lyric layer whose timing comes from a Sequencer built over the lyric data. Init wires
 * the line and word events and requests a font atlas covering the lyric's full text. Update
 * advances the sequencer each frame only once that atlas has arrived and the layer is not paused.
 * OnDestroy unhooks the events and frees the atlas, so Init must have run first because OnDestroy
 * dereferences the sequencer.
 */
using log = log4net.LogManager;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions
{
  /// <summary>
  /// Colorful, melting lyrics.
  /// </summary>
  public class Hoge : LyricLayer
  {
    #region Private members

    private LyricData _data;
    private Sequencer _sequencer;
    private SDFFontSubsetAtlas _atlas;

    #endregion

    #region Implementations of the Lyrics interface

    /// <summary>
    /// Initialization.
    /// </summary>
    /// <param name="data">The lyrics data.</param>
    public override void Init(LyricData data)
    {
      base.Init();

      _data = data;
      _sequencer = new Sequencer(_data);
      _sequencer.Offset = 2;

      _sequencer.LineStart += OnLineStart;
      _sequencer.WordStart += OnWordStart;

      SDFFontLoader.Load(
        FontNames.A_OTF_A1_MINCHO_STD_BOLD,
        _data.AllText,
        OnFontLoaded
      );
    }

    private void OnFontLoaded(SDFFontSubsetAtlas atlas)
    {
      // A layer destroyed while the font loaded frees the atlas at once.
      if (this == null) { atlas.Destroy(); return; }
      _atlas = atlas;
    }

    private void OnLineStart(object sender, LyricEventArgs ev)
    {
    }

    private void OnWordStart(object sender, LyricEventArgs ev)
    {
    }

    /// <summary>
    /// Updates the current time.
    /// </summary>
    private void Update()
    {
      // Until the asynchronous font load completes, time does not advance, so no line or word
      // event can fire before the atlas exists.
      if (_atlas == null) return;

      if (!_pausing) _sequencer.Update();
    }

    public override void OnDestroy()
    {
      _data = null;

      _sequencer.LineStart -= OnLineStart;
      _sequencer.WordStart -= OnWordStart;
      _sequencer = null;

      if (_atlas != null) _atlas.Destroy();
      _atlas = null;

      base.OnDestroy();
    }

    public override float CurrentTime {
      set { _sequencer.CurrentTime = value; }
    }

    #endregion
  }
}
