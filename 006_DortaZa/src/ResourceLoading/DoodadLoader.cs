/*
 * Reads a "doodad" XML element into a DoodadType. It walks the child elements once, in document
 * order, collecting sprite states with their "next" transitions, shadow polygons and a light. It
 * then reads collision, minimap sprite, layer, sync and ambient-occlusion settings from the root's
 * attributes. Order matters, because each polygon and light uses the scale of the last sprite
 * before it. Without any usable sprite, it records an error and returns null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace DortaZa.ResourceLoading
{
    /// <summary>
    /// Builds a DoodadType from a "doodad" XML element. Each sprite is a state, keyed by its name;
    /// the first one is the state a doodad starts in, and a sprite's "next" attribute names the
    /// state that follows once its animation has played.
    /// </summary>
    class DoodadLoader : ResourceLoader
    {
        public override string XMLRootName
        {
            get { return "doodad"; }
        }

        public DoodadLoader(ResourceBank resBank) : base(resBank) { }

        public override object DoLoadResource(XElement root, string name)
        {
            var states = new Dictionary<string, Sprite>();
            string defaultState = null;
            // Stays null when no sprite has a "next" attribute.
            List<Tuple<string, string>> transitions = null;
            var shadows = new List<ShadowShape>();
            Light light = null;

            // As for actors, polygons and the light are scaled by the last sprite loaded before
            // them.
            float scale = 0f;
            // A polygon or light that comes before every sprite is scaled by 0f.
            foreach (var element in root.Elements())
            {
                if (element.Name == "sprite")
                {
                    string state;
                    Sprite sprite = resBank.LoadSprite(name, element, out state);
                    // A sprite that fails to load is skipped without an error and does not become
                    // a state.
                    if (sprite == null)
                        continue;
                    // A sprite with no state name is stored under the empty string.
                    state = state ?? "";
                    scale = sprite.Scale;
                    if (defaultState == null)
                        defaultState = state;
                    // A repeated state name replaces the earlier sprite, but defaultState keeps
                    // the first name.
                    states[state] = sprite;
                    var next = element.Attribute("next");
                    if (next != null)
                    {
                        if (transitions == null)
                            transitions = new List<Tuple<string, string>>();
                        transitions.Add(Tuple.Create(state, next.Value));
                    }
                }
                else if (element.Name == "polygon")
                {
                    bool isShadow, isCollision;
                    float thickness;
                    // Only polygons marked as shadows with points are kept. Collision comes from
                    // GetCollision on the root, below.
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

            if (defaultState == null)
            {
                loadErrors.Add("No sprites specified in doodad");
                return null;
            }

            float aoOrigin;
            // Uses the scale of the last sprite in the file, and also gives back aoOrigin.
            var coll = resBank.GetCollision(root, scale, out aoOrigin);

            Sprite minimapSprite = null;
            var minimapAttrib = root.Attribute("minimap");
            if (minimapAttrib != null)
                minimapSprite = resBank.LoadSpriteFromSpritebank(minimapAttrib.Value);

            var layerAttrib = root.Attribute("layer");
            // Defaults to layer 0. A value that is not an integer makes int.Parse throw a
            // FormatException.
            int layer = layerAttrib != null ? int.Parse(layerAttrib.Value, CultureInfo.InvariantCulture) : 0;
            var syncAttrib = root.Attribute("need-sync");
            // Only the exact text "true" turns sync on. Likewise only the exact "false" turns
            // ambient occlusion off, so ao="False" keeps it on.
            bool needsSync = syncAttrib != null && syncAttrib.Value == "true";
            // Every doodad casts ambient occlusion unless ao="false".
            var aoAttrib = root.Attribute("ao");
            bool ao = aoAttrib == null || aoAttrib.Value != "false";
            var aoBiasAttrib = root.Attribute("ao-bias");
            float aoBias = aoBiasAttrib != null ? float.Parse(aoBiasAttrib.Value, CultureInfo.InvariantCulture) : 0f;

            return new DoodadType(name, states, defaultState, transitions, shadows.ToArray(), coll, light,
                layer, needsSync, ao, aoBias, aoOrigin, minimapSprite);
        }
    }
}
