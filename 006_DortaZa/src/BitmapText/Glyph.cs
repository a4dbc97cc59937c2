/*
 * Holds one bitmap font character: its rectangle on a texture page, its drawn size, the offsets
 * and advance used when placing it, and the page it is on.
 */
using System;
using System.Collections.Generic;

namespace DortaZa.BitmapText
{
	class Glyph
	{
		public readonly char Char;
		public readonly int X1;
		public readonly int Y1;
		public readonly int X2;
		public readonly int Y2;
		public readonly int Width;
		public readonly int Height;
		public readonly int XOffset;
		public readonly int YOffset;
		public readonly int Advance;
		public readonly int Page;

		/// <summary>
		/// Starts empty for each glyph and is filled with char-to-int pairs after construction.
		/// </summary>
		public Dictionary<char, int> Kerning;

		public Glyph(char c, int x1, int y1, int x2, int y2, int w, int h, int xoff, int yoff, int advance, int page)
		{
			Char = c;
			X1 = x1;
			Y1 = y1;
			X2 = x2;
			Y2 = y2;
			Width = w;
			Height = h;
			XOffset = xoff;
			YOffset = yoff;
			Advance = advance;
			Page = page;
			Kerning = new Dictionary<char, int>();
		}
	}
}
