/*
 * Shows a lyric line word by word, holding back its last word to reveal it as one big black word
 * below the rest. Setup, run 0.4 s after the line starts, lays out and fits both meshes and parks
 * every word one screen to the right. OnWordStart slides words in as they are sung, and the last
 * one pops the big word up. Cleanup wipes both with seven mask bands.
 */
using System.Linq;
using LyricSpeaker.Core;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Spark
{
    internal class OneLastBigWord : BaseMotion
    {
        private LyricTextMesh _text;
        private Vector3 _lastPos;
        private SDFTextMesh _lastWord;
        private float _scale;

        public override void OnLineStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.4f, () =>
            {
                Setup(el);
            });
        }

        private void Setup(LyricElement el)
        {
            _text = LyricTextMesh.Create(el, Font, 100f, LyricTextMeshOrigin.TopLeft);

            SetParent(_text.gameObject, null);
            var h2 = H * 1.1f;
            var packed = Layout.PackIntoRect(_text, 5f, HorizontalAlign.Left, h2);
            // n counts the packed rows that remain. If the last row holds only the last word, that
            // row goes with it; with no packing result, one row is assumed.
            var n = 1;
            if (packed != null)
            {
                n = packed.Length;
                if (packed.Last().Length == 1)
                {
                    n--;
                }
            }

            // The last element is collapsed to zero scale and the bounds are recomputed, so the
            // fit below sizes only the remaining words.
            var last = _text[_text.ChildCount - 1];
            last.transform.localPosition = _text.MeshBounds.min;
            last.transform.localScale = Vector3.zero;
            _text.UpdateBounds();

            _lastWord = SDFTextMesh.Build(Font);
            SetParent(_lastWord.gameObject, null);
            _lastWord.Color = Color.black;
            _lastWord.Text = _text[_text.ChildCount - 1].Element.Data;
            _lastWord.Size = 300f;
            _lastWord.HorizontalAlign = HorizontalAlign.Center;
            _lastWord.BuildMesh();

            // pos 설정
            _lastWord.transform.localPosition =
                new Vector3(_lastWord.Bounds.center.x - _lastWord.Bounds.min.x, -(n + 3) * H * 1.1f);
            // The big word, placed three line heights below the n rows, is joined with the text
            // bounds. _scale fits this union into 95% of the screen, and both meshes are shifted
            // to center it on the origin.
            var totalBounds = _lastWord.Bounds;
            totalBounds.center += _lastWord.transform.localPosition;
            totalBounds.Encapsulate(_text.MeshBounds);

            _scale = Mathf.Min(
                DefaultScreenWidth * 0.95f / totalBounds.size.x,
                DefaultScreenHeight * 0.95f / totalBounds.size.y
            );
            _text.transform.localPosition -= totalBounds.center * _scale;
            _text.transform.localScale = Vector3.one * _scale;
            _lastPos = _text.transform.localPosition;
            _lastWord.transform.localPosition = (_lastWord.transform.localPosition - totalBounds.center) * _scale;
            _lastWord.transform.localScale = Vector3.zero;

            var pos = _text.transform.localPosition;
            pos.y = (H * 1.1f * n * 0.5f + T - H * 0.05f) * _scale;
            _text.transform.localPosition = pos;

            // One screen width in the text's unscaled units; for example, _scale 0.5 gives 2 W,
            // which becomes exactly W after scaling, parking each word just off the right edge.
            var dx = DefaultScreenWidth / _scale;
            foreach (var e in _text)
            {
                pos = e.transform.localPosition;
                pos.x += dx;
                e.transform.localPosition = pos;
            }
        }

        public override void OnWordStart(LyricElement el)
        {
            LeanTween.delayedCall(gameObject, 0.4f, () =>
            {
                // Instead of sliding the hidden element, the text returns to its stored height and
                // the big word grows from zero, both overshooting with easeOutBack.
                if (el.Index == _text.ChildCount - 1)
                {
                    LeanTween
                        .moveLocalY(_text.gameObject, _lastPos.y, 0.3f)
                        .setEase(LeanTweenType.easeOutBack);
                    LeanTween
                        .scale(_lastWord.gameObject, Vector3.one * 1f * _scale, 0.3f)
                        .setEase(LeanTweenType.easeOutBack);
                }
                else
                {
                    var trans = _text[el.Index];
                    var x = trans.transform.localPosition.x - DefaultScreenWidth / _text.transform.localScale.x;
                    LeanTween
                        .moveLocalX(trans.gameObject, x, 0.1f)
                        .setDelay(0.2f);
                }
            });
        }

        public override void Cleanup(Spark.MotionInfo nextMotionInfo)
        {
            var nextPre = nextMotionInfo?.Pre ?? 0f;
            var delay = Mathf.Max(0f, 0.4f - nextPre);
            LeanTween.delayedCall(gameObject, delay, () =>
            {
                var maskId = MaterialLibrary.GetNextMaskId();
                var hw = DefaultScreenWidth * 0.5f;
                var h = DefaultScreenHeight / 7f;
                // Seven H/7 bands stacked from the bottom. Even bands sit on the left edge and odd
                // bands on the right, mirrored by scale -1, so as their width shrinks to zero,
                // alternate bands retract to opposite sides, all gone by 0.3 s.
                for (var i = 0; i < 7; i++)
                {
                    var sign = i % 2 == 0 ? 1 : -1;
                    var mask = NewShapeMesh("Mask", MaterialLibrary.CreateMask(maskId));
                    mask.Filled = true;
                    mask.Color = Color.yellow;
                    mask.Rectangle(0f, -DefaultScreenHeight * 0.5f, DefaultScreenWidth, h);
                    mask.transform.localPosition = new Vector3(-hw * sign, i * h);
                    mask.transform.localScale = new Vector3(sign, 1f, 1f);

                    LeanTween.scaleX(mask.gameObject, 0f, 0.15f)
                        .setDelay(UnityEngine.Random.Range(0f, 0.15f));
                }

                _text.Mask = maskId;
                _lastWord.Mask = maskId;

                LeanTween.delayedCall(gameObject, 0.3f, () =>
                {
                    Destroy(gameObject);
                });
            });
            base.Cleanup(nextMotionInfo);
        }
    }
}
