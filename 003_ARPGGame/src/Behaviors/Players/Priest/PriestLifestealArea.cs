/*
 * Places a circular sensor area that hits each living enemy inside it every 500 ms while its
 * damage is positive, and spreads a heal derived from that damage over the players and NPCs inside
 * it, until its duration runs out. The physics sensor callbacks OnEnter and OnExit keep the enemy
 * and friend lists that Update reads. The constructor raises the owning priest behavior's
 * placedAreas count, and OnDestroy lowers it again and stops the area's sound. Update returns true
 * once the remaining lifetime falls below zero.
 */
using ARPGGame.Behaviors.Players;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using OpenTK;
using System;
using System.Collections.Generic;
using System.Drawing;
using DortaZa;
using DortaZa.Audio;
using DortaZa.Networking;
using DortaZa.WorldObjects;

namespace ARPGGame.Behaviors.Players.Priest
{
    class PriestLifestealArea : WorldObject
    {
        private RectangleF _sz;
        private Sprite _sprite;
        private Body body;
        /// <summary>
        /// Remaining lifetime in milliseconds, counted down by Update.
        /// </summary>
        private int ttl = 0;
        private WorldActor owner = null;
        private int dmg;
        private float size;
        private float healMul;
        private SoundInstance sndI;
        private List<WorldActor> enemies = null;
        private List<WorldActor> friends = null;
        /// <summary>
        /// Milliseconds until the next pulse; starting at 0 makes the first Update with positive
        /// damage pulse at once.
        /// </summary>
        private int tick = 0;

        public override Vector2 Position
        {
            get { return body.Position; }
            set { body.Position = value; }
        }

        public override RectangleF Size
        {
            get { return _sz; }
        }

        public override RectangleF Bounds
        {
            get { return _sz; }
        }

        public override Sprite Sprite
        {
            get { return _sprite; }
        }

        public override DortaZa.Color SpriteColor
        {
            get { return DortaZa.Color.White; }
        }

        public override ShadowShape[] Shadows
        {
            get { return null; }
        }

        public override Light Light
        {
            get { return null; }
        }

        public override int Layer
        {
            get { return 18; }
        }

        public override Body PhysicsBody
        {
            get { return body; }
        }

        public override void Activate()
        {

        }

        public override void Deactivate()
        { }

        public override void Dispose()
        {
            PhysicsSystem.DestroyBody(body);
        }

        public PriestLifestealArea(WorldActor owner, Vector2 pos, Sprite sprite, float size, int dmg, float healMul, int duration, Sound snd)
        {
            _sprite = sprite;
            this.owner = owner;
            this.dmg = dmg;
            this.size = size;
            this.healMul = healMul;

            // The drawing rectangle is the sprite's origin and frame size, both scaled; Update
            // recomputes it when the sprite frame changes.
            _sz = new RectangleF();
            _sz.X = sprite.Origin.X * sprite.Scale;
            _sz.Y = sprite.Origin.Y * sprite.Scale;
            _sz.Width = sprite.Frame.Width * sprite.Scale;
            _sz.Height = sprite.Frame.Height * sprite.Scale;

            ttl = duration;
            tick = 0;

            body = new Body(PhysicsSystem.PhysicsWorld);
            // With size 0 or less no circle fixture is attached.
            if (size > 0f)
            {
                FixtureFactory.AttachCircle(size, 0f, body);
            }

            // Registers OnEnter and OnExit as the sensor callbacks that fill the enemy and friend
            // lists.
            PhysicsSystem.ConfigureSensorBody(pos, body, OnEnter, OnExit);
            body.UserData = this;

            enemies = new List<WorldActor>();
            friends = new List<WorldActor>();
            // The sound instance is kept so OnDestroy can stop it.
            sndI = snd.Play3D(pos, true);

            // Paired with the decrement in OnDestroy; owners with other behaviors are not counted.
            if (owner.Behavior is PlayerPriestActorBehavior)
            {
                ((PlayerPriestActorBehavior)owner.Behavior).placedAreas++;
            }
        }

        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            if (sndI != null)
            {
                sndI.Stop();
            }

