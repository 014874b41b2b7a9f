// Stand-in for LibTessDotNet (namespace LibTessDotNet, the float build): Tess, a polygon
// tessellator written for this project. Contours are closed, may overlap and cross themselves; the
// output covers exactly the region whose winding number passes the winding rule. Method: the plane
// is cut into vertical slabs at every vertex and edge crossing; inside a slab no edges cross, so the
// edges are ordered by y and each gap between neighbours has a winding number (the sum of the
// directions of the edges below it). Runs of kept gaps become trapezoids, which are joined across
// slabs while they keep the same bounding edges, then split into triangles. Vertices are shared
// between elements, Z is 0, and zero-area triangles are dropped. Tessellate consumes the contours
// added so far.
using System;
using System.Collections.Generic;

namespace LibTessDotNet
{
	public class Tess
	{
		private struct Edge
		{
			// Left and right end (lx < rx); Dir is +1 when the contour runs towards +x.
			public double Lx;
			public double Ly;
			public double Rx;
			public double Ry;
			public int Dir;
			// Breakpoint indices of the two ends.
			public int I0;
			public int I1;
		}

		private struct Slot
		{
			public int Edge;
			public double Yl;
			public double Yr;
			public double Ym;
		}

		/// <summary>A trapezoid still growing to the right: its bottom and top edges in its first
		/// slab and in its last one (the same lines; edges change where one ends in line with the
		/// next).</summary>
		private class OpenTrapezoid
		{
			public int FirstBottom;
			public int FirstTop;
			public int Bottom;
			public int Top;
			public int FirstSlab;
			public int LastSlab;
		}

		private readonly List<double[]> _contours = new List<double[]>();

		private Edge[] _edges;
		private double[] _breaks;
		private double _areaEpsilon;
		private double _lineEpsilon;
		private List<ContourVertex> _outVertices;
		private Dictionary<(float, float), int> _vertexIndex;
		private List<int> _outElements;

		public Tess()
		{
			Vertices = new ContourVertex[0];
			Elements = new int[0];
		}

		/// <summary>Output vertices (Z = 0).</summary>
		public ContourVertex[] Vertices { get; private set; }

		/// <summary>Output elements: three indices into Vertices each.</summary>
		public int[] Elements { get; private set; }

		public int ElementCount { get; private set; }

		/// <summary>Adds a closed contour (X and Y are used), turned to the requested orientation.
		/// Repeated points are dropped; contours of fewer than three points add nothing.</summary>
		public void AddContour(ContourVertex[] vertices, ContourOrientation orientation)
		{
			if (vertices == null)
			{
				throw new ArgumentNullException("vertices");
			}
			List<double> points = new List<double>(vertices.Length * 2);
			foreach (ContourVertex vertex in vertices)
			{
				float x = vertex.Position.X;
				float y = vertex.Position.Y;
				if (float.IsNaN(x) || float.IsInfinity(x) || float.IsNaN(y) || float.IsInfinity(y))
				{
					continue;
				}
				int count = points.Count;
				if (count >= 2 && points[count - 2] == x && points[count - 1] == y)
				{
					continue;
				}
				points.Add(x);
				points.Add(y);
			}
			while (points.Count >= 4 && points[0] == points[points.Count - 2] && points[1] == points[points.Count - 1])
			{
				points.RemoveRange(points.Count - 2, 2);
			}
			if (points.Count < 6)
			{
				return;
			}
			double[] contour = points.ToArray();
			double area = SignedArea(contour);
			if (area < 0)
			{
				Reverse(contour);
			}
			_contours.Add(contour);
		}

		private static float Clean(float value)
		{
			// -0 and 0 are one position.
			return value == 0f ? 0f : value;
		}

		private static double SignedArea(double[] contour)
		{
			double sum = 0;
			int n = contour.Length / 2;
			for (int i = 0; i < n; i++)
			{
				int j = (i + 1) % n;
				sum += contour[i * 2] * contour[j * 2 + 1] - contour[j * 2] * contour[i * 2 + 1];
			}
			return sum * 0.5;
		}

