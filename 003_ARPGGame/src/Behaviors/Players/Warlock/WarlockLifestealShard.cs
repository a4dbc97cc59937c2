/*
 * A piercing life-steal projectile that flies until it passes its range. On the controlling side,
 * it applies a life-steal poison effect, not direct damage, to the objects it touches. Update
 * reads the object held in Finished, applies the effect, then clears Finished so the shard keeps
 * flying. It remembers that object in lastHit so the same one is not hit on consecutive reports.
 */
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Factories;
using OpenTK;

using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

using Color = DortaZa.Color;
using RectangleF = System.Drawing.RectangleF;
using Keys = OpenTK.Input.Key;

namespace ARPGGame.Behaviors.Players.Warlock
{
    public class WarlockLifestealShard : WorldProjectile
    {
        #region Vars
        WorldActor owner;
        Vector2 startPos;
        float range;
        Sprite particle;

        DortaZa.Audio.Sound hitSnd;
        bool husk;
        int duration;
        int dmg;
        int steal;
        WorldObject lastHit;
        #endregion

        #region Properties
        public override int Layer { get { return 120; } }
        public override Light Light { get { return null; } }
        #endregion
        #region Constructor
        public WarlockLifestealShard(bool husk, Vector2 pos, Sprite[] sprites, Sprite[] destroySprites, Sprite particle, float range, float speed, WorldActor owner, float collisionSize, DortaZa.Audio.Sound hitSnd, int duration, int dmg, int steal)
            : base(husk, sprites, destroySprites, 0, speed, owner, collisionSize, null, null, null, null)
        {
            this.duration = duration;
            this.dmg = dmg;
            this.steal = steal;
            this.owner = owner;
            this.range = range;
            this.particle = particle;
            this.startPos = new Vector2(pos.X, pos.Y);
            Position = pos;
            this.hitSnd = hitSnd;
            this.husk = husk;
        }
        #endregion
        #region Methods
        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if (Finished != null)
            {
                // Husk copies skip the hit, so the effect is applied only once, on the side that
                // owns the shard.
                if (Finished != lastHit && !husk)
                {
                    // The damage passed is 0, and harm comes from the effect's dmg and steal. When
                    // Hit returns true for an actor, the owner's ComboKill runs.
                    if (Finished.Hit((WorldObject)owner, 0, new HitEffects.LifestealPoisonHitEffect(owner, duration, dmg, steal, particle), true) && Finished is WorldActor)
                        ((PlayerActorBehavior)owner.Behavior).ComboKill();
                }
                lastHit = Finished;
                Finished = null;
            }
            // Compares squared distances to avoid a square root. With a range of 6, the shard
            // finishes once its squared distance from startPos exceeds 36.
            if ((Position - startPos).LengthSquared > range * range)
                Finished = this;
            return base.Update(ms, worldNode);
        }
        #endregion
    }
}
