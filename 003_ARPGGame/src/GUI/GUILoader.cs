/*
 * Builds a widget tree from an XML GUI description. A loader owns an ordered list of producers,
 * and each producer matches one element name. LoadGUI first registers reusable templates, taken
 * from included files and from the document's own reusable section. It then walks the children of
 * the base element. LoadElement recursively hands each element to the first producer whose name
 * matches, and it attaches the child widgets that come back. Reusable templates are producers too,
 * and they call back into LoadElement, so a template can hold built-in widgets and other
 * templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ARPGGame.Menus;
using DortaZa;
using DortaZa.Drawing;
using System.Xml.Linq;
using OpenTK;
using System.Drawing;

namespace ARPGGame.GUI
{
    public class GUILoader
    {
        /// <summary>
        /// LoadElement searches this list in insertion order, so when two producers share a name
        /// the one added first wins. The constructor adds the built-ins; reusable templates and
        /// AddWidgetProducer entries come after them.
        /// </summary>
        private List<WidgetProducer> producers;

        private DortaZa.ResourceBank res;

        public GameMenu Menu { get; private set; }

        /// <summary>
        /// Compares exact runtime types, so a producer derived from the given type does not count.
        /// </summary>
        public bool HasProducer(Type type)
        {
            foreach (WidgetProducer prod in producers)
            {
                if (prod.GetType() == type)
                    return true;
            }
            return false;
        }

        public GUILoader(DortaZa.ResourceBank res, GameMenu menu)
        {
            this.res = res;
            this.Menu = menu;

            producers = new List<WidgetProducer>();
            producers.Add(new ButtonWidgetProducer());
            producers.Add(new GroupWidgetProducer());
            producers.Add(new TextWidgetProducer());
            producers.Add(new SpriteWidgetProducer());
            producers.Add(new CheckboxWidgetProducer());
            producers.Add(new ProgressWidgetProducer());
            producers.Add(new InputWidgetProducer());
            producers.Add(new SliderWidgetProducer());
            producers.Add(new ScrollWidgetProducer());
            producers.Add(new ChatWidgetProducer());
            producers.Add(new GraphWidgetProducer());
            producers.Add(new FlagWidgetProducer());
        }

        /// <summary>
        /// The producer is appended after the built-ins, so one whose Name equals a built-in name
        /// is never chosen by LoadElement.
        /// </summary>
        public void AddWidgetProducer(WidgetProducer prod)
        {
            producers.Add(prod);
        }

        /// <summary>
        /// Handles an included file by processing its own includes first, depth-first, and then
        /// registering its reusable children. Templates from deeper files therefore sit earlier in
        /// the producer list. Only include and reusable are read here; a base element in an
        /// included file is ignored.
        /// </summary>
        private void IncludeGUI(XDocument doc)
        {
            ErrorLogger logger = new ErrorLogger();
            foreach (XElement child in doc.Root.Elements("include"))
            {
                IncludeGUI(res.Context.LoadXML(child.Value, logger));
            }

            // Reusable
            XElement reusable = doc.Root.Element("reusable");
            if (reusable != null)
            {
                foreach (XElement ele in reusable.Elements())
                {
                    // Each direct child of reusable becomes a producer named by that child's tag,
                    // so the tag can then be used as an element anywhere later in the GUI.
                    producers.Add(new ReusableWidgetProducer(ele.Name.LocalName, this, ele));
                }
            }
        }

        /// <summary>
        /// Reusables are registered before the base is built, because LoadElement can only match
        /// templates already in the producer list. Producers added here stay registered, so loading
        /// several documents with one loader accumulates templates.
        /// </summary>
        public GroupWidget LoadGUI(XDocument doc, int docWidth, int docHeight)
        {
            ErrorLogger logger = new ErrorLogger();
            foreach (XElement child in doc.Root.Elements("include"))
            {
                IncludeGUI(res.Context.LoadXML(child.Value, logger));
            }

            // Reusable
            XElement reusable = doc.Root.Element("reusable");
            if (reusable != null)
            {
                foreach (XElement ele in reusable.Elements())
                {
                    producers.Add(new ReusableWidgetProducer(ele.Name.LocalName, this, ele));
                }
            }

            // One context is shared by the whole base tree. It is not a context switch, starts at
            // depth 0 and has no other element.
            WidgetLoadingContext context = new WidgetLoadingContext(this,false, 0,null);

            // Loop
            XElement baseElement = doc.Root.Element("base");
            GroupWidget baseWidget = new GroupWidget(docWidth, docHeight);
            baseWidget.SetPosition(new Vector2(0, 0), new Point(0, 0));
            foreach (XElement child in baseElement.Elements())
            {
                Widget widget = LoadElement(context, child, baseWidget);
                // A child with no matching producer, or whose producer returns null, is left out.
                if (widget != null)
                {
                    baseWidget.AddChild(widget);
                }
            }
            return baseWidget;
        }

        /// <summary>
        /// Returns null when no producer matches the tag or the producer returns null, and in that
        /// case the element's own children are skipped as well. Otherwise each child element is
        /// loaded with the produced widget as its parent and appended in document order.
        /// </summary>
        internal Widget LoadElement(WidgetLoadingContext context, XElement child, Widget parent)
        {
            Widget widget = null;
            foreach (WidgetProducer prod in producers)
            {
                if (prod.Name == child.Name.LocalName)
                {
                    
                    widget = prod.Produce(context, res, child);
                    break;
                }
            }
            if (widget == null)
                return null;
            // The counter lives on the context object passed through the whole recursion, so each
            // produced element adds one and nothing here lowers it.
            context.SwitchDepth++;
            foreach (XElement child2 in child.Elements())
            {
                Widget widget2 = this.LoadElement(context, child2, widget);
                if(widget2 != null)
                    widget.AddChild(widget2);
            }
            return widget;
        }
    }

    /// <summary>
    /// Carries per-load data to producers: the loader and, for reusable templates, the switch flag,
    /// a depth counter and the element that used the template.
    /// </summary>
    public class WidgetLoadingContext
    {
        public GUILoader GUILoader { get; private set; }
        public bool ContextSwitch { get; private set; }
        public int SwitchDepth;
        public XElement OtherContext { get; private set; }

        public WidgetLoadingContext(GUILoader loader, bool cSwitch, int switchDepth, XElement otherContext)
        {
            this.GUILoader = loader;
            ContextSwitch = cSwitch;
            SwitchDepth = switchDepth;
            OtherContext = otherContext;
        }
    }

    /// <summary>
    /// Expands a template element, stored from a reusable section, into a fresh group each time its
    /// name is used.
    /// </summary>
    class ReusableWidgetProducer : WidgetProducer
    {
        string name;

        GUILoader loader;

        XElement widget;

        public override string Name
        {
            get { return name; }
        }

        public ReusableWidgetProducer(string name, GUILoader loader, XElement widget)
        {
            this.name = name;
            this.loader = loader;
            this.widget = widget;
        }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement child)
        {
            // Template children are loaded with a new context. It marks a context switch, starts
            // at depth 1 and carries the using element as OtherContext, while the outer context c
            // is kept for Finalize.
            WidgetLoadingContext context = new WidgetLoadingContext(c.GUILoader, true, 1, child);
            GroupWidget thisWidg = new GroupWidget(0, 0);
            foreach (XElement ele in widget.Elements())
            {
                Widget widg = loader.LoadElement(context, ele, thisWidg);
                if (widg != null)
                {
                    // The group grows to the largest child width and height seen so far and
                    // ignores child positions. With children of 40x10 and 30x20 it ends at 40x20.
                    thisWidg.SetBounds(Math.Max(thisWidg.Width, widg.Width), Math.Max(thisWidg.Height, widg.Height));
                    thisWidg.AddChild(widg);
                }
            }

            // Finalize receives the using element, not the template. Any children written inside
            // the using element are added afterwards by LoadElement, after the template's own
            // children.
            Finalize(c, thisWidg, child);

            return thisWidg;
        }
    }
}
