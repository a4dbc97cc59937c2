/*
 * Contract a WorldActor hands its look, size, side, health and damage handling to. Initialize
 * receives the actor and a map of named sprites, and Update receives the elapsed milliseconds
 * together with the actor and its physics body.
 */
using System.Collections.Generic;
using System.Drawing;

using OpenTK;

using FarseerPhysics.Dynamics;

using DortaZa.WorldObjects.WorldObjectProducers;

namespace DortaZa.WorldObjects
{
    /// <summary>
    /// Drawing, size, category and damage handling of a WorldActor.
    /// </summary>
    public interface IActorBehaviour
    {
        RectangleF Size { get; }
        bool Attacking { get; }
        ActorCategory Category { get; }
        int Layer { get; }
        bool IsWalkable { get; }
        bool AllowDeactivate { get; }
        Color SpriteColor { get; }
        Sprite Sprite { get; }
        float Health { get; }
        bool Immortal { get; }
        BehaviorData ProducerData { get; set; }

        void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites);
        bool Update(int ms, WorldActor worldActor, Body body);
        void Attack(WorldActor actor);
        bool Damaged(WorldObject attacker, int dmg, IBuff buff, bool canKill);
        void OnDestroy(WorldNodeLeaf worldNode);
        bool OnCollision(WorldObject worldObject, Vector2 normal);
        /// <summary>
        /// Save returns an SObject, which is the form IWorldObjectBehaviorFactory.LoadActorBehavior
        /// takes back as its save argument.
        /// </summary>
        SObject Save();
        void ManaChange(int mana);
        void Heal(int amnt);
    }
}
