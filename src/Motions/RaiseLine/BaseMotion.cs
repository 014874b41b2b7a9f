using System.Collections.Generic;
using LyricSpeaker.Graphics;
using UnityEngine;

namespace LyricSpeaker.Motions.RaiseLine
{
    /// <summary>
    /// A wait screen of the raise-line motion: it is "waiting" from its creation until its
    /// stage-in, when the camera rig turns to face it, and it cleans up at its stage-out.
    /// </summary>
    public class BaseMotion : MonoBehaviour
    {
        internal RaiseLine _parent;
        internal bool _isFirst;
        internal bool _isWait;
        internal bool _isStart;
        internal bool _isHide;
        internal float _rot;
        internal List<Shape> _shapes;

        private float _rotMotionTime;

        /// <summary>
        /// The camera turn takes the sequencer offset, the time from the stage-in to the wait.
        /// </summary>
        internal void _SetRotMotionTime()
        {
            _rotMotionTime = _parent.sequencer.Offset;
        }

        internal void _SetStartCallBack(float t)
        {
            LeanTween.delayedCall(gameObject, t, _eStageIn);
        }

        /// <summary>
        /// The first wait is faced at once; later ones are turned to. A wait hidden by a line
        /// that has already started leaves the camera alone.
        /// </summary>
        private void _eStageIn()
        {
            _isWait = false;
            if (!_isHide)
            {
                _parent.TurnTo(_rot, _isFirst ? 0.0f : _rotMotionTime);
            }
        }

        internal void _eStageOut()
        {
            foreach (var shape in _shapes)
            {
                shape.Dispose();
            }
            _shapes.Clear();
            Destroy(gameObject);
        }

        /// <summary>
        /// A black square of side size under this object; a blank one is only its outline.
        /// </summary>
        internal GameObject MakeShape(float size, bool blank)
        {
            var obj = new GameObject("Shape");
            obj.layer = gameObject.layer;
            obj.transform.SetParent(transform, false);

            var builder = new ShapeMeshBuilder();
            builder.Filled = !blank;
            builder.LineWidth = 1.0f;
            builder.Rectangle(-size * 0.5f, -size * 0.5f, size, size);
            builder.Update();
            obj.AddComponent<MeshFilter>().sharedMesh = builder.Mesh;

            var material = new Material(Shader.Find("Lyric Speaker/Color"));
            material.SetColor("_Color", Color.black);
            obj.AddComponent<MeshRenderer>().sharedMaterial = material;
            return obj;
        }

        /// <summary>
        /// Whether p lies on the screen, whose centre is the origin.
        /// </summary>
        internal bool _ContainPoint(Rect screen, Vector3 p)
        {
            return Mathf.Abs(p.x) <= screen.width * 0.5f && Mathf.Abs(p.y) <= screen.height * 0.5f;
        }

        /// <summary>
        /// A random point on the screen, up to two screen heights in front of or behind it.
        /// </summary>
        internal Vector3 _GetBlackPos()
        {
            var screen = Utils.ScreenSize();
            return new Vector3(Random.Range(-screen.width * 0.5f, screen.width * 0.5f),
                Random.Range(-screen.height * 0.5f, screen.height * 0.5f),
                Random.Range(-screen.height * 2.0f, screen.height * 2.0f));
        }
    }
}
