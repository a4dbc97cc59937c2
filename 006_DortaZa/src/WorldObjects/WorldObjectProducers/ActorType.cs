/*
 * Describes a kind of actor and produces WorldActor instances from it at a given position. Each
 * produced actor gets its own copies of the sprites, a behavior from the factory chosen by the
 * behavior data's id, and the shared collision model and light.
 */
using System.Collections.Generic;
using DortaZa.Drawing;
using OpenTK;

namespace DortaZa.WorldObjects.WorldObjectProducers
{
    public class ActorType : IWorldItemProducer
    {
        string name;
        IWorldObjectBehaviorFactory objBehaviorFactory;

        public ActorType(string name, Dictionary<string, Sprite> sprites, Sprite minimapSprite, ShadowShape[] shadows,
            CollisionModel collision, IWorldObjectBehaviorFactory objBehaviorFactory, BehaviorData behavior, Light light)
        {
            this.name = name;
            this.Sprites = sprites;
            this.MinimapSprite = minimapSprite;
            this.Light = light;
            this.CollisionModel = collision;
            this.objBehaviorFactory = objBehaviorFactory;
            this.BehaviorData = behavior;
        }

        public Sprite MinimapSprite
        {
            get;
            private set;
        }

        public string Name
        {
            get { return name; }
        }

        public Dictionary<string, Sprite> Sprites
        {
            get;
            private set;
        }

        public CollisionModel CollisionModel
        {
            get;
            private set;
        }

        public Light Light
        {
            get;
            private set;
        }

        public BehaviorData BehaviorData
        {
            get;
            private set;
        }

        public override string ToString()
        {
            if (DoodadType.ShortNames)
            {
                // With DoodadType.ShortNames set, shows the name without its directory or
                // extension.
                return System.IO.Path.GetFileNameWithoutExtension(Name);
            }
            else
            {
                return Name;
            }
        }

        public WorldObject Produce(Vector2 pos)
        {
            // Sprites are copied so each actor animates with its own time and frame.
            Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
            foreach (var pair in Sprites)
            {
                sprites.Add(pair.Key, pair.Value.Copy());
            }
            // The nested initializer sets ProducerData on the behavior the factory created rather
            // than replacing that behavior.
            return new WorldActor(sprites, CollisionModel, objBehaviorFactory.ProduceActorBehavior(BehaviorData.Id, BehaviorData), Light)
            {
                Position = pos,
                Producer = this,
                Behavior =
                {
                    ProducerData = BehaviorData
                }
            };
        }
    }
}
