using System;
using System.Collections.Generic;
using DortaZa.Drawing;

namespace DortaZa.BitmapText
{
    /// <summary>
    /// Text laid out by a BitmapFont: the glyph quads grouped by font page texture, the size of
    /// the whole text in pixels, and the colour it is drawn in.
    /// </summary>
    public class BitmapString
    {
        public List<Tuple<Texture2D, List<GlyphQuad>>> Data { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public Color StringColor { get; set; }

        public BitmapString(List<Tuple<Texture2D, List<GlyphQuad>>> data, int width, int height)
        {
            Data = data;
            Width = width;
            Height = height;
            StringColor = Color.White;
        }
    }
}
