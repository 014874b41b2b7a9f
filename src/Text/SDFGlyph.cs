/*
 * Holds one SDF glyph's metrics, kerning table and 8-bit bitmap, all filled from a binary stream
 * by ParseBinary.
 */
using System.IO;
using System.Collections.Generic;

using Rect = UnityEngine.Rect;

namespace LyricSpeaker.Text
{
	public class SDFGlyph 
	{
		public SDFGlyph() { }
		
		public uint GlyphIndex { get; private set; }
		public float Width { get; private set; }
		public float Height { get; private set; }
		public float BearingX { get; private set; }
		public float BearingY { get; private set; }
		public float AdvanceX { get; private set; }
		public Rect BitmapRect { get; private set; }
		public uint BitmapIndex { get; private set; }
		public byte[] RawBitmap { get; private set; }
		public Dictionary<uint, short> Kernings { get; private set; }

		/// <summary>
		/// True for glyphs with a bitmap at least one pixel wide.
		/// </summary>
		public bool IsVisible { get { return BitmapRect.width >= 1f; } }
		
		/// <summary>
		/// Reads a fixed order: the index, a pair count with uint glyph and short kerning pairs,
		/// and five floats. Next come a rect of two int16 positions and two uint16 sizes, then
		/// width*height bitmap bytes, so a 20x30 rect reads 600.
		/// </summary>
		public void ParseBinary(BinaryReader reader)
		{
			GlyphIndex = reader.ReadUInt32();
			
			int kerningPairs = reader.ReadInt32();
			var kernings = new Dictionary<uint, short>();
			for(int i = 0; i < kerningPairs; i++)
			{
				uint glyphIndex = reader.ReadUInt32();
				short kerning = reader.ReadInt16();
				// A repeated glyph index keeps the last kerning read.
				kernings[glyphIndex] = kerning;
			}
			Kernings = kernings;

			Width = reader.ReadSingle();
			Height = reader.ReadSingle();
			BearingX = reader.ReadSingle();
			BearingY = reader.ReadSingle();
			AdvanceX = reader.ReadSingle();
		
			BitmapRect = new Rect(reader.ReadInt16(), reader.ReadInt16(), reader.ReadUInt16(), reader.ReadUInt16());

			int bmpSize = (int)(BitmapRect.width * BitmapRect.height);
			// ReadBytes reads on until it has bmpSize bytes or the stream ends.
			RawBitmap = reader.ReadBytes(bmpSize);
		}
		
		public override string ToString()
		{
			return string.Format("Width: {0}, Height: {1}, BearingX: {2}, BearingY: {3}, AdvanceX: {4}, BitmapRect: {5}", 
			                     Width, Height, BearingX, BearingY, AdvanceX, BitmapRect);
		}
		
		/// <summary>
		/// Clears only the kerning table; the bitmap and metrics stay set.
		/// </summary>
		public void Destroy()
		{
			Kernings = null;
		}
	}
}
