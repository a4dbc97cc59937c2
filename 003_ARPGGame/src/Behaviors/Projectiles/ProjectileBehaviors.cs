using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using FarseerPhysics.Dynamics;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.Behaviors.Projectiles
{
    /// <summary>
    /// Plain flight that ends after "ttl" milliseconds (5000 when not given); the other projectile
    /// behaviours build on it.
    /// </summary>
    public class NeutralBehavior : IProjectileBehavior
    {
        protected WorldProjectile projectile;
        protected bool husk;
        protected int ttl;

        public ActorCategory? Category
        {
            get { return null; }
        }

        public NeutralBehavior(BehaviorData obj, ResourceBank resBank)
        {
            SValue val = obj.Get("ttl");
            ttl = val.Type == SValueType.Integer ? val.GetInteger() : 5000;
        }

        /// <summary>
        /// Projectiles of any side but the players' can be shot down.
        /// </summary>
        public static bool ProjectileHitFunc(WorldProjectile proj)
        {
            return proj.ActorCategory != ActorCategory.Player;
        }

        public Func<WorldProjectile, bool> GetProjectileHitFunction()
        {
            return ProjectileHitFunc;
        }

        public virtual void Initialize(WorldProjectile projectile, bool husk)
        {
            this.projectile = projectile;
            this.husk = husk;
        }

        public virtual bool Update(int ms, WorldProjectile projectile, Body body)
        {
            ttl -= ms;
            return ttl <= 0;
        }

        public virtual void OnDestroy(WorldNodeLeaf worldNode)
        {
        }
    }

    /// <summary>
    /// Turns by up to "turn-speed" radians a second toward the closest actor of another side
    /// within "seek-range".
    /// </summary>
    public class SeekerBehavior : NeutralBehavior
    {
        private float turnSpeed;
        private float seekRange;

        public SeekerBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            turnSpeed = obj.Get("turn-speed").GetFloat();
            seekRange = obj.Get("seek-range").GetFloat();
        }

        public override bool Update(int ms, WorldProjectile projectile, Body body)
        {
            Vector2 pos = projectile.Position;
            WorldActor closest = null;
            float best = seekRange * seekRange;
            PhysicsSystem.QueryRect(new RectangleF(pos.X - seekRange, pos.Y - seekRange, seekRange * 2, seekRange * 2), (obj) =>
            {
                WorldActor act = obj as WorldActor;
                if (act == null || act.Category == projectile.ActorCategory || act == projectile.Owner)
                    return;
                float dist = (act.Position - pos).LengthSquared;
                if (dist < best)
                {
                    best = dist;
                    closest = act;
                }
            });

            if (closest != null)
            {
                float angle = (float)Math.Atan2(projectile.Direction.Y, projectile.Direction.X);
                float wanted = (float)Math.Atan2(closest.Position.Y - pos.Y, closest.Position.X - pos.X);
                float diff = wanted - angle;
                // Wrapped into -Pi..Pi so the projectile turns the short way round.
                while (diff > MathHelper.Pi) diff -= MathHelper.TwoPi;
                while (diff < -MathHelper.Pi) diff += MathHelper.TwoPi;
                float step = turnSpeed * ms / 1000f;
                angle += Math.Max(-step, Math.Min(step, diff));
                projectile.SetDirection((float)Math.Cos(angle), (float)Math.Sin(angle));
            }

            return base.Update(ms, projectile, body);
        }
    }

    /// <summary>
    /// Leaves at a random angle within "spread" degrees around the direction it was given.
    /// </summary>
    public class SprayBehavior : NeutralBehavior
    {
        private float spread;
        private bool spreadDone;

        public SprayBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            spread = obj.Get("spread").GetFloat() * MathHelper.Pi / 180;
        }

        public override bool Update(int ms, WorldProjectile projectile, Body body)
        {
            // The direction is only set after the projectile is made, so the spread waits for the
            // first update.
            if (!spreadDone)
            {
                spreadDone = true;
                float angle = (float)Math.Atan2(projectile.Direction.Y, projectile.Direction.X) + ((float)EnemyHiveMind.Random.NextDouble() - 0.5f) * spread;
                projectile.SetDirection((float)Math.Cos(angle), (float)Math.Sin(angle));
            }
            return base.Update(ms, projectile, body);
        }
    }

    /// <summary>
    /// Flies on through up to "penetration" actors; anything else stops it.
    /// </summary>
    public class PenetratingBehavior : NeutralBehavior
    {
        private int penetration;

        public PenetratingBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            penetration = obj.Get("penetration").GetInteger();
        }

        public override bool Update(int ms, WorldProjectile projectile, Body body)
        {
            if (projectile.Finished is WorldActor && penetration > 0)
            {
                penetration--;
                projectile.Finished = null;
            }
            return base.Update(ms, projectile, body);
        }
    }

    /// <summary>
    /// When it ends, hurts everything of another side within "splash" that it did not strike, by
    /// its own damage.
    /// </summary>
    public class ExplodeBehavior : NeutralBehavior
    {
        private float splash;

        public ExplodeBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            splash = obj.Get("splash").GetFloat();
        }

        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            if (husk || projectile.Damage <= 0)
                return;

            Vector2 pos = projectile.Position;
            List<WorldObject> found = new List<WorldObject>();
            PhysicsSystem.QueryRect(new RectangleF(pos.X - splash, pos.Y - splash, splash * 2, splash * 2), found.Add);
            foreach (WorldObject obj in found)
            {
                if (obj == projectile || obj == projectile.Finished || obj == projectile.Owner || obj is WorldProjectile)
                    continue;
                WorldActor act = obj as WorldActor;
                if (act != null && act.Category == projectile.ActorCategory)
                    continue;
                if ((obj.Position - pos).LengthSquared < splash * splash)
                    obj.Hit(projectile.Owner, projectile.Damage, projectile.HitBuff, true);
            }
        }
    }
}
