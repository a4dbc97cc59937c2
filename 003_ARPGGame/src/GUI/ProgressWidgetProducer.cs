/*
 * Builds a ProgressWidget from img_num images, named by the attributes img_0 up to img_ followed
 * by img_num minus one. The value attribute names the menu function that is called when the value
 * changes.
 */
using System;
using System.Xml.Linq;
using DortaZa;

namespace ARPGGame.GUI
{
    public class ProgressWidgetProducer : WidgetProducer
    {
        public override string Name
        {
            get { return "progress"; }
        }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele)
        {
            int imgNum = GetAttributeInt(c, ele, "img_num", 0);
            // A missing or non-positive count, or any image that does not resolve, yields no
            // widget.
            if (imgNum <= 0)
                return null;
            Sprite[] sprites = new Sprite[imgNum];
            for (int i = 0; i < imgNum; i++)
            {
                sprites[i] = GetAttributeSprite(c, res, ele, "img_" + i, null);
                if (sprites[i] == null)
                    return null;
            }

            Action<Widget> onValue = c.GUILoader.Menu.GetFunction(GetAttributeString(c, ele, "value", null));


            ProgressWidget widget = new ProgressWidget(sprites, onValue);

            Finalize(c, widget, ele);

            return widget;
        }
    }
}
