/*
 * Builds a ProjectileType from a projectile XML element. Collision size and hit sound are optional
 * attributes, while direction count, damage and speed are required. A missing required one adds an
 * error to loadErrors and returns null. Child elements supply a light and numbered sprites.
 * Afterwards each direction is checked for a sprite, and the collision size is scaled by the
 * sprite scale.
 */
using System;
using System.Xml.Linq;
using System.Globalization;

using DortaZa.WorldObjects;

using DortaZa.WorldObjects.WorldObjectProducers;

namespace DortaZa.ResourceLoading
{
    class ProjectileLoader : ResourceLoader
    {
        public override string XMLRootName { get { return "projectile"; } }

        public ProjectileLoader(ResourceBank resBank) : base(resBank)
        {
        }

        public override object DoLoadResource(XElement root, string name)
        {
            float collisionSize = 0f;
            var csAttrib = root.Attribute("collision");
            if (csAttrib != null)
            {
                // The invariant culture makes "0.5" parse with a decimal point regardless of the
                // system locale.
                collisionSize = float.Parse(csAttrib.Value, CultureInfo.InvariantCulture);
            }

            Audio.Sound hitSound = null;
            var snAttrib = root.Attribute("hit-sound");
            if (snAttrib != null)
            {
                hitSound = resBank.LoadSoundFromSoundbank(snAttrib.Value);
            }

            int directions = 0;
            var dirAttrib = root.Attribute("directions");
            if (dirAttrib != null)
            {
                directions = int.Parse(dirAttrib.Value, CultureInfo.InvariantCulture);
            }
            else
            {
                loadErrors.Add("Projectiles must specify a number of directions");
                return null;
            }

            int damage = 0;
            var dmgAttrib = root.Attribute("damage");
            if (dmgAttrib != null)
            {
                damage = int.Parse(dmgAttrib.Value, CultureInfo.InvariantCulture);
            }
            else
            {
                loadErrors.Add("Projectiles must specify a damage");
                return null;
            }

            float speed = 0f;
            var speedAttrib = root.Attribute("speed");
            if (speedAttrib != null)
            {
                speed = float.Parse(speedAttrib.Value, CultureInfo.InvariantCulture);
            }
            else
            {
                loadErrors.Add("Projectiles must specify a speed");
                return null;
            }

            BehaviorData behavior = resBank.LoadBehavior(root);

            Light light = null;

            Sprite[] sprites = new Sprite[directions];
            Sprite[] destroySprites = new Sprite[directions];

            // Holds the scale of the most recent sprite read. A light takes whatever value this
            // has when it is reached, which is 0 if it comes before every sprite.
            float scale = 0f;
            foreach (var child in root.Elements())
            {
                if (child.Name == "light")
                {
                    light = resBank.LoadLight(child, scale);
                }
                else if (child.Name == "sprite")
                {
                    string sName;
                    var ret = resBank.LoadSprite(name, child, out sName);
                    if (ret != null)
                    {
                        scale = ret.Scale;

                        // A sprite without a name is skipped with an error, but its scale has
                        // already been taken.
                        if (String.IsNullOrEmpty(sName))
                        {
                            loadErrors.Add("Sprite in projectile missing name, ignoring.");
                            continue;
                        }

                        // A name like "d3" stores the destroy sprite for direction 3, and a plain
                        // "3" stores the flying sprite. The number must lie in [0, directions).
                        if (sName.Substring(0, 1) == "d")
                        {
                            sName = sName.Substring(1);
                            destroySprites[int.Parse(sName, CultureInfo.InvariantCulture)] = ret;
                        }
                        else
                        {
                            sprites[int.Parse(sName, CultureInfo.InvariantCulture)] = ret;
                        }
                    }
                }
            }

            // Every direction needs a flying sprite; destroy sprites may be left null.
            for (int i = 0; i < directions; i++)
            {
                var sprite = sprites[i];
                if (sprite == null)
                {
                    loadErrors.Add("Projectile missing sprite for direction " + i);
                    return null;
                }

                // Oversize only adds a warning and loading continues. For example, a 32-pixel
                // frame at scale 0.5 measures 16 and passes, but at scale 1 it warns.
                if (sprite.Frame.Width * sprite.Scale > 20f || sprite.Frame.Height * sprite.Scale > 20f)
                {
                    loadErrors.Add("Projectile too large to be properly frustum culled");
                }
            }

            // The attribute is in unscaled units, so collision 0.5 with scale 2 gives 1. A missing
            // collision attribute stays 0 and fails here.
            collisionSize *= scale;
            if (collisionSize <= 0f)
            {
                loadErrors.Add("Actor must have a larger collision circle than 0");
                return null;
            }

            return new ProjectileType(name, sprites, destroySprites, damage, speed, collisionSize, hitSound, resBank.GetObjectBehaviorFactory(), behavior, light);
        }
    }
}
