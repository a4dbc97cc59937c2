/*
 * Draws the in-game overlay: queued speech bubbles and health bars, the minimap, menu widget trees
 * and letterbox bars. Bubbles and bars are queued with AddSpeechBubble and AddHealthBar.
 * BeginMenus draws them in the current space, clears both lists, then loads a matrix scaled by
 * GameMenu.MenuScale. Later DrawMenu calls draw widget trees under that matrix, and EndMenus
 * covers the letterbox strips. Initialize must run before any drawing, because bars and strips use
 * the context's empty texture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using DortaZa;
using DortaZa.BitmapText;
using DortaZa.Drawing;
using ARPGGame.GUI;
using Tuple = System.Tuple;
using Color = DortaZa.Color;
using ClippedSpriteWidget = ARPGGame.Menus.ClippedSpriteWidget;
using GameMenu = ARPGGame.Menus.GameMenu;
using ARPGGame.ScriptNodes;

namespace ARPGGame
{
	public class MenuDrawer
	{
        public MenuDrawer()
		{
			this.drawer = new Drawer();
            this.healthBars = new List<Tuple<Vector2, float, bool>>();
            this.speechBubbles = new List<SpeechBubble>();
        }

	    public void Initialize(ResourceBank resources)
	    {
	        this.empty = resources.Context.EmptyTexture();
	    }

        /// <summary>
        /// A bar at full health is skipped unless the unit is immortal. Immortal bars are always
        /// queued and drawn gray.
        /// </summary>
        public void AddHealthBar(Vector2 pos, float health, bool immortal)
        {
            if (health >= 1 && !immortal)
                return;
            this.healthBars.Add(Tuple.Create(pos, health, immortal));
        }

        public void AddSpeechBubble(SpeechBubble bub)
        {
            this.speechBubbles.Add(bub);
        }

        /// <summary>
        /// Draws a nine-piece frame around the text with a tail toward the anchor position. All
        /// pieces use the top-left sprite's Scale. Example: MenuScale 2, ScaleFact 4 and sprite
        /// Scale 1 give 0.5 units per text pixel.
        /// </summary>
        private void DrawSpeechBubble(Camera cam, SpeechBubble bubble)
        {
            // Bit-map string
            BitmapString str = bubble.Text;
            SpeechStyle style = bubble.SpeechStyle;
            str.StringColor = style.TextColor;
            
            // Sprites
            Sprite topLeft = style.GetSprite(SpeechStyleSpritePos.TopLeft);
            Sprite top = style.GetSprite(SpeechStyleSpritePos.Top);
            Sprite topRight = style.GetSprite(SpeechStyleSpritePos.TopRight);
            Sprite left = style.GetSprite(SpeechStyleSpritePos.Left);
            Sprite middle = style.GetSprite(SpeechStyleSpritePos.Middle);
            Sprite right = style.GetSprite(SpeechStyleSpritePos.Right);
            Sprite botLeft = style.GetSprite(SpeechStyleSpritePos.BottomLeft);
            Sprite bottom = style.GetSprite(SpeechStyleSpritePos.Bottom);
            Sprite botRight = style.GetSprite(SpeechStyleSpritePos.BottomRight);
            Sprite tailTop = style.GetSprite(SpeechStyleSpritePos.TailTop);
            Sprite tailBot = style.GetSprite(SpeechStyleSpritePos.TailBot);
            
            // Include scale
            float scale = GameMenu.MenuScale / cam.ScaleFact * topLeft.Scale;

            // Calculate dimensions
            int innerWidth = (str.Width / 2) * 2 + 1;

            // Calculate screen positions. We copy unit pos and zoom afterwards
            // So that the bubble is rendered to a "whole" pixel location.
            Vector2 position = Camera.Snap(bubble.Position.X, bubble.Position.Y, cam.ScaleFact);
            // The text body sits fully above the anchor and is centred on it horizontally;
            // middlePos is the body's centre.
            Vector2 topLeftPos = position + new Vector2(-innerWidth * scale / 2, -str.Height * scale);
            Vector2 middlePos = new Vector2(topLeftPos.X + innerWidth * scale / 2,
                                            topLeftPos.Y + str.Height * scale / 2);

            // Draw the frame
            this.drawer.Begin();
            // Corners sit outside the body, edge pieces stretch along the body's width or height,
            // and the middle piece fills the body itself.
            this.drawer.DrawSprite(topLeft.Texture,
                                   new RectangleF(topLeftPos.X - topLeft.Frame.Width * scale,
                                                  topLeftPos.Y - topLeft.Frame.Height * scale,
                                                  topLeft.Frame.Width * scale, topLeft.Frame.Height * scale),
                                   topLeft.Frame, Color.White);
            this.drawer.DrawSprite(top.Texture,
                                   new RectangleF(topLeftPos.X, topLeftPos.Y - top.Frame.Height * scale,
                                                  innerWidth * scale, top.Frame.Height * scale), top.Frame, Color.White);
            this.drawer.DrawSprite(topRight.Texture,
                                   new RectangleF(topLeftPos.X + innerWidth * scale,
                                                  topLeftPos.Y - topRight.Frame.Height * scale,
                                                  topRight.Frame.Width * scale, topRight.Frame.Height * scale),
                                   topRight.Frame, Color.White);

            this.drawer.DrawSprite(left.Texture,
                                   new RectangleF(topLeftPos.X - left.Frame.Width * scale, topLeftPos.Y,
                                                  left.Frame.Width * scale, str.Height * scale), left.Frame, Color.White);
            this.drawer.DrawSprite(middle.Texture,
                                   new RectangleF(topLeftPos.X, topLeftPos.Y, innerWidth * scale, str.Height * scale),
                                   middle.Frame, Color.White);
            this.drawer.DrawSprite(right.Texture,
                                   new RectangleF(topLeftPos.X + innerWidth * scale, topLeftPos.Y,
                                                  right.Frame.Width * scale, str.Height * scale), right.Frame, Color.White);
            

            this.drawer.DrawSprite(botLeft.Texture,
                                   new RectangleF(topLeftPos.X - botLeft.Frame.Width * scale,
                                                  topLeftPos.Y + str.Height * scale, botLeft.Frame.Width * scale,
                                                  botLeft.Frame.Height * scale), botLeft.Frame, Color.White);
            this.drawer.DrawSprite(bottom.Texture,
                                   new RectangleF(topLeftPos.X,
                                                  topLeftPos.Y + str.Height * scale, innerWidth * scale,
                                                  bottom.Frame.Height * scale), bottom.Frame, Color.White);
            this.drawer.DrawSprite(botRight.Texture,
                                   new RectangleF(topLeftPos.X + innerWidth * scale,
                                                  topLeftPos.Y + str.Height * scale, botRight.Frame.Width * scale,
                                                  botRight.Frame.Height * scale), botRight.Frame, Color.White);
            
            // Snap at bubble ends
            float tailOrigin = Math.Min(Math.Max(topLeftPos.X, position.X), topLeftPos.X + innerWidth * scale);
            tailOrigin -= tailBot.Frame.Width * scale / 2;
            // An anchor below the body's centre gets the tail under the body; otherwise the tail
            // goes above it.
            if (position.Y > middlePos.Y)
            {
                this.drawer.DrawSprite(tailBot.Texture,
                                       new RectangleF(tailOrigin, topLeftPos.Y + str.Height * scale,
                                           tailBot.Frame.Width * scale,
                                           tailBot.Frame.Height * scale), tailBot.Frame, Color.White);
            }
            else
            {
                this.drawer.DrawSprite(tailTop.Texture,
                                       new RectangleF(tailOrigin, topLeftPos.Y - tailTop.Frame.Height * scale,
                                           tailTop.Frame.Width * scale,
                                           tailTop.Frame.Height * scale), tailTop.Frame, Color.White);
            }
                

            // The text is drawn one scaled pixel right of the body's left edge.
            this.drawer.DrawString(str, topLeftPos + new Vector2(scale, 0), scale);
            this.drawer.End();
        }

		/// <summary>
		/// The bar is 25 by 2 menu units centred on pos, over a black backing one unit larger on
		/// every side. The fill is left-aligned, with its width proportional to health.
		/// </summary>
		private void DrawHealthBar(Camera cam, Vector2 pos, float health, bool immortal)
		{
			health = Math.Max(0, Math.Min(1, health));
			float scale = GameMenu.MenuScale / cam.ScaleFact;
			Rectangle fullRect;
			fullRect = default(Rectangle);
			int width = 25;
			int height = 2;
			// Health is clamped to [0, 1] and tints the fill from red to green. For example, 0.25
			// gives (191, 63, 0): 0.75 × 255 = 191.25 and 0.25 × 255 = 63.75, both truncated.
			Color color = immortal ? Color.Gray : new Color((int)((1 - health) * 255), (int)(health * 255), 0);
			this.drawer.Begin();
			this.drawer.DrawSprite(this.empty, new RectangleF(pos.X - width * scale / 2 - scale, pos.Y - height * scale / 2 - scale, width * scale + 2 * scale, height * scale + 2 * scale), fullRect, Color.Black);
			this.drawer.DrawSprite(this.empty, new RectangleF(pos.X - width * scale / 2, pos.Y - height * scale / 2, width * health * scale, height * scale), fullRect, color);
			this.drawer.End();
		}

        /// <summary>
        /// Bubbles, bars and the minimap are drawn under the currently loaded matrix. Only
        /// afterwards is that matrix replaced by the menu matrix, which then stays loaded for
        /// DrawMenu and EndMenus.
        /// </summary>
        public void BeginMenus(Camera cam)
        {
            foreach (SpeechBubble bub in this.speechBubbles)
            {
                this.DrawSpeechBubble(cam, bub);
            }
            // The lists are cleared after drawing, so bubbles and bars must be queued again every
            // frame.
            this.speechBubbles.Clear();

            foreach (var bar in this.healthBars)
            {
                this.DrawHealthBar(cam, bar.Item1, bar.Item2, bar.Item3);
            }
            this.healthBars.Clear();

            GameBase.Instance.WorldDrawer.DrawMinimap(cam);

            {
                Matrix4 mat = Matrix4.Scale((float)GameMenu.MenuScale);
                if (GameBase.Instance.WorldDrawer.RenderSettings.LetterBox)
                {
                    // With letterboxing, menu space is shifted by half the height difference
                    // between the window and the world view. Example: Height 600 and
                    // WorldDrawer.Height 720 give a y translation of +60 pixels.
                    mat *= Matrix4.CreateTranslation(0, -(GameBase.Instance.Height - GameBase.Instance.WorldDrawer.Height) / 2, 0);
                }
                GL.LoadMatrix(ref mat);
            }
        }

        public void EndMenus()
        {
            // Draws strips outside the shifted menu area, in menu units and still under the matrix
            // loaded by BeginMenus. With Height 600, WorldDrawer.Height 720 and MenuScale 2, h =
            // 60 / 2 + 1 = 31. One strip then spans y -31 to 0, and the other starts at 300; each
            // is sideW wide.
            if (GameBase.Instance.WorldDrawer.RenderSettings.LetterBox)
            {
                // Width in menu units plus one, e.g. 1280 / 2 + 1 = 641.
                float sideW = GameBase.Instance.WorldDrawer.Width / (float)GameMenu.MenuScale + 1;
                int h = (-(GameBase.Instance.Height - GameBase.Instance.WorldDrawer.Height) / 2) / GameMenu.MenuScale + 1;

                this.drawer.Begin();
                this.drawer.DrawSprite(this.empty, new RectangleF(0, -h, sideW, h), new Rectangle(), Color.Black);
                this.drawer.DrawSprite(this.empty, new RectangleF(0, GameBase.Instance.Height / GameMenu.MenuScale, sideW, h), new Rectangle(), Color.Black);
                this.drawer.End();
            }
        }

        /// <summary>
        /// The whole tree is drawn inside one Begin/End batch, starting from origin (0, 0).
        /// </summary>
        public void DrawMenu(GameMenu menu)
		{
            this.drawer.Begin();
            this.DrawWidget(menu.Document, 0, 0);
            this.drawer.End();
		}

        /// <summary>
        /// Data points are fractions of the widget size, with Y flipped so 1 is the top: (0.5, 1)
        /// on a 100 by 40 widget lands at origin + (50, 0). Data must hold at least one point; with
        /// one point nothing is drawn.
        /// </summary>
        private void DrawGraph(Vector2 origin, GraphWidget widget)
        {
            Vector2 prev = origin + new Vector2(widget.Data[0].X * widget.Width, (1f - widget.Data[0].Y) * widget.Height);
            for (int i = 1; i < widget.Data.Count; i++)
            {
                Vector2 pos = origin + new Vector2(widget.Data[i].X * widget.Width, (1f - widget.Data[i].Y) * widget.Height);
                this.drawer.DrawLine(prev, pos, 1, widget.SpriteColor);
                prev = pos;
            }
        }

		/// <summary>
		/// Places the widget inside its parent by Anchor, then adds Offset. Example: anchor 0.5 in
		/// a 200-wide parent for a 50-wide widget adds 75, which centres it; the result is
		/// truncated to int.
		/// </summary>
		private void DrawWidget(Widget widget, int originX, int originY, bool debugDraw = false)
		{
			if (widget.Parent != null)
			{

				originX += (int)(widget.Anchor.X * (widget.Parent.Width - widget.Width));
				originY += (int)(widget.Anchor.Y * (widget.Parent.Height - widget.Height));
			}
			originX += widget.Offset.X;
			originY += widget.Offset.Y;
            // A widget's own Debug value overrides the inherited flag and is passed down to all of
            // its children.
            if (widget.Debug != null)
            {
                debugDraw = widget.Debug.Value;
            }
			if (debugDraw && widget is GroupWidget)
			{
				this.drawer.DrawRectangle(new Vector2(originX, originY), widget.Width, widget.Height, 1, Color.Red);
			}
			if (widget.Sprite != null)
			{
				Sprite sprite = widget.Sprite;
				// Shows only the fraction of the sprite frame matching Width/MaxWidth and
				// Height/MaxHeight, taken from the side given by Anchor. Example: MaxWidth 100,
				// Width 40, Anchor.X 1 and a 100-wide frame give widthFactor 0.4 and clippedX 60.
				// The source rect is then 40 wide starting 60 in, so the right-hand part shows.
				if (widget is ClippedSpriteWidget)
				{
					ClippedSpriteWidget clipped = widget as ClippedSpriteWidget;
					float widthFactor = ((float)clipped.Width) / clipped.MaxWidth;
					float heightFactor = ((float)clipped.Height) / clipped.MaxHeight;
					int clippedX = (int)(clipped.Anchor.X * clipped.MaxWidth * (1 - widthFactor));
					int clippedY = (int)(clipped.Anchor.Y * clipped.MaxHeight * (1 - heightFactor));
					this.drawer.DrawSprite(sprite.Texture, new RectangleF(originX, originY, widget.Width, widget.Height), new Rectangle(sprite.Frame.X + clippedX, sprite.Frame.Y + clippedY, (int)(widthFactor * sprite.Frame.Width), (int)(heightFactor * sprite.Frame.Height)), widget.SpriteColor);
				}
				else
				{
					this.drawer.DrawSprite(sprite.Texture, new RectangleF(originX, originY, widget.Width, widget.Height), new Rectangle(sprite.Frame.X, sprite.Frame.Y, sprite.Frame.Width, sprite.Frame.Height), widget.SpriteColor);
				}
				if (debugDraw)
				{
					this.drawer.DrawRectangle(new Vector2(originX, originY), widget.Width, widget.Height, 1, Color.Red);
				}
			}

			if (widget.Text != null) {
				// Text is drawn at scale 1, in the same units as widget positions and sizes.
				this.drawer.DrawString (widget.Text, new Vector2 (originX, originY), 1);
				if (debugDraw) {
					this.drawer.DrawRectangle(new Vector2(originX, originY), widget.Text.Width, widget.Text.Height, 1, Color.Red);
				}
			}

            if (widget is GraphWidget)
            {
                this.DrawGraph(new Vector2(originX, originY), (GraphWidget)widget);
            }

			// Children are drawn after the parent's sprite, text and graph, so they appear on top,
			// and only when Visible. The widget passed in is drawn without a Visible check.
			foreach (Widget subWidget in widget.Children)
			{
                if (subWidget.Visible)
                {
                    this.DrawWidget(subWidget, originX, originY, debugDraw);
                }
			}
		}
        /// <summary>
        /// Per-frame queues that AddHealthBar and AddSpeechBubble fill and BeginMenus empties.
        /// </summary>
        private List<Tuple<Vector2, float, bool>> healthBars;
        private List<SpeechBubble> speechBubbles;
		private Drawer drawer;
		/// <summary>
		/// Set by Initialize and drawn with a tint colour to make solid rectangles.
		/// </summary>
		private Texture2D empty;
	}
}
