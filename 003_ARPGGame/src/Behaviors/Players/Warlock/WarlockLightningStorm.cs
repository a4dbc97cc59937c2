/*
 * A storm that follows its owner for a set number of milliseconds, drawing drifting cloud
 * particles and playing a looping sound at its position. While time remains and its damage is
 * above zero, it strikes nearby enemies in bursts of one to three bolts every 200 to 449 ms. Each
 * bolt damages everything around its target except projectiles and the owner's own category, then
 * is broadcast so remote husks can draw it. The constructor and OnDestroy raise and lower the
 * owner's activeStorms count when the owner is a warlock, and Update returns true once the
 * duration runs out.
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
    class WarlockLightningStorm : WorldObject
    {
        private RectangleF sz;

        WorldActor owner;
        Sprite lightningParticle;
        Sprite[] stormParticles;
        DortaZa.Audio.SoundInstance stormSoundI;
        int stormDmg;
        int stormTimer;
        int stormStrikeTimer;

        #region Properties
        public override Vector2 Position { get; set; }
        public override RectangleF Size { get { return sz; } }
        public override RectangleF Bounds { get { return sz; } }
        public override Sprite Sprite { get { return null; } }
        public override Color SpriteColor { get { return Color.White; } }
        public override ShadowShape[] Shadows { get { return null; } }
        public override Body PhysicsBody { get { return null; } }
        public override Light Light { get { return PlayerWarlockActorBehavior.stormLight; } }
        public override int Layer { get { return 100; } }
        #endregion
        #region Constructor
        public WarlockLightningStorm(Vector2 pos, WorldActor owner, Sprite lightningParticle, int duration, int dmg)
        {
            Position = pos;
            this.owner = owner;

            stormTimer = duration;
            stormStrikeTimer = 0;
            stormDmg = dmg;
            this.lightningParticle = lightningParticle;

            ResourceBank resBank = GameBase.Instance.resources;
            List<Sprite> stormSpr = new List<Sprite>();
            // Loads cloud_1, cloud_2 and so on until a name returns null. Particle spawning picks
            // from this array, so at least cloud_1 must exist.
            while (true)
            {
                Sprite spr = resBank.GetResource<Sprite>("effects/warlock_storm.xml:cloud_" + (stormSpr.Count + 1));
                if (spr == null)
                    break;
                stormSpr.Add(spr);
            }
            stormParticles = stormSpr.ToArray();

            DortaZa.Audio.Sound stormSnd = resBank.GetResource<DortaZa.Audio.Sound>("sound/players.xml:warlock_storm");
            // The looping sound is kept so Update can move it and OnDestroy can stop it.
            stormSoundI = stormSnd.Play3D(pos, true);

            sz = new RectangleF();
            // Bounds come from WorldDoodad.SetBounds given the storm light, since the storm has no
            // sprite.
            sz = WorldDoodad.SetBounds(sz, sz, null, PlayerWarlockActorBehavior.stormLight);

            // Paired with the decrement in OnDestroy.
            if (owner.Behavior is PlayerWarlockActorBehavior)
                ((PlayerWarlockActorBehavior)owner.Behavior).activeStorms++;
        }
        #endregion
        #region Methods
        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            if (stormSoundI != null)
                stormSoundI.Stop();
            if (owner.Behavior is PlayerWarlockActorBehavior)
                ((PlayerWarlockActorBehavior)owner.Behavior).activeStorms--;
            base.OnDestroy(worldNode);
        }
        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // The storm has no motion of its own and is pinned to the owner on every update.
            Position = owner.Position;
            if (stormSoundI != null)
                stormSoundI.Position = Position;
            // Spawns clouds when the timer is about to cross a multiple of 25 during this step.
            // With ms 16, a timer of 1010 gives 10 - 16 < 0 and spawns, while 1020 gives 4 and
            // does not. With ms of 25 or more, it spawns on every update.
            if (stormTimer % 25 - ms < 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    float max = 1.5f;
                    float vel = 0.2f;

                    Random rand = EnemyHiveMind.Random;
                    // The X offset lies within ±1.5 of the storm, and the Y offset lies between
                    // -2.25 and -0.75.
                    Vector2 pos = new Vector2(Position.X + ((float)rand.NextDouble() - 0.5f) * 2 * max, Position.Y + ((float)rand.NextDouble() - 1.5f) * max);
                    Vector2 vel2 = new Vector2(((float)rand.NextDouble() - 0.5f) * 2 * vel, ((float)rand.NextDouble() - 0.5f) * 2 * vel);
                    // Each cloud is a copy of a random sprite on layer 101, one above the storm's
                    // own layer.
                    worldNode.Place(pos.X, pos.Y, new Particle(pos, vel2, stormParticles[rand.Next(stormParticles.Length)].Copy(), 101));
                }
            }

            if (stormTimer > 0)
            {
                stormTimer -= ms;
                stormStrikeTimer -= ms;
                // A zero-damage storm, such as the one a husk creates, never strikes.
                if (stormStrikeTimer <= 0 && stormDmg > 0)
                {
                    // Adds rather than assigns, so any overshoot carries over. Next's upper bound
                    // is exclusive, so the gap is 200 to 449 ms.
                    stormStrikeTimer += EnemyHiveMind.Random.Next(200, 450);
                    float fmax = 8f;
                    // One to three bolts, since the upper bound of 4 is exclusive.
                    int max = EnemyHiveMind.Random.Next(1, 4);
                    for (int i = 0; i < max; i++)
                    {
                        WorldObject bestObj = null;
                        float objCost = float.MaxValue;
                        Vector2 pos = Position;
                        // Each bolt starts up to 1 unit either side in X and 0.5 to 1.5 units in
                        // negative Y from the storm.
                        pos.X += ((float)DortaZa.EnemyHiveMind.Random.NextDouble() - 0.5f) * 2;
                        pos.Y += ((float)DortaZa.EnemyHiveMind.Random.NextDouble() - 1.5f);
                        // Searches a square of side fmax around the bolt's start: 8 for the first
                        // bolt, then 4, then 2.
                        PhysicsSystem.QueryRect(new RectangleF(pos.X - fmax / 2, pos.Y - fmax / 2, fmax, fmax), obj =>
                        {
                            WorldActor handler = obj as WorldActor;
                            if (handler != null && handler.Category != owner.Category)
                            {
                                float cost = (pos - handler.Position).LengthFast;
                                // Cost is distance times a random factor in [0.8, 1.0), times 5
                                // when a raycast from the start hits a different body first.
                                // Visible targets are preferred, but a blocked one can still win:
                                // a blocked target 1 unit away costs 4 to 5, beating a visible one
                                // 7 away at 5.6 to 7.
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
                        fmax /= 2;
                        // Once a search finds no enemy, the rest of this burst is skipped.
                        if (bestObj == null)
                            break;
                        Vector2 hitPos = bestObj.Position;

                        PlayerWarlockActorBehavior behavior = owner.Behavior as PlayerWarlockActorBehavior;

                        List<WorldObject> hit = new List<WorldObject>();
                        // Damage reaches every non-projectile object in a 2.5-unit square around
                        // the target, not only the chosen actor. Actors of the owner's category
                        // are spared, but other objects are not.
                        RectangleF rect = new RectangleF(hitPos.X - 1.25f, hitPos.Y - 1.25f, 2.5f, 2.5f);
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
                            // Scaled by the warlock's damageMul when the owner is a warlock: a
                            // stormDmg of 10 with a damageMul of 1.5 deals 15.
                            int dmg = behavior != null ? (int)(stormDmg * behavior.damageMul) : stormDmg;
                            // When Hit returns true for an actor, the warlock's OnKill runs.
                            if (obj.Hit(owner, dmg, null))
                            {
                                if (isActor && behavior != null)
                                    behavior.OnKill();
                            }
                        }

                        // The true flag marks a storm bolt, which NetLightningStrike on husks
                        // draws with the storm burst.
                        DortaZa.Networking.Network.SendToAll("WarlockLightningStrike", true, pos, hitPos);
                        ParticleSystem.Instance.SpawnParticleLine(pos, hitPos, lightningParticle, 10, 0.2f, 0.1f, 100);
                        ParticleSystem.Instance.SpawnParticleSpawner(hitPos, 0.2f, lightningParticle, Vector2.Zero, 2f, 0.7f, 125, 3, 100, PlayerWarlockActorBehavior.stormStrikeLight);
                    }
                }
            }

            return stormTimer <= 0;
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
