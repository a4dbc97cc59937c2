/*
 * Turns a group element into an empty GroupWidget sized by its width and height attributes, each 0
 * when absent. Its children are attached afterwards by GUILoader.LoadElement.
 */
using System.Xml.Linq;
using DortaZa;

namespace ARPGGame.GUI
{
    public class GroupWidgetProducer : WidgetProducer
    {
        public override string Name
        {
            get { return "group"; }
        }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele)
        {
            int width = GetAttributeInt(c, ele, "width", 0);
            int height = GetAttributeInt(c, ele, "height", 0);

            GroupWidget widget = new GroupWidget(width, height);

            Finalize(c, widget, ele);

            return widget;
        }
    }
}
