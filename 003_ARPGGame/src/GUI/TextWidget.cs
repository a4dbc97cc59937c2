/*
 * Static text widget whose width and height follow the laid-out bitmap string.
 */
using DortaZa.BitmapText;

namespace ARPGGame.GUI
{
    public class TextWidget : Widget
    {
        private BitmapFont font;
        private int maxWidth;
        private BitmapString text;

        private string textStr;

        public override BitmapString Text { get { return text; } }

        public TextWidget(BitmapFont font, int maxWidth)
        {
            this.font = font;
            this.maxWidth = maxWidth;
        }

        public void SetText(string text)
        {
            // Skips the layout when the same string is set again.
            if (text == textStr)
                return;
            textStr = text;
            BitmapString bs = font.MakeText(maxWidth, text);
            this.text = bs;
            this.Width = bs.Width;
            this.Height = bs.Height;
        }

        public void SetText(BitmapString text)
        {
            // Clearing the cached string makes the next string SetText do a fresh layout, even if
            // it equals an earlier string.
            textStr = null;
            this.text = text;
            this.Width = text.Width;
            this.Height = text.Height;
        }
    }
}
