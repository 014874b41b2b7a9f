/*
 * Base for the Happy sub-motions: it keeps the Happy parent, the current lyric event, a motion
 * type and one container. Subclasses override the empty virtual hooks StartAnimation, OnWordStart,
 * OnWordEnd and Update. Helpers place the container at a screen corner or the centre, build lyric
 * text meshes sized by font size or by a target width, and make layered child objects. The text
 * helpers parent to _container, so _CreateContainer must run before them. Dispose destroys that
 * container and drops the parent and event.
 */
using UnityEngine;
using System;
using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy {
    /// <summary>
    /// Happyモーション系の基底クラス
    /// </summary>
    public class HpySubMotion : IDisposable {
        protected Happy _parent;
        protected LyricEventArgs _ev;
        protected HpyMotionType _type;
        protected GameObject _container;
        protected int _num;

        public HpySubMotion(Happy parent) {
            _parent = parent;
        }

        public HpyMotionType type {
            get { return this._type; }
        }

        public int num {
            get { return this._num; }
        }

        /// <summary>
        /// Overrides can release their own objects and then call this, as HpyMotionWait does.
        /// </summary>
        public virtual void Dispose() {
            _DisposeContainer();
            _parent = null;
            _ev = null;
        }

        public virtual void StartAnimation(LyricEventArgs ev) {

        }

        public virtual void OnWordStart(LyricEventArgs ev) {

        }

        public virtual void OnWordEnd(LyricEventArgs ev) {

        }

        protected GameObject _CreateContainer(HpyOrigin origin = HpyOrigin.CENTER) {
            _container = new GameObject();
            // Uses the parent's ID as the layer.
            _container.layer = _parent.ID;
            _container.transform.SetParent(_parent.transform);
            _container.AddComponent<HpyAutoDispose>();
            Vector2 screen = HpyUtil.ScreenSize();
            Vector3 pos = new Vector3();
            // With a 1920 x 1080 screen, TOP_LEFT puts the container at (-960, 540); every other
            // origin leaves it at the centre.
            switch (origin) {
                case HpyOrigin.TOP_LEFT:
                    pos.x = -screen.x * 0.5f;
                    pos.y = screen.y * 0.5f;
                    break;
                case HpyOrigin.TOP_RIGHT:
                    pos.x = screen.x * 0.5f;
                    pos.y = screen.y * 0.5f;
                    break;
                case HpyOrigin.BOTTOM_LEFT:
                    pos.x = -screen.x * 0.5f;
                    pos.y = -screen.y * 0.5f;
                    break;
                case HpyOrigin.BOTTOM_RIGHT:
                    pos.x = screen.x * 0.5f;
                    pos.y = -screen.y * 0.5f;
                    break;
                default:
                    pos.x = 0f;
                    pos.y = 0f;
                    break;
            }
            _container.transform.localPosition = pos;
            return _container;
        }

        protected void _DisposeContainer() {
            // Unity's bool check is false for a destroyed object as well as for null.
            if (_container) {
                UnityEngine.Object.Destroy(_container);
                _container = null;
            }
        }

        /// <summary>
        /// 歌詞のTextMeshコンポーネントを作成する
        /// </summary>
        public LyricTextMesh CreateText(LyricEventArgs ev, LyricTextMeshOrigin origin = LyricTextMeshOrigin.TopLeft, float size = 100.0f) {
            // The mesh goes under _container, which must already exist.
            LyricTextMesh mesh = LyricTextMesh.Create(ev.Element, this._parent.atlas, size, origin, _parent.tracking);
            mesh.gameObject.layer = this._parent.ID;
            mesh.transform.SetParent(_container.transform);
            return mesh;
        }

        /// <summary>
        /// 指定した幅に合わせて歌詞のサイズを調整したTextMeshコンポーネントを作成する
        /// </summary>
        public LyricTextMesh CreateTextFromWidth(LyricEventArgs ev, float width = 100f, LyricTextMeshOrigin origin = LyricTextMeshOrigin.TopLeft) {
            // Built once at size 100 to measure, then destroyed and rebuilt at the size that fits
            // the requested width.
            LyricTextMesh mesh = LyricTextMesh.Create(ev.Element, this._parent.atlas, 100f, origin, _parent.tracking);
            float size = HpyUtil.GetFontSizeFromMeshWidth(mesh, width);
            UnityEngine.Object.Destroy(mesh.gameObject);
            mesh = null;
            mesh = LyricTextMesh.Create(ev.Element, this._parent.atlas, size, origin, _parent.tracking);
            mesh.gameObject.layer = this._parent.ID;
            mesh.transform.SetParent(_container.transform);
            return mesh;
        }

        /// <summary>
        /// Reads the stored _ev rather than a passed event, so a subclass must have set _ev before
        /// calling.
        /// </summary>
        public LyricTextMesh CreateTextFromIndex(int index, float width = 100f, LyricTextMeshOrigin origin = LyricTextMeshOrigin.TopLeft) {
            LyricTextMesh mesh = LyricTextMesh.Create(_ev.Element, this._parent.atlas, 100f, origin, _parent.tracking);
            // The size fits only the chosen child's width to the target, not the whole text.
            float size = HpyUtil.GetFontSizeFromMeshWidth(mesh[index], width);
            UnityEngine.Object.Destroy(mesh.gameObject);
            mesh = null;
            mesh = LyricTextMesh.Create(_ev.Element, this._parent.atlas, size, origin, _parent.tracking);
            mesh.gameObject.layer = this._parent.ID;
            mesh.transform.SetParent(_container.transform);
            // Every other child is made fully transparent, and the chosen child moves to the
            // mesh's local origin.
            for (int i = 0, l = mesh.ChildCount; i < l; i++) {
                if (i != index) mesh[i].Alpha = 0f;
                else {
                    mesh[i].transform.localPosition = new Vector3();
                }
            }
            return mesh;
        }

        public virtual void Update() {

        }

        protected GameObject _CreateGameObject(int layer, GameObject parent = null) {
            // The name carries the motion type; the parent defaults to the Happy object's
            // transform.
            GameObject obj = new GameObject("go" + this._type.ToString());
            obj.layer = layer;
            obj.transform.SetParent(parent == null ? _parent.transform : parent.transform);
            obj.AddComponent<HpyAutoDispose>();
            return obj;
        }
    }
}
