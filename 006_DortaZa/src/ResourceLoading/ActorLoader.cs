using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DortaZa.WorldObjects.WorldObjectProducers;
using OpenTK;

namespace DortaZa.ResourceLoading
{
    /// <summary> ResourceLoader for actors. </summary>
    class ActorLoader : ResourceLoader
    {
        /// <summary> Gets the name of the root element in the XML files this loader
        /// can parse. </summary>
        public override string XMLRootName
        {
            get { return "actor"; }
        }

        /// <summary> Creates a new ActorLoader. </summary>
        public ActorLoader(ResourceBank resBank) : base(resBank) { }

        /// <summary> Loads a resource from an XElement. The persistent resource
        /// bank is not passed along, as that just complicates things too much -
        /// instead each resource loader derived from <code>ResourceLoader</code>
        /// should provide its own interface for retrieving data from the bank,
        /// if necessary. </summary>
        public override object DoLoadResource(XElement root, string name)
        {
            var behavior = resBank.LoadBehavior(root);

            // Load the minimap sprite.
            Sprite minimapSprite = null;
            var minimapAttrib = root.Attribute("minimap");
            if (minimapAttrib != null)
            {
                minimapSprite = resBank.LoadSpriteFromSpritebank(minimapAttrib.Value);
            }

            Dictionary<string, Sprite> spriteMap = new Dictionary<string,Sprite>();
            List<ShadowShape> shadowShapes = new List<ShadowShape>();

            WorldObjects.Light light = null;

            // scale1 ends up as the scale of the last sprite that loaded, and later polygons, the
            // light and the collision are scaled by it.
            float scale1 = 0.0f;
            foreach (var element in root.Elements())
            {
                if (element.Name == "sprite")
                {
                    string spriteName;
                    Sprite sprite = resBank.LoadSprite(name, element, out spriteName);
                    if (sprite != null)
                    {
                        scale1 = sprite.Scale;
                        if (string.IsNullOrEmpty(spriteName))
                            loadErrors.Add("Sprite in actor missing name, ignoring.");
                        else
                            spriteMap.Add(spriteName, sprite);
                    }
                }
                else if (element.Name == "polygon")
                {
                    // Polygons and lights need a scale from an earlier sprite, so element order in
                    // the XML matters, and the whole actor fails to load otherwise.
                    if (spriteMap.Count == 0)
                    {
                        loadErrors.Add("An actor must have its sprites define before its polygons");
                        return null;
                    }
                    float thickness;
                    bool isShadow, isCollision;
                    var points = resBank.LoadPolygon(element, scale1,	// Scale polygons too
                        out isShadow, out thickness, out isCollision);
                    // Polygons that are not marked as shadows are read and then thrown away.
                    if (isShadow)
                    {
                        shadowShapes.Add(new ShadowShape(points, thickness));
                    }
                }
                else if (element.Name == "light")
                {
                    if (spriteMap.Count == 0)
                    {
                        loadErrors.Add("An actor must have its sprite defined before its light");
                        return null;
                    }
                    light = resBank.LoadLight(element, scale1);
                }
            }

            foreach (var sprite in spriteMap.Values)
            {
                var frame = sprite.Frame;
                // This is only a warning. The actor still loads when a frame is larger than 20
                // units after scaling.
                if (frame.Width * sprite.Scale > 20 || frame.Height * sprite.Scale > 20)
                {
                    loadErrors.Add("Actor too large to be properly frustum culled");
                }
            }

            // Load the collision model.
            float unused;
            var coll = resBank.GetCollision(root, scale1, out unused);
            if (coll == null)
            {
                // Use default collision - circle the size of the actor
                coll = new CollisionModel(true, false, false);
                var collAttrib = root.Attribute("collision");
                if (collAttrib != null)
                {
                    // The invariant culture is used so that a decimal point parses the same under
                    // every locale. The default model has no circle when the attribute is absent.
                    coll.AddCircle(Vector2.Zero, float.Parse(collAttrib.Value,
                        System.Globalization.CultureInfo.InvariantCulture) * scale1);
                }
            }

            return new WorldObjects.WorldObjectProducers.ActorType(name, spriteMap, minimapSprite,
                shadowShapes.ToArray(), coll, resBank.GetObjectBehaviorFactory(), behavior, light);
        }
    }
}
