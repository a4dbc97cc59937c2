/*
 * Loads a small GUI document with GUILoader and checks three things: GetWidget finds a nested
 * group by id, the group's Parent is the outer group, and an unknown id gives null.
 */
using System.Xml.Linq;
using ARPGGame.GUI;
using ARPGGame.Menus;
using DortaZa;
using Xunit;

namespace Tests
{
    public class GuiTests
    {
        /// <summary>
        /// A menu with empty overrides is enough to hand to the loader.
        /// </summary>
        class BlankMenu : GameMenu
        {
            public BlankMenu() : base(null) { }
            public override void LoadGUI(GUILoader loader, ResourceBank resBank) { }
            public override void Back(bool menu) { }
        }

        [Fact]
        public void GetWidgetFindsNestedWidgetById()
        {
            XDocument doc = XDocument.Parse(
                "<gui><base><group id=\"panel\" width=\"100\" height=\"50\">" +
                "<group id=\"inner\" anchor=\"0.5,1\" offset=\"2,3\"/></group></base></gui>");
            GroupWidget root = new GUILoader(null, new BlankMenu()).LoadGUI(doc, 320, 180);

            Widget inner = root.GetWidget("inner");
            Assert.NotNull(inner);
            Assert.Same(root.GetWidget("panel"), inner.Parent);
            Assert.Null(root.GetWidget("missing"));
        }
    }
}
