/*
 * Draws flat four-vertex quads with per-vertex colours. HpyShape builds a container under the
 * given parent and an inner object with a mesh renderer and filter. Subclasses work out the four
 * corners, set _size and then call CreateMesh, which builds the mesh, gives it a vertex-colour
 * material and shifts the inner object so the chosen origin sits at the container's origin. The
 * public gameObject and transform are the container, so callers move, scale, tween and show that,
 * not the inner object. _CreateColor supplies the matching colours and Dispose removes the mesh,
 * tweens and both objects.
 */
using System;
using UnityEngine;

namespace LyricSpeaker.Motions.Happy
{
    internal class HpyShape
    {
        private GameObject _parent;
        private GameObject _con;
        /// <summary>
        /// Inner object holding the mesh; only its local offset is changed here.
        /// </summary>
        protected GameObject _gameObject;
        private Mesh _mesh;
        /// <summary>
        /// Must be set by the subclass before CreateMesh, which reads it for the origin offset.
        /// </summary>
        protected Rect _size;
        protected HpyOrigin _origin;
        /// <summary>
        /// Copied into the alpha of every vertex colour.
        /// </summary>
        private float _alpha = 1.0f;

        public HpyShape(GameObject parent, HpyOrigin o = HpyOrigin.CENTER, float alpha = 1.0f)
        {
            this._parent = parent;
            this._origin = o;
            this._alpha = alpha;
            // Container that callers transform; it keeps the parent's layer.
            this._con = new GameObject();
            this._con.layer = this._parent.layer;
            this._con.transform.SetParent(this._parent.transform);
            this._con.AddComponent<HpyAutoDispose>();
            this._gameObject = new GameObject();
            this._gameObject.AddComponent<MeshRenderer>();
            this._gameObject.AddComponent<MeshFilter>();
            this._gameObject.AddComponent<HpyAutoDispose>();
            this._gameObject.layer = this._con.layer;
            this._gameObject.transform.SetParent(this._con.transform);
        }

        /// <summary>
        /// Returns the container, not the inner mesh object.
        /// </summary>
        public GameObject gameObject
        {
            get { return this._con; }
        }

        public Transform transform
        {
            get { return this._con.transform; }
        }

        public float width
        {
            get { return this._size.width; }
        }

        public float height
        {
            get { return this._size.height; }
        }

        public HpyOrigin origin
        {
            get { return _origin; }
        }

        /// <summary>
        /// Expects four vertices and colours in the order top-left, top-right, bottom-left,
        /// bottom-right.
        /// </summary>
        protected void CreateMesh(Vector3[] vertices, Color[] colors)
        {
            this._mesh = new Mesh();
            this._mesh.vertices = vertices;
            // Two triangles over that vertex order cover the quad.
            this._mesh.triangles = new int[]{0, 1, 2, 1, 3, 2};
            this._mesh.colors = colors;
            this._mesh.RecalculateNormals();
            this._mesh.RecalculateBounds();
            this._mesh.MarkDynamic();
            this._mesh.Optimize();
            this._gameObject.GetComponent<MeshFilter>().sharedMesh = this._mesh;
            Material material = new Material(Shader.Find("Happy/VertexColor"));
            MeshRenderer meshRenderer = this._gameObject.GetComponent<MeshRenderer>();
            meshRenderer.material = material;
            // With height 200 and TOP, the inner object sits at y = -100, so the quad spans 0 to
            // -200 and the container's origin is its top edge. CENTER and the corner values get no
            // offset.
            switch (_origin)
            {
                case HpyOrigin.TOP: _gameObject.transform.localPosition = new Vector3(0, -_size.height * 0.5f); break;
                case HpyOrigin.BOTTOM: _gameObject.transform.localPosition = new Vector3(0, _size.height * 0.5f); break;
                case HpyOrigin.RIGHT: _gameObject.transform.localPosition = new Vector3(-_size.width * 0.5f, 0); break;
                case HpyOrigin.LEFT: _gameObject.transform.localPosition = new Vector3(_size.width * 0.5f, 0); break;
            }
        }

