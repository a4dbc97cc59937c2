/*
 * Template for a world item that keeps loaded sprites, shadows, collision, light and behaviour
 * data. Produce builds a WorldItem at a given position from them. Each produced item gets results
 * of Sprite.Copy rather than the stored sprites, plus a behaviour the factory makes from the
 * stored behaviour id and data.
 */
using System.IO;

using OpenTK;

using DortaZa.Audio;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace DortaZa.WorldObjects.WorldObjectProducers
{
    public class ItemType : IWorldItemProducer
    {
        private string name;
        private IWorldObjectBehaviorFactory objBehaviorFactory;
        private BehaviorData behavior;

        public string Name { get { return name; } }

        public Sprite Sprite { get; private set; }
        public Sprite DestroySprite { get; private set; }
        public ShadowShape[] Shadows { get; private set; }

        public CollisionModel CollisionModel { get; private set; }

        public Light Light { get; private set; }

        public Sprite MinimapSprite { get; private set; }

        public string BehaviorId { get { return behavior.Id; } }

        public ItemType(string name, Sprite sprite, Sprite destroySprite, ShadowShape[] shadows, CollisionModel collision, IWorldObjectBehaviorFactory objBehaviorFactory, BehaviorData behavior, Light light, Sprite minimapSprite)
        {
            this.name = name;

            this.Sprite = sprite;
            this.DestroySprite = destroySprite;
            this.Shadows = shadows;

            this.CollisionModel = collision;

            this.objBehaviorFactory = objBehaviorFactory;
            this.behavior = behavior;

            this.Light = light;

            this.MinimapSprite = minimapSprite;
        }

        public override string ToString()
        {
            // With short names on, "items/crate.xml" prints as "crate".
            if (DoodadType.ShortNames)
            {
                return Path.GetFileNameWithoutExtension(this.Name);
            }
            return this.Name;
        }

        public WorldObject Produce(Vector2 pos)
        {
            // A null destroy sprite stays null instead of being copied.
            var result = new WorldItem(this.Sprite.Copy(), this.DestroySprite == null ? null : this.DestroySprite.Copy(), objBehaviorFactory.ProduceItemBehavior(behavior.Id, behavior), this.CollisionModel, this.Shadows, this.Light);
            result.Position = pos;
            // Producer links the item back to this template.
            result.Producer = this;
            return result;
        }
    }
}
