/*
 * Places a text mesh's words left to right, switching them randomly between large (scale 1) and
 * small (scale 0.5) and wrapping at maxWidth, with each new line indented further. One-letter
 * words are held back and placed in the same group and size as the next longer word. All state is
 * static and reset by each Layout call, so calls must not overlap.
 */
using System;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Motions.Sprint {
  static class RandomBoxLayout {
    static readonly string[] CR_WORD = new[] { "IS", "ON", "AND", "OF", "TO", "IN" };

    static bool _isLarge;
    static bool _prevLarge;
    static List<LyricTextMeshElement> _sizeGroup;
    static Vector3 _currentPosition;
    static float _offsetX;
    static float _maxHeight;
    static float _spaceWidth;
    static float _maxWidth;

    static void Init() {
      _isLarge = _prevLarge = (UnityEngine.Random.value < 0.5f);
      _sizeGroup = new List<LyricTextMeshElement>();
      _currentPosition = Vector3.zero;
      _offsetX = 0;
      _maxHeight = 0;
    }

    static void Cleanup() {
      _sizeGroup = null;
    }

    public static void Layout(LyricTextMesh text, float maxWidth = 5f) {
      Init();
      _spaceWidth = 0.333f;
      _maxWidth = maxWidth;

      foreach (var elem in text) {
        string word = elem.Element.Data.Trim();

        if (word.Length == 1) {
          _sizeGroup.Add(elem);
          continue;
        }

        _sizeGroup.Add(elem);

        bool force = false;
        if (elem.Element.Previous != null) {
          force = (Array.IndexOf(CR_WORD, elem.Element.Previous.Data.Trim()) != -1);
        }

        // Words in CR_WORD are always small, and a word following one of them starts a new line.
        _isLarge &= (Array.IndexOf(CR_WORD, word) == -1);

        PlaceWord(force);

        bool prev = _prevLarge;
        _prevLarge = _isLarge;

        // After a placement, the size flips with probability 0.7, and it always flips when the
        // last two words matched in size.
        if (UnityEngine.Random.value < 0.7f || prev == _isLarge)
          _isLarge = !_isLarge;
      }
      // Places any one-letter words left over at the end.
      if (_sizeGroup.Count > 0) {
        PlaceWord(false);
      }

      text.UpdateBounds();

      Cleanup();
    }

    private static void PlaceWord(bool forceNextLine = false) {
      float size = (_isLarge ? 1f : 0.5f);
      float spaceWidth = _spaceWidth * size * 0.6f;

      // On a size change, takes back the trailing space at the previous size and puts in a fixed
      // gap. For example, going from large to small subtracts 0.2 and adds 0.1.
      if (_isLarge != _prevLarge) {
        _currentPosition.x -= _spaceWidth * 0.6f * (_prevLarge ? 1f : 0.5f);
        _currentPosition.x += _spaceWidth * 0.3f;
      }

      if (forceNextLine) NextLine();
      else {
        // Group width is the scaled glyph widths plus the spaces between them, measured from the
        // line's indent _offsetX when deciding whether to wrap.
        float length = (_sizeGroup.Count - 1) * spaceWidth;
        foreach (var word in _sizeGroup) {
          length += word.GlyphBounds.size.x * size;
        }

        if ((_currentPosition.x - _offsetX) + length > _maxWidth) {
          NextLine();
        }
      }

      foreach (var elem in _sizeGroup) {
        elem.transform.localScale = Vector3.one * size;

        var gb = elem.MeshBounds;
        float width = gb.size.x * size;
        float height = (gb.max.y - gb.center.y) * size;
        Vector3 offset = gb.TopLeft() * size;

        // Lowers a word by how much shorter its upper half is than the tallest one placed so far
        // on this line. Words placed before it are not moved.
        float voffset = -Mathf.Max(0, _maxHeight - height);

        elem.transform.localPosition = new Vector3(_currentPosition.x - offset.x, _currentPosition.y + voffset - (0.8f - 0.3f * 1.1f) * size) ;
        _currentPosition.x += width + spaceWidth;
        if (height > _maxHeight) {
          _maxHeight = height;
        }
      }

      _sizeGroup.Clear();
    }

    static void NextLine() {
      // The integer Range returns 1 or 2, so each new line is indented a further 0.35 or 0.7. The
      // line drops by its tallest upper half plus 0.1.
      _offsetX += UnityEngine.Random.Range(1, 3) * 0.35f;
      _currentPosition.x = _offsetX;
      _currentPosition.y -= (_maxHeight + _spaceWidth * 0.3f);

      _maxHeight = 0;
    }
  }
}
