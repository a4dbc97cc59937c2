/*
 * Creates an InputWidget from an input element. The font attribute must name a loaded BitmapFont,
 * or no widget is made. Width and max_chars default to int.MaxValue, and text_change names a menu
 * function used as the text-change callback. The chat and escape handlers stay at the widget's
 * no-op defaults.
 */
using System;
using DortaZa.BitmapText;
using System.Xml.Linq;
using DortaZa;

namespace ARPGGame.GUI
{
    public class InputWidgetProducer : WidgetProducer
    {
        public override string Name
        {
            get { return "input"; }
        }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement child)
        {
            BitmapFont font = res.GetResource<BitmapFont>(GetAttributeString(c, child, "font", null));

            if (font == null)
                return null;
            int width = GetAttributeInt(c, child, "width", int.MaxValue);
            int maxChars = GetAttributeInt(c, child, "max_chars", int.MaxValue);

            Action<Widget> onTextChange = c.GUILoader.Menu.GetFunction(GetAttributeString(c, child, "text_change", null));

            InputWidget widget = new InputWidget(font, width, onTextChange, maxChars);

            Finalize(c, widget, child);

            return widget;
        }
    }
}
