/*
 * Runs the local warlock player. Each DoUpdate reads the controls and, while the player is neither
 * attacking nor casting, fires a dagger attack or at most one of three mana-costed spells:
 * lightning ball, lifesteal nova or storm. Each action is broadcast to other peers, and the
 * player's velocity is set afterwards. The casting timer is shared with the Sprite property, which
 * shows the directional cast animation while casting is positive, and this also blocks new input
 * until the timer runs out. Attack casts five short rays, ranks the hits by WOTypeScore and then
 * by distance, and damages only the best target, calling OnKill when an actor is killed. The
 * static helpers copy a ProjectileType's sprites so each projectile animates independently.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ARPGGame.Behaviors.HitEffects;
using ARPGGame.Behaviors.Players.Knight;
using ARPGGame.WorldItemBehaviors;
using FarseerPhysics.Dynamics;
using OpenTK;
using DortaZa;
using DortaZa.Audio;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.Behaviors.Players.Warlock
{
    class PlayerWarlockActorBehavior : PlayerActorBehavior
    {
        private int dmg;
        private int poisonDur;
        private int poisonDmg;
        private Sprite poisonParticle;

        private ProjectileType lightningProj;
        private Sprite lightningParticle;
        private int lightningCost;
        private Sound lightningSnd;
        private Sound castLightningSnd;
        /// <summary>
        /// Static, so one light instance is shared by every warlock behavior.
        /// </summary>
        public static Light lightningLight = new Light(Vector2.Zero, 5, Color.White, Color.Blue, Color.Teal, 2.5f, new Color(150, 150, 150), new Color(0, 0, 150), new Color(0, 90, 90));
        private int lightningDmg;
        private int lightningBounces;

        private bool stealEnabled;
        private ProjectileType stealProj;
        private int stealCost;
        private int stealDur;
        private int stealDmg;
        private int stealHp;
        private Sound stealSnd;

        private bool stormEnabled;
        private int stormDur;
        private int stormDmg;
        public static Light stormStrikeLight = new Light(Vector2.Zero, 6, Color.White, Color.Blue, Color.Teal, 3.5f, new Color(80, 80, 80), new Color(0, 0, 80), new Color(0, 60, 60));
        public static Light stormLight = new Light(Vector2.Zero, 16f, Color.Purple, Color.DarkBlue, Color.Black, 8f, new Color(15, 0, 33), new Color(0, 0, 20), Color.Black);
        /// <summary>
        /// This class only reads this counter; storm input is ignored unless it is below 1.
        /// </summary>
        public int activeStorms;
        private int stormCost;

        private float killHeal;
        private int killMana;

        private Sound attackSnd;
        private Sound hitSnd;

        /// <summary>
        /// Milliseconds left of the cast animation. While it is positive, input is blocked and
        /// Sprite returns the cast sprite.
        /// </summary>
        private int casting;
        private Sprite[] castSprites;

        public override Sprite Sprite
        {
            get
            {
                // Uses the same direction index as castSprites, so the cast pose matches the
                // current facing.
                return casting > 0 ? castSprites[direction] : base.Sprite;
            }
        }

        public PlayerWarlockActorBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
            : base(player, resBank, lookDir)
        {
            lightningParticle = resBank.GetResource<Sprite>("effects/particles.xml:blue-glimmer");
            poisonParticle = resBank.GetResource<Sprite>("effects/particles.xml:poison-particle");

            lightningProj =
                resBank.GetResource<ProjectileType>("projectiles/lightningball.xml");
            stealProj =
                resBank.GetResource<ProjectileType>("projectiles/lifesteal_shard.xml");

            attackSnd = resBank.GetResource<Sound>("sound/players.xml:warlock_attack");
            hitSnd = resBank.GetResource<Sound>("sound/players.xml:warlock_hit");
            castLightningSnd = resBank.GetResource<Sound>("sound/players.xml:warlock_cast_lightning");
            lightningSnd = resBank.GetResource<Sound>("sound/players.xml:warlock_lightning");
            stealSnd = resBank.GetResource<Sound>("sound/players.xml:warlock_lifesteal_nova");
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            base.Initialize(actor, sprites);
            casting = 0;
            castSprites = new Sprite[8];
            // Each of the eight "-cast" keys must be present, or the dictionary indexer throws
            // KeyNotFoundException.
            castSprites[0] = sprites["west-cast"];
            castSprites[1] = sprites["northwest-cast"];
            castSprites[2] = sprites["north-cast"];
            castSprites[3] = sprites["northeast-cast"];
            castSprites[4] = sprites["east-cast"];
            castSprites[5] = sprites["southeast-cast"];
            castSprites[6] = sprites["south-cast"];
            castSprites[7] = sprites["southwest-cast"];
        }

        public override void RefreshTweakData(ResourceBank resBank)
        {
            base.RefreshTweakData(resBank);
            dmg = PlayerInfo.TweakData.GetInteger("dagger-dmg", 1);
            poisonDur = PlayerInfo.TweakData.GetInteger("poison-dur", 1);
            poisonDmg = PlayerInfo.TweakData.GetInteger("poison-dmg", 1);

            lightningDmg = PlayerInfo.TweakData.GetInteger("lightning-dmg", 1);
            lightningBounces = PlayerInfo.TweakData.GetInteger("lightning-bounces", 1);
            lightningCost = PlayerInfo.TweakData.GetInteger("lightning-mana-cost", 1);

            stealEnabled = PlayerInfo.TweakData.GetBoolean("lifesteal");
            // Seconds converted to milliseconds, so a value of 3 becomes 3000; the storm duration
            // below is converted the same way.
            stealDur = PlayerInfo.TweakData.GetInteger("lifesteal-dur", 1) * 1000;
            stealDmg = PlayerInfo.TweakData.GetInteger("lifesteal-dmg", 1);
            stealHp = PlayerInfo.TweakData.GetInteger("lifesteal-heal", 1);
            stealCost = PlayerInfo.TweakData.GetInteger("lifesteal-mana-cost", 1);

            stormEnabled = PlayerInfo.TweakData.GetBoolean("storm");
            stormDur = PlayerInfo.TweakData.GetInteger("storm-dur", 1) * 1000;
            stormDmg = PlayerInfo.TweakData.GetInteger("storm-dmg", 1);
            stormCost = PlayerInfo.TweakData.GetInteger("storm-mana-cost", 1);

            // A percentage turned into a probability, so 25 becomes 0.25, a one-in-four chance per
            // kill.
            killHeal = (float)PlayerInfo.TweakData.GetInteger("kill-heal", 1) / 100;
            killMana = PlayerInfo.TweakData.GetInteger("kill-mana", 1);
        }

        public void OnKill()
        {
            ComboKill();
            // The killHeal > 0 check skips the random roll entirely when healing is disabled.
            if (killHeal > 0 && EnemyHiveMind.Random.NextDouble() < killHeal)
            {
                PlayerInfo.ChangeHealth(1);
                WorldDrawer.AddHitText(actor.Position + new Vector2((float)(EnemyHiveMind.Random.NextDouble() - 0.5) * 0.5f, -0.9f), "1", HitTextType.PlayerHealed);
                // The heal is broadcast to other peers, but the mana gain below is applied and
                // shown only locally.
                Network.SendToAll("ShowPlayerHealed", PlayerInfo.PeerID, 1);
            }
            if (killMana > 0)
            {
                PlayerInfo.Mana += killMana;
                WorldDrawer.AddHitText(actor.Position + new Vector2((float)(EnemyHiveMind.Random.NextDouble() - 0.5) * 0.5f, -0.9f), killMana.ToString(CultureInfo.InvariantCulture), HitTextType.PlayerGainedMana);
            }
        }

        public static void ShootNova(WorldActor actor, ProjectileType stealProj, Sprite particle, int stealDur, int stealDmg, int stealHp)
        {
            // 32 shards spaced 2π/32 apart, which is about 0.196 radians or 11.25 degrees, so they
            // form a full ring.
            const int count = 32;
            const int startAngle = 0;
            for (int i = 0; i < count; i++)
            {
                float ang = (float)(2 * Math.PI) / count * i + startAngle;
                var dir = new Vector2((float)Math.Cos(ang), (float)Math.Sin(ang));
                // No hit sound is passed, and the husk flag is true when stealDmg is zero.
                var proj = ProduceLifestealShard(actor, actor.Position, stealProj, particle, null,
                    stealDmg == 0, stealDur, stealDmg, stealHp);
                proj.SetDirection(dir.X, dir.Y);
                EnemyHiveMind.Instance.BaseWorld.Place(proj.Position.X, proj.Position.Y, proj, false);
            }
        }

        protected override bool DoUpdate(int ms)
        {
            // Advances the current animation and refreshes the size when Update reports true.
            if (Sprite.Update(ms))
                RefreshSize();

            if (casting > 0)
                casting -= ms;

            var moveDir = new Vector2(0, 0);
            if (!actor.Attacking && casting <= 0)
            {
                moveDir = PlayerInfo.Controls.Direction;
                // Attack1 takes priority over every spell; after it, the cast flag allows only one
                // spell per frame, in the order lightning, nova, storm.
                if (PlayerInfo.Controls.Attack1Press || PlayerInfo.Controls.Attack1Autofire)
                {
                    actor.Attack();
                }
                else
                {
                    bool cast = false;
                    if (PlayerInfo.Controls.Attack2Press || PlayerInfo.Controls.Attack2Autofire)
                    {
                        if (CheckMana(lightningCost))
                        {
                            PlayerInfo.Mana -= lightningCost;
                            castLightningSnd.Play3D(actor.Position, false);
                            var proj =
                                ProduceLightningBall(actor, actor.Position, lightningProj, lightningParticle,
                                                     lightningSnd, false, (int) (lightningDmg*damageMul), lightningBounces);
                            proj.SetDirection(lookDir.X, lookDir.Y);
                            EnemyHiveMind.Instance.BaseWorld.Place(proj.Position.X, proj.Position.Y, proj, false);
                            // Setting casting to 1 first makes Sprite return the cast sprite, so
                            // the next two lines read that sprite's length and reset the cast
                            // animation.
                            casting = 1;
                            casting = Sprite.Length;
                            Sprite.Reset();
                            Network.SendToAll("WarlockLightning", lookDir);
                            cast = true;
                        }
                    }
                    if (!cast && (PlayerInfo.Controls.Attack3Press || PlayerInfo.Controls.Attack3Autofire))
                    {
                        if (stealEnabled)
                        {
                            if (CheckMana(stealCost))
                            {
                                PlayerInfo.Mana -= stealCost;
                                ShootNova(actor, stealProj, poisonParticle, stealDur, (int)(stealDmg*damageMul), (int)(stealHp*damageMul));
                                stealSnd.Play3D(actor.Position, false);
                                casting = 1;
                                casting = Sprite.Length;
                                Sprite.Reset();
                                Network.SendToAll("WarlockNova");
                                cast = true;
                            }
                        }
                    }
                    // The storm reacts only to a fresh press, not autofire. CheckMana is evaluated
                    // last, so mana is checked only when every other condition holds.
                    if (!cast && PlayerInfo.Controls.Attack4Press && stormEnabled && activeStorms < 1 && CheckMana(stormCost))
                    {
                        PlayerInfo.Mana -= stormCost;
                        casting = 1;
                        casting = Sprite.Length;
                        Sprite.Reset();
                        EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, new WarlockLightningStorm(actor.Position, actor, lightningParticle, stormDur, stormDmg),
                                                               false);
                        Network.SendToAll("WarlockStorm");
                    }
                }
            }

            var body = actor.PhysicsBody;
            if (moveDir.LengthSquared > 0)
            {
                // Hold turns the player to face the input without moving, and broadcasts the new
                // facing.
                if (PlayerInfo.Controls.Hold)
                {
                    SetLookDir(moveDir);
                    Network.SendToAll("PlayerRotated", moveDir);
                    PhysicsSystem.ApplyLinearVelocity(body, 0, 0);
                }
                else
                {
                    if (!actor.Attacking)
                        PhysicsSystem.ApplyLinearVelocity(body, speedMul * moveDir.X * speed * 0.005f, speedMul * moveDir.Y * speed * 0.005f);
                    else
                        PhysicsSystem.ApplyLinearVelocity(body, 0, 0);
                    // With Strafe held, the player moves without changing facing.
                    if (!PlayerInfo.Controls.Strafe)
                        SetLookDir(moveDir);
                }
            }
            else
            {
                // Velocity is zeroed outright when there is no input, so the player stops at once
                // instead of sliding.
                PhysicsSystem.ApplyLinearVelocity(body, 0, 0);
            }
            return PlayerInfo.Dead;
        }

        public override void Attack(WorldActor actor)
        {
            attacking = 1;
            attacking = Sprite.Length;
            Sprite.Reset();
            Network.SendToAll("PlayerAttack", lookDir);
            attackSnd.Play3D(actor.Position, false);
            var hits = new List<Tuple<WorldObject, float>>();
            // Ray origins are the centre and offsets of ±0.1 and ±0.2 perpendicular to lookDir;
            // each ray runs 0.85 units forward.
            var hitAttempts = new[] { Vector2.Zero, lookDir.PerpendicularLeft * 0.1f, -lookDir.PerpendicularLeft * 0.1f, lookDir.PerpendicularLeft * 0.2f, -lookDir.PerpendicularLeft * 0.2f };
            foreach (var pos in hitAttempts)
            {
                var from = actor.Position + pos;
                var to = from + lookDir * 0.85f;
                var result = PhysicsSystem.RayCastToWithIgnore(from.X, from.Y, to.X, to.Y, PlayerKnightActorBehavior.IgnoreFunc);
                if (result.Hit)
                {
                    if (result.HitBody.UserData is WorldObject)
                    {
                        // Stores the squared distance from the actor to the hit point, used as the
                        // sort tie-breaker.
                        hits.Add(Tuple.Create((WorldObject)result.HitBody.UserData, (result.HitPosition - actor.Position).LengthSquared));
                    }
                }
            }
            if (hits.Count == 0)
                return;
            // Sorts by score descending, then by distance ascending. An enemy at 0.5 (score 2)
            // outranks a doodad at 0.2 (score 0).
            hits.Sort((a, b) =>
                          {
                              int na = WOTypeScore(a.Item1), nb = WOTypeScore(b.Item1);
                              if (na != nb)
                                  return nb.CompareTo(na);
                              return a.Item2.CompareTo(b.Item2);
                          });
            {
                var current = hits[0].Item1;
                var otherActor = current as WorldActor;
                // Only the top-ranked hit is considered. If it is a player, nothing is damaged
                // even if other rays hit enemies.
                if (otherActor == null || otherActor.Category != ActorCategory.Player)
                {
                    // OnKill runs only when Hit returns true and the target is an actor; breakable
                    // items hit this way do not count.
                    if (current.Hit(actor, (int)(dmg * damageMul), new PoisonHitEffect(actor, poisonDur, (int)(poisonDmg * damageMul), poisonParticle), true))
                        if (otherActor != null)
                            OnKill();
                    hitSnd.Play3D(actor.Position, false);
                }
            }
        }

        /// <summary>
        /// Breakable items score 1 and non-player actors score 2; doodads and everything else score
        /// 0.
        /// </summary>
        public static int WOTypeScore(WorldObject obj)
        {
            if (obj is WorldDoodad)
                return 0;
            if (obj is WorldItem && ((WorldItem)obj).Behavior is WorldItemBreakableBehavior)
                return 1;
            if (obj is WorldActor && ((WorldActor)obj).Behavior.Category != ActorCategory.Player)
                return 2;
            return 0;
        }

        public static WorldProjectile ProduceLightningBall(WorldActor owner, Vector2 pos, ProjectileType projectile, Sprite particle, Sound hitSnd, bool husk, int dmg, int bounces)
        {
            // Each sprite is copied so that this projectile's animation does not advance the
            // shared ProjectileType sprites.
            var sprites = new Sprite[projectile.Sprites.Length];
            for (int i = 0; i < projectile.Sprites.Length; i++)
            {
                sprites[i] = projectile.Sprites[i].Copy();
            }
            var destructSprites = new Sprite[projectile.DestroySprites.Length];
            for (int i = 0; i < projectile.DestroySprites.Length; i++)
            {
                // Null destroy slots are kept as null in the copy, so the indices still line up
                // with the source array.
                if (projectile.DestroySprites[i] != null)
                    destructSprites[i] = projectile.DestroySprites[i].Copy();
            }

            return new WarlockLightningBall(husk, pos, sprites, destructSprites, particle, 6, projectile.Speed,
                                            owner, projectile.CollisionSize, hitSnd, dmg, bounces);
        }

        public static WorldProjectile ProduceLifestealShard(WorldActor owner, Vector2 pos, ProjectileType projectile, Sprite particle, Sound hitSnd, bool husk, int duration, int dmg, int steal)
        {
            // Same copying as ProduceLightningBall, so each lifesteal shard in a nova animates on
            // its own.
            var sprites = new Sprite[projectile.Sprites.Length];
            for (int i = 0; i < projectile.Sprites.Length; i++)
            {
                sprites[i] = projectile.Sprites[i].Copy();
            }
            var destructSprites = new Sprite[projectile.DestroySprites.Length];
            for (int i = 0; i < projectile.DestroySprites.Length; i++)
            {
                if (projectile.DestroySprites[i] != null)
                    destructSprites[i] = projectile.DestroySprites[i].Copy();
            }

            // The duration, damage and heal amount are passed straight through, already scaled by
            // the caller.
            return new WarlockLifestealShard(husk, pos, sprites, destructSprites, particle, 5.5f, projectile.Speed,
                                            owner, projectile.CollisionSize, hitSnd, duration, dmg, steal);
        }
    }
}
