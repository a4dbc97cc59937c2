/*
 * Shows a single sprite and advances its animation on each Update.
 */
using DortaZa;

namespace ARPGGame.GUI
{
    public class SpriteWidget : Widget
    {
        Sprite sprite;

        public override Sprite Sprite
        {
            get { return sprite; }
        }

        public SpriteWidget(Sprite sprite)
        {
            SetSprite(sprite);
        }

        public override void Update(int ms)
        {
            base.Update(ms);

            this.Sprite.Update(ms);
        }

        public void SetSprite(Sprite sprite)
        {
            // A null sprite is ignored and the previous one is kept. The widget stores
            // sprite.Copy() and sizes itself from the passed sprite's frame size times its scale,
            // truncated to int.
            if (sprite == null)
                return;
            this.sprite = sprite.Copy();
            this.Width = (int)(sprite.Frame.Width * sprite.Scale);
            this.Height = (int)(sprite.Frame.Height * sprite.Scale);
        }
    }
}
