/*
 * Handles an arrow whose damage falls with distance and which can pass through a set number of
 * targets. Each Update counts the distance travelled against a range of 12.5 and recomputes the
 * damage. It then handles the object the base class stored in Finished. The arrow is done when it
 * runs out of range or penetration.
 */
using System;
using OpenTK;
using DortaZa;
using DortaZa.Audio;
using DortaZa.WorldObjects;

namespace ARPGGame.Behaviors.Players.Ranger
{
    public class RangerProjectile : WorldProjectile
    {
        private int penetration;

        private int damage;
        private int origDamage;

        /// <summary>
        /// Skips the object it last hit, so the arrow does not hit the same target twice in a row.
        /// </summary>
        private WorldObject lastHit;

        private WorldActor owner;

        private Sound hitSound;

        private float critChance;

        private bool husk;
        
        private OpenTK.Vector2? lastPos;
        private float range;
        private float totRange;

        public RangerProjectile(bool husk, Sprite[] sprites, Sprite[] destroySprites, int damage, float speed, WorldActor owner, float collisionSize, int penetration, Sound hitSnd, float critChance)
            : base(husk, sprites, destroySprites, 0, speed, owner, collisionSize, null, null, null, null)
        {
            this.husk = husk;
            this.penetration = penetration;
            this.damage = damage;
            origDamage = damage;
            this.owner = owner;
            this.hitSound = hitSnd;
            this.critChance = critChance;
            totRange = 12.5f;
            range = totRange;
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            base.Update(ms, worldNode);
            // The first update only records the position. Later updates subtract the distance
            // moved since then.
            if (lastPos != null)
                range -= ((OpenTK.Vector2) lastPos - Position).Length;
            lastPos = Position;
            if (!husk)
                damage = (int)Math.Ceiling(Math.Max(1, ((range) + totRange * 0.75f) / (totRange * 1.75f) * origDamage));  

            if (Finished != null)
            {
                if (Finished != lastHit)
                {
                    if (!husk)
                    {
                        // Only the non-husk copy deals damage. A random roll below critChance adds
                        // a crit effect with value 2.
                        HitEffects.CritHitEffect critHit = EnemyHiveMind.Random.NextDouble() < critChance ? new HitEffects.CritHitEffect(2) : null;
                        if (Finished.Hit(owner, damage, critHit, true) && Finished is WorldActor)
                            ((PlayerActorBehavior) owner.Behavior).ComboKill();
                    }

                    if (Finished is WorldActor || (Finished is WorldItem && ((WorldItem)Finished).Behavior is WorldItemBehaviors.WorldItemBreakableBehavior))
                    {
                        hitSound.Play3D(Position);
                        penetration--;
                        // Each hit on an actor or a breakable item cuts later damage by 25%,
                        // truncated to at least 1, so 10 becomes 7.
                        origDamage = Math.Max(1, (int)(origDamage * 0.75f));
                    }
                    else
                    {
                        // Any other object stops the arrow at once.
                        penetration = 0;
                    }
                }

                lastHit = Finished;
                // Clearing Finished lets the arrow keep flying after it has handled the hit.
                Finished = null;
            }

            return penetration <= 0 || range <= 0;
        }
    }
}
