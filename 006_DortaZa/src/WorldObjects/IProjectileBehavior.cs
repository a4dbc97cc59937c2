using System;

using FarseerPhysics.Dynamics;

namespace DortaZa.WorldObjects
{
    /// <summary>
    /// Flight and hit handling of a WorldProjectile; a null Category keeps the owner's.
    /// </summary>
    public interface IProjectileBehavior
    {
        ActorCategory? Category { get; }

        void Initialize(WorldProjectile projectile, bool husk);
        Func<WorldProjectile, bool> GetProjectileHitFunction();
        bool Update(int ms, WorldProjectile projectile, Body body);
        void OnDestroy(WorldNodeLeaf worldNode);
    }
}
