/*
 * Pairs a Position rectangle with a Source rectangle, both fixed when the glyph quad is built.
 */
using System.Drawing;
using OpenTK;

namespace DortaZa.BitmapText
{
    public class GlyphQuad
    {
        public readonly Rectangle Position;
        public readonly Rectangle Source;
        public GlyphQuad(Rectangle pos, Rectangle src)
        {
            Position = pos;
            Source = src;
        }
    }
}
