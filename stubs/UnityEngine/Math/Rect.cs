// Stand-in for the Unity engine: Rect (x/y is the minimum corner).
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// This stub has no == operator, Equals override, Contains or Overlaps, unlike Unity's Rect,
	/// which has all of them.
	/// </summary>
	public struct Rect
	{
		float _x, _y, _width, _height;

		public Rect(float x, float y, float width, float height)
		{
			_x = x;
			_y = y;
			_width = width;
			_height = height;
		}

		public float x { get => _x; set => _x = value; }
		public float y { get => _y; set => _y = value; }
		public float width { get => _width; set => _width = value; }
		public float height { get => _height; set => _height = value; }

		public Vector2 center
		{
			get => new Vector2(_x + _width / 2f, _y + _height / 2f);
			set
			{
				_x = value.x - _width / 2f;
				_y = value.y - _height / 2f;
			}
		}

		public float xMin
		{
			get => _x;
			set
			{
				float old = xMax;
				_x = value;
				_width = old - _x;
			}
		}

		public float yMin
		{
			get => _y;
			set
			{
				float old = yMax;
				_y = value;
				_height = old - _y;
			}
		}

		public float xMax { get => _width + _x; set => _width = value - _x; }
		public float yMax { get => _height + _y; set => _height = value - _y; }

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", _x, _y, _width, _height);
	}
}
