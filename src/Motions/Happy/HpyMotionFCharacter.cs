/*
 * Animates one glyph of a lyric mesh onto a spiral path into its laid-out position. Start measures
 * the glyph's distance and angle from a centre point, then tweens the angle back one and a half
 * turns while a vertical lift falls to zero, so the glyph swings down from above the screen and
 * lands where it was laid out. _OnUpdate passes each tweened value to _SetPos, which writes the
 * position and tilt. Dispose cancels the glyph's tweens and drops the mesh.
 */
using UnityEngine;

using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
    class HpyMotionFCharacter
    {
        private int _id;
        private LyricTextMeshElement _mesh;

        /// <summary>
        /// Stays at the origin, so the spiral is centred on the local origin of the mesh's parent.
        /// </summary>
        private Vector2 _center = new Vector2();
        private float _radius;
        private Vector3 _posOffset;
        private Vector3 _p = new Vector3();

        public HpyMotionFCharacter(int id, LyricTextMeshElement mesh, Happy hpy = null)
        {
            this._id = id;
            this._mesh = mesh;
        }

        public LyricTextMeshElement mesh
        {
            get
            { return this._mesh; }
        }

        public void Dispose()
        {
            if (this._mesh != null)
            {
                LeanTween.cancel(this._mesh.gameObject);
                this._mesh = null;
            }
        }

        public void Start(float time = 0f, float delay = 0f)
        {
            var x = this._center.x - this._mesh.transform.localPosition.x;
            var y = this._center.y - this._mesh.transform.localPosition.y;
            this._radius = Mathf.Sqrt(x * x + y * y);
            // Negated and minus 90 because _SetPos takes sin for x and cos for y, and x, y point
            // from the glyph to the centre.
            var Deg = -Mathf.Atan2(y, x) * Mathf.Rad2Deg - 90f;
            // 540 degrees is one and a half turns, and the tween unwinds it to Deg. At Deg,
            // _SetPos reproduces the laid-out position: a glyph at (1, 0) gives Deg = -270, and
            // sin/cos put it back at (1, 0).
            var rotateDeg = Deg + 540;

            // Starts the glyph 1.25 screen heights above its spiral position; the y component of
            // the tween brings this to 0.
            this._posOffset = new Vector3(0f, HpyUtil.ScreenSize().y * 1.25f);

            // Places the glyph at its start pose at once, so it does not sit at its final spot
            // during the delay.
            this._SetPos(rotateDeg);
            // The tweened vector packs the angle (x), the lift (y) and the glyph tilt in degrees
            // (z, from 10 to 0). Each id adds 0.01 s, so glyph 30 starts 0.3 s after glyph 0.
            LeanTween.value(this._mesh.gameObject, new Vector3(rotateDeg, this._posOffset.y, 10), new Vector3(Deg, 0, 0), time).setEase(LeanTweenType.easeInOutCubic).setDelay(delay + this._id * 0.01f).setOnUpdateVector3(this._OnUpdate);
        }

        private void _OnUpdate(Vector3 value)
        {
            this._posOffset.y = value.y;
            this._SetPos(value.x, value.z);
        }

        private void _SetPos(float degree = 0f, float charaDeg = 0f)
        {
            var rad = degree * Mathf.Deg2Rad;
            this._p.x = this._center.x + Mathf.Sin(rad) * this._radius + this._posOffset.x;
            this._p.y = this._center.y + Mathf.Cos(rad) * this._radius + this._posOffset.y;
            this._mesh.transform.localPosition = this._p;
            this._mesh.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, charaDeg));
        }

    }
}