        /// <summary>
        /// Colours follow the vertex order top-left, top-right, bottom-left, bottom-right; minWhite
        /// is the lightest grey used.
        /// </summary>
        protected Color[] _CreateColor(HpyShapeColorType colorType, float minWhite = 0.5f)
        {
            float whiteMin = minWhite;
            switch (colorType)
            {
                // Black along the top, fading to minWhite grey along the bottom.
                case HpyShapeColorType.GRD_TOP_BOTTOM:
                    return new Color[]{
                               new Color(0f, 0f, 0f, this._alpha),
                               new Color(0f, 0f, 0f, this._alpha),
                               new Color(whiteMin, whiteMin, whiteMin, this._alpha),
                               new Color(whiteMin, whiteMin, whiteMin, this._alpha)
                           };
                case HpyShapeColorType.GRD_BOTTOM_TOP:
                    return new Color[]{
                               new Color(whiteMin, whiteMin, whiteMin, this._alpha),
                               new Color(whiteMin, whiteMin, whiteMin, this._alpha),
                               new Color(0f, 0f, 0f, this._alpha),
                               new Color(0f, 0f, 0f, this._alpha)
                           };
                // Corner gradient: top-right black, bottom-left minWhite, the other two corners
                // half of minWhite.
                case HpyShapeColorType.GRD_TOP_RIGHT:
                    return new Color[]{
                               new Color(whiteMin * 0.5f, whiteMin * 0.5f, whiteMin * 0.5f, this._alpha),
                               new Color(0f, 0f, 0f, this._alpha),
                               new Color(whiteMin, whiteMin, whiteMin, this._alpha),
                               new Color(whiteMin * 0.5f, whiteMin * 0.5f, whiteMin * 0.5f, this._alpha)
                           };
                case HpyShapeColorType.GRD_TOP_LEFT:
                    return new Color[]{
                               new Color(0f, 0f, 0f, this._alpha),
                               new Color(whiteMin * 0.5f, whiteMin * 0.5f, whiteMin * 0.5f, this._alpha),
                               new Color(whiteMin * 0.5f, whiteMin * 0.5f, whiteMin * 0.5f, this._alpha),
                               new Color(whiteMin, whiteMin, whiteMin, this._alpha)
                           };
                case HpyShapeColorType.GRD_BOTTOM_RIGHT:
                    return new Color[]{
                               new Color(whiteMin, whiteMin, whiteMin, this._alpha),
                               new Color(whiteMin * 0.5f, whiteMin * 0.5f, whiteMin * 0.5f, this._alpha),
                               new Color(whiteMin * 0.5f, whiteMin * 0.5f, whiteMin * 0.5f, this._alpha),
                               new Color(0f, 0f, 0f, this._alpha)
                           };
                case HpyShapeColorType.GRD_BOTTOM_LEFT:
                    return new Color[]{
                               new Color(whiteMin * 0.5f, whiteMin * 0.5f, whiteMin * 0.5f, this._alpha),
                               new Color(whiteMin, whiteMin, whiteMin, this._alpha),
                               new Color(0f, 0f, 0f, this._alpha),
                               new Color(whiteMin * 0.5f, whiteMin * 0.5f, whiteMin * 0.5f, this._alpha)
                           };
                case HpyShapeColorType.BLACK:
                    return new Color[]{
                               new Color(0f, 0f, 0f, this._alpha),
                               new Color(0f, 0f, 0f, this._alpha),
                               new Color(0f, 0f, 0f, this._alpha),
                               new Color(0f, 0f, 0f, this._alpha)
                           };
                case HpyShapeColorType.WHITE:
                    return new Color[]{
                               new Color(1f, 1f, 1f, this._alpha),
                               new Color(1f, 1f, 1f, this._alpha),
                               new Color(1f, 1f, 1f, this._alpha),
                               new Color(1f, 1f, 1f, this._alpha)
                           };
            }
            // Solid red for any colour type not listed above.
            return new Color[]{
                       new Color(1f, 0f, 0f, this._alpha), new Color(1f, 0f, 0f, this._alpha),
                       new Color(1f, 0f, 0f, this._alpha), new Color(1f, 0f, 0f, this._alpha), };
        }

        /// <summary>
        /// Destroys the mesh, then cancels tweens on the container, where LeanTween calls made
        /// through gameObject land, before destroying both objects.
        /// </summary>
        public void Dispose()
        {
            // The mesh is cleared and destroyed separately because it is an asset made in code,
            // not a component of either object.
            if (this._mesh != null)
            {
                this._mesh.Clear();
                UnityEngine.Object.Destroy(this._mesh);
                this._mesh = null;
            }
            if (this._gameObject != null)
            {
                LeanTween.cancel(this.gameObject);
                UnityEngine.Object.Destroy(this._gameObject);
                this._gameObject = null;
                // The container is removed inside the same check, so a second Dispose skips this
                // whole block.
                UnityEngine.Object.Destroy(this._con);
                this._con = null;
            }
            this._parent = null;
        }
    }

    /// <summary>
    /// Axis-aligned rectangle centred on the inner object; rect supplies only width and height.
    /// </summary>
    internal class HpyShapeBox : HpyShape
    {
        public HpyShapeBox(Rect rect, GameObject parent, HpyShapeColorType colorType = HpyShapeColorType.WHITE,
                           HpyOrigin o = HpyOrigin.CENTER, float alpha = 1.0f, float minWhite = 0.5f) : base(parent, o, alpha)
        {
            Vector3[] v = new Vector3[]{new Vector3(-rect.width * 0.5f, rect.height * 0.5f),
                                        new Vector3(rect.width * 0.5f, rect.height * 0.5f),
                                        new Vector3(-rect.width * 0.5f, -rect.height * 0.5f),
                                        new Vector3(rect.width * 0.5f, -rect.height * 0.5f)
                                       };
            Color[] c = this._CreateColor(colorType, minWhite);
            this._size = rect;
            this.CreateMesh(v, c);
        }
    }

    /// <summary>
    /// Rectangle whose top edge shifts right and bottom edge shifts left, giving a slant.
    /// </summary>
    internal class HpyParallelogram : HpyShape
    {
        public HpyParallelogram(Rect rect, float degree, GameObject parent, HpyShapeColorType colorType =
            HpyShapeColorType.WHITE, HpyOrigin o = HpyOrigin.CENTER, float alpha = 1.0f) : base(parent, o, alpha)
        {
            // Height 100 at 30° gives offset 200, so each edge shifts 25 units, one eighth of the
            // offset.
            float offset = rect.height / Mathf.Sin(degree * Mathf.Deg2Rad);
            Vector3[] v = new Vector3[]{new Vector3(-rect.width * 0.5f + offset * 0.125f, rect.height * 0.5f),
                                        new Vector3(rect.width * 0.5f + offset * 0.125f, rect.height * 0.5f),
                                        new Vector3(-rect.width * 0.5f - offset * 0.125f, -rect.height * 0.5f),
                                        new Vector3(rect.width * 0.5f - offset * 0.125f, -rect.height * 0.5f)
                                       };
            // Uses the default lightest grey of 0.5.
            Color[] c = this._CreateColor(colorType);
            this._size = rect;
            this.CreateMesh(v, c);
        }
    }
}
