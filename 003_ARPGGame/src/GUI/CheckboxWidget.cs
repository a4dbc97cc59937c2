/*
 * Makes a toggle box with six state sprites, an optional click sound and a check callback, and
 * loads it from an XML "checkbox" element. The producer resolves the sprites with fallbacks and
 * looks up the callback by name. The constructor sizes the widget from the scaled normal sprite.
 * Each mouse or keyboard trigger plays the sound, flips Checked and calls the callback. The sprite
 * shown depends on enabled, focus and checked state.
 */
using System;
using System.Xml.Linq;

using DortaZa;
using DortaZa.Audio;


namespace ARPGGame.GUI
{
	public class CheckboxWidget : Widget
	{
		Sprite normal;
		Sprite hover;
		Sprite chk;
		Sprite hoverChk;
		Sprite disabled;
		Sprite disabledChk;
		
		Sound clickSnd;
		Action<Widget> onCheck;
		/// <summary>
		/// Public and writable. Setting it directly changes the sprite but does not call onCheck.
		/// </summary>
		public bool Checked;
		
		public override bool Clickable {
	            get{return this.onCheck != null;} }
		public override Sprite Sprite {
	            get{
	                // Without a check handler the box counts as not clickable and shows a disabled
	                // sprite that still reflects Checked.
	                if (!Enabled || !Clickable) return Checked ? disabledChk : disabled;
	                if (HasFocus) return Checked ? hoverChk : hover;
		                return Checked ? chk : normal;
		            }
	        }
		
		public CheckboxWidget(Sprite normal, Sprite hover, Sprite chk, Sprite hoverChk, Sprite disabled, Sprite disabledChk, Sound clickSnd, Action<Widget> onCheck)
		{
			this.normal = normal;
			this.hover = hover;
			this.chk = chk;
			this.hoverChk = hoverChk;
			this.disabled = disabled;
			this.disabledChk = disabledChk;
			this.clickSnd = clickSnd;
			this.onCheck = onCheck;
			
			// The size comes only from the scaled normal sprite, truncated to whole pixels.
			this.Width = (int)(normal.Frame.Width * normal.Scale);
			this.Height = (int)(normal.Frame.Height * normal.Scale);
		}
		
		public override void MouseTrigger(int x, int y)
		{
			if(clickSnd != null) this.clickSnd.Play2D(false);
			// Checked is flipped before the callback runs, so the handler reads the new state.
			this.Checked = !this.Checked;
			this.onCheck(this);
		}
		public override void KeyboardTrigger(int d)
		{
			if(clickSnd != null) this.clickSnd.Play2D(false);
			this.Checked = !this.Checked;
			this.onCheck(this);
		}
	}

    public class CheckboxWidgetProducer : WidgetProducer
    {
        public override String Name
        {
            get { return "checkbox"; }
        }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele)
        {
            Sprite normal = GetAttributeSprite(c, res, ele, "img_normal");
            Sprite hover = GetAttributeSprite(c, res, ele, "img_hover", normal);
            // The fallbacks chain: checked falls back to hover, then normal. Hover-checked and
            // disabled-checked fall back to checked, and disabled falls back to normal.
            Sprite chk = GetAttributeSprite(c, res, ele, "img_checked", hover);
            Sprite hoverChk = GetAttributeSprite(c, res, ele, "img_hover_checked", chk);
            Sprite disabled = GetAttributeSprite(c, res, ele, "img_disabled", normal);
            Sprite disabledChk = GetAttributeSprite(c, res, ele, "img_disabled_checked", chk);

            Sound clickSnd = GetAttributeSound(c, res, ele, "snd_click");

            if (normal == null) return null;

            Action<Widget> onCheck = c.GUILoader.Menu.GetFunction(GetAttributeString(c, ele, "check"));

            CheckboxWidget widget = new CheckboxWidget(normal, hover, chk, hoverChk, disabled, disabledChk, clickSnd, onCheck);

            this.Finalize(c, widget, ele);
            return widget;
        }
    }
}
