/*
 * Gives one word an idle drift driven by Perlin noise and a reduced scale. `Open` tweens it into
 * its laid-out place at full size and later lets it relax back. It also fades the word in as soon
 * as it is created.
 */
using UnityEngine;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Excite
{
    class WordMotion : MonoBehaviour
    {
        Vector3 _origin;
        float[] _offset;
        /// <summary>
        /// How far the word is pulled into place, from 0 (drifting at scale 0.3) to 1 (at its
        /// origin at full scale).
        /// </summary>
        float _alpha;
        LyricTextMeshElement _text;

        public WordMotion() {}

        void Awake()
        {
            // Captures the position set by the layout, so the drift is applied around it.
            _origin = transform.localPosition;
            _offset = new[]
            {
                Random.value * 1000,
                Random.value * 1000,
                Random.value * 1000,
                Random.value * 1000,
                Random.value * 1000,
                Random.value * 1000,
                Random.value * 1000,
                Random.value * 1000,
                Random.value * 1000
            };
            _text = GetComponent<LyricTextMeshElement>();
            _text.Alpha = 0;
            LeanTween.value(gameObject, _text.Alpha, 1, 1.5f)
                .setEase(LeanTweenType.easeOutSine)
                .setOnUpdate((float value) => { _text.Alpha = value; });
        }

        void Update()
        {
            // With `_alpha` at 0, the drift reaches ±500 in x, ±250 in y and 0 to 500 in z. At 1,
            // the word sits exactly at its origin.
            var closeness = 1 - _alpha;
            var position = _origin;
            position.x += (Mathf.PerlinNoise(_offset[0], _offset[1]) - 0.5f) * 1000 * closeness;
            position.y += (Mathf.PerlinNoise(_offset[2], _offset[3]) - 0.5f) * 500 * closeness;
            position.z += (Mathf.PerlinNoise(_offset[4], _offset[5])) * 500 * closeness;
            // Advancing one coordinate of each noise lookup a little per frame gives slow, smooth
            // wandering.
            _offset[0] += 0.003f;
            _offset[2] += 0.002f;
            _offset[4] += 0.002f;
            transform.localPosition = position;
            transform.localScale = Vector3.one * (0.3f + _alpha * 0.7f);
        }

        public void Open(float duration)
        {
            // After 1 second, pulls the word in over 0.7 seconds. It then holds for `duration` −
            // 0.7 seconds and releases over 3 seconds.
            LeanTween.value(gameObject, 0, 1, 0.7f)
                .setDelay(1)
                .setEase(LeanTweenType.easeInOutCubic)
                .setOnUpdate((float value) => { _alpha = value; })
                .setOnComplete(() =>
                {
                    LeanTween.value(gameObject, 1, 0, 3f)
                        .setDelay(duration - 0.7f)
                        .setEase(LeanTweenType.easeInOutSine)
                        .setOnUpdate((float value) => { _alpha = value; });
                });
        }

        void OnDestroy()
        {
            // Cancels this word's tweens so their callbacks stop once the component is destroyed.
            LeanTween.cancel(gameObject);
        }
    }
}
