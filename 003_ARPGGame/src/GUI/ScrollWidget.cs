/*
 * Tracks a scroll position over NumItems entries, of which ItemsInView fit at once, and loads it
 * from an XML "scroll" element. Scroll clamps the position and calls the scroll callback only when
 * it actually moves. IsFirstItem and IsLastItem test whether a widget lies inside the first child
 * or the child at index ItemsInView - 1.
 */
using System;
using System.Xml.Linq;
using DortaZa;

namespace ARPGGame.GUI
{
    public class ScrollWidget : Widget
    {
        public int NumItems;
        public int ScrollPosition;
        public readonly int ItemsInView;
        Action<Widget> onScroll;
        public ScrollWidget(int width, int height, int numObjects, Action<Widget> onScroll)
        {
            this.Width = width;
            this.Height = height;
            this.onScroll = onScroll;
            this.ItemsInView = numObjects;
            // NumItems starts equal to the view size, which allows no scrolling until the owner
            // raises it.
            this.NumItems = numObjects;
            this.ScrollPosition = 0;
        }
        /// <summary>
        /// A negative delta moves towards later items. For example, with NumItems 10, ItemsInView 4
        /// and position 0, Scroll(-20) gives 20, which is clamped to 6. When NumItems is below
        /// ItemsInView, the outer Max keeps the position at 0.
        /// </summary>
        public bool Scroll(int delta)
        {
            var oldPos = ScrollPosition;

            ScrollPosition -= delta;
            ScrollPosition = Math.Max(0, Math.Min(NumItems - ItemsInView, ScrollPosition));

            // The return value tells the caller whether onScroll already ran. ChatWidget relies on
            // this to avoid a second refresh.
            if (oldPos != ScrollPosition)
            {
                this.onScroll(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the widget is the child at index ItemsInView - 1 or any descendant of it. This
        /// needs at least ItemsInView children.
        /// </summary>
        public bool IsLastItem(Widget widget)
        {
            return IsWidget(widget, this.Children[ItemsInView - 1]);
        }
        public bool IsFirstItem(Widget widget)
        {
            return IsWidget(widget, this.Children[0]);
        }
        /// <summary>
        /// Walks up the Parent chain from a until it reaches b or runs out of parents.
        /// </summary>
        static bool IsWidget(Widget a, Widget b)
        {
            if (a == null) return false;
            if (a == b) return true;
            return IsWidget(a.Parent, b);
        }
    }

    public class ScrollWidgetProducer : WidgetProducer
    {
        public override String Name
        {
            get { return "scroll"; }
        }
        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele)
        {
            int width = GetAttributeInt(c, ele, "width");
            int height = GetAttributeInt(c, ele, "height");
            int objs = GetAttributeInt(c, ele, "objects");

            Action<Widget> onScroll = c.GUILoader.Menu.GetFunction(GetAttributeString(c, ele, "scroll"));

            ScrollWidget widget = new ScrollWidget(width, height, objs, onScroll);

            this.Finalize(c, widget, ele);
            return widget;
        }
    }
}
