using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using DortaZa;
using DortaZa.BitmapText;
using Color = DortaZa.Color;

namespace ARPGGame.GUI
{
    /// <summary>
    /// A node of a menu's widget tree. It sits inside its parent at Anchor times the spare room
    /// (0 start, 1 end) plus Offset; a new widget is hidden until Visible is set.
    /// </summary>
    public abstract class Widget
    {
        public string Id { get; set; }
        public Widget Parent { get; private set; }
        public List<Widget> Children { get; private set; }

        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public Vector2 Anchor { get; set; }
        public Point Offset { get; set; }

        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        public bool? Debug { get; set; }

        public bool KeyboardFocus { get; set; }
        public bool MouseFocus { get; set; }
        public bool HasFocus { get { return KeyboardFocus || MouseFocus; } }

        public virtual bool Clickable { get { return false; } }
        public virtual bool Dragable { get { return false; } }
        public virtual Sprite Sprite { get { return null; } }
        public virtual BitmapString Text { get { return null; } }
        public virtual Color SpriteColor { get { return Color.White; } }

        protected Widget()
        {
            Children = new List<Widget>();
            Enabled = true;
        }

        public void AddChild(Widget widget)
        {
            widget.Parent = this;
            Children.Add(widget);
        }

        public void SetPosition(Vector2 anchor, Point offset)
        {
            Anchor = anchor;
            Offset = offset;
        }

        /// <summary>
        /// Searches the descendants depth first, so the first match in document order wins; null
        /// when no widget has the id.
        /// </summary>
        public Widget GetWidget(string id)
        {
            foreach (Widget child in Children)
            {
                if (child.Id == id)
                    return child;
                Widget found = child.GetWidget(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public virtual void Update(int ms)
        {
            foreach (Widget child in Children)
                child.Update(ms);
        }

        public virtual void MouseTrigger(int x, int y)
        {
        }

        public virtual void KeyboardTrigger(int d)
        {
        }
    }
}
