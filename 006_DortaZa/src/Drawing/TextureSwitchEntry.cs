/*
 * Unordered pair of textures: the constructor puts the lower GLId first, so (a, b) and (b, a) give
 * identical fields, hash code and name.
 */
namespace DortaZa.Drawing
{
    internal struct TextureSwitchEntry
    {
        public readonly Texture2D Texture1;
        public readonly Texture2D Texture2;

        public TextureSwitchEntry(Texture2D a, Texture2D b)
        {
            if (a.GLId < b.GLId)
            {
                Texture1 = a;
                Texture2 = b;
                return;
            }

            Texture1 = b;
            Texture2 = a;
        }

        public override int GetHashCode()
        {
            // Weighted sum of the two ids, taken in the order the constructor fixed.
            return (int)Texture1.GLId * 378551 + (int)Texture2.GLId * 63689;
        }

        public override string ToString()
        {
            return Texture1.Name + " <-> " + Texture2.Name;
        }
    }
}
