/*
 * Subclasses supply Name and Produce; Produce reads its own attributes through the helpers and
 * calls Finalize for the shared ones. Every typed getter goes through GetAttributeString, so
 * "$name" substitution from the using element works for any attribute. Numbers are parsed with the
 * invariant culture, and a malformed value throws instead of falling back to the default.
 */
using System.Drawing;
using System.Globalization;
using System.Xml.Linq;
using OpenTK;
using DortaZa;
using DortaZa.Audio;

namespace ARPGGame.GUI
{
    /// <summary>
    /// Builds one kind of widget from the layout element whose name matches Name.
    /// </summary>
    public abstract class WidgetProducer
    {
        public abstract string Name { get; }

        public abstract Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele);

        /// <summary>
        /// Inside a reusable template a value "$name" stands for the attribute name of the element
        /// that uses the template; a missing attribute gives def.
        /// </summary>
        protected string GetAttributeString(WidgetLoadingContext c, XElement ele, string name, string def = null)
        {
            XAttribute attr = ele.Attribute(name);
            // A "$..." value is only substituted while the context switch is on; otherwise it is
            // returned as written. If the using element lacks that attribute, attr becomes null
            // and def is returned.
            if (attr != null && c.ContextSwitch && attr.Value.StartsWith("$"))
                attr = c.OtherContext.Attribute(attr.Value.Substring(1));
            return attr == null ? def : attr.Value;
        }

        protected int GetAttributeInt(WidgetLoadingContext c, XElement ele, string name, int def = 0)
        {
            string val = GetAttributeString(c, ele, name);
            // A missing attribute gives def, but a non-numeric value throws FormatException.
            return val == null ? def : int.Parse(val, CultureInfo.InvariantCulture);
        }

        protected bool GetAttributeBool(WidgetLoadingContext c, XElement ele, string name, bool def)
        {
            string val = GetAttributeString(c, ele, name);
            // bool.Parse accepts "true" or "false" in any letter case; any other text throws.
            return val == null ? def : bool.Parse(val);
        }

        protected Sprite GetAttributeSprite(WidgetLoadingContext c, ResourceBank res, XElement ele, string name, Sprite def = null)
        {
            string val = GetAttributeString(c, ele, name);
            return val == null ? def : res.GetResource<Sprite>(val);
        }

        protected Sound GetAttributeSound(WidgetLoadingContext c, ResourceBank res, XElement ele, string name)
        {
            string val = GetAttributeString(c, ele, name);
            return val == null ? null : res.GetResource<Sound>(val);
        }

        /// <summary>
        /// Applies the attributes every widget shares: id, anchor="x,y" (fractions), offset="x,y"
        /// (menu units), visible (default true) and debug.
        /// </summary>
        protected void Finalize(WidgetLoadingContext c, Widget widget, XElement ele)
        {
            widget.Id = GetAttributeString(c, ele, "id");

            string anchor = GetAttributeString(c, ele, "anchor");
            if (anchor != null)
            {
                string[] xy = anchor.Split(',');
                // For example, "0.5,1" gives Anchor (0.5, 1): centred across and at the end
                // vertically. A value without a comma throws IndexOutOfRangeException.
                widget.Anchor = new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
            }
            string offset = GetAttributeString(c, ele, "offset");
            if (offset != null)
            {
                string[] xy = offset.Split(',');
                // For example, "4,-2" shifts the widget 4 units right and 2 up from its anchored
                // place.
                widget.Offset = new Point(int.Parse(xy[0], CultureInfo.InvariantCulture), int.Parse(xy[1], CultureInfo.InvariantCulture));
            }

            // Defaults to true here, although a Widget made in code starts hidden.
            widget.Visible = GetAttributeBool(c, ele, "visible", true);

            string debug = GetAttributeString(c, ele, "debug");
            // Debug stays null when the attribute is absent, which is different from false.
            if (debug != null)
                widget.Debug = bool.Parse(debug);
        }
    }
}
