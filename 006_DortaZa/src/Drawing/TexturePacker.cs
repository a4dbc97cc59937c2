/*
 * Groups a bitmap, its Graphics, a MaxRectsBinPack and a Texture2D list; the constructor leaves
 * all four fields null.
 */
using System.Collections.Generic;
using System.Drawing;

namespace DortaZa.Drawing
{
    class TexturePacker
    {
        public Bitmap BigBitmap;
        public Graphics BitmapGraphics;
        public MaxRectsBinPack BoxPacker;
        public List<Texture2D> PackedTextures;

        public TexturePacker()
        {
        }
    }
}
