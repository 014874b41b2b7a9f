// Stand-in for LibTessDotNet (namespace LibTessDotNet, the float build): the value types and enums
// the polygon tessellator Tess takes and gives back.
using System.Globalization;

namespace LibTessDotNet
{
	public struct Vec3
	{
		public float X;
		public float Y;
		public float Z;

		public Vec3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", X, Y, Z);
		}
	}

	public struct ContourVertex
	{
		public Vec3 Position;

		/// <summary>The caller's own data; kept on output vertices that are input vertices.</summary>
		public object Data;

		public ContourVertex(Vec3 position)
		{
			Position = position;
			Data = null;
		}

		public ContourVertex(Vec3 position, object data)
		{
			Position = position;
			Data = data;
		}

		public override string ToString()
		{
			return string.Format("{0}, {1}", Position, Data);
		}
	}

	/// <summary>Which winding numbers count as inside.</summary>
	public enum WindingRule
	{
		EvenOdd,
		NonZero,
		Positive,
		Negative,
		AbsGeqTwo
	}

	/// <summary>What Tessellate outputs; only Polygons is supported here.</summary>
	public enum ElementType
	{
		Polygons,
		ConnectedPolygons,
		BoundaryContours
	}

	/// <summary>How AddContour turns a contour: as given, or reversed when needed so it runs
	/// clockwise or counter-clockwise (positive signed area in X/Y).</summary>
	public enum ContourOrientation
	{
		Original,
		Clockwise,
		CounterClockwise
	}
}
