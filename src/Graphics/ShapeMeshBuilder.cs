/*
 * Builds a Unity mesh from a vector path drawn in the style of a 2D canvas. Path calls (MoveTo,
 * LineTo, curves, arcs, shapes, Close) append points to a list of polylines, and Update later
 * turns those polylines into triangles or lines on Mesh. Filled paths are triangulated by the
 * LibTessDotNet tessellator under the chosen winding rule. Stroked paths may first be cut into
 * dashes, then become a line-topology mesh when the width is at most 1, or triangles with caps and
 * joins computed here. Each build writes unshared vertices with sequential indices and derives UVs
 * from the mesh bounds, and most path calls and style setters only mark the builder dirty so
 * nothing reaches the mesh until Update runs.
 */
using UnityEngine;
using System.Collections.Generic;
using LibTessDotNet;

namespace LyricSpeaker.Graphics {
    public class ShapeMeshBuilder {
        /// <summary>
        /// Subpaths in drawing order; the last entry is the one path calls extend, and the dash and
        /// 1px builders rewrite or extend entries in place.
        /// </summary>
        protected List<Polyline> _polylines;
        protected Tess _tessellator;
        /// <summary>
        /// Dirty flag: set by most path calls and setters, cleared by Update after a rebuild or
        /// when Mesh is null.
        /// </summary>
        protected bool _needsRedraw;
        /// <summary>
        /// Left at its default value, Butt, the first LineCaps member.
        /// </summary>
        protected LineCaps _lineCap;

        /// <summary>
        /// Segment count passed to Polyline.Arc; round caps and round joins also step by 360 /
        /// resolution degrees in integer division, so 50 gives 7-degree steps.
        /// </summary>
        protected int _circleResolution = 50;

        protected int _curveResolution = 10;

        protected bool _isFill = true;

        protected float _lineWidth = 10f;
        protected WindingRule _windingMode = WindingRule.Positive;
        /// <summary>
        /// Compared against the miter distance divided by the full line width in BuildStrokeMesh.
        /// </summary>
        protected float _miterLimit = 2f;
        protected LineJoins _lineJoin = LineJoins.Miter;
        /// <summary>
        /// Alternating on and off lengths, starting with an on length; null or empty gives a solid
        /// stroke.
        /// </summary>
        protected float[] _lineDash;


        /// <summary>
        /// Starts with one empty polyline so the first path call has a subpath to extend, and sets
        /// the dirty flag so the first Update writes the mesh even for an empty path.
        /// </summary>
        public ShapeMeshBuilder(Mesh mesh = null) {
            Mesh = mesh ?? new Mesh();
            _polylines = new List<Polyline>();
            _polylines.Add(new Polyline());
            _tessellator = new Tess();
            _needsRedraw = true;
        }
        public Mesh Mesh {get; set;}
        public int CircleResolution {
            get { return _circleResolution; }
            set {
                // Values below 2 are raised to 2 rather than rejected.
                _circleResolution = Mathf.Max(2, value);
                _needsRedraw = true;
            }
        }
        public int CurveResolution {
            get { return _curveResolution; }
            set {
                _curveResolution = Mathf.Max(2, value);
                _needsRedraw = true;
            }
        }

        public bool Filled {
            get { return _isFill; }
            set {
                _isFill = value;
                _needsRedraw = true;
            }
        }

        public float LineWidth {
            get { return _lineWidth; }
            set {
                _lineWidth = value;
                _needsRedraw = true;
            }
        }
        public WindingRule WindingMode {
            get { return _windingMode; }
            set {
                _windingMode = value;
                _needsRedraw = true;
            }
        }

        /// <summary>
        /// Appends a new empty subpath when the list is empty or the last one is closed, so drawing
        /// after Close always begins a fresh subpath instead of extending the closed one.
        /// </summary>
        protected Polyline LastPolyline {
            get {
                if(_polylines.Count == 0 || 0 < _polylines.Count && _polylines[_polylines.Count - 1].isClosed()) {
                    _polylines.Add(new Polyline());
                }
                return _polylines[_polylines.Count - 1];
            }
        }
        public float MiterLimit {
            get { return _miterLimit; }
            set {
                // Zero or negative limits are ignored and leave both the limit and the dirty flag
                // unchanged.
                if(0 < value) {
                    _miterLimit = value;
                    _needsRedraw = true;
                }
            }
        }
        public LineJoins LineJoin {
            get { return _lineJoin; }
            set {
                _lineJoin = value;
                _needsRedraw = true;
            }
        }
        public LineCaps LineCap {
            get { return _lineCap; }
            set {
                _lineCap = value;
                _needsRedraw = true;
            }
        }
        public float[] LineDash {
            get { return _lineDash; }
            set {
                _lineDash = value;
                _needsRedraw = true;
            }
        }

