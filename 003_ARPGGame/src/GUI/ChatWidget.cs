/*
 * Shows a scrolling chat log with a text input line below it, and loads it from an XML "chat"
 * element. All instances share one static history list, and the most recently built instance is
 * registered for the static Add and Clear helpers. Each message is wrapped into one or more
 * ChatLine entries in that history. A fixed pool of name/message text widget pairs, one per
 * visible row, is refilled by RefreshLines from the history window at the scroll widget's
 * position. That refill happens after every scroll and every added line.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using DortaZa;
using DortaZa.BitmapText;
using DortaZa.Networking;
using OpenTK;
using Tuple = System.Tuple;

namespace ARPGGame.GUI {
    public class ChatWidget : Widget {
        /// <summary>
        /// Static, so the history outlives any single widget. A rebuilt chat panel shows the
        /// earlier lines.
        /// </summary>
        static List<ChatLine> allLines;

        BitmapFont font;

        ScrollWidget scrollWidget;

        Tuple<TextWidget, TextWidget>[] lines;

        InputWidget input;

        /// <summary>
        /// Set in every constructor, so the static helpers always write to the last panel that was
        /// created.
        /// </summary>
        static ChatWidget chatWidget = null;
        public Action DoHideInput;
        public Action OnNewMessage;

        public ChatWidget(int width, int lines, BitmapFont font, Sprite inputSpr) {
            chatWidget = this;

            this.font = font;
            Width = width;
            // Worked example: 8 rows with a line height of 16 and an input sprite 20 high give a
            // height of 148.
            Height = lines * font.GetLineHeight() + inputSpr.Frame.Height;

            scrollWidget = new ScrollWidget(width, lines * font.GetLineHeight(), lines, OnScroll);
            scrollWidget.Visible = true;
            this.AddChild(scrollWidget);

            SpriteWidget inputspritewidget = new SpriteWidget(inputSpr);
            inputspritewidget.Visible = true;
            // The input box sits 2 pixels below the row area. It is attached to the scroll widget
            // rather than to this widget.
            inputspritewidget.Offset = new System.Drawing.Point(0, scrollWidget.Height + 2);
            scrollWidget.AddChild(inputspritewidget);
            input = new InputWidget(font, inputSpr.Frame.Width - 10, null, 128, OnChat, OnEscape);
            input.Visible = true;
            input.SetPosition(new Vector2(0, 0.5f), new System.Drawing.Point(5, 1));
            inputspritewidget.AddChild(input);

            // One reusable name/message pair per visible row, stacked one line height apart. The
            // rows are never created or destroyed after this.
            this.lines = new Tuple<TextWidget, TextWidget>[lines];
            for(int i = 0; i < lines; i++)
            {
                System.Drawing.Point offset = new System.Drawing.Point(0, i * font.GetLineHeight());
                TextWidget name = new TextWidget(font, int.MaxValue);
                TextWidget message = new TextWidget(font, int.MaxValue);
                name.Offset = offset;
                message.Offset = offset;
                this.AddChild(name);
                this.AddChild(message);

                this.lines[i] = Tuple.Create(name, message);
            }
            // The history is only created the first time, so later panels keep it.
            if (allLines == null) allLines = new List<ChatLine>();
            RefreshLines();
        }

        /// <summary>
        /// The input is hidden even when the text is empty. A non-empty line is shown locally
        /// before it is sent to the other players as "ChatMessage".
        /// </summary>
        void OnChat(Widget w) {
            if (DoHideInput != null) DoHideInput();
            String txt = input.GetText();
            if (string.IsNullOrEmpty(txt)) return;
            input.SetText("");
            AddLine(GamePlayers.UserName, txt);
            Network.SendToAll("ChatMessage", txt);
        }
        /// <summary>
        /// Returns true only when the input was already empty, after asking for it to be hidden.
        /// Otherwise the first escape just clears the typed text and returns false.
        /// </summary>
        bool OnEscape(Widget w) {
            if (string.IsNullOrEmpty(input.GetText())) {
                if(DoHideInput != null) DoHideInput();
                return true;
            }
            
            input.SetText("");

            return false;
        }
        void OnScroll(Widget scrollWidget) {
            RefreshLines();
        }

        /// <summary>
        /// Row i shows history entry ScrollPosition + i. For example, with 3 rows, 10 entries and
        /// ScrollPosition 7, the rows show entries 7, 8 and 9. Rows beyond the history length are
        /// hidden.
        /// </summary>
        void RefreshLines() {
            int lineAmount = Math.Min(this.lines.Length, allLines.Count);
            scrollWidget.NumItems = allLines.Count;

            int i;
            for (i = 0; i < lineAmount; i++)
            {
                ChatLine line = allLines[i + scrollWidget.ScrollPosition];
                Tuple<TextWidget, TextWidget> guiLine = lines[i];
                guiLine.Item1.SetText(line.Name);
                guiLine.Item2.SetText(line.Message);
                // The message starts right after the name's pixel width. Continuation lines have a
                // single space as their name, so they are indented by that width.
                guiLine.Item2.Offset = new System.Drawing.Point(line.Name.Width, guiLine.Item2.Offset.Y);

                guiLine.Item1.Visible = line.ShowName;
                guiLine.Item2.Visible = true;
            }
            for(; i < this.lines.Length; i++)
            {
                Tuple<TextWidget, TextWidget> guiLine = lines[i];
                guiLine.Item1.Visible = false;
                guiLine.Item2.Visible = false;
            }
        }


        public void AddLine(String name, String text)
        {
            // The name is drawn with a trailing ": " in its own color. Its width decides how much
            // room the first row leaves for the message.
            BitmapString nameStr = font.MakeText(int.MaxValue, name + ": ");
            nameStr.StringColor = DortaZa.Color.BlanchedAlmond;
            // Wrapping only to find where the first row must end. A result of -1 means the whole
            // message fits beside the name.
            int firstLineBreak = font.FixText(this.Width - nameStr.Width, text, int.MaxValue).IndexOf('\n');

            ChatLine line = new ChatLine();
            line.Name = nameStr;
            line.Message = font.MakeText(int.MaxValue, (firstLineBreak == -1 ? text : text.Substring(0, firstLineBreak)));
            line.ShowName = true;

            allLines.Add(line);
            // The rest of the message is rewrapped to the full width minus one space. Each piece
            // becomes its own entry with the name hidden.
            if (firstLineBreak != -1)
            {
                BitmapString spaces = font.MakeText(int.MaxValue, " ");
                String wrapped = font.FixText(this.Width - spaces.Width, text.Substring(firstLineBreak), int.MaxValue);
                foreach(String s in wrapped.Split('\n'))
                {
                    ChatLine subLine = new ChatLine();
                    subLine.Name = spaces;
                    subLine.Message = font.MakeText(int.MaxValue, s);
                    subLine.ShowName = false;
                    allLines.Add(subLine);
                }
            }

            this.scrollWidget.NumItems = allLines.Count;
            // A delta of minus the history count pushes the position to the end, clamped to
            // NumItems - ItemsInView. Scroll only calls onScroll when the position moves, so the
            // rows are refreshed here otherwise.
            if (!this.scrollWidget.Scroll(-allLines.Count))
                this.RefreshLines();
            if (this.OnNewMessage != null) OnNewMessage();
        }
        /// <summary>
        /// Writes a nameless line in the given color, wrapped across the full width. All pieces
        /// share one empty name string.
        /// </summary>
        public void AddLine(String text, DortaZa.Color color)
        {
            BitmapString nameStr = font.MakeText(int.MaxValue, "");
            String wrapped = font.FixText(this.Width, text, int.MaxValue);
            String[] lines = wrapped.Split('\n');
            foreach (String s in lines)
            {
                BitmapString message = font.MakeText(int.MaxValue, s);
                message.StringColor = color;

                ChatLine line = new ChatLine();
                line.Name = nameStr;
                line.Message = message;
                line.ShowName = false;

                allLines.Add(line);
            }

            this.scrollWidget.NumItems = allLines.Count;
            if (!this.scrollWidget.Scroll(-allLines.Count))
                this.RefreshLines();
            if (this.OnNewMessage != null) OnNewMessage();
        }

        /// <summary>
        /// The static helpers silently drop text until some chat panel has been constructed.
        /// </summary>
        public static void AddSystemLine(String text)
        {
            if (chatWidget == null) return;
            chatWidget.AddLine(text, DortaZa.Color.PaleVioletRed);
        }
        public static void AddInspectLine(String text)
        {
            if (chatWidget == null) return;
            chatWidget.AddLine(text, DortaZa.Color.White);
        }
        public static void AddChatLine(String name, String text)
        {
            if (chatWidget == null) return;
            chatWidget.AddLine(name, text);
        }
        /// <summary>
        /// The history is cleared even with no panel present. On either branch RefreshLines runs,
        /// directly or through onScroll, and hides every row.
        /// </summary>
        public static void ClearChat()
        {
            if (allLines != null) allLines.Clear();
            if (chatWidget == null) return;
            if (!chatWidget.scrollWidget.Scroll(-allLines.Count))
                chatWidget.RefreshLines();
        }
    }

    public class ChatWidgetProducer : WidgetProducer {
        public override string Name {
            get { return "chat"; }
        }
        /// <summary>
        /// Returns null when the font or the input sprite cannot be found. The width and line count
        /// are read without defaults.
        /// </summary>
        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele) {
            int width = GetAttributeInt(c, ele, "width");
            int lines = GetAttributeInt(c, ele, "lines");
            BitmapFont font = res.GetResource<BitmapFont>(GetAttributeString(c, ele, "font"));
            if (font == null) return null;
            Sprite txtInput = res.GetResource<Sprite>(GetAttributeString(c, ele, "input"));
            if (txtInput == null) return null;
            ChatWidget widget = new ChatWidget(width, lines, font, txtInput);
            this.Finalize(c, widget, ele);
            return widget;
        }
    }
}