		private static void Reverse(double[] contour)
		{
			int n = contour.Length / 2;
			for (int i = 0, j = n - 1; i < j; i++, j--)
			{
				double x = contour[i * 2];
				double y = contour[i * 2 + 1];
				contour[i * 2] = contour[j * 2];
				contour[i * 2 + 1] = contour[j * 2 + 1];
				contour[j * 2] = x;
				contour[j * 2 + 1] = y;
			}
		}

		private static bool Inside(WindingRule rule, int winding)
		{
			switch (rule)
			{
				case WindingRule.EvenOdd:
					return (winding & 1) != 0;
				case WindingRule.NonZero:
					return winding != 0;
				case WindingRule.Positive:
					return winding > 0;
				case WindingRule.Negative:
					return winding < 0;
				case WindingRule.AbsGeqTwo:
					return winding >= 2 || winding <= -2;
				default:
					throw new ArgumentOutOfRangeException("rule");
			}
		}

		/// <summary>Tessellates the contours added since the last call and then forgets them.
		/// Degenerate input gives no elements. Elements are triangles whatever polySize says.</summary>
		public void Tessellate(WindingRule windingRule = WindingRule.EvenOdd, ElementType elementType = ElementType.Polygons, int polySize = 3)
		{
			try
			{
				Inside(windingRule, 0);
				_outVertices = new List<ContourVertex>();
				_vertexIndex = new Dictionary<(float, float), int>();
				_outElements = new List<int>();
				Run(windingRule);
				Vertices = _outVertices.ToArray();
				Elements = _outElements.ToArray();
				ElementCount = Elements.Length / 3;
			}
			finally
			{
				_contours.Clear();
				_edges = null;
				_breaks = null;
				_outVertices = null;
				_vertexIndex = null;
				_outElements = null;
			}
		}

		private void Run(WindingRule rule)
		{
			double minX = double.MaxValue;
			double minY = double.MaxValue;
			double maxX = double.MinValue;
			double maxY = double.MinValue;
			int edgeCount = 0;
			foreach (double[] contour in _contours)
			{
				for (int i = 0; i < contour.Length; i += 2)
				{
					minX = Math.Min(minX, contour[i]);
					maxX = Math.Max(maxX, contour[i]);
					minY = Math.Min(minY, contour[i + 1]);
					maxY = Math.Max(maxY, contour[i + 1]);
				}
				edgeCount += contour.Length / 2;
			}
			if (edgeCount == 0 || !(maxX > minX) || !(maxY > minY))
			{
				return;
			}
			double epsX = (maxX - minX) * 1e-9;
			double epsY = (maxY - minY) * 1e-9;
			_areaEpsilon = (maxX - minX) * (maxY - minY) * 1e-12;
			_lineEpsilon = Math.Max(maxX - minX, maxY - minY) * 1e-9;

			// Edges that are not vertical; vertical ones bound no slab.
			List<Edge> edges = new List<Edge>(edgeCount);
			List<double> xs = new List<double>(edgeCount * 2);
			foreach (double[] contour in _contours)
			{
				int n = contour.Length / 2;
				for (int i = 0; i < n; i++)
				{
					int j = (i + 1) % n;
					double ax = contour[i * 2];
					double ay = contour[i * 2 + 1];
					double bx = contour[j * 2];
					double by = contour[j * 2 + 1];
					xs.Add(ax);
					if (ax == bx)
					{
						continue;
					}
					Edge edge = new Edge();
					if (ax < bx)
					{
						edge.Lx = ax;
						edge.Ly = ay;
						edge.Rx = bx;
						edge.Ry = by;
						edge.Dir = 1;
					}
					else
					{
						edge.Lx = bx;
						edge.Ly = by;
						edge.Rx = ax;
						edge.Ry = ay;
						edge.Dir = -1;
					}
					edges.Add(edge);
				}
			}
			AddCrossings(edges, xs, epsX);
			_breaks = MergeBreaks(xs, epsX);

			List<Edge> spanning = new List<Edge>(edges.Count);
			foreach (Edge edge in edges)
			{
				Edge snapped = edge;
				snapped.I0 = Snap(edge.Lx);
				snapped.I1 = Snap(edge.Rx);
				if (snapped.I0 < snapped.I1)
				{
					spanning.Add(snapped);
				}
			}
			spanning.Sort((a, b) => a.I0.CompareTo(b.I0));
			_edges = spanning.ToArray();
			Sweep(rule, epsY);
		}

