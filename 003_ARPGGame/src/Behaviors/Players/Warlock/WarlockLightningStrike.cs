/*
 * A chain of lightning bolts that starts where a lightning ball burst and jumps from target to
 * target. Every 50 ms of update time it spends one bounce: it picks a random point already in the
 * chain and finds the cheapest enemy actor near it not yet struck. It then damages everything
 * around that actor and appends the actor to the chain. Each bolt is drawn locally and broadcast
 * with a false storm flag so husks draw it too. Update returns true once all bounces are spent,
 * including bounces that found no target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    class WarlockLightningStrike : WorldObject
    {
        private RectangleF sz;

        WorldActor owner;
        Sprite lightningParticle;
        int lightningDmg;
        int lightningTimer;
        int lightningCounter;
        /// <summary>
        /// Points the chain has reached, in order. The list is seeded with the strike itself, so
        /// the first search is centred on the burst position.
        /// </summary>
        List<WorldObject> lightningTargets;

        #region Properties
        public override Vector2 Position { get; set; }
        public override RectangleF Size { get { return sz; } }
        public override RectangleF Bounds { get { return sz; } }
        public override Sprite Sprite { get { return null; } }
        public override Color SpriteColor { get { return Color.White; } }
        public override ShadowShape[] Shadows { get { return null; } }
        public override Body PhysicsBody { get { return null; } }
        public override Light Light { get { return null; } }
        public override int Layer { get { return 20; } }
        #endregion
        #region Constructor
        public WarlockLightningStrike(Vector2 pos, WorldActor owner, Sprite particle, int dmg, int bounces)
        {
            Position = pos;
            this.owner = owner;

            // Starting at zero makes the first bounce happen on the first Update.
            lightningTimer = 0;
            lightningCounter = bounces;
            lightningDmg = dmg;
            lightningParticle = particle;

            sz = new RectangleF();
            lightningTargets = new List<WorldObject>();
            lightningTargets.Add(this);
        }
        #endregion
        #region Methods
        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if (lightningCounter > 0)
            {
                #region Lightning
                lightningTimer -= ms;
                if (lightningTimer <= 0)
                {
                    // Adding 50 keeps the cadence. With ms 16, the timer runs -16→34, 18, 2,
                    // -14→36, so a bounce comes every third update. At most one bounce happens per
                    // Update, however large ms is.
                    lightningTimer += 50;
                    // The bounce is spent before the search, so one that finds no target still
                    // counts.
                    lightningCounter--;
                    // The search starts from a random point in the chain, not necessarily the
                    // latest one, so the chain can branch.
                    Vector2 pos = lightningTargets[EnemyHiveMind.Random.Next(lightningTargets.Count)].Position;
                    WorldObject bestObj = null;
                    float objCost = float.MaxValue;
                    PhysicsSystem.QueryRect(new RectangleF(pos.X - 2, pos.Y - 2, 4, 4), obj =>
                    {
                        WorldActor handler = obj as WorldActor;
                        // Skips the owner's category and actors already struck, so each actor is
                        // chained at most once.
                        if (handler != null && handler.Category != owner.Category && !lightningTargets.Contains(handler))
                        {
                            // Uses the same cost rule as the storm: distance times a random 0.8 to
                            // 1.0, times 5 when line of sight is blocked.
                            float cost = (pos - handler.Position).LengthFast;
                            cost *= (float)EnemyHiveMind.Random.NextDouble() * 0.2f + 0.8f;

                            if (PhysicsSystem.RayCastTo(pos.X, pos.Y, handler.Position.X, handler.Position.Y).HitBody != handler.PhysicsBody)
                                cost *= 5f;
                            if (cost < objCost)
                            {
                                objCost = cost;
                                bestObj = handler;
                            }
                        }
                    });

                    if (bestObj != null)
                    {
                        Vector2 hitPos = bestObj.Position;

                        PlayerWarlockActorBehavior behavior = owner.Behavior as PlayerWarlockActorBehavior;

                        List<WorldObject> hit = new List<WorldObject>();
                        // Splash square of 1.3 units around the target, hitting any non-projectile
                        // object outside the owner's category. This damage is not scaled by
                        // damageMul.
                        RectangleF rect = new RectangleF(hitPos.X - 0.65f, hitPos.Y - 0.65f, 1.3f, 1.3f);
                        PhysicsSystem.QueryRect(rect, hit.Add);
                        foreach (WorldObject obj in hit)
                        {
                            if (obj is WorldProjectile)
                                continue;
                            bool isActor = obj is WorldActor;
                            if (isActor && ((WorldActor)obj).Category == owner.Category)
                            {
                                continue;
                            }
                            if (obj.Hit(owner, lightningDmg, null))
                            {
                                if (isActor && behavior != null)
                                    behavior.OnKill();
                            }
                        }

                        // Get most continuous direction
                        Vector2 position = pos;
                        // With more than two chain points, the drawn bolt may start somewhere
                        // other than the search origin. Each consecutive pair is scored by how
                        // well its direction, from the later point to the earlier, matches the
                        // direction from the new target back to the strike position, divided by
                        // its length. The earlier point of the best pair becomes the start, so
                        // short segments are favoured: an aligned pair 1 unit apart scores 1, one
                        // 4 apart scores 0.25.
                        if (lightningTargets.Count > 2)
                        {
                            float bestScore = float.MinValue;
                            Vector2 dir = Position - bestObj.Position;
                            dir.Normalize();

                            for (int i = 0; i < lightningTargets.Count - 1; i++)
                            {
                                Vector2 dir0 = lightningTargets[i].Position - lightningTargets[i + 1].Position;
                                float dist = dir0.Length;
                                dir0 /= dist;
                                float score = Vector2.Dot(dir0, dir) / dist;

                                if (score > bestScore)
                                {
                                    bestScore = score;
                                    position = lightningTargets[i].Position;
                                }
                            }
                        }
                        // Only the drawing uses this chosen start; the damage and the search used
                        // pos.
                        DortaZa.Networking.Network.SendToAll("WarlockLightningStrike", false, position, bestObj.Position);
                        ParticleSystem.Instance.SpawnParticleLine(position, bestObj.Position, lightningParticle, 10, 0.2f, 0.1f, 100);
                        ParticleSystem.Instance.SpawnParticleSpawner(bestObj.Position, 0.1f, lightningParticle, Vector2.Zero, 2f, 0.3f, 75, 5, 100, PlayerWarlockActorBehavior.lightningLight);
                        // Appended after drawing so it can serve as an origin for later bounces.
                        lightningTargets.Add(bestObj);
                    }
                }
                #endregion
            }

            return lightningCounter <= 0;
        }
        public override void Activate()
        {
        }
        public override void Deactivate()
        {
        }
        public override void Dispose()
        {
        }
        #endregion
    }
}
