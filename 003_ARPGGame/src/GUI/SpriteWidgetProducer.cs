/*
 * Creates a SpriteWidget from the image attribute of a sprite element. It returns null when that
 * attribute gives no sprite, so the element and its children are skipped.
 */
using System.Xml.Linq;
using DortaZa;

namespace ARPGGame.GUI
{
    public class SpriteWidgetProducer : WidgetProducer
    {
        public override string Name
        {
            get { return "sprite"; }
        }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele)
        {
            Sprite sprite = GetAttributeSprite(c, res, ele, "image", null);

            if (sprite == null)
                return null;

            SpriteWidget widget = new SpriteWidget(sprite);
            Finalize(c, widget, ele);
            return widget;
        }
    }
}
