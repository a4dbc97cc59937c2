/*
 * Builds a clickable button from sprites, an optional click sound and click and focus callbacks,
 * and loads it from an XML "button" element. The producer resolves the sprites with fallbacks,
 * looks up the callbacks by name through the menu, and passes everything to the constructor. The
 * constructor sizes the widget from the scaled normal sprite. Each Update advances the current
 * sprite and fires the focus callback when focus changes. A mouse or keyboard trigger plays the
 * sound and then runs the click handler.
 */
using System;
using System.Xml.Linq;

using DortaZa;
using DortaZa.Audio;


namespace ARPGGame.GUI
{
	public class ButtonWidget : Widget
	{
		Sprite normal;
		Sprite focus;
		Sprite down;
		Sprite disabled;
		
		Sound clickSnd;
		Action<Widget> onClick;
		
		Action<Widget> onFocus;
		bool focusLastFrame;
		
		public override bool Clickable {
	            get{return this.onClick != null;} }
		/// <summary>
		/// A button with no click handler counts as not clickable, so it shows the disabled sprite
		/// even while Enabled is true.
		/// </summary>
		public override Sprite Sprite {
	            get{
	                if (Enabled && Clickable) {
	                    if (!HasFocus) return normal;
	                    return focus;
	                }
		                return disabled;
		            }
	        }
		
		public ButtonWidget(Sprite normal, Sprite focus, Sprite down, Sprite disabled, Sound clickSnd, bool enabled, Action<Widget> onClick, Action<Widget> onFocus)
		{
			this.Enabled = enabled;
			this.normal = normal;
			this.focus = focus;
			this.down = down;
			this.disabled = disabled;
			this.clickSnd = clickSnd;
			this.onClick = onClick;
			this.onFocus = onFocus;
			
			// The size comes from the normal sprite only, scaled and truncated. For example, a
			// 64x20 frame at scale 1.5 gives 96x30.
			this.Width = (int)(normal.Frame.Width * normal.Scale);
			this.Height = (int)(normal.Frame.Height * normal.Scale);
		}
		
		public void SetSprites(Sprite normal, Sprite focus, Sprite down, Sprite disabled)
		{
			this.normal = normal;
			this.focus = focus;
			this.down = down;
			this.disabled = disabled;
			
			// The size is recomputed from the new normal sprite so the hit area matches what is
			// drawn.
			this.Width = (int)(normal.Frame.Width * normal.Scale);
			this.Height = (int)(normal.Frame.Height * normal.Scale);
		}
		
		public override void Update(int ms)
		{
			base.Update(ms);
			this.Sprite.Update(ms);
			
			// The state is compared with the previous Update, so onFocus fires both on gaining and
			// on losing focus, once per change. The handler reads HasFocus to tell which one
			// happened.
			if(focusLastFrame != HasFocus && onFocus != null) this.onFocus(this);
			focusLastFrame = HasFocus;
		}
		
		public override void MouseTrigger(int x, int y)
		{
			// The sound plays before the handler runs, so it is still heard if the handler
			// switches menus.
			if(clickSnd != null) this.clickSnd.Play2D(false);
			this.onClick(this);
		}
		public override void KeyboardTrigger(int d)
		{
			if(clickSnd != null) this.clickSnd.Play2D(false);
			this.onClick(this);
		}
	}

    public class ButtonWidgetProducer : WidgetProducer
    {
        public override String Name
        {
            get { return "button"; }
        }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele)
        {
            Sprite normal = GetAttributeSprite(c, res, ele, "img_normal");
            // The fallbacks chain: down falls back to focus, which falls back to normal. A button
            // with only img_normal uses that sprite for every state.
            Sprite focus = GetAttributeSprite(c, res, ele, "img_focus", normal);
            Sprite down = GetAttributeSprite(c, res, ele, "img_down", focus);
            Sprite disabled = GetAttributeSprite(c, res, ele, "img_disabled", normal);


            bool enabled = GetAttributeBool(c, ele, "enabled", true);

            Sound clickSnd = GetAttributeSound(c, res, ele, "snd_click");

            // The check comes after the other lookups, so a missing normal sprite still produces
            // no widget.
            if (normal == null) return null;

            Action<Widget> onClick = c.GUILoader.Menu.GetFunction(GetAttributeString(c, ele, "click"));
            Action<Widget> onFocus = c.GUILoader.Menu.GetFunction(GetAttributeString(c, ele, "focus"));

            ButtonWidget widget = new ButtonWidget(normal, focus, down, disabled, clickSnd, enabled, onClick, onFocus);

            this.Finalize(c, widget, ele);
            return widget;
        }
    }
}
