/*
 * Builds ShapeMesh objects with the Color shader, lets one frame pass and inspects the resulting
 * triangles. The checks cover a filled rectangle's area and UVs, stroked polylines under every
 * join and cap, the miter limit, a circle resolution above 360, and an arc.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LyricSpeaker.Graphics;
using UnityEngine;
using Xunit;
using static LyricSpeaker.Graphics.ShapeMeshBuilder;

namespace LyricSpeaker.Tests.Graphics
{
	public class ShapeMeshTests
	{
		public ShapeMeshTests()
		{
			EngineLoop.Reset();
		}

		static ShapeMesh Shape()
		{
			return ShapeMesh.Create(new Material(Shader.Find("Lyric Speaker/Color")));
		}

		static Mesh MeshOf(ShapeMesh shape)
		{
			Frames.Once();
			return shape.GetComponent<MeshFilter>().sharedMesh;
		}

		static Vector3[][] Triangles(Mesh mesh)
		{
			var v = mesh.vertices;
			var t = mesh.GetIndices(0);
			return Enumerable.Range(0, t.Length / 3).Select(i => new[] { v[t[i * 3]], v[t[i * 3 + 1]], v[t[i * 3 + 2]] }).ToArray();
		}

		static float Area(Vector3[] t)
		{
			return Math.Abs((t[1].x - t[0].x) * (t[2].y - t[0].y) - (t[2].x - t[0].x) * (t[1].y - t[0].y)) / 2;
		}

		/// <summary>
		/// A point is inside a triangle when the three triangles it forms with the edges add up to
		/// the triangle's area, within 0.1%. For the triangle (0,0), (2,0), (0,2), the point (0.5,
		/// 0.5) gives 0.5 + 1 + 0.5 = 2 and is inside, while (2, 2) gives 6 and is not. Flat
		/// triangles never cover a point.
		/// </summary>
		static bool Covers(Mesh mesh, float x, float y)
		{
			return Triangles(mesh).Any(t =>
			{
				float a = Area(t), sum = 0;
				for (int i = 0; i < 3; i++)
					sum += Area(new[] { t[i], t[(i + 1) % 3], new Vector3(x, y) });
				return a > 0 && Math.Abs(sum - a) < 1e-3f * a;
			});
		}

		[Fact]
		public void FillsARectangle()
		{
			var shape = Shape();
			shape.Rectangle(10, 20, 100, 50);
			var mesh = MeshOf(shape);

			// The 100 by 50 rectangle gives an area of 5000, and its UVs are the vertex positions
			// divided by 100.
			Assert.Equal(5000f, Triangles(mesh).Sum(Area), 1);
			Assert.Equal(new Vector3(10, 20), mesh.bounds.min);
			Assert.Equal(new Vector3(110, 70), mesh.bounds.max);
			Assert.Equal(mesh.vertices.Select(p => new Vector2(p.x / 100, p.y / 100)), mesh.uv);
		}

		[Fact]
		public void StrokesAPolylineWithEachJoinAndCap()
		{
			foreach (LineJoins join in Enum.GetValues(typeof(LineJoins)))
				foreach (LineCaps cap in Enum.GetValues(typeof(LineCaps)))
				{
					var shape = Shape();
					shape.Filled = false;
					shape.LineWidth = 10;
					shape.LineJoin = join;
					shape.LineCap = cap;
					shape.MoveTo(0, 0);
					shape.LineTo(100, 0);
					shape.LineTo(100, 100);
					var mesh = MeshOf(shape);

					// The segments and the corner's inside.
					Assert.True(Covers(mesh, 50, 4) && Covers(mesh, 50, -4) && Covers(mesh, 96, 50) && Covers(mesh, 104, 50), join + " " + cap);
					Assert.False(Covers(mesh, 50, 6) || Covers(mesh, 50, 50), join + " " + cap);
					// The outer corner: a miter fills it, a round join only within half the width.
					Assert.Equal(join == LineJoins.Miter, Covers(mesh, 104.5f, -4.5f));
					// (103, -3) is about 4.24 from the corner (100, 0), so it falls inside a round
					// join of radius 5 but past the bevel edge from (100, -5) to (105, 0). (104.5,
					// -4.5) is about 6.36 away, so only the miter's square corner reaches it.
					Assert.Equal(join != LineJoins.Bevel, Covers(mesh, 103, -3));
					// Butt caps end at the end points; square and round caps go half the width past them.
					Assert.Equal(cap == LineCaps.Butt ? 0 : -5, mesh.bounds.min.x, 2);
					Assert.Equal(cap == LineCaps.Butt ? 100 : 105, mesh.bounds.max.y, 2);
					// (-4.5, 4.5) is about 6.36 from the start point, which is past a round cap's
					// radius of 5 but inside a square cap.
					Assert.Equal(cap == LineCaps.Square, Covers(mesh, -4.5f, 4.5f));
				}

			// Past the miter limit (twice the width) a sharp corner is cut 20 from its point.
			var sharp = Shape();
			sharp.Filled = false;
			sharp.LineWidth = 10;
			sharp.MoveTo(0, 0);
			sharp.LineTo(100, 0);
			sharp.LineTo(0, 30);
			Assert.Equal(120.1f, MeshOf(sharp).bounds.max.x, 0.05f);

			// A circle resolution past 360 still rounds the caps and the join.
			var fine = Shape();
			fine.Filled = false;
			fine.CircleResolution = 400;
			fine.LineJoin = LineJoins.Round;
			fine.LineCap = LineCaps.Round;
			fine.MoveTo(0, 0);
			fine.LineTo(100, 0);
			fine.LineTo(100, 100);
			// Runs on a task so that an UpdateShape that does not return within 10 s fails the
			// test instead of blocking it.
			Assert.True(Task.Run(fine.UpdateShape).Wait(10000), "hangs");
			var fineMesh = MeshOf(fine);
			Assert.True(Covers(fineMesh, 103, -3));
			Assert.Equal(-5, fineMesh.bounds.min.x, 2);
			Assert.Equal(105, fineMesh.bounds.max.y, 2);
		}

		[Fact]
		public void StrokesAnArcAfterAMoveTo()
		{
			var shape = Shape();
			shape.Filled = false;
			shape.MoveTo(0, 0);
			shape.Arc(0, 0, 50, 50, 0, 90, true);
			var mesh = MeshOf(shape);

			// 35.36 is 50 divided by the square root of 2, which is the arc's point at 45 degrees.
			// Scaling by 1.08 and 0.92 probes radii 54 and 46.
			Assert.True(Covers(mesh, 35.36f * 1.08f, 35.36f * 1.08f) && Covers(mesh, 35.36f * 0.92f, 35.36f * 0.92f));
			Assert.False(Covers(mesh, 0, 0));
		}
	}
}
