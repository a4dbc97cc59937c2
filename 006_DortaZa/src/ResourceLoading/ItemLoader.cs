/*
 * Builds an ItemType from an "item" element by walking its child elements in document order. Each
 * sprite that loads sets the scale used by later polygon and light elements and by the collision
 * model, so anything read before the first sprite uses scale 0. Only shadow polygons are kept from
 * the polygon elements; the collision model is read separately from the root. Without a main
 * sprite the item fails with a message in loadErrors.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace DortaZa.ResourceLoading
{
    /// <summary>
    /// Builds an ItemType from an "item" XML element: a sprite, an optional sprite named
    /// "destroy", shadow polygons, a light, a collision model and a behavior.
    /// </summary>
    class ItemLoader : ResourceLoader
    {
        public override string XMLRootName
        {
            get { return "item"; }
        }

        public ItemLoader(ResourceBank resBank) : base(resBank) { }

        public override object DoLoadResource(XElement root, string name)
        {
            // The behavior is read from the root element itself, before its children are looked
            // at.
            var behavior = resBank.LoadBehavior(root);

            Sprite sprite = null;
            Sprite destroySprite = null;
            var shadows = new List<ShadowShape>();
            Light light = null;

            // This holds the scale of the most recently loaded sprite, including a "destroy"
            // sprite.
            float scale = 0f;
            foreach (var element in root.Elements())
            {
                if (element.Name == "sprite")
                {
                    string spriteName;
                    // A sprite that fails to load is skipped without an error, so the loop goes on
                    // with the next element.
                    Sprite s = resBank.LoadSprite(name, element, out spriteName);
                    if (s == null)
                        continue;
                    scale = s.Scale;
                    // A sprite named "destroy" goes to destroySprite. Of the rest, only the first
                    // that loads becomes the main sprite; later ones only change the scale.
                    if (spriteName == "destroy")
                        destroySprite = s;
                    else if (sprite == null)
                        sprite = s;
                }
                else if (element.Name == "polygon")
                {
                    bool isShadow, isCollision;
                    float thickness;
                    // The collision flag is ignored here. A polygon is kept only when it is marked
                    // as a shadow and LoadPolygon returned points.
                    var points = resBank.LoadPolygon(element, scale, out isShadow, out thickness, out isCollision);
                    if (isShadow && points != null)
                        shadows.Add(new ShadowShape(points, thickness));
                }
                else if (element.Name == "light")
                {
                    // A later light element replaces an earlier one.
                    light = resBank.LoadLight(element, scale);
                }
            }

            // A "destroy" sprite on its own does not count as the item's sprite.
            if (sprite == null)
            {
                loadErrors.Add("No sprite specified in item");
                return null;
            }

            float unused;
            // This uses the scale of the last sprite that loaded in the loop above.
            var coll = resBank.GetCollision(root, scale, out unused);

            Sprite minimapSprite = null;
            // The minimap sprite is optional and is looked up by name in the sprite bank, not read
            // from this file.
            var minimapAttrib = root.Attribute("minimap");
            if (minimapAttrib != null)
                minimapSprite = resBank.LoadSpriteFromSpritebank(minimapAttrib.Value);

            return new ItemType(name, sprite, destroySprite, shadows.ToArray(), coll,
                resBank.GetObjectBehaviorFactory(), behavior, light, minimapSprite);
        }
    }
}