        // Reset
        public void Clear() {
            // Drops every subpath and restarts with one empty polyline, as the constructor does;
            // style settings are kept.
            _polylines.Clear();
            _polylines = new List<Polyline>();
            _polylines.Add(new Polyline());
            _needsRedraw = true;
        }
        public void NewSubPath() {
            // Does not set the dirty flag; a subpath left with no points is removed by
            // ClearEmptyPolyline at the next Update.
            _polylines.Add(new Polyline());
        }

        // Basic
        // * Move done as special subPath.
        public void LineTo(float x, float y) {
            // Goes through LastPolyline, so a LineTo right after Close starts a new subpath at
            // this point.
            LastPolyline.LineTo(x, y);
            _needsRedraw = true;
        }
        public void LineTo(Vector2 p) {
            LineTo(p.x, p.y);
        }

        // =================================================================
        // other methods of path
        // =================================================================
        public void MoveTo(float x, float y) {
            // A new subpath opens only when the current one already has points; on an empty
            // subpath the point just becomes its first point.
            if(0 < LastPolyline.NumPoints) {
                NewSubPath();
            }
            LastPolyline.LineTo(x, y);
            _needsRedraw = true;
        }
        public void MoveTo(Vector2 p) {
            MoveTo(p.x, p.y);
        }
        public void CurveTo(float x, float y) {
            LastPolyline.CurveTo(new Vector2(x, y), _curveResolution);
            _needsRedraw = true;
        }
        public void BezierTo(float cx1, float cy1, float cx2, float cy2, float x, float y) {
            // Passes 0 as the resolution where BezierToFast passes CurveResolution.
            LastPolyline.BezierTo(new Vector2(cx1, cy1), new Vector2(cx2, cy2), new Vector2(x, y), 0);
            _needsRedraw = true;
        }
        public void BezierToFast(float cx1, float cy1, float cx2, float cy2, float x, float y) {
            LastPolyline.BezierTo(new Vector2(cx1, cy1), new Vector2(cx2, cy2), new Vector2(x, y), _curveResolution);
            _needsRedraw = true;
        }
        public void QuadBezierTo(float cx1, float cy1, float cx2, float cy2, float x, float y) {
            // Takes two control points and an end point and samples with CurveResolution.
            LastPolyline.QuadBezierTo(new Vector2(cx1, cy1), new Vector2(cx2, cy2), new Vector2(x, y), _curveResolution);
            _needsRedraw = true;
        }

        // --------------------------------
        // Utils
        public void Arc(float x, float y, float radiusX, float radiusY, float angleBegin, float angleEnd, bool clockwise) {
            // Begins a fresh subpath when the current one has points, so the arc is not joined to
            // earlier segments; the arc is left open.
            if(0 < LastPolyline.NumPoints) {
                NewSubPath();
            }
            LastPolyline.Arc(x, y, radiusX, radiusY, angleBegin, angleEnd, clockwise, _circleResolution);
            _needsRedraw = true;
        }
        public void Triangle(float x1, float y1, float x2, float y2, float x3, float y3) {
            // MoveTo opens its own subpath and Close seals it, so the triangle is a separate
            // closed contour.
            MoveTo(x1, y1);
            LineTo(x2, y2);
            LineTo(x3, y3);
            Close();
            _needsRedraw = true;
        }
        public void Circle(float x, float y, float r) {
            if(0 < LastPolyline.NumPoints) {
                NewSubPath();
            }
            // A full 0 to 360 degree clockwise arc with equal radii, then closed.
            LastPolyline.Arc(x, y, r, r, 0f, 360, true, _circleResolution);
            Close();
            _needsRedraw = true;
        }
        public void Ellipse(float x, float y, float width, float height) {
            if(0 < LastPolyline.NumPoints) {
                NewSubPath();
            }
            // Width and height are full extents halved into radii: width 100 gives radiusX 50.
            LastPolyline.Arc(x, y, width * 0.5f, height * 0.5f, 0f, 360, true, _circleResolution);
            Close();
            _needsRedraw = true;
        }
        public void Rectangle(float x, float y, float w, float h) {
            // For positive w and h the corners run counterclockwise in y-up coordinates, then the
            // subpath is closed.
            MoveTo(x, y);
            LineTo(x + w, y);
            LineTo(x + w, y + h);
            LineTo(x, y + h);
            Close();
            _needsRedraw = true;
        }
        public void Close() {
            // If the current subpath is already closed, LastPolyline appends a new empty one and
            // that one is marked closed instead.
            LastPolyline.SetClosed(true);
            _needsRedraw = true;
        }
        // --------------------------------

