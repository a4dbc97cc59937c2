/*
 * Holds glyph metrics per character, the page textures they are cut from, and one line height.
 * Advance gives a character's advance plus any kerning with the character after it, and every
 * width, wrap and layout here sums it. FixText wraps by replacing spaces with line breaks, and
 * MakeText lays out the wrapped text as quads grouped per page for a BitmapString.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using DortaZa.Drawing;

namespace DortaZa.BitmapText
{
    /// <summary>
    /// A font of glyphs cut from one or more page textures. Text is measured by the glyph
    /// advances plus kerning; each line is GetLineHeight() high.
    /// </summary>
    public class BitmapFont
    {
        private Dictionary<char, Glyph> glyphs;
        private Texture2D[] pages;
        private int lineHeight;

        internal BitmapFont(Dictionary<char, Glyph> glyphs, Texture2D[] pages, int lineHeight)
        {
            this.glyphs = glyphs;
            this.pages = pages;
            this.lineHeight = lineHeight;
        }

        public bool ContainsCharacter(char c)
        {
            return glyphs.ContainsKey(c);
        }

        public int GetLineHeight()
        {
            return lineHeight;
        }

        public int GetWidth(char c)
        {
            Glyph g;
            // A missing character is 0 wide, and no kerning is applied to a single character.
            return glyphs.TryGetValue(c, out g) ? g.Advance : 0;
        }

        /// <summary> Width of length characters from start; a negative length runs to the end.
        /// </summary>
        public int GetWidth(string text, int start, int length)
        {
            // For example, text "abc" with start 1 and length -1 sums indices 1 and 2.
            int end = length < 0 ? text.Length : start + length;
            int width = 0;
            for (int i = start; i < end; i++)
                width += Advance(text, i);
            return width;
        }

        private int Advance(string text, int i)
        {
            Glyph g;
            if (!glyphs.TryGetValue(text[i], out g))
                return 0;
            int kern;
            // Kerning pairs with the next character of the whole string, even when it lies past
            // the measured range.
            if (i + 1 < text.Length && g.Kerning.TryGetValue(text[i + 1], out kern))
                return g.Advance + kern;
            return g.Advance;
        }

        /// <summary>
        /// Wraps text to maxWidth by turning the last space before an overflow into a line break,
        /// so every character keeps its index. A word wider than maxWidth stays on its own line.
        /// Lines after maxLines are dropped.
        /// </summary>
        public string FixText(int maxWidth, string text, int maxLines)
        {
            var result = new StringBuilder(text);
            int lines = 1;
            int width = 0;
            int lastSpace = -1;
            int widthAtSpace = 0;
            for (int i = 0; i < result.Length; i++)
            {
                if (result[i] == '\n')
                {
                    if (++lines > maxLines)
                        return result.ToString(0, i);
                    width = 0;
                    lastSpace = -1;
                    continue;
                }
                // The original text can be measured here because result differs from it only by
                // spaces turned into breaks at earlier indices.
                width += Advance(text, i);
                if (result[i] == ' ')
                {
                    lastSpace = i;
                    widthAtSpace = width;
                }
                else if (width > maxWidth && lastSpace >= 0)
                {
                    if (++lines > maxLines)
                        return result.ToString(0, lastSpace);
                    result[lastSpace] = '\n';
                    // The new line keeps only the width after the space: with advances of 10 and
                    // maxWidth 50, "aaa bbb" breaks on the second b at width 60, leaving 20.
                    width -= widthAtSpace;
                    lastSpace = -1;
                }
            }
            return result.ToString();
        }

        public BitmapString MakeText(int maxWidth, string text)
        {
            text = FixText(maxWidth, text, int.MaxValue);
            var byPage = new Dictionary<int, List<GlyphQuad>>();
            var data = new List<Tuple<Texture2D, List<GlyphQuad>>>();
            int x = 0, y = 0, width = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    x = 0;
                    y += lineHeight;
                    continue;
                }
                Glyph g;
                if (!glyphs.TryGetValue(text[i], out g))
                    continue;
                // Glyphs with no area add no quad but still advance the pen.
                if (g.Width > 0 && g.Height > 0)
                {
                    List<GlyphQuad> quads;
                    if (!byPage.TryGetValue(g.Page, out quads))
                    {
                        quads = new List<GlyphQuad>();
                        byPage.Add(g.Page, quads);
                        // data lists pages in order of first use; byPage finds a page's list
                        // again.
                        data.Add(Tuple.Create(pages[g.Page], quads));
                    }
                    quads.Add(new GlyphQuad(new Rectangle(x + g.XOffset, y + g.YOffset, g.Width, g.Height),
                        new Rectangle(g.X1, g.Y1, g.X2 - g.X1, g.Y2 - g.Y1)));
                }
                x += Advance(text, i);
                if (x > width)
                    width = x;
            }
            // Width is the longest line's pen position; height counts every line, so one line is
            // lineHeight high.
            return new BitmapString(data, width, y + lineHeight);
        }
    }
}
