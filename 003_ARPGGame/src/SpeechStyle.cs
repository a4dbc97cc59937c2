/*
 * Defines how a speech bubble looks: nine frame sprites plus two tail sprites, a text color and a
 * bitmap font, loaded from XML with a "speech" root. The loader stores only the font name.
 * InitializeResource must run before Font is read, since Font stays null until then. It resolves
 * the name through the resource bank and then drops it.
 */
using ARPGGame.Menus;
using ARPGGame.ScriptNodes;
using System;
using System.Drawing.Imaging;
using System.Xml.Linq;
using DortaZa;
using DortaZa.BitmapText;
using DortaZa.ResourceLoading;

namespace ARPGGame
{
    public class SpeechStyle : IInitializableResource
    {
        private string name;
        /// <summary>
        /// Indexed by SpeechStyleSpritePos; slots with no matching XML element stay null.
        /// </summary>
        private Sprite[] sprites;
        private string fontName;
        public Color TextColor { get; private set; }

        public BitmapFont Font { get; private set; }

        public SpeechStyle(string name, Sprite[] sprites, Color textColor,string font)
        {
            this.fontName = font;
            this.name = name;
            this.sprites = sprites;
            this.TextColor = textColor;
        }

        public override string ToString()
        {
            return name;
        }

        public Sprite GetSprite(SpeechStyleSpritePos pos)
        {
            // Returns null for a slot the XML did not fill; an index at or past MAX throws.
            return sprites[(int)pos];
        }

        public void InitializeResource(ResourceBank resBank)
        {
            // Resolved only here, once the bank can supply fonts; the stored name is cleared
            // afterwards.
            this.Font = resBank.GetResource<BitmapFont>(fontName);
            fontName = null;
        }
    }

    public class SpeechStyleLoader : ResourceLoader
    {
        public override string XMLRootName
        {
            get { return "speech"; }
        }

        public SpeechStyleLoader(ResourceBank resBank)
            : base(resBank)
        {

        }

        public override object DoLoadResource(XElement root, string name)
        {
            // Both attributes are required, because reading Value on a missing attribute throws.
            string font = root.Attribute("font").Value;
            DortaZa.Color color = ResourceBank.ParseColor(root.Attribute("text-color").Value);

            // One slot per position up to MAX, so the enum value is the array index.
            Sprite[] sprites = new Sprite[(int)SpeechStyleSpritePos.MAX];
            foreach (var node in root.Elements())
            {
                if (node.Name == "sprite")
                {
                    string dummy;
                    // LoadSprite reports the element's position name through the out value.
                    // Unknown names are ignored, and a repeated name overwrites the earlier
                    // sprite.
                    var sprite = LoadSprite(name, node, out dummy);
                    switch(dummy)
                    {
                        case "top-left":
                            sprites[(int)SpeechStyleSpritePos.TopLeft] = sprite;
                            break;
                        case "top":
                            sprites[(int)SpeechStyleSpritePos.Top] = sprite;
                            break;
                        case "top-right":
                            sprites[(int)SpeechStyleSpritePos.TopRight] = sprite;
                            break;
                        case "left":
                            sprites[(int)SpeechStyleSpritePos.Left] = sprite;
                            break;
                        case "middle":
                            sprites[(int)SpeechStyleSpritePos.Middle] = sprite;
                            break;
                        case "right":
                            sprites[(int)SpeechStyleSpritePos.Right] = sprite;
                            break;
                        case "bottom-left":
                            sprites[(int)SpeechStyleSpritePos.BottomLeft] = sprite;
                            break;
                        case "bottom":
                            sprites[(int)SpeechStyleSpritePos.Bottom] = sprite;
                            break;
                        case "bottom-right":
                            sprites[(int)SpeechStyleSpritePos.BottomRight] = sprite;
                            break;
                        case "tail-top":
                            sprites[(int)SpeechStyleSpritePos.TailTop] = sprite;
                            break;
                        case "tail-bot":
                            sprites[(int)SpeechStyleSpritePos.TailBot] = sprite;
                            break;
                    }
                }
            }
            return new SpeechStyle(name, sprites, color, font);
        }
    }
}
