/*
 * Builds a 2D outline as a list of points by turning each drawing command into points: Catmull-Rom
 * segments, cubic Béziers (sampled at fixed steps or split adaptively), quadratic Béziers,
 * elliptical arcs and plain lines. Every command appends to the shared _points list, so the order
 * of calls is the order of the outline, and BezierTo starts from whatever point was added last.
 * CurveTo keeps its own sliding window in _curveVertices, which BezierTo and QuadBezierTo reset.
 * The closed state is only stored here, and GetVertices hands callers a new array of the points.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Graphics
{
  public class Polyline
  {
    private const float Epsilon = 1e-05f;
    private const float PI2 = Mathf.PI * 2f;

    protected List<Vector2> _points;
    /// <summary>
    /// Holds up to the last four CurveTo inputs; once four are present, the segment drawn runs
    /// between the second and third entries.
    /// </summary>
    protected List<Vector2> _curveVertices;
    protected bool _isClosed;

    public Polyline()
    {
      _points = new List<Vector2>();
      _curveVertices = new List<Vector2>();
    }

    public int NumPoints
    {
      get
      {
        return _points.Count;
      }
    }

    public Vector2[] GetVertices()
    {
      return _points.ToArray();
    }

    /// <summary>
    /// Nothing is emitted until the fourth call. Each call after that draws the segment from
    /// window[1] to window[2], using window[0] and window[3] only to shape the tangents, and then
    /// slides the window by one. So the first and last points passed in are never segment ends.
    /// </summary>
    public void CurveTo(Vector2 to, int curveResolution)
    {
      _curveVertices.Add(to);
      if (_curveVertices.Count == 4)
      {
        float x0, y0, x1, y1, x2, y2, x3, y3;
        var p0 = _curveVertices[0]; x0 = p0.x; y0 = p0.y;
        var p1 = _curveVertices[1]; x1 = p1.x; y1 = p1.y;
        var p2 = _curveVertices[2]; x2 = p2.x; y2 = p2.y;
        var p3 = _curveVertices[3]; x3 = p3.x; y3 = p3.y;

        // Emits curveResolution - 1 points for t from 0 up to but excluding 1, leaving the segment
        // end to the next segment's t = 0. With curveResolution 4 the values are t = 0, 1/3 and
        // 2/3.
        for (var k = 0; k < (curveResolution - 1); k++)
        {
          var t = (float)k / (curveResolution - 1);
          var t2 = t * t;
          var t3 = t2 * t;
          var x = 0.5f * ((2f * x1) + (x2 - x0) * t + (2f * x0 - 5f * x1 + 4f * x2 - x3) * t2 + (-x0 + 3f * x1 - 3f * x2 + x3) * t3);
          var y = 0.5f * ((2f * y1) + (y2 - y0) * t + (2f * y0 - 5f * y1 + 4f * y2 - y3) * t2 + (-y0 + 3f * y1 - 3f * y2 + y3) * t3);
          _points.Add(new Vector2(x, y));
        }
        _curveVertices.RemoveAt(0);
      }
    }

    /// <summary>
    /// With curveResolution 0 the curve is subdivided adaptively. Otherwise it is sampled at
    /// curveResolution - 1 evenly spaced parameters and ends exactly on to. The start is the last
    /// existing point, and on an empty polyline that start is to itself.
    /// </summary>
    public void BezierTo(Vector2 cp1, Vector2 cp2, Vector2 to, int curveResolution = 0)
    {
      _curveVertices.Clear();
      if (NumPoints == 0)
      {
        _points.Add(new Vector2(to.x, to.y));
      }

      float x0, y0, cx, bx, ax, cy, by, ay;
      x0 = _points[NumPoints - 1].x; y0 = _points[NumPoints - 1].y;
      if (curveResolution.Equals(0))
      {
        TessellateBezier(new Vector2(x0, y0), cp1, cp2, to, 0, 1);
      }
      else
      {
        // Power-basis coefficients give x(p) = cx p^3 + ax p^2 + bx p + x0, so at p = 1 the sum
        // collapses to to.x.
        bx = 3.0f * (cp1.x - x0);
        ax = 3.0f * (cp2.x - cp1.x) - bx;
        cx = to.x - x0 - bx - ax;

        by = 3.0f * (cp1.y - y0);
        ay = 3.0f * (cp2.y - cp1.y) - by;
        cy = to.y - y0 - by - ay;

        // i starts at 1 because p = 0 is the existing last point; with curveResolution 3 this adds
        // p = 0.5 and p = 1.
        for (var i = 1; i < curveResolution; i++)
        {
          var p = (float)i / (curveResolution - 1);
          var p2 = p * p;
          var p3 = p2 * p;
          var x = cx * p3 + ax * p2 + bx * p + x0;
          var y = cy * p3 + ay * p2 + by * p + y0;

          _points.Add(new Vector2(x, y));
        }
      }
    }

    /// <summary>
    /// Splits the cubic p1..p4 recursively at its midpoint (de Casteljau). Each flat enough piece
    /// contributes only its end point, so the start point is never added again. Recursion stops
    /// past depth 10.
    /// </summary>
    protected void TessellateBezier(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, int level, int type)
    {
      if (level > 10)
      {
        return;
      }
      var p12 = new Vector2((p1.x + p2.x) * 0.5f, (p1.y + p2.y) * 0.5f);
      var p23 = new Vector2((p2.x + p3.x) * 0.5f, (p2.y + p3.y) * 0.5f);
      var p34 = new Vector2((p3.x + p4.x) * 0.5f, (p3.y + p4.y) * 0.5f);
      var p123 = new Vector2((p12.x + p23.x) * 0.5f, (p12.y + p23.y) * 0.5f);

      var d = new Vector2(p4.x - p1.x, p4.y - p1.y);
      // Each cross product with the chord d equals that control point's distance from the chord
      // line times the chord length.
      var d2 = Mathf.Abs(((p2.x - p4.x) * d.y - (p2.y - p4.y) * d.x));
      var d3 = Mathf.Abs(((p3.x - p4.x) * d.y - (p3.y - p4.y) * d.x));
      var da = 1.0f;
      // Dividing both sides by |d|^2 turns this into a test of whether the two control-point
      // distances sum to less than one unit (da). For example, distances 0.3 and 0.4 pass, while
      // 0.6 and 0.5 split again.
      if ((d2 + d3) * (d2 + d3) < da * (d.x * d.x + d.y * d.y))
      {
        _points.Add(p4);
        return;
      }

      var p234 = new Vector2((p23.x + p34.x) * 0.5f, (p23.y + p34.y) * 0.5f);
      var p1234 = new Vector2((p123.x + p234.x) * 0.5f, (p123.y + p234.y) * 0.5f);

      // The first half is handled before the second, so points are appended in curve order.
      TessellateBezier(p1, p12, p123, p1234, level + 1, 0);
      TessellateBezier(p1234, p234, p34, p4, level + 1, type);
    }

    /// <summary>
    /// Evaluates the quadratic Bernstein form in double precision at curveResolution + 1
    /// parameters, both ends included. It does not look at the existing last point, so p1 is added
    /// even if it repeats it.
    /// </summary>
    public void QuadBezierTo(Vector2 p1, Vector2 p2, Vector2 p3, int curveResolution)
    {
      _curveVertices.Clear();
      for (var i = 0; i <= curveResolution; i++)
      {
        var t = (double)i / (double)curveResolution;

        var m0 = (1.0 - t) * (1.0 - t);
        var m1 = 2.0 * t * (1.0 - t);
        var m2 = t * t;

        var x = (float)(m0 * p1.x + m1 * p2.x + m2 * p3.x);
        var y = (float)(m0 * p1.y + m1 * p2.y + m2 * p3.y);

        _points.Add(new Vector2(x, y));
      }
    }

    /// <summary>
    /// Angles are in degrees. Points are computed on the unit circle, then scaled by the two radii
    /// and shifted to (x, y). With clockwise true the walk goes toward increasing angle; with false
    /// it goes the other way round.
    /// </summary>
    public void Arc(float x, float y, float radiusX, float radiusY, float angleBegin, float angleEnd, bool clockwise, int circleResolution = 20)
    {
      // Equal begin and end draw nothing, but 0 and 360 differ here and give a full ellipse.
      if (Mathf.Abs(angleBegin - angleEnd) < Epsilon)
      {
        return;
      }

      var vertices = new List<Vector2>();
      var step = PI2 / circleResolution;
      var a1 = Mathf.Repeat(angleBegin * Mathf.Deg2Rad, PI2);
      var a2 = Mathf.Repeat(angleEnd * Mathf.Deg2Rad, PI2);

      while (a2 <= a1)
      {
        a2 += PI2;
      }

      // The signed sweep is folded into (-pi, pi] by Atan2 and then lifted into (0, 2pi]. For
      // example, begin 0 and end 90 give a 90 degree sweep with clockwise true, but -90 becomes
      // 270 degrees otherwise.
      var angle = clockwise ? a2 - a1 : a1 - a2;
      var ps = Mathf.Atan2(Mathf.Sin(angle), Mathf.Cos(angle));

      // If the resulting sweep of the arc is either 0 or 360, we are hitting a special
      // case here and we are just going to add 360 to the absolute angle to make a full circle.
      var length = ps;
      if (ps < 0 || Mathf.Abs(ps) < Epsilon)
      {
        length += PI2;
      }

      var center = new Vector2(x, y);
      var radius = new Vector2(radiusX, radiusY);

      var index = 0;
      var started = true;
      while (length > 0)
      {
        Vector2 point;

        // The first point sits exactly on angleBegin. index then snaps to the next grid multiple
        // of step in the walking direction, and length loses only the partial gap. With 20
        // divisions (18 degree steps) and a 10 degree begin, clockwise: divs 0.56, index 1, gap 8
        // degrees.
        if (started)
        {
          point = new Vector2(Mathf.Cos(a1), Mathf.Sin(a1));

          var divs = circleResolution * a1 / PI2;

          index = clockwise ? (int)Mathf.Ceil(divs) : (int)Mathf.Floor(divs);

          var nextRad = index * step;
          var deltaAngle = clockwise ? nextRad - a1 : a1 - nextRad;
          var normalizedAngle = Mathf.Atan2(Mathf.Sin(deltaAngle), Mathf.Cos(deltaAngle));
          // When the begin angle already lies on a grid angle, that grid point is skipped so it is
          // not emitted twice, and a full step is charged.
          if (Mathf.Abs(normalizedAngle) < Epsilon)
          {
            index = clockwise ? ++index : --index;
            normalizedAngle = step;
          }
          length -= normalizedAngle;

          started = false;
        }
        else
        {
          point = new Vector2(Mathf.Cos(index * step), Mathf.Sin(index * step));

          if (clockwise)
          {
            ++index;
            length -= step;
          }
          else
          {
            --index;
            length -= step;
          }
        }

        // Keeps index within 0..circleResolution-1.
        if (clockwise)
        {
          index = index % circleResolution;
        }
        else if (index < 0)
        {
          index = circleResolution + index;
        }

        vertices.Add(point);

        // Once the sweep is used up, a last point is placed exactly on angleEnd, since grid points
        // rarely land on it. A full turn (ps near 0) skips this step.
        if (length < Epsilon && Epsilon < Mathf.Abs(ps))
        {
          point = new Vector2(Mathf.Cos(a2), Mathf.Sin(a2));
          vertices.Add(point);
          length = 0;
        }
      }

      for (int i = 0, l = vertices.Count; i < l; ++i)
      {
        var posX = vertices[i].x * radius.x + center.x;
        var posY = vertices[i].y * radius.y + center.y;
        _points.Add(new Vector2(posX, posY));
      }
    }

    public void LineTo(float x, float y)
    {
      AddVertex(x, y);
    }

    public void LineTo(Vector2 v)
    {
      LineTo(v.x, v.y);
    }

    private void AddVertex(float x, float y)
    {
      _points.Add(new Vector2(x, y));
    }

    public void SetClosed(bool tf)
    {
      _isClosed = tf;
    }

    public bool isClosed()
    {
      return _isClosed;
    }


    /// <summary>
    /// Only sets the flag; no closing point is added.
    /// </summary>
    public void Close()
    {
      SetClosed(true);
    }

    /// <summary>
    /// Empties only the points; the CurveTo window and the closed flag are kept.
    /// </summary>
    public void Clear()
    {
      _points.Clear();
    }

  }
}