        // =================================================================
        // generate vertex
        // =================================================================
        public void Update() {
            // Rebuilds only while dirty; with a null Mesh the flag is cleared and nothing is built
            // until a later change sets it again.
            if(_needsRedraw) {
                if(Mesh == null) {
                    _needsRedraw = false;
                    return;
                }
                // Empty subpaths go first, so the builders never index into a polyline with no
                // points, as the dash and 1px builders do for closed ones.
                ClearEmptyPolyline();
                if(_isFill) {
                    BuildFillMesh();
                } else {
                    // Dashing runs before either stroke builder and replaces _polylines with one
                    // open subpath per dash, so caps appear at every dash end.
                    if(LineDash != null && 0 < LineDash.Length) {
                        BuildDottedVertex();
                    }
                    // Widths of 1 or less give a Lines-topology mesh that ignores width, caps and
                    // joins.
                    if(_lineWidth <= 1f) {
                        Build1pxLineMesh();
                    } else {
                        BuildStrokeMesh();
                    }
                }
                _needsRedraw = false;
            }
        }

        /// <summary>
        /// Steps i back after each removal so the element shifted into slot i is checked too; two
        /// empty neighbours are both removed.
        /// </summary>
        private void ClearEmptyPolyline() {
            for(int i = 0; i < _polylines.Count; ++i) {
                if(_polylines[i].NumPoints == 0) {
                    _polylines.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Builds one triangle list per polyline: open ends get a cap plus the quad of the last
        /// segment, and each corner gets a join wedge plus the quad of the segment arriving at it.
        /// p2b and p2c carry the right and left edge points where the current segment starts from
        /// one corner to the next, and at the end all lists are concatenated into Mesh.
        /// </summary>
        public void BuildStrokeMesh() {
            List<List<Vector3>> block = new List<List<Vector3>>();
            // Edges sit halfStroke to either side of the path: LineWidth 10 puts them 5 units out.
            float halfStroke = _lineWidth * 0.5f;
            for(int i = 0, count = _polylines.Count; i < count; ++i) {
                List<Vector3> vertices = new List<Vector3>();
                int numPoints = _polylines[i].NumPoints;
                Vector2[] points = _polylines[i].GetVertices();
                // Clear runs once the points are copied, so everything below works from the points
                // array.
                _polylines[i].Clear();
                // Polylines with fewer than two points add no block at all.
                if(numPoints < 2) { continue; }

                Vector2? p2c = null;
                Vector2? p2b = null;
                // For a closed polyline of three or more points, seeds p2b and p2c as the join
                // loop would leave them after the last vertex, that is, at the start of the
                // closing segment from the last point to the first, so the corner at j = 0 can
                // draw that segment's quad.
                if(_polylines[i].isClosed() && 3 <= numPoints) {
                    int index0 = 0;
                    int index1 = numPoints - 1;
                    int index2 = numPoints - 2;
                    float cross = CrossProduct(points[index2], points[index1], points[index0]);
                    // 内側の2点を求める
                    Vector2 v1 = points[index1] - points[index2];
                    Vector2 v2 = points[index0] - points[index1];
                    Vector2 add = v2.normalized + v1.normalized;
                    float deg = 180f - Vector2.Angle(v1, v2);
                    float miterLengthRound = halfStroke / Mathf.Sin(deg * 0.5f * Mathf.Deg2Rad);
                    Vector2 join11 = Rotate90(v2, true).normalized * halfStroke + points[index1];
                    Vector2 join12 = Rotate90(v2, false).normalized * halfStroke + points[index1];
                    Vector2 innerJoin1 = Rotate90(add, 0 < cross).normalized * miterLengthRound + points[index1];
                    float length1 = Vector2.Distance(points[index2], points[index1]);
                    float length2 = Vector2.Distance(points[index1], points[index0]);
                    // カドから外までが半径を越えると・・・？
                    float shortDirMin = Mathf.Min(length1, length2);
                    bool isOutOfRadmin = shortDirMin <= miterLengthRound;
                    Vector2 prevInnerP = ((cross < 0) && !isOutOfRadmin) ? innerJoin1 : join12;
                    Vector2 nextInnerP = (0 <= cross && !isOutOfRadmin) ? innerJoin1 : join11;

                    p2c = nextInnerP;
                    p2b = prevInnerP;
                }

                for(int j = 0; j < numPoints; ++j) {
                    Vector2 add;
                    Vector2 add2;
                    // 始点・終点
                    if(!_polylines[i].isClosed()) {
                        // On an open polyline the first and last points get caps instead of joins.
                        if(j == 0 || j + 1 == numPoints) {
                            Vector2 p = Vector2.zero, c = Vector2.zero;
                            bool isForward = true;
                            if(j == 0) {
                                p = points[0];
                                c = points[1];
                                isForward = true;
                            } else if(j + 1 == numPoints) {
                                p = points[numPoints - 1];
                                c = points[numPoints - 2];
                                isForward = false;
                            }
                            // v points outward, away from the neighbouring point; in both branches
                            // add ends up on the right of the walking direction and add2 on the
                            // left.
                            Vector2 v = p - c;
                            add = Rotate90(v, isForward).normalized * halfStroke + p;
                            add2 = Rotate90(v, !isForward).normalized * halfStroke + p;
                            switch(_lineCap) {
                                case LineCaps.Butt:
                                    break;
                                case LineCaps.Square:
                                    // Square pushes both edge points outward along v by
                                    // halfStroke, so the stroke runs past the endpoint.
                                    Vector2 move = v.normalized * halfStroke;
                                    add2 += move;
                                    add += move;
                                    break;
                                case LineCaps.Round:
                                    // 画家の三角分割と同じで開始点と終始点は共通化できるので
                                    // 共有した時計回り三角分割で埋めていったほうが効率がいいような？
                                    // 片方の始点と終点p1, p2を固定
                                    float prevDeg = GetAngle(c, p);
                                    // A resolution above 360 would give 0 here, so the step is
                                    // held at 1 degree at least.
                                    float degStep = Mathf.Max(1, 360 / _circleResolution);
                                    Vector2 pp = new Vector2();
                                    // Fans half a circle from -90 to +90 degrees around the
                                    // outward direction, anchored at add; with resolution 50 the
                                    // step is 7, so d stops at 85 and the triangle after the loop
                                    // connects the last arc point back to add and add2.
                                    for(float d = -90; d <= 90; d += degStep) {
                                        Vector2 p3;
                                        p3.x = p.x + Mathf.Cos((prevDeg + d) * Mathf.Deg2Rad) * halfStroke;
                                        p3.y = p.y + Mathf.Sin((prevDeg + d) * Mathf.Deg2Rad) * halfStroke;
                                        if(!Mathf.Approximately(d, -90)) {
                                            vertices.Add((Vector3)pp);
                                            vertices.Add((Vector3)add);
                                            vertices.Add((Vector3)p3);
                                        }
                                        pp = p3;
                                    }
                                    vertices.Add((Vector3)pp);
                                    vertices.Add((Vector3)add);
                                    vertices.Add((Vector3)add2);
                                    break;
                            }
                            // At the start the cap's edge points become the segment start for the
                            // first corner; at the end they close the last segment with two
                            // triangles from p2b and p2c.
                            if(isForward) {
                                p2c = add2;
                                p2b = add;
                            } else if(p2b != null && p2c != null) {
                                vertices.Add((Vector3)p2b.Value);
                                vertices.Add(add);
                                vertices.Add((Vector3)p2c.Value);
                                vertices.Add(add);
                                vertices.Add(add2);
                                vertices.Add((Vector3)p2c.Value);
                            }
                            // Endpoints of open polylines skip the join code entirely.
                            continue;
                        }
                    }
                    // 連結部分
                    // * xはcross projectの安易な名前。

                    // prevNumber
                    int m = (j != numPoints - 1) ? j + 1 : 0;
                    int n = (j != 0) ? j - 1 : numPoints - 1;
                    // Sign gives the turn: negative is a clockwise (right) turn, zero or positive
                    // counts as a left turn in the branches below.
                    float x = CrossProduct(points[n], points[j], points[m]);
                    Vector2 v1 = points[j] - points[n];
                    Vector2 v2 = points[m] - points[j];
                    // Sum of the unit directions, a bisector of the travel direction; rotated 90
                    // degrees it gives the axis through the corner on which both the inner meeting
                    // point and the miter tip lie.
                    Vector2 add1 = v2.normalized + v1.normalized;
                    float deg = 180f - Vector2.Angle(v1, v2);
                    // Distance from the corner to where the offset edges meet, with deg as the
                    // interior angle: a right-angle corner with halfStroke 5 gives 5 / sin 45° ≈
                    // 7.07, and a straight run (deg 180) gives exactly 5.
                    float miterLengthRound = halfStroke / Mathf.Sin(deg * 0.5f * Mathf.Deg2Rad);
                    // join11 and join12 are the left (true) and right (false) offsets of the
                    // incoming segment at points[j]; join21 and join22 do the same for the
                    // outgoing segment.
                    Vector2 join11 = Rotate90(v1, true).normalized * halfStroke + points[j];
                    Vector2 join12 = Rotate90(v1, false).normalized * halfStroke + points[j];
                    Vector2 join21 = Rotate90(v2, true).normalized * halfStroke + points[j];
                    Vector2 join22 = Rotate90(v2, false).normalized * halfStroke + points[j];
                    // Inner meeting point, rotated toward the inside of the turn (left when x > 0)
                    // by the miter distance.
                    Vector2 innerJoin1 = Rotate90(add1, 0 < x).normalized * miterLengthRound + points[j];
                    float length1 = Vector2.Distance(points[n], points[j]);
                    float length2 = Vector2.Distance(points[j], points[m]);
                    // カドから外までが半径を越えると・・・？
                    float shortDirMin = Mathf.Min(length1, length2);
                    // If either adjacent segment is no longer than the miter distance, the meeting
                    // point would lie past the segment, so plain offsets and the corner point are
                    // used instead.
                    bool isOutOfRadmin = shortDirMin <= miterLengthRound;
                    Vector2 prevInner, prevOuter;
                    // prevInner and prevOuter are the two offsets on the outside of the turn; when
                    // the meeting point is in range, the inner-side offset of the incoming segment
                    // is replaced by it.
                    if(x < 0) {
                        prevInner = join11;
                        prevOuter = join21;
                        if(!isOutOfRadmin) {
                            join12 = innerJoin1;
                        }
                    } else {
                        prevInner = join22;
                        prevOuter = join12;
                        if(!isOutOfRadmin) {
                            join11 = innerJoin1;
                        }
                    }
                    
                    Vector2 nextInner, nextOuter;
                    // In both branches nextInner ends up equal to prevOuter.
                    nextInner = (x < 0) ? join21 : join12;
                    nextOuter = (x < 0) ? join21 : join11;

                    // Bevel wedge between the two outer offsets and the inner point (the corner
                    // itself when out of range); every join style keeps this triangle.
                    vertices.Add((Vector3)prevInner);
                    vertices.Add((Vector3)prevOuter);
                    if(isOutOfRadmin) {
                        vertices.Add((Vector3)points[j]);
                    } else {
                        vertices.Add((Vector3)innerJoin1);
                    }
                    
                    switch(_lineJoin) {
                        case LineJoins.Bevel:
                            // do nothing
                            break;
                        case LineJoins.Miter:
                            // 三角を延長してMiter
                            bool isPlusRotation = (x < 0);
                            Vector2 miterEdgeP3 = Rotate90(add1, isPlusRotation).normalized * miterLengthRound + points[j];
                            // A 160-degree change of direction gives deg 20 and 5 / sin 10° ≈
                            // 28.8, ratio 2.88 with width 10, which exceeds the default 2 and is
                            // clipped; a right angle gives 0.71 and keeps its full tip.
                            if((miterLengthRound / _lineWidth) <= _miterLimit) {
                                vertices.Add((Vector3)prevInner);
                                vertices.Add((Vector3)miterEdgeP3);
                                vertices.Add((Vector3)nextInner);
                            } else {
                                // Bevel
                                Vector2 miterEdgeP4 = Rotate90(add1, isPlusRotation).normalized * (_miterLimit * _lineWidth) + points[j];
                                Vector2 dir2 = (x < 0) ? v2 : v1;
                                Vector2 dir1 = (x < 0) ? v1 : v2;
                                Vector2 Intersect1 = LineIntersect(miterEdgeP4, add1, prevInner, dir1);
                                Vector2 Intersect2 = LineIntersect(miterEdgeP4, add1, nextInner, dir2);

                                vertices.Add((Vector3)prevInner);
                                vertices.Add((Vector3)Intersect1);
                                vertices.Add((Vector3)Intersect2);
                                vertices.Add((Vector3)Intersect2);
                                vertices.Add((Vector3)nextInner);
                                vertices.Add((Vector3)prevInner);
                            }
                            break;
                        case LineJoins.Round:
                            // Round join: arc around points[j] from the angle of prevInner to that
                            // of nextInner, both in degrees from GetAngle.
                            float angleBegin = GetAngle(points[j], prevInner);
                            float angleEnd = GetAngle(points[j], nextInner);
                            // angleBegin is moved into 0 to 360; angleEnd is raised by 360 only
                            // when that still leaves it below angleBegin.
                            if(angleBegin < 0) { angleBegin += 360; }
                            if(angleEnd < 0 && angleEnd + 360 < angleBegin) { angleEnd += 360; }
                            // Sweeps upward when the end angle is not below the start, otherwise
                            // downward; with 10 and 80 and a 7-degree step, r takes 10, 17, …, 73
                            // before the closing triangle reaches nextInner.
                            int dirR = angleBegin <= angleEnd ? 1 : -1;
                            float deltaR = Mathf.Max(1, 360 / _circleResolution) * dirR;
                            Vector2 pp2 = prevInner;
                            for(float r = angleBegin;
                                    (dirR == 1 && r < angleEnd) || (dirR == -1 && angleEnd < r);
                                    r += deltaR) {
                                Vector2 p3;
                                p3.x = points[j].x + Mathf.Cos(r * Mathf.Deg2Rad) * halfStroke;
                                p3.y = points[j].y + Mathf.Sin(r * Mathf.Deg2Rad) * halfStroke;
                                vertices.Add((Vector3)prevInner);
                                vertices.Add((Vector3)pp2);
                                vertices.Add((Vector3)p3);
                                pp2 = p3;
                            }
                            vertices.Add((Vector3)prevInner);
                            vertices.Add((Vector3)pp2);
                            vertices.Add((Vector3)nextInner);
                            break;
                    }

                    // Quad of the segment arriving at this corner, from the start points p2b
                    // (right) and p2c (left) left by the previous corner to join12 and join11,
                    // which may have been swapped for the inner meeting point above.
                    if(p2b != null && p2c != null) {
                        vertices.Add((Vector3)join12);
                        vertices.Add((Vector3)p2b.Value);
                        vertices.Add((Vector3)p2c.Value);
                        vertices.Add((Vector3)join12);
                        vertices.Add((Vector3)p2c.Value);
                        vertices.Add((Vector3)join11);
                    }

                    // When both neighbouring segments are shorter than halfStroke, an extra
                    // triangle runs from the inner-side offsets at the two neighbours through the
                    // corner point.
                    float maxLength = Mathf.Max(length1, length2);
                    if(maxLength < halfStroke) {
                        if(x < 0) {
                            Vector2 firstQuadPoint = Rotate90(v2, false).normalized * halfStroke + points[m];
                            Vector2 twoQuadPoint = Rotate90(v1, false).normalized * halfStroke + points[n];
                            vertices.Add((Vector3)firstQuadPoint);
                            vertices.Add((Vector3)points[j]);
                            vertices.Add((Vector3)twoQuadPoint);
                        } else {
                            Vector2 firstQuadPoint = Rotate90(v1, true).normalized * halfStroke + points[n];
                            Vector2 twoQuadPoint = Rotate90(v2, true).normalized * halfStroke + points[m];
                            vertices.Add((Vector3)firstQuadPoint);
                            vertices.Add((Vector3)points[j]);
                            vertices.Add((Vector3)twoQuadPoint);
                        }
                    }
                    // Hands the start of the outgoing segment to the next corner: its inner-side
                    // edge begins at the meeting point when in range, otherwise at the plain
                    // offsets join22 (right) and join21 (left).
                    if(x < 0 && !isOutOfRadmin) {
                        // 内側のとき
                        p2b = innerJoin1;
                    } else {
                        p2b = join22;
                    }
                    if(0 <= x && !isOutOfRadmin) {
                        // 内側のとき
                        p2c = innerJoin1;
                    } else {
                        p2c = join21;
                    }
                }
                block.Add(vertices);
            }
            // Flattens all blocks in order with indices 0, 1, 2, …, so no vertex is shared and a
            // block of N vertices adds N indices.
            List<Vector3> lastVertices = new List<Vector3>();
            List<int> lastIndices = new List<int>();
            int cnt = 0;
            for(int i = 0; i < block.Count; ++i) {
                for(int j = 0; j < block[i].Count; ++j) {
                    lastVertices.Add(block[i][j]);
                    lastIndices.Add(cnt);
                    cnt++;
                }
            }
            Mesh.Clear();
            Mesh.vertices = lastVertices.ToArray();
            Mesh.SetIndices(lastIndices.ToArray(), MeshTopology.Triangles, 0);
            Mesh.RecalculateBounds();
            Mesh.RecalculateNormals();
            List<Vector2> uv = new List<Vector2>();
            for(int i = 0, count = lastVertices.Count; i < count; ++i) {
                // Both UV components are divided by the bounds width.
                uv.Add(new Vector2(lastVertices[i].x / Mesh.bounds.size.x, lastVertices[i].y / Mesh.bounds.size.x));
            }
            Mesh.uv = uv.ToArray();
            Mesh.Optimize();
        }

        /// <summary>
        /// Replaces _polylines with the dashes of the current subpaths. Each subpath is walked
        /// segment by segment, with advance holding the distance from the current segment's start
        /// to the next on/off boundary, and every finished dash becomes its own open subpath
        /// through MoveTo and LineTo.
        /// </summary>
        public void BuildDottedVertex() {
            List<Polyline> strokedPolylines = _polylines;
            int cntPolyline = strokedPolylines.Count;
            _polylines = new List<Polyline>();
            _polylines.Add(new Polyline());
            for(int j = 0; j < cntPolyline; ++j) {
                // The list walked here is the old one, so appending the first point only makes the
                // closing segment dashed and does not touch the new subpaths.
                if(strokedPolylines[j].isClosed()) {
                    // 閉じていたら始点を追加して線分が出来るように
                    strokedPolylines[j].LineTo(strokedPolylines[j].GetVertices()[0]);
                }
                int dashCnt = 0;
                Vector2[] v = strokedPolylines[j].GetVertices();
                int cntV = strokedPolylines[j].NumPoints;
                bool isStroke = false;
                List<List<Vector2>> renewVertex = new List<List<Vector2>>();
                List<Vector2> dashPoints = new List<Vector2>();
                float advance = 0;
                // Example with pattern {4, 2} on one 10-unit segment: boundaries fall at 0, 4 and
                // 6, giving the dash 0 to 4, then advance reaches 10, the loop stops, and the dash
                // from 6 is finished at the last vertex below.
                for(int i = 0; i < cntV-1; ++i) {
                    float dist = Vector2.Distance(v[i], v[i+1]);
                    float rad = Mathf.Atan2(v[i+1].y - v[i].y, v[i+1].x - v[i].x);
                    // A dash carried over from the previous segment picks up this vertex so it
                    // bends with the path.
                    if(isStroke) { 
                        dashPoints.Add(v[i]);
                    }
                    while(advance < dist) {
                        Vector2 start;
                        start.x = Mathf.Cos(rad) * advance + v[i].x;
                        start.y = Mathf.Sin(rad) * advance + v[i].y;
                        dashPoints.Add(start);
                        if(isStroke) {
                            renewVertex.Add(dashPoints);
                            dashPoints = new List<Vector2>();
                        }
                        isStroke = !isStroke;
                        advance += LineDash[dashCnt];
                        // The pattern index wraps after the last entry, so a single-entry pattern
                        // such as {3} alternates on and off with the same length.
                        if(LineDash.Length-1 <= dashCnt) {
                            dashCnt = 0;
                        } else {
                            dashCnt++;
                        }
                    }
                    // Carries the leftover distance into the next segment.
                    advance -= dist;
                }
                // A dash still open when the subpath ends is finished at its last vertex.
                if(isStroke) {
                    dashPoints.Add(v[cntV-1]);
                    renewVertex.Add(dashPoints);
                }
                for(int i = 0; i < renewVertex.Count; ++i) {
                    for(int k = 0; k < renewVertex[i].Count; ++k) {
                        if(k==0) {
                        // The first dash reuses the empty polyline created above; each later
                        // MoveTo opens a new subpath because the current one has points.
                        MoveTo(renewVertex[i][k]);
                        } else {
                        LineTo(renewVertex[i][k]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hands every subpath to the shared tessellator as a contour whether or not it was closed,
        /// tessellates under WindingMode, and copies each resulting triangle's three positions into
        /// Mesh as separate vertices.
        /// </summary>
        private void BuildFillMesh() {
            // create mesh
            int cntPolyline = _polylines.Count;
            for(int i = 0; i < cntPolyline; ++i) {
                Vector2[] v = _polylines[i].GetVertices();
                int cntV = v.Length;
                var vect = new ContourVertex[cntV];
                for(int j = 0; j < cntV; ++j) {
                    vect[j].Position = new Vec3 { X = v[j].x, Y = v[j].y, Z = 0f };
                }
                _tessellator.AddContour(vect, ContourOrientation.CounterClockwise);
            }
            // Polygon size 3 makes every element a triangle, read below as three consecutive
            // entries of Elements.
            _tessellator.Tessellate(_windingMode, ElementType.Polygons, 3);

            List<Vector3> vertices = new List<Vector3>();
            List<int> indices = new List<int>();
            
            // With no subpaths nothing is added and the mesh is cleared to empty.
            if(0 < cntPolyline) {
                // render
                for (int i = 0, count = _tessellator.ElementCount; i < count; ++i) {
                    Vec3 v0 = _tessellator.Vertices[_tessellator.Elements[i * 3]].Position;
                    Vec3 v1 = _tessellator.Vertices[_tessellator.Elements[i * 3 + 1]].Position;
                    Vec3 v2 = _tessellator.Vertices[_tessellator.Elements[i * 3 + 2]].Position;
                    vertices.Add(new Vector3(v0.X, v0.Y, v0.Z));
                    vertices.Add(new Vector3(v1.X, v1.Y, v1.Z));
                    vertices.Add(new Vector3(v2.X, v2.Y, v2.Z));
                    indices.Add(i * 3);
                    indices.Add(i * 3 + 1);
                    indices.Add(i * 3 + 2);
                }
            }
            Mesh.Clear();
            Mesh.vertices = vertices.ToArray();
            Mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
            Mesh.RecalculateBounds();
            Mesh.RecalculateNormals();

            // Assign Uv
            List<Vector2> uv = new List<Vector2>();
            for(int i = 0, count = vertices.Count; i < count; ++i) {
                uv.Add(new Vector2(vertices[i].x / Mesh.bounds.size.x, vertices[i].y / Mesh.bounds.size.x));
            }
            Mesh.uv = uv.ToArray();
            Mesh.Optimize();
        }

        /// <summary>
        /// Emits every segment as its own pair of vertices with MeshTopology.Lines, appending a
        /// closed subpath's first point so the closing edge is drawn: a closed triangle becomes 4
        /// points, 3 segments and indices 0 to 5.
        /// </summary>
        private void Build1pxLineMesh() {
            List<Vector3> renderVertices = new List<Vector3>();
            List<int> renderIndices = new List<int>();
            for(int i = 0, count = _polylines.Count; i < count; ++i) {
                if(_polylines[i].isClosed()) {
                    _polylines[i].LineTo(_polylines[i].GetVertices()[0]);
                }
                Vector2[] v = _polylines[i].GetVertices();
                for(int j = 0, siz = v.Length; j < siz-1; ++j) {
                    renderVertices.Add((Vector3)v[j]);
                    renderVertices.Add((Vector3)v[j+1]);
                    // Each index equals the running count, so indices are simply 0, 1, 2, ….
                    renderIndices.Add(renderIndices.Count);
                    renderIndices.Add(renderIndices.Count);
                }
            }
            Mesh.Clear();
            Mesh.vertices = renderVertices.ToArray();
            Mesh.SetIndices(renderIndices.ToArray(), MeshTopology.Lines, 0);
            Mesh.RecalculateBounds();
            List<Vector2> uv = new List<Vector2>();
            for(int i = 0, count = renderVertices.Count; i < count; ++i) {
                uv.Add(new Vector2(renderVertices[i].x / Mesh.bounds.size.x, renderVertices[i].y / Mesh.bounds.size.x));
            }
            Mesh.uv = uv.ToArray();
            Mesh.Optimize();
        }
        // =================================================================
        // Geometory functions
        // =================================================================
        private float CrossProduct(Vector2 p0, Vector2 p1, Vector2 p2) {
            Vector2 v0 = p1 - p0;
            Vector2 v1 = p2 - p1;
            float cross = v0.x * v1.y - v0.y * v1.x;
            return cross;
        }
        /// <summary>
        /// isPlus rotates counterclockwise ((1,0) to (0,1)), otherwise clockwise ((1,0) to (0,-1)),
        /// giving the left and right normals of a direction.
        /// </summary>
        private Vector2 Rotate90(Vector2 p, bool isPlus) {
            return (isPlus == false) ? new Vector2(p.y, -p.x) : new Vector2(-p.y, p.x);
        }
        /// <summary>
        /// Direction from p1 to p2 in degrees, taken from Atan2, so within -180 to 180.
        /// </summary>
        private float GetAngle(Vector2 p1, Vector2 p2) {
            float dx = p2.x - p1.x;
            float dy = p2.y - p1.y;
            float rad = Mathf.Atan2(dy, dx); // ラジアンを取得
            return rad * 180 / Mathf.PI;
        }
        /// <summary>
        /// Intersects the infinite lines through start1 and start2 along the given directions using
        /// A x + B y = C forms; (0,0) along (1,0) and (2,-1) along (0,1) meet at (2,0). Parallel
        /// lines return Vector2.zero.
        /// </summary>
        private Vector2 LineIntersect(Vector2 start1, Vector2 dir1, Vector2 start2, Vector2 dir2) {
            Vector2 end1 = start1 + dir1;
            Vector2 end2 = start2 + dir2;
            float A1 = end1.y - start1.y;
            float B1 = start1.x - end1.x;
            float C1 = A1 * start1.x + B1 * start1.y;
            float A2 = end2.y - start2.y;
            float B2 = start2.x - end2.x;
            float C2 = A2 * start2.x + B2 * start2.y;
            float delta = A1 * B2 - A2 * B1;
            if (Mathf.Approximately(delta, 0f)) {
                return Vector2.zero;
            }
            Vector2 p = new Vector2((B2 * C1 - B1 * C2) / delta, (A1 * C2 - A2 * C1) / delta);
            return p;
        }
        /// <summary>
        /// Butt ends flush at the endpoint, Square extends the stroke by half the width, and Round
        /// adds a fan of triangles around the endpoint.
        /// </summary>
        public enum LineCaps
        {
            Butt,
            Round,
            Square
        }
        public enum LineJoins
        {
            Bevel,
            Round,
            Miter
        }
    }
}
