/*
 * Keeps the loaded data for one kind of doodad and turns it into WorldDoodad instances at a given
 * position. The per-state sprite table is copied for each doodad. Transitions, shadows, collision
 * and light are passed to every doodad as the same objects this type holds. Each produced doodad
 * records this type as its Producer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OpenTK;

namespace DortaZa.WorldObjects.WorldObjectProducers
{
    /// <summary>
    /// Doodad template: named state sprites, the state to start in, state transitions, shadows,
    /// collision and light. Produce gives every doodad its own sprite copies.
    /// </summary>
    public class DoodadType : IWorldItemProducer
    {
        /// <summary> When set, types show only their file name without path or extension. </summary>
        public static bool ShortNames = false;

        private string name;
        /// <summary>
        /// Maps state names to template sprites. In this class they reach doodads only through the
        /// copies made in Produce.
        /// </summary>
        private Dictionary<string, Sprite> states;
        private string defaultState;
        private List<Tuple<string, string>> transitions;
        private ShadowShape[] shadows;
        private CollisionModel collision;
        private Light light;

        public string Name { get { return name; } }
        public int DefaultLayer { get; private set; }
        public bool NeedsSync { get; private set; }
        public bool AO { get; private set; }
        public float AOBias { get; private set; }
        public float AOOrigin { get; private set; }
        public Sprite MinimapSprite { get; private set; }

        public DoodadType(string name, Dictionary<string, Sprite> states, string defaultState, List<Tuple<string, string>> transitions,
            ShadowShape[] shadows, CollisionModel collision, Light light, int defaultLayer, bool needsSync, bool ao, float aoBias, float aoOrigin, Sprite minimapSprite)
        {
            this.name = name;
            this.states = states;
            this.defaultState = defaultState;
            this.transitions = transitions;
            this.shadows = shadows;
            this.collision = collision;
            this.light = light;
            DefaultLayer = defaultLayer;
            NeedsSync = needsSync;
            AO = ao;
            AOBias = aoBias;
            AOOrigin = aoOrigin;
            MinimapSprite = minimapSprite;
        }

        public override string ToString()
        {
            // A name such as "props/crate.png" prints as "crate".
            if (ShortNames)
                return Path.GetFileNameWithoutExtension(Name);
            return Name;
        }

        public WorldObject Produce(Vector2 pos)
        {
            var sprites = new Dictionary<string, Sprite>();
            foreach (var pair in states)
                sprites.Add(pair.Key, pair.Value.Copy());
            // sprites[defaultState] throws KeyNotFoundException when the default state names no
            // entry in states. The starting sprite is the same copy that sits under that state in
            // the dictionary the doodad receives.
            var result = new WorldDoodad(sprites[defaultState], DefaultLayer, collision, shadows, defaultState, sprites, transitions, light);
            // Position is set after construction, through the doodad's own setter.
            result.Position = pos;
            result.Producer = this;
            return result;
        }
    }
}