		/// <summary>Adds the x of every crossing between two edges.</summary>
		private static void AddCrossings(List<Edge> edges, List<double> xs, double epsX)
		{
			List<Edge> sorted = new List<Edge>(edges);
			sorted.Sort((a, b) => a.Lx.CompareTo(b.Lx));
			List<Edge> active = new List<Edge>();
			foreach (Edge edge in sorted)
			{
				active.RemoveAll(other => other.Rx < edge.Lx - epsX);
				double eMinY = Math.Min(edge.Ly, edge.Ry);
				double eMaxY = Math.Max(edge.Ly, edge.Ry);
				foreach (Edge other in active)
				{
					if (Math.Max(other.Ly, other.Ry) < eMinY || Math.Min(other.Ly, other.Ry) > eMaxY)
					{
						continue;
					}
					double x;
					if (Cross(edge, other, out x))
					{
						xs.Add(x);
					}
				}
				active.Add(edge);
			}
		}

		/// <summary>The x where two segments cross, if they do (touching counts).</summary>
		private static bool Cross(Edge a, Edge b, out double x)
		{
			x = 0;
			double rx = a.Rx - a.Lx;
			double ry = a.Ry - a.Ly;
			double sx = b.Rx - b.Lx;
			double sy = b.Ry - b.Ly;
			double denominator = rx * sy - ry * sx;
			if (denominator == 0 || Math.Abs(denominator) <= 1e-14 * Math.Sqrt((rx * rx + ry * ry) * (sx * sx + sy * sy)))
			{
				// Parallel: collinear overlaps only meet at end points, which are breaks already.
				return false;
			}
			double qx = b.Lx - a.Lx;
			double qy = b.Ly - a.Ly;
			double t = (qx * sy - qy * sx) / denominator;
			double u = (qx * ry - qy * rx) / denominator;
			const double slack = 1e-9;
			if (t < -slack || t > 1 + slack || u < -slack || u > 1 + slack)
			{
				return false;
			}
			x = a.Lx + Math.Max(0, Math.Min(1, t)) * rx;
			x = Math.Max(x, Math.Max(a.Lx, b.Lx));
			x = Math.Min(x, Math.Min(a.Rx, b.Rx));
			return true;
		}

		private static double[] MergeBreaks(List<double> xs, double epsX)
		{
			xs.Sort();
			List<double> merged = new List<double>(xs.Count);
			foreach (double x in xs)
			{
				if (merged.Count == 0 || x - merged[merged.Count - 1] > epsX)
				{
					merged.Add(x);
				}
			}
			return merged.ToArray();
		}

		/// <summary>The index of the break nearest to x.</summary>
		private int Snap(double x)
		{
			int index = Array.BinarySearch(_breaks, x);
			if (index >= 0)
			{
				return index;
			}
			index = ~index;
			if (index == 0)
			{
				return 0;
			}
			if (index >= _breaks.Length)
			{
				return _breaks.Length - 1;
			}
			return x - _breaks[index - 1] <= _breaks[index] - x ? index - 1 : index;
		}

		/// <summary>The y of an edge at break k (its own end points at its own ends).</summary>
		private double EdgeY(int edgeIndex, int k)
		{
			Edge edge = _edges[edgeIndex];
			if (k <= edge.I0)
			{
				return edge.Ly;
			}
			if (k >= edge.I1)
			{
				return edge.Ry;
			}
			double t = (_breaks[k] - edge.Lx) / (edge.Rx - edge.Lx);
			t = Math.Max(0, Math.Min(1, t));
			return edge.Ly + t * (edge.Ry - edge.Ly);
		}

