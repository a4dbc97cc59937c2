/*
 * Builds the settings for how gib pieces are thrown and trailed from a "gibs" XML element.
 * GibStyleLoader walks the root's children and looks only at "sprite" elements. The one keyed
 * "particle" becomes the trail sprite, and every other sprite goes into the gib list in document
 * order. The throw settings are then read from attributes on the root, each with its own default.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using DortaZa;
using DortaZa.ResourceLoading;
using OpenTK;

namespace ARPGGame
{
    /// <summary>
    /// Gib sprites, particle trail and throw settings, loaded from a "gibs" XML resource.
    /// </summary>
    public class GibStyle
    {
        public Sprite[] Gibs { get; private set; }
        public Sprite Particle { get; private set; }
        public Color ParticleColor { get; private set; }
        public float Power { get; private set; }
        public float Speed { get; private set; }
        public float Spread { get; private set; }
        public float Life { get; private set; }
        public bool NoRotation { get; private set; }
        public Vector2 Origin { get; private set; }

        public GibStyle(Sprite[] gibs, Sprite particle, Color particleColor, float power, float speed, float spread, float life, bool noRotation, Vector2 origin)
        {
            Gibs = gibs;
            Particle = particle;
            ParticleColor = particleColor;
            Power = power;
            Speed = speed;
            Spread = spread;
            Life = life;
            NoRotation = noRotation;
            Origin = origin;
        }
    }

    /// <summary>
    /// Reads the throw attributes, plus sprite children; the one keyed "particle" is the trail.
    /// </summary>
    public class GibStyleLoader : ResourceLoader
    {
        public override string XMLRootName
        {
            get { return "gibs"; }
        }

        public GibStyleLoader(ResourceBank resBank)
            : base(resBank)
        {

        }

        /// <summary>
        /// A missing attribute gives def. Numbers parse with the invariant culture, so "0.5" reads
        /// the same under any locale, and a malformed value throws.
        /// </summary>
        static float GetFloat(XElement root, string name, float def)
        {
            XAttribute att = root.Attribute(name);
            return att != null ? float.Parse(att.Value, CultureInfo.InvariantCulture) : def;
        }

        public override object DoLoadResource(XElement root, string name)
        {
            List<Sprite> gibs = new List<Sprite>();
            // Stays null when no sprite is keyed "particle"; if several are, the last one wins.
            Sprite particle = null;
            foreach (var node in root.Elements())
            {
                if (node.Name == "sprite")
                {
                    string key;
                    var sprite = LoadSprite(name, node, out key);
                    if (key == "particle")
                        particle = sprite;
                    else
                        gibs.Add(sprite);
                }
            }

            XAttribute color = root.Attribute("particle-color");
            XAttribute noRotation = root.Attribute("no-rotation");
            // The defaults are 1 for power, speed and life, 0 for spread, (0, 0) for origin and
            // white for the particle color. Rotation is turned off only by the exact text "true",
            // so "True" or "1" leave it on.
            return new GibStyle(gibs.ToArray(), particle,
                color != null ? ResourceBank.ParseColor(color.Value) : Color.White,
                GetFloat(root, "power", 1f), GetFloat(root, "speed", 1f), GetFloat(root, "spread", 0f), GetFloat(root, "life", 1f),
                noRotation != null && noRotation.Value == "true",
                new Vector2(GetFloat(root, "origin-x", 0f), GetFloat(root, "origin-y", 0f)));
        }
    }
}
