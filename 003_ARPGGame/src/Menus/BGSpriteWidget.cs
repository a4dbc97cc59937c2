/*
 * Wraps a sprite in a widget whose tint comes from a settable field that starts white, with width
 * and height set directly. The "bg" producer builds one from an element's "image" attribute and
 * yields null when that sprite cannot be resolved.
 */
using System.Xml.Linq;
using DortaZa;
using ARPGGame.GUI;

namespace ARPGGame.Menus {
    public class BGSpriteWidget : SpriteWidget {
        private Color color;
        public override Color SpriteColor { get { return this.color; } }

        public BGSpriteWidget(Sprite sprite) : base(sprite) { color = Color.White;}

        public void SetDimensions(int w, int h) { Width = w; Height = h; }
        public void SetColor(Color c) { color = c; }
    }
    public class BGSpriteWidgetProducer : WidgetProducer {
        public override string Name { get { return "bg"; } }
        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele) {
            Sprite image = GetAttributeSprite(c, res, ele, "image");
            if (image == null)
                return null;
            var swidget = new BGSpriteWidget(image);
            Finalize(c, swidget, ele);
            return swidget;
        }
    }
}
