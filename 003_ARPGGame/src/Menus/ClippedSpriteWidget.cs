/*
 * Provides a sprite widget whose drawn width and height can be shrunk at runtime but never grown
 * past the sprite's starting size, plus a producer that builds one from a GUI element's "image"
 * attribute.
 */
using System;
using System.Xml.Linq;
using ARPGGame.GUI;
using DortaZa;
using DortaZa.Drawing;

namespace ARPGGame.Menus {
    public class ClippedSpriteWidget : SpriteWidget {
        public int MaxHeight { get; private set; }
        public int MaxWidth { get; private set; }
        private Color color;
        public override Color SpriteColor { get { return color; } }

        public void SetColor(Color color) {
            this.color = color;
        }

        /// <summary>
        /// The sprite's starting size becomes the upper bound for later SetWidth and SetHeight
        /// calls, and the color starts white so SpriteColor has a value before any SetColor call.
        /// </summary>
        public ClippedSpriteWidget(Sprite sprite) : base(sprite) {
            MaxWidth = Width;
            MaxHeight = Height;
            color = Color.White;
        }

        public void SetWidth(int w) {
            // Clamped into 0..MaxWidth: with MaxWidth 64, an input of 100 gives 64 and -5 gives 0;
            // SetHeight clamps the same way.
            Width = Math.Max(Math.Min(w, MaxWidth), 0);
        }

        public void SetHeight(int h) {
            Height = Math.Max(Math.Min(h, MaxHeight), 0);
        }
    }

    public class ClippedSpriteWidgetProducer : WidgetProducer {
        public override string Name { get { return "clippedsprite"; } }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele) {
            Sprite image = GetAttributeSprite(c, res, ele, "image", null);
            // Without a resolvable image, no widget is produced and Finalize is skipped.
            if (image == null) return null;
            ClippedSpriteWidget ret = new ClippedSpriteWidget(image);
            Finalize(c, ret, ele);
            return ret;
        }
    }
}
