/*
 * Scatters 20 concentric-rectangle and 20 concentric-circle shapes over a square grid without
 * overlap. GridMaker keeps one bool per cell and hands out random free square blocks, marking them
 * taken. FractalGrids builds the shapes in Start, waits until the end of the frame and calls
 * Randomize, which centres each shape on its block. The grid is reset once per Randomize but not
 * between the two loops, so circles only get cells the rectangles left free. Update jitters the
 * inner rings every frame.
 */
using LyricSpeaker.Graphics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{

	internal class GridMaker
	{
		public struct Tile
		{
			public int x;
			public int y;
			public int size;

			public Tile(int x, int y, int s)
			{
				this.x = x;
				this.y = y;
				size = s;
			}

			public Vector2 Center
			{
				get { return new Vector2(x + (size * 0.5f), y + (size * 0.5f)); }
			}

			public override string ToString()
			{
				return string.Format("Tile [{0},{1}]:{2}", x, y, size);
			}
		}

		/// <summary>
		/// modes[x, y] is true when that cell is taken. Reset swaps in an all-false array.
		/// </summary>
		public bool[,] modes;

		private int width;
		private int height;

		public GridMaker(int width, int height)
		{
			modes = new bool[width, height];
			this.width = width;
			this.height = height;
		}

		public void Reset()
		{
			modes = new bool[width, height];
		}

		/// <summary>
		/// Gathers every size-by-size block that fits inside the grid and has no taken cell, then
		/// picks one. With no fit it returns false and tile (-1, -1, 0), marking nothing.
		/// </summary>
		public bool GetBlankPosition(int size, out Tile tile)
		{
			var allBlankTiles = new List<Tile>();
			// 空いている場所をすべて探す
			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					if (IsBlank(x, y, size))
					{
						allBlankTiles.Add(new Tile(x, y, size));
					}
				}
			}

			if (allBlankTiles.Count == 0)
			{
				tile = new Tile(-1, -1, 0);
				return false;
			}

			// 空いているタイルの中でランダムなものを選ぶ
			tile = allBlankTiles[(int)(UnityEngine.Random.value * allBlankTiles.Count)];
			// 選んだ位置をマークする
			SetMark(tile.x, tile.y, tile.size, true);

			return true;
		}

		public string Stringify()
		{
			var builder = new System.Text.StringBuilder();
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// '0' is a taken cell and '-' a free one, one text row per y.
					builder.Append(modes[x, y] ? '0' : '-');
				}
				builder.AppendLine();
			}

			return builder.ToString();
		}

		private void SetMark(int x, int y, int size, bool mark)
		{
			for (int i = x; i < x + size; i++)
			{
				for (int j = y; j < y + size; j++)
				{
					modes[i, j] = mark;
				}
			}
		}

		private bool IsBlank(int x, int y, int size)
		{
			// Rejects blocks that run past the last column or row, so with width 12 and size 3, x
			// only goes up to 9.
			if (x + size > width) return false;
			if (y + size > height) return false;
			for (int i = x; i < x + size; i++)
			{
				for (int j = y; j < y + size; j++)
				{
					if (modes[i, j]) return false;
				}
			}

			return true;
		}

	} // class GridMaker


	internal class FractalGrids : Shape
	{
		private GridMaker maker;
		private List<ConcentricRectangles> rects;
		private List<ConcentricCircles> circles;

		public int width = 12;
		public int height = 12;
		public float size = 120.0f;

		/// <summary>
		/// The lists are filled before the first yield, so Update already sees them on its first
		/// frame.
		/// </summary>
		private IEnumerator Start()
		{
			maker = new GridMaker(width, height);

			rects = new List<ConcentricRectangles>();
			circles = new List<ConcentricCircles>();
			for (int i = 0; i < 20; i++)
			{
				// Each child receives this shape's own material object, so they all share it and
				// one color change reaches every child.
				var shape = Shape.Create<ConcentricRectangles>(transform, material);
				shape.color = color;
				shape.props[0].fill = true;
				shape.props[0].scale = 0.3f;
				shape.props[1].scale = 0.95f;
				shape.props[2].scale = 1.0f;
				rects.Add(shape);
			}
			for (int i = 0; i < 20; i++)
			{
				var shape = Shape.Create<ConcentricCircles>(transform, material);
				shape.color = color;
				shape.props[0].fill = true;
				shape.props[0].angle = 360;
				shape.props[1].angle = 360;
				shape.props[2].angle = 360;
				shape.props[0].scale = 0.3f;
				shape.props[1].scale = 0.95f;
				shape.props[2].scale = 1.0f;
				circles.Add(shape);
			}

			yield return new WaitForEndOfFrame();

			Randomize();
		}

		void OnDestroy()
		{
			rects.Clear();
			rects = null;
			circles.Clear();
			circles = null;
		}

		void Update()
		{
			for (int i = 0; i < rects.Count; i++)
			{
				var shape = rects[i];
				shape.shapes[1].transform.localPosition = UnityEngine.Random.insideUnitCircle * 5;
				shape.shapes[2].transform.localPosition = UnityEngine.Random.insideUnitCircle * 5;
				// The int overload of Random.Range excludes the upper bound, so the tilt is a
				// whole degree from -20 to 19.
				shape.shapes[2].transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-20, 20));
			}
			for (int i = 0; i < circles.Count; i++)
			{
				var shape = circles[i];
				shape.shapes[1].transform.localPosition = UnityEngine.Random.insideUnitCircle * 5;
				shape.shapes[2].transform.localPosition = UnityEngine.Random.insideUnitCircle * 5;
			}
		}

		public void Randomize()
		{
			if (rects == null || circles == null) return;

			maker.Reset();

			// Centres the grid on this object: 12 by 12 cells of 120 give an offset of (-720,
			// -720).
			var offset = new Vector2(width, height) * (-size * 0.5f);

			int minSize = 4;
			for (int i = 0; i < rects.Count; i++)
			{
				// Decrementing before use gives block sizes 3, 2, then 1 for every later shape.
				// That is 9 + 4 + 18 = 31 cells per loop, 62 of 144 in all.
				--minSize;
				minSize = Mathf.Max(1, minSize);
				var shape = rects[i];

				GridMaker.Tile tile;
				maker.GetBlankPosition(minSize, out tile);

				// Tile (0, 0, 3) has centre (1.5, 1.5), so it lands at 180 - 720 = -540 on both
				// axes with size 3 * 60 = 180. If no block fits, the tile's size 0 gives the shape
				// size 0.
				shape.transform.localPosition = tile.Center * size + offset;
				shape.size = tile.size * (size / 2.0f);
			}

			minSize = 4;
			for (int i = 0; i < circles.Count; i++)
			{
				--minSize;
				minSize = Mathf.Max(1, minSize);
				var shape = circles[i];

				GridMaker.Tile tile;
				maker.GetBlankPosition(minSize, out tile);

				shape.transform.localPosition = tile.Center * size + offset;
				shape.size = tile.size * (size / 2.0f);
			}

			needsRedraw = true;
		}

	} // class FractalGrids

} // namespace LyricSpeaker.Motions.Sad
