/*
 * Builds a Tileset from a "tileset" XML element, recording problems in loadErrors and returning
 * null when the tileset cannot be made. The level attribute is required and must differ from every
 * tileset already in the resource bank. Each sprite child must share the first sprite's texture
 * and scaled size; one that does not is skipped with an error and loading goes on. An optional
 * borders element fills a fixed 12-slot array by direction name, and the result needs at least one
 * tile sprite.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DortaZa.Drawing;

namespace DortaZa.ResourceLoading
{
    class TilesetLoader : ResourceLoader
    {
        public override String XMLRootName
        {
            get { return "tileset"; }
        }

        public TilesetLoader(ResourceBank resBank):
            base(resBank)
        {
        }

        public override Object DoLoadResource(XElement root, string name)
        {
			bool iso = false;
			XAttribute isoAttr = root.Attribute("iso");
			if(isoAttr != null)
			{
				// Only the exact text "true" turns iso on; "True" or "1" leave it off.
				iso = isoAttr.Value == "true";
			}
            XAttribute levelAttr = root.Attribute("level");
            if(levelAttr == null)
            {
                loadErrors.Add("Tileset missing level attribute");
                return null;
            }
            // Int32.Parse throws on text that is not an integer instead of adding a load error.
            Int32 level = Int32.Parse(levelAttr.Value, CultureInfo.InvariantCulture);

            IEnumerable<Tileset> tilesets = resBank.GetAllResources<Tileset>();
            // Tilesets loaded earlier are checked, so the second one to claim a level is the one
            // rejected.
            foreach (Tileset tileset in tilesets)
            {
                if (tileset.Level == level)
                {
                    loadErrors.Add("Multiple tilesets using the same level value (" + name + " and " + tileset.Name + ")");
                    return null;
                }
            }
            
            var sprites = new System.Collections.Generic.List<Sprite>();
            foreach (XElement el in root.Elements())
            {
                if(el.Name == "sprite")
                {
                    String elName;
                    Sprite s = resBank.LoadSprite(name, el, out elName);
                    if(s != null)
                    {
                        // The first accepted sprite is the reference for every later one; sprites
                        // that fail to load are skipped without a message here.
                        if (sprites.Count > 0)
                        {
                            if (sprites[0].Texture != s.Texture)
                            {
                                loadErrors.Add("All sprites in a tileset must use the same texture");
                                continue;
                            }
                            else if (sprites[0].Frame.Width * sprites[0].Scale != s.Frame.Width * s.Scale || 
                                     sprites[0].Frame.Height * sprites[0].Scale != s.Frame.Height * s.Scale)
                            {
                                loadErrors.Add("All sprites in a tileset must have the same size");
                                continue;
                            }
                        }
                        sprites.Add(s);
                    }
                }
            }
            Sprite[] borders = null;
            XElement bord = root.Element("borders");
            if (bord != null)
            {
                // Slots 0-7 hold edges and corners and 8-11 pit pieces; elements whose names are
                // missing leave their slots null.
                borders = new Sprite[12];
                foreach (XElement el in bord.Elements())
                {
                    if (el.Name == "sprite")
                    {
                        String elName;
                        Sprite s = resBank.LoadSprite(name, el, out elName);
                        // Unknown names are ignored. Each pit slot takes two names (such as
                        // eastpit and northeastpit), so the later element in the XML wins.
                        switch(elName)
                        {
                            case "east": borders[3] = s; break;
                            case "northeast": borders[4] = s; break;
                            case "north": borders[0] = s; break;
                            case "northwest": borders[5] = s; break;
                            case "west": borders[2] = s; break;
                            case "southwest": borders[7] = s; break;
                            case "south": borders[1] = s; break;
                            case "southeast": borders[6] = s; break;
                            case "northeastpit": borders[11] = s; break;
                            case "eastpit": borders[11] = s; break;
                            case "northwestpit": borders[8] = s; break;
                            case "northpit": borders[8] = s; break;
                            case "southwestpit": borders[10] = s; break;
                            case "westpit": borders[10] = s; break;
                            case "southeastpit": borders[9] = s; break;
                            case "southpit": borders[9] = s; break;
                        }
                    }
                }
            }
            // Checked after the borders are read, so a tileset with borders but no usable tile
            // sprites still fails.
            if(sprites.Count <= 0)
            {
                loadErrors.Add("No sprites specified in tileset");
                return null;
            }
            return new Tileset(level, name, iso, sprites.ToArray(), borders);
        }
    }
}