		private void Sweep(WindingRule rule, double epsY)
		{
			List<int> active = new List<int>();
			List<Slot> slots = new List<Slot>();
			Dictionary<long, OpenTrapezoid> open = new Dictionary<long, OpenTrapezoid>();
			Dictionary<long, OpenTrapezoid> next = new Dictionary<long, OpenTrapezoid>();
			// Open trapezoids whose bottom or top edge ends at the current break, by the y of both.
			Dictionary<(double, double), long> ending = new Dictionary<(double, double), long>();
			long edgeCount = _edges.Length;
			int nextEdge = 0;
			for (int k = 0; k + 1 < _breaks.Length; k++)
			{
				active.RemoveAll(e => _edges[e].I1 <= k);
				while (nextEdge < _edges.Length && _edges[nextEdge].I0 <= k)
				{
					active.Add(nextEdge);
					nextEdge++;
				}

				slots.Clear();
				foreach (int e in active)
				{
					Slot slot = new Slot();
					slot.Edge = e;
					slot.Yl = EdgeY(e, k);
					slot.Yr = EdgeY(e, k + 1);
					slot.Ym = (slot.Yl + slot.Yr) * 0.5;
					slots.Add(slot);
				}
				slots.Sort((a, b) =>
				{
					int order = a.Ym.CompareTo(b.Ym);
					return order != 0 ? order : a.Edge.CompareTo(b.Edge);
				});

				// Runs of kept gaps; gaps of no width (edges lying on each other) do not end a run.
				int winding = 0;
				int runStart = -1;
				int lastKept = -1;
				for (int i = 0; i + 1 < slots.Count; i++)
				{
					winding += _edges[slots[i].Edge].Dir;
					bool kept = Inside(rule, winding);
					bool empty = Math.Abs(slots[i + 1].Yl - slots[i].Yl) <= epsY && Math.Abs(slots[i + 1].Yr - slots[i].Yr) <= epsY;
					if (kept)
					{
						if (runStart < 0)
						{
							runStart = i;
						}
						lastKept = i;
					}
					else if (runStart >= 0 && !empty)
					{
						AddRun(slots[runStart].Edge, slots[lastKept + 1].Edge, k, edgeCount, open, next, ending);
						runStart = -1;
					}
				}
				if (runStart >= 0)
				{
					AddRun(slots[runStart].Edge, slots[lastKept + 1].Edge, k, edgeCount, open, next, ending);
				}

				foreach (OpenTrapezoid finished in open.Values)
				{
					EmitTrapezoid(finished);
				}
				open.Clear();
				Dictionary<long, OpenTrapezoid> swap = open;
				open = next;
				next = swap;

				ending.Clear();
				foreach (KeyValuePair<long, OpenTrapezoid> pair in open)
				{
					OpenTrapezoid trapezoid = pair.Value;
					if (_edges[trapezoid.Bottom].I1 == k + 1 || _edges[trapezoid.Top].I1 == k + 1)
					{
						ending[(EdgeY(trapezoid.Bottom, k + 1), EdgeY(trapezoid.Top, k + 1))] = pair.Key;
					}
				}
			}
			foreach (OpenTrapezoid finished in open.Values)
			{
				EmitTrapezoid(finished);
			}
		}

		/// <summary>Continues the trapezoid from the slab before that lies between the same two edges
		/// (or between edges in line with them, where they meet end to end), or starts one.</summary>
		private void AddRun(int bottom, int top, int k, long edgeCount, Dictionary<long, OpenTrapezoid> open, Dictionary<long, OpenTrapezoid> next, Dictionary<(double, double), long> ending)
		{
			long key = bottom * edgeCount + top;
			OpenTrapezoid trapezoid;
			if (open.TryGetValue(key, out trapezoid))
			{
				open.Remove(key);
			}
			else
			{
				long previousKey;
				if (ending.TryGetValue((EdgeY(bottom, k), EdgeY(top, k)), out previousKey)
					&& open.TryGetValue(previousKey, out trapezoid)
					&& InLine(trapezoid.FirstBottom, bottom)
					&& InLine(trapezoid.FirstTop, top))
				{
					open.Remove(previousKey);
				}
				else
				{
					trapezoid = new OpenTrapezoid();
					trapezoid.FirstBottom = bottom;
					trapezoid.FirstTop = top;
					trapezoid.FirstSlab = k;
				}
				trapezoid.Bottom = bottom;
				trapezoid.Top = top;
			}
			trapezoid.LastSlab = k;
			next[key] = trapezoid;
		}

