// Stand-in for LibTessDotNet (namespace LibTessDotNet, the float build): the value types and enums
// the polygon tessellator Tess takes and gives back.
namespace LibTessDotNet
{
	public struct Vec3
	{
		public float X;
		public float Y;
		public float Z;
	}

	public struct ContourVertex
	{
		public Vec3 Position;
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

	/// <summary>What Tessellate outputs: triangles.</summary>
	public enum ElementType
	{
		Polygons
	}

	/// <summary>How AddContour turns a contour: reversed when needed so it runs counter-clockwise
	/// (positive signed area in X/Y).</summary>
	public enum ContourOrientation
	{
		CounterClockwise
	}
}
