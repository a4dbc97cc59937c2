/*
 * Reads a font's XML description into a BitmapFont. Page textures are loaded first through the
 * resource bank, from the folder of the font's own resource name, because each glyph's page index
 * is checked against the number of loaded pages. Glyphs are collected into a table keyed by
 * character, and kerning pairs are then attached to the glyph of their first character. Any
 * failure records a message in loadErrors and returns null, so LoadResource stores nothing for the
 * font.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using DortaZa.BitmapText;
using DortaZa.Drawing;

namespace DortaZa.ResourceLoading
{
    /// <summary>
    /// Reads a bitmap font description in the XML form of the BMFont tool: a "common" element
    /// with the line height, "page" elements naming the page images (relative to the font file),
    /// "char" elements placing each glyph and optional "kerning" pairs.
    /// </summary>
    class FontLoader : ResourceLoader
    {
        public override string XMLRootName
        {
            get { return "font"; }
        }

        public FontLoader(ResourceBank resBank) : base(resBank) { }

        /// <summary>
        /// A missing attribute reads as 0, so a char without "page" lands on page 0. Text that is
        /// not an integer makes int.Parse throw.
        /// </summary>
        private static int Int(XElement e, string att)
        {
            var a = e.Attribute(att);
            return a == null ? 0 : int.Parse(a.Value, CultureInfo.InvariantCulture);
        }

        public override object DoLoadResource(XElement root, string name)
        {
            var common = root.Element("common");
            if (common == null)
            {
                loadErrors.Add("Font missing common element");
                return null;
            }

            // For example, the name "fonts/big.fnt" gives "fonts/", and a name without a slash
            // gives "". Page file names are taken relative to this folder.
            string folder = name.Contains("/") ? name.Substring(0, name.LastIndexOf('/') + 1) : "";
            var pages = new List<Texture2D>();
            foreach (var page in root.Descendants("page"))
            {
                int id = Int(page, "id");
                // Page elements may come out of order, so the list is padded with nulls up to the
                // id. For example, ids 2 then 0 give [null, null, p2], then [p0, null, p2]. A gap
                // that no page element fills stays null.
                while (pages.Count <= id)
                    pages.Add(null);
                // Each page element needs a "file" attribute; without one, reading Value throws.
                pages[id] = resBank.LoadTexture(folder + page.Attribute("file").Value);
                if (pages[id] == null)
                {
                    loadErrors.Add("Couldn't load font page " + id);
                    return null;
                }
            }

            var glyphs = new Dictionary<char, Glyph>();
            foreach (var c in root.Descendants("char"))
            {
                int x = Int(c, "x"), y = Int(c, "y"), w = Int(c, "width"), h = Int(c, "height");
                int page = Int(c, "page");
                // One glyph on a page past the loaded ones fails the whole font. With pages 0 and
                // 1 loaded, page="2" fails.
                if (page >= pages.Count)
                {
                    loadErrors.Add("Glyph on a missing font page");
                    return null;
                }
                // The id is cast to a 16-bit char. A later char element with the same id replaces
                // the earlier glyph.
                char ch = (char)Int(c, "id");
                // The source rectangle runs from (x, y) to (x + w, y + h). For example, x=10 and
                // width=6 give a right edge of 16.
                glyphs[ch] = new Glyph(ch, x, y, x + w, y + h, w, h, Int(c, "xoffset"), Int(c, "yoffset"), Int(c, "xadvance"), page);
            }

            foreach (var k in root.Descendants("kerning"))
            {
                Glyph g;
                // Kerning runs after every glyph is built, so where the elements sit in the file
                // does not matter. A pair whose first character has no glyph is dropped.
                if (glyphs.TryGetValue((char)Int(k, "first"), out g))
                    g.Kerning[(char)Int(k, "second")] = Int(k, "amount");
            }

            // A missing lineHeight attribute gives a line height of 0.
            return new BitmapFont(glyphs, pages.ToArray(), Int(common, "lineHeight"));
        }
    }
}
