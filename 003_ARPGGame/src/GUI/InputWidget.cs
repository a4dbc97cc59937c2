/*
 * Single-line text entry widget. While focused, Update drains the shared typed-character buffer
 * into a StringBuilder. RefreshText then rebuilds two bitmap strings from the visible tail of that
 * text, one of them with a trailing caret. The Text getter alternates between the two to blink the
 * caret. The text-change callback runs after every refresh caused by typing or by SetText.
 */
using System.Collections.Generic;
using OpenTK;
using DortaZa;
using DortaZa.BitmapText;
using System;
using System.Text;

namespace ARPGGame.GUI
{
    public class InputWidget : Widget
    {
        /// <summary>
        /// Length in ms of one blink cycle. The caret shows while the timer is at or below half of
        /// it, 225 ms.
        /// </summary>
        private const int BlinkDelay = 450;

        private BitmapFont font;

        private int maxWidth;
        private BitmapString textRegular;
        private BitmapString textWithCaret;

        private Action<Widget> onTextChange;

        public readonly Action<Widget> OnChat;
        public readonly Func<Widget,bool> OnEscape;

        private int timer;

        private int maxChars;

        private StringBuilder typing;

        public override bool Clickable { get { return true; } }

        public override BitmapString Text { get {
                if (HasFocus)
                {
                    if (timer <= BlinkDelay / 2)
                        return textWithCaret;
                    else
                        return textRegular;
                }
                else
                {
                    return textRegular;
                }
            } }

        public InputWidget(BitmapFont font, int maxWidth, Action<Widget> onTextChange, int maxChars = int.MaxValue, 
            Action<Widget> onChat = null, Func<Widget,bool> onEscape = null)
        {
            // Missing handlers are replaced with no-ops, so OnChat and OnEscape can be invoked
            // without null checks; the default OnEscape returns false.
            OnChat = onChat ?? NullFunc1;
            OnEscape = onEscape ?? NullFunc2;

            this.font = font;
            this.maxWidth = maxWidth;
            this.maxChars = maxChars;
            typing = new StringBuilder();
            timer = 0;
            this.onTextChange = onTextChange;
            RefreshText();
        }

        private void NullFunc1(Widget w) { }
        private bool NullFunc2(Widget w) { return false; }

        public void SetText(string text)
        {
            typing.Clear();
            typing.Append(text);
            RefreshText();
            if (onTextChange != null)
                onTextChange(this);
        }

        /// <summary>
        /// Keeps the end of long input visible. i walks back from the last character and stops at
        /// the first index where the caret plus the text from i onward is wider than maxWidth, or
        /// it reaches 0. The text from i is then laid out without wrapping.
        /// </summary>
        private void RefreshText()
        {
            string lookForText = typing.ToString();
            if(lookForText.Length > 0)
            {
                int caretWidth = font.GetWidth('|');
                int i = lookForText.Length - 1;
                for(; i > 0; i--)
                {
                    if (caretWidth + font.GetWidth(lookForText, i,-1) > maxWidth)
                        break;
                }
                lookForText = lookForText.Substring(i);
            }
            textRegular = font.MakeText(int.MaxValue, lookForText);
            textWithCaret = font.MakeText(int.MaxValue, lookForText + "|");
            // Width is always maxWidth whatever the text, and the height comes from the caret
            // version.
            Width = maxWidth;
            Height = textWithCaret.Height;
        }

        public override void Update(int ms)
        {
            base.Update(ms);

            if (!HasFocus)
                return;
            // Wraps the blink timer: 440 ms plus 20 ms becomes 10.
            timer += ms;
            if(timer > BlinkDelay)
                timer -= BlinkDelay;

            foreach (char ch in GameBase.Instance.Controls.TypedChars)
            {
                // Character 0 deletes the last character. Other characters are appended only when
                // the font has them and maxChars has not been reached.
                if (ch == 0 && typing.Length > 0)
                    typing.Remove(typing.Length - 1, 1);
                else if (font.ContainsCharacter(ch) && typing.Length < maxChars)
                    typing.Append(ch);
            }

            // Any typed character, even one that was rejected, triggers a refresh and the
            // callback.
            if (GameBase.Instance.Controls.TypedChars.Count > 0)
            {
                RefreshText();
                if (onTextChange != null)
                    onTextChange(this);
            }
            // Consumes the shared buffer, but only while this widget is focused, since an
            // unfocused widget returns earlier.
            GameBase.Instance.Controls.TypedChars.Clear();
        }

        public string GetText()
        {
            return typing.ToString();
        }
    }
}
