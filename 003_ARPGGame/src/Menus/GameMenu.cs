/*
 * Base class for menus built as a widget tree, turning mouse, wheel and directional key input into
 * focus changes and widget triggers. A subclass builds its tree in LoadGUI, supplies named actions
 * through GetFunction and handles the back and menu keys in Back. Each frame, Update advances the
 * tree. When controls are on, it also hit-tests the mouse against visible, enabled widgets,
 * scrolls the nearest scroll box and runs one branch of key handling. Keyboard focus and the
 * widget holding a drag are static, so every menu instance shares them.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using ARPGGame.GUI;
using System.Drawing;
using DortaZa;

namespace ARPGGame.Menus {
    public abstract class GameMenu {
        /// <summary>
        /// Window size and mouse position are divided by this to get menu units.
        /// </summary>
        public static int MenuScale = -1;

        protected GameBase game;
        public Widget Document { get; protected set; }
        /// <summary>
        /// Widget that took the last mouse press; while the button is held, only this widget
        /// receives drag triggers.
        /// </summary>
        private static Widget lastClickedWidget;
        private static Widget focusedWidget;

        public virtual bool NoInput { get { return false; } }
        public virtual bool PauseGame { get { return false; } }
        public virtual bool HideMouse { get { return false; } }

        protected GameMenu(GameBase game) {
            this.game = game;
        }

        /// <summary>
        /// Loads the GUI during construction, so a subclass's LoadGUI runs before that subclass's
        /// own constructor body and cannot rely on fields set there.
        /// </summary>
        protected GameMenu(GameBase game, ResourceBank resBank) {
            this.game = game;
            LoadGUI(new GUILoader(resBank, this), resBank);
        }

        public abstract void LoadGUI(GUILoader loader, ResourceBank resBank);

        public virtual void Update(int ms, bool updateControls) {
            Document.Update(ms);

            if (!updateControls)
                return;

            Point mousePos =
                new Point(game.Controls.MousePos.X / MenuScale, game.Controls.MousePos.Y / MenuScale);
            ControlWidget(Document, 0, 0, mousePos);
            // Releasing the button ends any drag, so a widget gets drag triggers again only after
            // a new press lands on it.
            if (!game.Controls.MouseBtn)
                lastClickedWidget = null;

            // The wheel scrolls the closest ScrollWidget at or above the focused widget; without
            // focus it does nothing.
            if (game.Controls.MouseWheelDelta != 0) {
                ScrollWidget scrollBox = GetParentScrollBox(focusedWidget);
                if (scrollBox != null)
                    scrollBox.Scroll(game.Controls.MouseWheelDelta);
            }

            // Only one branch below runs per frame. A focused widget that is hidden or disabled,
            // directly or through an ancestor, loses focus first.
            if (focusedWidget != null && !IsEnabled(focusedWidget)) {
                focusedWidget.KeyboardFocus = false;
                focusedWidget = null;
            } else if (focusedWidget != null && focusedWidget is InputWidget) {
                InputWidget input = focusedWidget as InputWidget;
                // On a text input, Back is offered to OnEscape; the field loses focus only if it
                // returns true, and Back then does not reach the menu.
                if (game.Controls.BackPress && input.OnEscape(input)) {
                    focusedWidget.KeyboardFocus = false;
                    focusedWidget = null;
                }
                if (game.Controls.ChatPress)
                    input.OnChat(input);
            } else if (focusedWidget != null && game.Controls.EnterPress) {
                focusedWidget.KeyboardTrigger(0);
            } else if (focusedWidget != null && focusedWidget.Dragable
                && game.Controls.LeftPress) {
                focusedWidget.KeyboardTrigger(-1);
            } else if (focusedWidget != null && focusedWidget.Dragable
                && game.Controls.RightPress) {
                focusedWidget.KeyboardTrigger(1);
            } else if (game.Controls.DownPress)
                Control(new Vector2(0, 1));
            else if (game.Controls.UpPress)
                Control(new Vector2(0, -1));
            else if (game.Controls.LeftPress)
                Control(new Vector2(-1, 0));
            else if (game.Controls.RightPress)
                Control(new Vector2(1, 0));
            else if (game.Controls.MenuPress)
                Back(true);
            else if (game.Controls.BackPress)
                Back(false);
        }

        private ScrollWidget GetParentScrollBox(Widget widget) {
            if (widget == null)
                return null;
            if (widget is ScrollWidget)
                return (ScrollWidget)widget;
            else
                return GetParentScrollBox(widget.Parent);
        }

        /// <summary>
        /// True only if the widget and every ancestor below Document are enabled and visible;
        /// Document itself always counts.
        /// </summary>
        private bool IsEnabled(Widget widget) {
            if (widget == Document)
                return true;
            if (!widget.Enabled || !widget.Visible)
                return false;
            return IsEnabled(widget.Parent);
        }

        /// <summary>
        /// Moves keyboard focus toward a unit direction. Moving down from a scroll box's last item,
        /// or up from its first, scrolls the box instead, and focus stays put if Scroll returns
        /// true.
        /// </summary>
        private void Control(Vector2 dir) {
            if (focusedWidget != null) {
                ScrollWidget scrollBox = GetParentScrollBox(focusedWidget);
                if (scrollBox != null) {
                    if (dir.Y == 1f) {
                        if (scrollBox.IsLastItem(focusedWidget)
                            && scrollBox.Scroll(-1)) {
                            return;
                        }
                    } else if (dir.Y == -1f) {
                        if (scrollBox.IsFirstItem(focusedWidget)
                            && scrollBox.Scroll(1)) {
                            return;
                        }
                    }
                }
            }

            Dictionary<Widget,Vector2> widgets = new Dictionary<Widget,Vector2>();
            FetchWidgets(widgets, Document, 0, 0);

            Vector2 origin;

            // Without reachable focus, the search starts at the document edge opposite the
            // direction, e.g. moving down starts at the top centre (width/2, 0).
            if (focusedWidget == null || !widgets.TryGetValue(focusedWidget, out origin)) {
                float x = dir.X == 0 ? Document.Width / 2f : (dir.X < 0f ? Document.Width : 0);
                float y = dir.Y == 0 ? Document.Height / 2f : (dir.Y < 0f ? Document.Height : 0);
                origin = new Vector2(x, y);
            }

            Widget bestWidget = null;
            float bestAngle  = 0f;
            float refAngle = (float)Math.Atan2(dir.Y, dir.X);

            foreach (var pair in widgets) {
                if (pair.Key == focusedWidget)
                    continue;

                // Each candidate is tested at its centre, at that centre shifted by a whole
                // document width or height, and at its four corners; the shifted copies let focus
                // wrap to the far side.
                Vector2[] pts = new Vector2[] {
                    new Vector2(0, 0), new Vector2(-Document.Width, 0),
                    new Vector2(Document.Width, 0), new Vector2(0, Document.Height),
                    new Vector2(0, -Document.Height),
                    new Vector2(-pair.Key.Width / 2f, -pair.Key.Height / 2f),
                    new Vector2(pair.Key.Width / 2f, -pair.Key.Height / 2f),
                    new Vector2(-pair.Key.Width / 2f, pair.Key.Height / 2f),
                    new Vector2(pair.Key.Width / 2f, pair.Key.Height / 2f) };
                float lowest = float.MaxValue;
                foreach (Vector2 v in pts) {
                    Vector2 di = pair.Value + v - origin;
                    float dist = di.Length;
                    di.Normalize();
                    // Score is (angle off the direction + 0.1) times distance, lowest wins. Moving
                    // down, a widget 20 units straight below scores 0.1*20 = 2; one 10 units away
                    // at 45 degrees scores about 0.885*10 = 8.85, so the straight one wins.
                    float angle = Math.Abs((float)Math.Atan2(di.Y, di.X) - refAngle) + 0.1f;
                    float val = angle * dist;
                    if (val < lowest)
                        lowest = val;
                }

                if (lowest < bestAngle || bestWidget == null) {
                    bestAngle = lowest;
                    bestWidget = pair.Key;
                }
            }

            if (bestWidget != null) {
                SetKeyboardFocus(bestWidget);
            }
        }

        public static void SetKeyboardFocus(Widget widget) {
            if (focusedWidget != null) {
                focusedWidget.KeyboardFocus = false;
                focusedWidget.MouseFocus = false;
            }
            focusedWidget = widget;
            focusedWidget.KeyboardFocus = true;
        }

        public static void ClearKeyboardFocus() {
            if (focusedWidget != null)
                focusedWidget.KeyboardFocus = false;
            focusedWidget = null;
        }

        /// <summary>
        /// Collects clickable widgets reachable through visible, enabled children, keyed to their
        /// centres. Position is parent position plus Anchor times free space plus Offset: parent
        /// width 200, widget width 50, anchor X 0.5 gives 75.
        /// </summary>
        private void FetchWidgets(Dictionary<Widget,Vector2> widgets, Widget widget,
            int originX, int originY) {

            if (widget.Parent != null) {
                originX += (int)(widget.Anchor.X * (widget.Parent.Width - widget.Width));
                originY += (int)(widget.Anchor.Y * (widget.Parent.Height - widget.Height));
            }
            originX += widget.Offset.X;
            originY += widget.Offset.Y;

            if (widget.Clickable)
                widgets.Add(widget, new Vector2(originX + widget.Width / 2, originY + widget.Height / 2));

            foreach (Widget child in widget.Children)
                if (child.Visible && child.Enabled)
                    FetchWidgets(widgets, child, originX, originY);
        }

        /// <summary>
        /// Hit-tests the mouse with the same layout as FetchWidgets, parents before children;
        /// hovering a clickable widget gives it keyboard and mouse focus.
        /// </summary>
        protected void ControlWidget(Widget widget, int originX, int originY, Point mousePos) {
            if (widget.Parent != null) {
                originX += (int)(widget.Anchor.X * (widget.Parent.Width - widget.Width));
                originY += (int)(widget.Anchor.Y * (widget.Parent.Height - widget.Height));
            }
            originX += widget.Offset.X;
            originY += widget.Offset.Y;

            Rectangle widgetBounds = new Rectangle(originX, originY, widget.Width, widget.Height);
            
            if (widget.Clickable && widgetBounds.Contains(mousePos) &&
                game.Controls.MouseActive) {

                if (!widget.HasFocus)
                    SetKeyboardFocus(widget);
                widget.MouseFocus = true;
                if (game.Controls.MouseBtnPress && widget.Clickable) {
                    widget.MouseTrigger(mousePos.X - originX, mousePos.Y - originY);
                    // Clearing the press means only the first hit widget in traversal order
                    // receives the click.
                    game.Controls.MouseBtnPress = false;
                    lastClickedWidget = widget;
                } else if (game.Controls.MouseBtn && widget.Dragable &&
                    lastClickedWidget == widget) {
                    widget.MouseTrigger(mousePos.X - originX, mousePos.Y - originY);
                }
            } else {
                widget.MouseFocus = false;
            }

            foreach (Widget child in widget.Children)
                if (child.Visible && child.Enabled)
                    ControlWidget(child, originX, originY, mousePos);
        }

        public virtual Action<Widget> GetFunction(string name) {
            return null;
        }
        public abstract void Back(bool menu);
    }
}
