/*
 * Draws four concentric black circles on a ShapeMesh that grow outward one after another. Start
 * sets up the mesh and starts four tweens, each 0.1 s later than the one before, that write into a
 * shared radius array. Update rebuilds the mesh from that array every frame. The last tween
 * destroys the object when it finishes, and OnDestroy cancels any tweens still running.
 */
using LibTessDotNet;
using UnityEngine;

namespace LyricSpeaker.Motions.Spark
{
    class Ripple : MonoBehaviour
    {
        private LyricSpeaker.Graphics.ShapeMesh _shape;
        private float[] _r;

        void Start()
        {
            _shape = GetComponent<LyricSpeaker.Graphics.ShapeMesh>();
            _shape.Color = Color.black;
            _shape.Filled = true;
            // Even-odd filling makes each overlapping circle cancel the one inside it, so the
            // nested discs show as alternating rings rather than one solid disc.
            _shape.Winding = WindingRule.EvenOdd;

            _r = new float[4];
            LeanTween.value(gameObject, 0, 100, 0.6f)
            .setEase(LeanTweenType.easeOutCubic)
            .setOnUpdate((float v) => {
                _r[0] = v;
            });

            LeanTween.value(gameObject, 0, 100, 0.6f)
            .setDelay(0.1f)
            .setEase(LeanTweenType.easeOutCubic)
            .setOnUpdate((float v) => {
                _r[1] = v;
            });

            LeanTween.value(gameObject, 0, 100, 0.6f)
            .setDelay(0.2f)
            .setEase(LeanTweenType.easeOutCubic)
            .setOnUpdate((float v) => {
                _r[2] = v;
            });

            // This tween starts at 0.3 s and ends at 0.9 s, after the other three (which end at
            // 0.6, 0.7 and 0.8 s), so it alone destroys the object.
            LeanTween.value(gameObject, 0, 100, 0.6f)
            .setDelay(0.3f)
            .setEase(LeanTweenType.easeOutCubic)
            .setOnUpdate((float v) => {
                _r[3] = v;
            })
            .setDestroyOnComplete(true);
        }

        void Update()
        {
            _shape.Clear();
            foreach (var r in _r)
            {
                // A radius stays 0 until its delayed tween first updates, so rings that have not
                // started yet add nothing to the mesh.
                if (r > 0)
                    _shape.Circle(0, 0, r);
            }
        }

        void OnDestroy()
        {
            LeanTween.cancel(gameObject);
        }
    }
}
