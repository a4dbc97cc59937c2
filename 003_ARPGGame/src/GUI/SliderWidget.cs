/*
 * Builds a horizontal slider whose Value is held between 0 and 1, and loads it from an XML
 * "slider" element. The widget expects two children used as handles: the first is shown when
 * unfocused and the second when focused. Both are moved together whenever Value is set. Mouse
 * triggers map the x position to a value, keyboard triggers step it by tenths, and every set calls
 * the value-changed callback.
 */
using System;
using System.Xml.Linq;
using System.Drawing;

using DortaZa;
using DortaZa.Audio;


namespace ARPGGame.GUI
{
	public class SliderWidget : Widget
	{
		Sprite sprite;
		float _value;
		
		Action<Widget> valueChanged;
		/// <summary>
		/// Inset in pixels at both ends of the track that the handle cannot enter.
		/// </summary>
		int padding;
		
		public override bool Clickable {
	            get{return this.valueChanged != null;} }
		public override bool Dragable {
	            get{return this.valueChanged != null;} }
		public override Sprite Sprite {
	            get{return this.sprite;} }
		public float Value {
	            get{return _value;}
	            set{
		                // Worked example: with Width 200, a handle 20 wide and padding 10, the
		                // travel is 160, so a value of 0.5 puts both handles at x = 90.
		                this._value = Math.Max(0, Math.Min(1, value));
		                
		                // Position the handles based on the value.
		                Point pos = new Point((int)(this._value * (this.Width - this.Children[0].Width - (this.padding * 2)) + this.padding), 0);
		                this.Children[0].Offset = pos;
		                this.Children[1].Offset = pos;
		                
		                // Fires on every set, even when the clamped value did not change.
		                if(this.valueChanged != null) this.valueChanged(this);
		            }
	        }
		
		public SliderWidget(Sprite image, int padding, Action<Widget> valueChanged)
		{
			this.sprite = image;
			
			this.valueChanged = valueChanged;

			this.padding = padding;
			
			this.Width = (int)(image.Frame.Width * image.Scale);
			this.Height = (int)(image.Frame.Height * image.Scale);
		}
		
		public override void Update(int ms)
		{
			base.Update(ms);
			this.Sprite.Update(ms);
			
			// Hide or show handles based on focus.
			if(this.HasFocus)
			{
	                this.Children[0].Visible = false;
	                this.Children[1].Visible = true;
	            }
	            else
	            {
	                this.Children[0].Visible = true;
	                this.Children[1].Visible = false;
	            }
		}
		
		public override void MouseTrigger(int x, int y)
		{
			// Calculate value and set it.
			this.Value = (float)(x - padding) / (float)(Width - (padding * 2));
		}
		/// <summary>
		/// A d of 0 steps up by 0.1 and wraps to 0 once the value sits exactly at 1. The Min clamp
		/// in the setter makes the overshooting step land on 1. Other d values add d tenths, so -1
		/// steps down by 0.1.
		/// </summary>
		public override void KeyboardTrigger(int d)
		{
			// Change based on keystroke.
			if(d == 0)
			{
				// Reset.
				if(this.Value == 1) this.Value = 0;
				else this.Value += 0.1f;
			}
			else
			{
				// Increment.
				this.Value += ((float)d / 10f);
			}
		}
	}

    public class SliderWidgetProducer : WidgetProducer
    {
        public override String Name
        {
            get { return "slider"; }
        }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele)
        {
            Sprite img = GetAttributeSprite(c, res, ele, "image");
            if (img == null) return null;

            // A missing padding is read without a default.
            int padding = GetAttributeInt(c, ele, "padding");

            Action<Widget> valueChanged = c.GUILoader.Menu.GetFunction(GetAttributeString(c, ele, "value"));

            SliderWidget widget = new SliderWidget(img, padding, valueChanged);

            this.Finalize(c, widget, ele);
            return widget;
        }
    }
}