            if (owner.Behavior is PlayerPriestActorBehavior)
            {
                ((PlayerPriestActorBehavior)owner.Behavior).placedAreas--;
            }

            base.OnDestroy(worldNode);
        }

        /// <summary>
        /// Sorts entering actors by category; actors that are not enemies, players or NPCs are
        /// ignored. An actor reported twice is added twice, and OnExit removes one entry per call.
        /// </summary>
        private void OnEnter(WorldActor actor)
        {
            if (actor.Category == ActorCategory.Enemy)
            {
                enemies.Add(actor);
            }
            else if (actor.Category == ActorCategory.Player || actor.Category == ActorCategory.NPC)
            {
                friends.Add(actor);
            }
        }

        private void OnExit(WorldActor actor)
        {
            if (actor.Category == ActorCategory.Enemy)
            {
                enemies.Remove(actor);
            }
            else if (actor.Category == ActorCategory.Player || actor.Category == ActorCategory.NPC)
            {
                friends.Remove(actor);
            }
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            ttl -= ms;
            tick -= ms;

            // lifesteal
            if (tick <= 0 && dmg > 0)
            {
                // Adding rather than resetting keeps the 500 ms rhythm: with ms = 16 from tick 0,
                // tick goes to -16 and then to 484.
                tick = tick + 500;

                if (enemies.Count > 0)
                {
                    // damage enemies
                    int totalDmg = 0;
                    // The owner's behavior is cast to PlayerActorBehavior so that kills from this
                    // area count toward its combo.
                    PlayerActorBehavior lucaBeh = (PlayerActorBehavior)owner.Behavior;
                    foreach (var enemy in enemies)
                    {
                        if (!enemy.Dead)
                        {
                            Vector2 diff = Position - enemy.Position;
                            float distance = diff.Length;
                            // The first 0.33 units of distance count as the centre.
                            distance = Math.Max(0.0f, distance - 0.33f);
                            // Strength falls linearly to 0 at size units beyond that margin: size
                            // 2 and distance 1.33 give 0.5.
                            float strength = 1 - distance / size;
                            // The heal pool adds the full dmg for each living enemy, not the
                            // distance-scaled hit.
                            totalDmg += dmg;
                            // Each living enemy takes at least 1 damage, even at the edge; a true
                            // result from Hit counts as a kill for ComboKill.
                            if (enemy.Hit(owner, Math.Max(1, (int)(strength * dmg)), null, true))
                            {
                                lucaBeh.ComboKill();
                            }
                        }
                    }

                    // heal friends
                    if (friends.Count > 0)
                    {
                        // The pool is split evenly: dmg 20 with 3 living enemies gives 60, so 2
                        // friends get 30 each before distance and healMul scaling.
                        var heal = ((float)totalDmg) / ((float)friends.Count);

                        foreach (var friend in friends)
                        {
                            float distance = (Position - friend.Position).Length;
                            distance = Math.Max(0.0f, distance - 0.33f);
                            // Friends farther than size + 0.33 get a negative factor and so no
                            // heal; continuing the example, a friend at strength 0.5 gets 30 * 0.5
                            // * healMul.
                            int healVal = (int)(heal * (1 - distance / size) * healMul);
                            
                            // send heal to player
                            if (healVal > 0)
                            {
                                // Husk friends are healed by sending PriestHeal to their peer ID;
                                // all others are healed directly.
                                if (friend.Behavior is PlayerActorHuskBehavior)
                                {
                                    int peerId = ((PlayerActorHuskBehavior)friend.Behavior).PlayerInfo.PeerID;
                                    Network.SendToPeer(peerId, "PriestHeal", peerId, healVal);
                                }
                                else
                                {
                                    friend.Behavior.Heal(healVal);
                                }
                            }
                        }
                    }
                }
            }

            // update sprite
            if (Sprite.Update(ms))
            {
                _sz.X = Sprite.Origin.X * Sprite.Scale;
                _sz.Y = Sprite.Origin.Y * Sprite.Scale;
                _sz.Width = Sprite.Frame.Width * Sprite.Scale;
                _sz.Height = Sprite.Frame.Height * Sprite.Scale;
            }

            // With duration 0, the first Update with positive ms already returns true.
            return ttl < 0;
        }
    }
}
