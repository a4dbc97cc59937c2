/*
 * Widget that shows one of several images according to a value between 0 and 1. Mouse or keyboard
 * input can change that value only when a change callback was given.
 */
using System;
using System.Linq;
using OpenTK;
using DortaZa;

namespace ARPGGame.GUI
{
    public class ProgressWidget : Widget
    {
        private int _iVal;
        private float _value;

        private Action<Widget> valueChanged;

        private Sprite[] images;

        public override bool Clickable { get { return valueChanged != null; } }
        public override bool Dragable { get { return valueChanged != null; } }

        public override Sprite Sprite { get
            {
                return images[_iVal];
            } }

        public float Value {
            get
            {
                return _value;
            }
            set
            {
                _value = Math.Max(0, Math.Min(1, value));
                // Rounds to the nearest image. With 5 images, 0.6 gives 0.6*4+0.5 = 2.9, which is
                // index 2, and 0.65 gives 3.1, which is index 3. The callback runs on every
                // assignment, even when the value does not change.
                this._iVal = (int)((_value) * (images.Length - 1) + 0.5f);

                if (valueChanged != null)
                    valueChanged(this);
            }
        }

        public ProgressWidget(Sprite[] images,Action<Widget> valueChanged)
        {
            this.images = images;
            this.valueChanged = valueChanged;

            
            // The size is taken from the first image only, scaled and truncated to int.
            this.Width = (int)(images[0].Frame.Width * images[0].Scale);
            this.Height = (int)(images[0].Frame.Height * images[0].Scale);
        }

        public override void Update(int ms)
        {
            base.Update(ms);
            // Only the currently shown image is advanced.
            this.Sprite.Update(ms);
        }

        public override void MouseTrigger(int x, int y)
        {
            // Leaves 3 pixels at each side. With Width 106, x = 53 gives 50/100 = 0.5; positions
            // inside the margins clamp to 0 or 1.
            this.Value = (float)(x - 3) / (float)(this.Width - 6);
        }

        public override void KeyboardTrigger(int d)
        {
            // A d of 0 cycles in steps of 0.1 and wraps to 0 only from exactly 1. Clamping in the
            // setter makes the steps land on exactly 1 before the wrap.
            if (d == 0)
            {
                if (this.Value == 1f)
                    this.Value = 0f;
                else
                    this.Value += 0.1f;
            }
            else
                this.Value += d / 10f;
        }
    }

    
}
