using System.Collections.Generic;
using UnityEngine;

namespace LyricSpeaker.Motions.Happy
{
	/// <summary>
	/// A grid of square blocks over the screen (world units, centred on the origin). A motion takes
	/// a free block in the column or row of a point as a place to send a character.
	/// </summary>
	internal class HpyPositionTable
	{
		private float _blockSize;
		private Vector2 _min;
		private HpyPositionTableBlock[,] _blocks;

		public HpyPositionTable (float blockSize)
		{
			Vector2 screen = HpyUtil.ScreenSize ();
			_blockSize = blockSize;
			int cols = Mathf.Max (1, Mathf.CeilToInt (screen.x / blockSize));
			int rows = Mathf.Max (1, Mathf.CeilToInt (screen.y / blockSize));
			_min = new Vector2 (-cols * blockSize * 0.5f, -rows * blockSize * 0.5f);
			_blocks = new HpyPositionTableBlock[cols, rows];
			for (int c = 0; c < cols; c++) {
				for (int r = 0; r < rows; r++) {
					_blocks [c, r] = new HpyPositionTableBlock (new Vector3 (_min.x + (c + 0.5f) * blockSize, _min.y + (r + 0.5f) * blockSize));
				}
			}
		}

		/// <summary>
		/// Keeps the column of x and takes a random free block among those that a box of size
		/// centred on pos touches; null when they are all in use. Points off the grid count as on
		/// its nearest edge.
		/// </summary>
		public HpyPositionTableBlock UsePositionFixX (float x, Vector2 pos, Vector2 size)
		{
			int c = _Index (x - _min.x, 0);
			var list = new List<HpyPositionTableBlock> ();
			for (int r = _Index (pos.y - size.y * 0.5f - _min.y, 1), last = _Index (pos.y + size.y * 0.5f - _min.y, 1); r <= last; r++) {
				list.Add (_blocks [c, r]);
			}
			return _Use (list);
		}

		/// <summary>
		/// Keeps the row of y and takes a random free block among those the box touches.
		/// </summary>
		public HpyPositionTableBlock UsePositionFixY (float y, Vector2 pos, Vector2 size)
		{
			int r = _Index (y - _min.y, 1);
			var list = new List<HpyPositionTableBlock> ();
			for (int c = _Index (pos.x - size.x * 0.5f - _min.x, 0), last = _Index (pos.x + size.x * 0.5f - _min.x, 0); c <= last; c++) {
				list.Add (_blocks [c, r]);
			}
			return _Use (list);
		}

		private int _Index (float offset, int dimension)
		{
			return Mathf.Clamp (Mathf.FloorToInt (offset / _blockSize), 0, _blocks.GetLength (dimension) - 1);
		}

		private HpyPositionTableBlock _Use (List<HpyPositionTableBlock> list)
		{
			list.RemoveAll (b => b.isUse);
			if (list.Count == 0) {
				return null;
			}
			var block = HpyUtil.RandArr (list);
			block.isUse = true;
			return block;
		}
	}

	internal class HpyPositionTableBlock
	{
		private Vector3 _center;

		public HpyPositionTableBlock (Vector3 center)
		{
			_center = center;
		}

		public bool isUse { get; set; }

		/// <summary>
		/// The block's centre in world space.
		/// </summary>
		public Vector3 ToV3 ()
		{
			return _center;
		}
	}
}
