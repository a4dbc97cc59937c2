/*
 * Contract for how a WorldItem reacts to actors, hits and time; most callbacks are passed the item
 * along with the actor, attacker or world leaf involved, and OnUpdate also gets the elapsed
 * milliseconds.
 */
namespace DortaZa.WorldObjects
{
    /// <summary>
    /// Reactions of a WorldItem to actors, hits and time.
    /// </summary>
    public interface IWorldItemBehavior
    {
        int Layer { get; }
        bool IsWalkable { get; }

        void Initialize(WorldItem worldItem);
        bool IsStatic();
        bool OnCollision(WorldActor actor, WorldItem worldItem);
        void OnSeparation(WorldActor actor, WorldItem worldItem);
        bool OnHit(WorldObject attacker, WorldItem worldItem, int dmg);
        void OnDestroy(WorldNodeLeaf worldNode, WorldItem worldItem);
        bool OnUpdate(int ms, WorldNodeLeaf worldNode, WorldItem worldItem);
    }
}
