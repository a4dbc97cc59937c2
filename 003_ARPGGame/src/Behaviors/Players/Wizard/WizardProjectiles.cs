/*
 * Defines the wizard's fireball, frost shard, spray flame and meteor. The first three measure
 * their remaining reach by subtracting each update's distance moved from a budget, and they end
 * when the base flight ends or the budget runs out. Only instances built with husk false deal
 * damage or apply effects; a husk still shows its particles. The fireball's burst and the spray's
 * callback report kills to the owner's ComboKill.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using DortaZa;
using DortaZa.Audio;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using ARPGGame.Behaviors.HitEffects;

namespace ARPGGame.Behaviors.Players.Wizard
{
    /// <summary>
    /// Fireball: trails particles and, after range units or on striking something, bursts and
    /// hurts everything of another side within splash, setting it alight when combust is on.
    /// </summary>
    public class WizardProjectile : WorldProjectile
    {
        private bool husk;
        private int dmg;
        private WorldActor owner;
        private float splash;
        private float range;
        private Sprite particle;
        private Light explLight;
        private int trailCounter;
        /// <summary>
        /// Null until the first update, so the first call measures no distance.
        /// </summary>
        private Vector2? lastPos;

        public WizardProjectile(bool husk, Vector2 pos, Sprite[] sprites, Sprite[] destroySprites, int dmg, float speed, WorldActor owner, float collisionSize,
            float splash, float range, Sprite particle, Light projLight, Light explLight, Sound hitSnd)
            : base(husk, sprites, destroySprites, 0, speed, owner, collisionSize, hitSnd, null, projLight)
        {
            this.husk = husk;
            this.dmg = dmg;
            this.owner = owner;
            this.splash = splash;
            this.range = range;
            this.particle = particle;
            this.explLight = explLight;
            Position = pos;
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // Range falls by the distance moved since the last update: moving 0.2 units a frame
            // from a range of 6 ends the flight after 30 frames.
            bool done = base.Update(ms, worldNode);
            if (lastPos != null)
                range -= ((Vector2)lastPos - Position).Length;
            lastPos = Position;

            // The counter starts at 0, so the first update already leaves a puff. Adding 50
            // instead of resetting carries the surplus forward, but one update spawns at most one
            // puff.
            trailCounter -= ms;
            if (trailCounter <= 0)
            {
                trailCounter += 50;
                ParticleSystem.Instance.SpawnParticles(Position, particle, -Direction, 1, 2, 0.5f, 0.15f, Layer);
            }

            // Reached when the base flight ended or the range ran out; the burst particles and
            // light show on every copy.
            if (!done && range > 0)
                return false;

            ParticleSystem.Instance.SpawnParticleSpawner(Position, 0.15f, particle, Vector2.Zero, 1f, 0.75f, 75, 2, Layer, explLight);
            if (!husk)
                Explode();
            return true;
        }

        /// <summary>
        /// Queries the square around the burst, then keeps only what lies within splash, except the
        /// object struck, which is hit even when farther out. It skips itself, the owner, other
        /// projectiles and the owner's side. A hit that reports a kill on an actor counts toward
        /// the wizard's combo, and the combust effect is used only when the owner is a wizard.
        /// </summary>
        private void Explode()
        {
            Vector2 pos = Position;
            List<WorldObject> found = new List<WorldObject>();
            PhysicsSystem.QueryRect(new RectangleF(pos.X - splash, pos.Y - splash, splash * 2, splash * 2), found.Add);
            PlayerWizardActorBehavior wizard = owner.Behavior as PlayerWizardActorBehavior;
            foreach (WorldObject obj in found)
            {
                if (obj == this || obj == owner || obj is WorldProjectile)
                    continue;
                WorldActor act = obj as WorldActor;
                if (act != null && act.Category == owner.Category)
                    continue;
                if ((obj.Position - pos).LengthSquared > splash * splash && obj != Finished)
                    continue;
                if (obj.Hit(owner, dmg, wizard == null ? null : wizard.GetCombustEffect(), true) && act != null && wizard != null)
                    wizard.ComboKill();
            }
        }
    }

    /// <summary>
    /// Nova shard: does no damage but chills the first enemy it strikes; it melts after range
    /// units.
    /// </summary>
    public class WizardIceShard : WorldProjectile
    {
        private bool husk;
        private Sprite particle;
        private float range;
        private Vector2? lastPos;

        public WizardIceShard(bool husk, Vector2 pos, Sprite[] sprites, Sprite[] destroySprites, Sprite particle, float range, float speed, WorldActor owner,
            float collisionSize, Sound hitSnd)
            : base(husk, sprites, destroySprites, 0, speed, owner, collisionSize, hitSnd)
        {
            this.husk = husk;
            this.particle = particle;
            this.range = range;
            Position = pos;
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            bool done = base.Update(ms, worldNode);
            if (lastPos != null)
                range -= ((Vector2)lastPos - Position).Length;
            lastPos = Position;

            // Chilling needs Finished to be an actor with an enemy behaviour; any other object
            // struck is not chilled.
            WorldActor act = Finished as WorldActor;
            if (!husk && act != null)
            {
                BaseEnemyBehavior enemy = act.Behavior as BaseEnemyBehavior;
                if (enemy != null)
                {
                    var effect = new FrostHitEffect(5000, 0.33f, particle);
                    // Other players are told only when the effect took hold.
                    if (enemy.AddHitEffect(effect))
                        Network.SendToAll("UnitHitEffectApplied", act.NodeId, effect.EffectId);
                }
            }
            // Ends when the base flight finishes or the range is used up.
            return done || range <= 0;
        }
    }

    /// <summary>
    /// One flame of the spray; it flies at the given speed, unscaled, and dies out after dist
    /// units.
    /// </summary>
    public class WizardSpray : WorldProjectile
    {
        private float dist;
        private Vector2? lastPos;

        /// <summary>
        /// Its only sprite is a copy of the particle, and its destroy sprites are one empty slot.
        /// The lambda handed to the base calls the owner's ComboKill when it is given an actor.
        /// </summary>
        public WizardSpray(bool husk, Vector2 pos, Sprite particle, int dmg, float dist, float speed, WorldActor owner, float collisionSize, Light light)
            : base(husk, new[] { particle.Copy() }, new Sprite[1], dmg, speed, owner, collisionSize, null, null, light,
                (obj) => { if (obj is WorldActor) ((PlayerActorBehavior)owner.Behavior).ComboKill(); })
        {
            this.dist = dist;
            Speed = speed;
            Position = pos;
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            bool done = base.Update(ms, worldNode);
            if (lastPos != null)
                dist -= ((Vector2)lastPos - Position).Length;
            lastPos = Position;
            return done || dist <= 0;
        }
    }

    /// <summary>
    /// A meteor of the wizard's shower: it carries its own light and splashes a fixed 1.5 units.
    /// </summary>
    public class WizardMeteor : Meteor
    {
        private Light light;

        /// <summary>
        /// Returns this meteor's own light; explodeLight goes to the base for the impact.
        /// </summary>
        public override Light Light
        {
            get { return light; }
        }

        public WizardMeteor(int dmg, WorldActor owner, Vector2 targetPos, Vector2 startPos, Sprite sprite, Sprite particle, int layer, Light light,
            Light explodeLight, Sound hitSnd)
            : base(dmg, owner, targetPos, startPos, sprite, particle, 1.5f, layer, explodeLight, hitSnd)
        {
            this.light = light;
        }
    }
}
