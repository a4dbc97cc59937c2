using System.Xml.Linq;
using DortaZa;

namespace ARPGGame.GUI
{
    /// <summary>
    /// A group built only when its flag attribute is true, typically flag="$name" in a reusable
    /// template so the using element decides; otherwise the element and its children are skipped.
    /// </summary>
    public class FlagWidgetProducer : WidgetProducer
    {
        public override string Name
        {
            get { return "flag"; }
        }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele)
        {
            if (!GetAttributeBool(c, ele, "flag", false))
                return null;

            GroupWidget widget = new GroupWidget(GetAttributeInt(c, ele, "width"), GetAttributeInt(c, ele, "height"));

            Finalize(c, widget, ele);

            return widget;
        }
    }
}