		/// <summary>Whether edge b lies on the line through edge a.</summary>
		private bool InLine(int a, int b)
		{
			if (a == b)
			{
				return true;
			}
			Edge line = _edges[a];
			Edge other = _edges[b];
			double dx = line.Rx - line.Lx;
			double dy = line.Ry - line.Ly;
			double length = Math.Sqrt(dx * dx + dy * dy);
			double left = Math.Abs(dx * (other.Ly - line.Ly) - dy * (other.Lx - line.Lx)) / length;
			double right = Math.Abs(dx * (other.Ry - line.Ly) - dy * (other.Rx - line.Lx)) / length;
			return left <= _lineEpsilon && right <= _lineEpsilon;
		}

		private void EmitTrapezoid(OpenTrapezoid trapezoid)
		{
			int left = trapezoid.FirstSlab;
			int right = trapezoid.LastSlab + 1;
			double yb0 = EdgeY(trapezoid.FirstBottom, left);
			double yt0 = EdgeY(trapezoid.FirstTop, left);
			double yb1 = EdgeY(trapezoid.Bottom, right);
			double yt1 = EdgeY(trapezoid.Top, right);
			// Rounding can put the top a hair under the bottom where two edges meet.
			if (yt0 < yb0)
			{
				yb0 = yt0 = (yb0 + yt0) * 0.5;
			}
			if (yt1 < yb1)
			{
				yb1 = yt1 = (yb1 + yt1) * 0.5;
			}
			float x0 = (float)_breaks[left];
			float x1 = (float)_breaks[right];
			// Corners counter-clockwise: bottom left, bottom right, top right, top left.
			float[] cx = { x0, x1, x1, x0 };
			float[] cy = { (float)yb0, (float)yb1, (float)yt1, (float)yt0 };
			bool leftPoint = cy[0] == cy[3];
			bool rightPoint = cy[1] == cy[2];
			if (leftPoint && rightPoint)
			{
				return;
			}
			if (leftPoint)
			{
				AddTriangle(cx, cy, 0, 1, 2);
			}
			else if (rightPoint)
			{
				AddTriangle(cx, cy, 0, 1, 3);
			}
			else
			{
				double ac = Sq(cx[2] - cx[0]) + Sq(cy[2] - cy[0]);
				double bd = Sq(cx[3] - cx[1]) + Sq(cy[3] - cy[1]);
				if (ac <= bd)
				{
					AddTriangle(cx, cy, 0, 1, 2);
					AddTriangle(cx, cy, 0, 2, 3);
				}
				else
				{
					AddTriangle(cx, cy, 0, 1, 3);
					AddTriangle(cx, cy, 1, 2, 3);
				}
			}
		}

		private static double Sq(double value)
		{
			return value * value;
		}

		private double Area2(float[] cx, float[] cy, int a, int b, int c)
		{
			return ((double)cx[b] - cx[a]) * ((double)cy[c] - cy[a]) - ((double)cx[c] - cx[a]) * ((double)cy[b] - cy[a]);
		}

		private void AddTriangle(float[] cx, float[] cy, int a, int b, int c)
		{
			if (Area2(cx, cy, a, b, c) <= _areaEpsilon)
			{
				return;
			}
			int ia = VertexIndex(cx[a], cy[a]);
			int ib = VertexIndex(cx[b], cy[b]);
			int ic = VertexIndex(cx[c], cy[c]);
			_outElements.Add(ia);
			_outElements.Add(ib);
			_outElements.Add(ic);
		}

		private int VertexIndex(float x, float y)
		{
			(float, float) key = (Clean(x), Clean(y));
			int index;
			if (_vertexIndex.TryGetValue(key, out index))
			{
				return index;
			}
			index = _outVertices.Count;
			_outVertices.Add(new ContourVertex { Position = new Vec3 { X = key.Item1, Y = key.Item2, Z = 0f } });
			_vertexIndex[key] = index;
			return index;
		}
	}
}
