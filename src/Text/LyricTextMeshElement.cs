/*
 * Acts as one node in a tree of text mesh components built from Unity transform children. The
 * indexer, ChildCount and enumeration all read the LyricTextMeshElement on each child transform.
 * Each node stores its own vertices and bounds and exposes widths derived from those bounds. It
 * keeps a color whose setters raise a change flag. In the editor it outlines its glyph bounds in a
 * color picked by its depth below the owning LyricTextMesh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LyricSpeaker.Core;
using UnityEngine;

namespace LyricSpeaker.Text
{
    public class LyricTextMeshElement : MonoBehaviour, IEnumerable<LyricTextMeshElement>
    {
        protected Color _color = Color.black;

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Indexed by depth below the LyricTextMesh, so only depths 0 to 2 have a color.
        /// </summary>
        private static readonly Color[] COLORS = new Color[] {
            new Color(1, 0, 0, 0.5f), // red
            new Color(0, 1, 0, 0.5f), // green
            new Color(0, 0, 1, 0.5f), // blue
        };

        public LyricElementType Type
        {
            // Reads through Element, which must be set before Type is used.
            get { return Element.Type; }
        }
        public virtual LyricElement Element { get; set; }
        public Vector3[] Vertices { get; set; }
        public Bounds MeshBounds { get; set; }
        public Bounds GlyphBounds { get; set; }
        public Bounds VisibleGlyphBounds { get; set; }
        public float Width
        {
            get { return GlyphBounds.size.x; }
        }
        public float Height
        {
            get { return GlyphBounds.size.y; }
        }
        public float VisibleWidth
        {
            get { return VisibleGlyphBounds.size.x; }
        }
        public float VisibleHeight
        {
            get { return VisibleGlyphBounds.size.y; }
        }
        public float OriginalWidth
        {
            get
            {
                // Sums the children's glyph widths, not this node's own bounds. A node with no
                // children gives 0.
                var sum = 0f;
                for (var i = 0; i < ChildCount; i++) {
                    sum += this[i].Width;
                }
                return sum;
            }
        }
        public Color Color
        {
            get { return _color; }
            set { _color = value; HasColorChanged = true; }
        }
        public float Alpha
        {
            get { return _color.a; }
            // Assigning a single component works because _color is a field. The same write through
            // the Color property would not compile, since Color is a struct returned by value.
            set { _color.a = value; HasColorChanged = true; }
        }
        /// <summary>
        /// Set by both color setters and never cleared here, so whatever applies the color has to
        /// reset it.
        /// </summary>
        public bool HasColorChanged { get; set; }
        public int ChildCount
        {
            get { return transform.childCount; }
        }
        public LyricTextMeshElement this[int i]
        {
            // Gives null for a child that lacks this component; the enumerator behaves the same
            // way.
            get { return transform.GetChild(i).GetComponent<LyricTextMeshElement>(); }
        }
        public IEnumerator<LyricTextMeshElement> GetEnumerator()
        {
            for (int i = 0, n = transform.childCount; i < n; i++) {
                yield return transform.GetChild(i).GetComponent<LyricTextMeshElement>();
            }
        }

        public override string ToString()
        {
            return string.Format("[LyricTextMeshElement name={0}, GlyphBounds={1}, VisibleGlyphBounds={2}]",
                name, GlyphBounds, VisibleGlyphBounds);
        }

        public void OnDrawGizmosSelected()
        {
            var depth = 0;
            var parent = transform;
            // Climbs from this transform until one carries a LyricTextMesh, counting the steps.
            // The count is 0 when this object carries it itself.
            while (parent.GetComponent<LyricTextMesh>() == null) {
                parent = parent.parent;
                depth++;
            }

            Gizmos.color = COLORS[depth];
            var minX = GlyphBounds.min.x;
            var maxX = GlyphBounds.max.x;
            var minY = GlyphBounds.min.y;
            var maxY = GlyphBounds.max.y;
            var z = GlyphBounds.min.z;

            // Bounds are local, so each corner is moved into world space. The outline is drawn at
            // the bounds' minimum z.
            var a = transform.TransformPoint(minX, minY, z);
            var b = transform.TransformPoint(maxX, minY, z);
            var c = transform.TransformPoint(maxX, maxY, z);
            var d = transform.TransformPoint(minX, maxY, z);

            Gizmos.DrawLine(a, b);
            Gizmos.DrawLine(b, c);
            Gizmos.DrawLine(c, d);
            Gizmos.DrawLine(d, a);
        }
    }
}
