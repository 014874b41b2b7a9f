/*
 * Builds one lyric line as a text mesh 0.6 s after the line starts, packs its words into up to two
 * lines, gives each line its own random sideways shift, then scales and centres the block to fit
 * the screen. When word 1 starts, a filled inverting square grows from the centre. Each frame the
 * text moves further down the z axis. Cleanup times the text's exit against the next motion's
 * lead-in, slides the text down and then destroys this object.
 */
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Spark {
  class TwoLinesZoomUp : BaseMotion {
    LyricTextMesh _text;
    ShapeMesh _square;

    public override void OnLineStart(LyricElement el) {
      LeanTween.delayedCall(this.gameObject, 0.6f, () => {
        this.Setup(el);
      });
    }

    public void Setup(LyricElement el) {
      // Setup runs from the delayed call, so _text stays null until then, which is why Update
      // checks it.
      _text = LyricTextMesh.Create(el, this.Font, 100f, LyricTextMeshOrigin.TopLeft);
      SetParent(_text.gameObject);
      // Each inner array holds the word indices of one line. On null, the fallback is a single
      // line holding every word index in order.
      int[][] lines = Layout.PackIntoRect(_text, 2, HorizontalAlign.Center, 140f);
      if (lines == null) {
        lines = new[] { _text.Select((w, n) => n).ToArray() };
      }

      float offsetV = _text.VisibleHeight * 0.5f;
      for (int i = 0; i < lines.Length; i++) {
        // Each line gets its own random shift of -200..200, so the two lines are staggered rather
        // than aligned.
        float offsetH = -_text.VisibleWidth * 0.5f + Random.Range(-200f, 200f);
        for (int j = 0; j < lines[i].Length; j++) {
          LyricTextMeshElement elem = _text[lines[i][j]];
          Vector3 pos = elem.transform.localPosition;
          pos.x += offsetH;
          pos.y += offsetV;
          elem.transform.localPosition = pos;
        }
      }
      // Recomputes the bounds after moving the words, because the scale and centring below read
      // them.
      _text.UpdateBounds();

      // Screen width in units for a 1080-unit height, e.g. 1920 at 16:9. The scale is the smaller
      // of fitting 80% of that width and 756 in height: a block 3000×500 gives min(1536/3000,
      // 756/500) = 0.512.
      float scrW = 1080f * DefaultCamera.aspect;
      float scale = Mathf.Min((scrW * 0.8f) / _text.VisibleWidth, 756 / _text.VisibleHeight);
      _text.transform.localScale = Vector3.one * scale;
      // Offsets by the scaled glyph-bounds centre so the visible text sits centred on the parent's
      // origin.
      _text.transform.localPosition = -_text.VisibleGlyphBounds.center * scale;
    }

    public override void OnWordStart(LyricElement el) {
      switch (el.Index) {
        // Only word index 1 reacts, showing the square 0.5 s after that word starts.
        case 1:
          LeanTween.delayedCall(this.gameObject, 0.5f, ShowSquare);

          break;
        default: break;
      }
    }

    private void ShowSquare() {
      _square = NewShapeMesh("Square", MaterialLibrary.CreateInvert(0));
      _square.Filled = true;

      // The square's side equals the screen width and it is centred on the origin. It is scaled
      // from zero to full size in 0.18 s.
      float size = 1080f * DefaultCamera.aspect;
      float half = size * 0.5f;
      _square.Rectangle(-half, -half, size, size);
      _square.transform.localScale = Vector3.zero;
      LeanTween.scale(_square.gameObject, Vector3.one, 0.18f);
    }

    private void ShowDia() {
      float w = 1080f * DefaultCamera.aspect;
      LeanTween.cancel(_square.gameObject);
      LeanTween.value(_square.gameObject, 0, 1, 0.1f).setOnUpdate((float t) => {
        _square.Clear();
        _square.MoveTo(w, 0);
        _square.LineTo(w, -w);
        _square.LineTo(-w, -w);
        _square.LineTo(-w, w);
        _square.LineTo(w, w);
        _square.LineTo(w, 0);

        float x = w * t;
        _square.LineTo(x, 0);
        _square.LineTo(0, x);
        _square.LineTo(-x, 0);
        _square.LineTo(0, -x);
        _square.LineTo(x, 0);
        _square.LineTo(w, 0);
      }).setDestroyOnComplete(true);
    }

    public override void Cleanup(Spark.MotionInfo nextMotionInfo) {
      // With no next motion, Pre counts as 0 and the exit waits 0.58 s. A Pre of 0.3 gives 0.28 s,
      // and a Pre of 0.58 or more gives no wait.
      float preT = nextMotionInfo?.Pre ?? 0;
      float delay = Mathf.Max(0, 0.58f - preT);

      LeanTween.delayedCall(this.gameObject, delay, () => {
        LeanTween.moveLocalY(_text.gameObject, -1080f, 0.12f).setOnComplete(() => {
          Destroy(this.gameObject);
        });
      });
    }

    void Update() {
      if (_text == null) return;
      Vector3 pos = _text.transform.localPosition;
      // The push is per frame, not per second, so the speed follows the frame rate.
      pos.z -= 0.4f;
      _text.transform.localPosition = pos;
    }
  }
}
