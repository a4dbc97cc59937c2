/*
 * Builds a TextWidget from a text element. The font must resolve or no widget is made, and width,
 * the wrap limit, defaults to int.MaxValue.
 */
using System.Xml.Linq;
using DortaZa.BitmapText;
using DortaZa;

namespace ARPGGame.GUI
{
    public class TextWidgetProducer : WidgetProducer
    {
        public override string Name
        {
            get { return "text"; }
        }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement child)
        {
            BitmapFont font = res.GetResource<BitmapFont>(GetAttributeString(c, child, "font", null));

            if (font == null)
                return null;
            string text = GetAttributeString(c, child, "text", "");
            int width = GetAttributeInt(c, child, "width", int.MaxValue);

            TextWidget widget = new TextWidget(font, width);

            if (!string.IsNullOrEmpty(text))
            {
                // The text attribute is treated as a language id and translated through
                // LanguageManager.Get unless ignore-lang is true. An empty or missing text leaves
                // the widget without any text.
                bool ignoreLang = GetAttributeBool(c, child, "ignore-lang", false);

                widget.SetText(ignoreLang ? text : LanguageManager.Get(text));
            }

            Finalize(c, widget, child);

            return widget;
        }
    }
}
