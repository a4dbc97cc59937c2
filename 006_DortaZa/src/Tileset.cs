/*
 * Holds a fixed set of tile and border sprites together with a level, a name and an isometric
 * flag.
 */
using DortaZa.WorldObjects;

namespace DortaZa
{
    public class Tileset
    {
        public string Name { get; private set; }
        public Sprite[] Tiles { get; private set; }
        public int Level { get; private set; }
        public bool Isometric { get; private set; }
        public Sprite[] Borders { get; private set; }

        public Tileset(int level, string name, bool isometric, Sprite[] tiles, Sprite[] borders)
        {
            this.Level = level;
            this.Name = name;
            this.Tiles = tiles;
            this.Isometric = isometric;
            this.Borders = borders;
        }
        /// <summary>
        /// When the global DoodadType.ShortNames flag is on, shows only the file name without
        /// directory or extension, so "tiles/grass.xml" becomes "grass".
        /// </summary>
        public override string ToString()
        {
            if (WorldObjects.WorldObjectProducers.DoodadType.ShortNames)
                return System.IO.Path.GetFileNameWithoutExtension(Name);

            return Name;
        }
    }
}
