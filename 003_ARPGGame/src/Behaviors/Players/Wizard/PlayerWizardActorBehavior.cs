/*
 * Runs a wizard player each frame. It reads the controls, spends mana, spawns spray particles,
 * fireballs, ice-shard novas and timed meteor volleys into the world, and sends each action over
 * the network. RefreshTweakData fills the damage, cost and projectile fields that DoUpdate and
 * Attack read, and Initialize must supply the "channeling" sprite that Sprite returns while a
 * meteor volley is active. The static producers copy a projectile type's sprites for each spawned
 * projectile. Damaged adds a chance-based frost retaliation that halves incoming damage.
 */
using System;
using System.Collections.Generic;
using DortaZa;
using Audio = DortaZa.Audio;
using WorldObjects = DortaZa.WorldObjects;

namespace ARPGGame.Behaviors.Players.Wizard
{
    using Networking = DortaZa.Networking;
    class PlayerWizardActorBehavior : PlayerActorBehavior
    {
        #region Static Configuration

        /// <summary>
        /// Meteor offsets from the caster, one row per volley size, indexed by meteorCount - 3. Row
        /// 0 has 3 offsets, and each later row has one more, up to 7 in row 4. So "meteor-amount"
        /// must lie between 3 and 7 for the lookup in DoUpdate to stay in range.
        /// </summary>
        public static OpenTK.Vector2[][] meteorPositions = new[]
        {
            new[] { new OpenTK.Vector2(-3, 2), new OpenTK.Vector2(3, 2), new OpenTK.Vector2(0, -3), },
            new[] { new OpenTK.Vector2(-3, 3), new OpenTK.Vector2(3, -3), new OpenTK.Vector2(3, 3), new OpenTK.Vector2(-3, -3), },
            new[] { new OpenTK.Vector2(0, 0), new OpenTK.Vector2(-3.5f, -3.5f), new OpenTK.Vector2(3.5f, 3.5f), new OpenTK.Vector2(-3.5f, 3.5f), new OpenTK.Vector2(3.5f, -3.5f), },
            new[] { new OpenTK.Vector2(0, -1.5f), new OpenTK.Vector2(-2, 1.5f), new OpenTK.Vector2(2, 1.5f), new OpenTK.Vector2(4, -3), new OpenTK.Vector2(-4, -3), new OpenTK.Vector2(0, 5), },
            new[] { new OpenTK.Vector2(0, -3), new OpenTK.Vector2(-3, 2), new OpenTK.Vector2(3, 2), new OpenTK.Vector2(-4, -4), new OpenTK.Vector2(4, 4),
                new OpenTK.Vector2(-4, 4), new OpenTK.Vector2(4, -4), },
        };

        /// <summary>
        /// Static light instances shared by every spray, meteor and marker that this class spawns.
        /// </summary>
        public static WorldObjects.Light sprayLight = new WorldObjects.Light(OpenTK.Vector2.Zero, 0f, Color.Blue, Color.Orange, Color.Red, 0, new Color(32, 32, 64), new Color(64, 32, 0), new Color(64, 0, 0));
        public static WorldObjects.Light meteorLight = new WorldObjects.Light(OpenTK.Vector2.Zero, 0f, Color.Blue, Color.Orange, Color.Red, 0, Color.Green, Color.Green, Color.Green);
        public static WorldObjects.Light meteorMarkLight = new WorldObjects.Light(OpenTK.Vector2.Zero, 0f, new Color(150, 150, 150), Color.Black, Color.Black, 4, new Color(25, 25, 10), new Color(0, 0, 0), new Color(75, 75, 50));
        public static WorldObjects.Light meteorExplodeLight = new WorldObjects.Light(OpenTK.Vector2.Zero, 20f, Color.Blue, Color.Orange, Color.Red, 4, Color.White, Color.Orange, Color.Red);

        #endregion

        #region Private Variables

        private Sprite channelingSprite;

        /// <summary>
        /// Fireball settings, set in RefreshTweakData and used by Attack.
        /// </summary>
        private int dmg;
        private float splash;
        private float range;
        private WorldObjects.Light projLight;
        private int fireballCost;

        private int sprayDmg;
        private float sprayDist;
        private int sprayCost;
        /// <summary>
        /// Milliseconds left until the next spray burst. It starts at 0, so the very first spray
        /// fires at once. After each spray ends it is set to 100, which delays the next first burst
        /// by 100 ms.
        /// </summary>
        private int sprayCounter;
        /// <summary>
        /// True if spray was active this frame. DoUpdate compares it with the previous frame's
        /// value to start and stop the looping sound and the network messages only on transitions.
        /// </summary>
        private bool spraying;
        private WorldObjects.Light explLight;
        private Audio.Sound spraySnd;
        /// <summary>
        /// Looping spray sound that is playing, or null when none is playing.
        /// </summary>
        private Audio.SoundInstance spraySndI;
        private Sprite sprayParticle;

        private bool novaEnabled;
        private int novaRange;
        private int novaShards;
        private int novaCost;
        private Audio.Sound novaSnd;

        private Audio.Sound iceShardHitSnd;
        private WorldObjects.WorldObjectProducers.ProjectileType iceShard;
        private Sprite iceParticle;

        private bool meteorEnabled;
        private int meteorDmg;
        private int meteorCount;
        /// <summary>
        /// Meteors still to drop in the current volley. While it is positive, DoUpdate blocks
        /// movement and other casts, and Sprite returns the channeling sprite.
        /// </summary>
        private int meteorCounter;
        /// <summary>
        /// Milliseconds until the next meteor of the volley drops.
        /// </summary>
        private int meteorTimer;
        private int meteorCost;
        private Sprite meteorImg;
        private Audio.Sound meteorHitSnd;
        private Audio.Sound meterorSummonSnd;
        private Sprite meteorParticle;
        private Sprite meteorMarker;

        /// <summary>
        /// Chance from 0 to 1 that Damaged triggers the frost shield, converted from an integer
        /// percentage.
        /// </summary>
        private float shieldChance;

        private bool combustEnabled;
        private int combustTime;
        private int combustDmg;

        private WorldObjects.WorldObjectProducers.ProjectileType projectile;
        private Sprite fireParticle;

        private Audio.Sound attackSnd;
        private Audio.Sound hitSnd;

        #endregion

        #region Properties

        public override Sprite Sprite
        {
            // The channeling sprite is shown only while meteors remain to be dropped, so
            // RefreshSize is called whenever meteorCounter changes.
            get { return meteorCounter > 0 ? channelingSprite : base.Sprite; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Loads the fixed sprites and sounds. The values that depend on tweak data are loaded
        /// later by RefreshTweakData.
        /// </summary>
        public PlayerWizardActorBehavior(PlayerInfo player, ResourceBank resBank, OpenTK.Vector2 lookDir)
            : base(player, resBank, lookDir)
        {
            fireParticle = resBank.GetResource<Sprite>(@"effects/particles.xml:fire-particle");
            sprayParticle = resBank.GetResource<Sprite>(@"effects/particles.xml:spray-particle");
            iceParticle = resBank.GetResource<Sprite>(@"effects/particles.xml:ice-particle");
            meteorParticle = resBank.GetResource<Sprite>(@"effects/particles.xml:meteor-particle");
            meteorImg = resBank.GetResource<Sprite>(@"effects/meteor.xml:meteor");
            meteorMarker = resBank.GetResource<Sprite>(@"effects/player_effects.xml:meteor_marker");

            attackSnd = resBank.GetResource<Audio.Sound>(@"sound/players.xml:wizard_shoot");
            hitSnd = resBank.GetResource<Audio.Sound>(@"sound/players.xml:wizard_fireball_explode");
            spraySnd = resBank.GetResource<Audio.Sound>(@"sound/players.xml:wizard_spray");
            meterorSummonSnd = resBank.GetResource<Audio.Sound>(@"sound/players.xml:wizard_meteor_summon");
            meteorHitSnd = resBank.GetResource<Audio.Sound>(@"sound/players.xml:wizard_meteor_hit");
            novaSnd = resBank.GetResource<Audio.Sound>(@"sound/players.xml:wizard_nova");
            iceShardHitSnd = resBank.GetResource<Audio.Sound>(@"sound/players.xml:wizard_ice_shard_hit");
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The sprites dictionary must contain a "channeling" key; otherwise the Dictionary indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public override void Initialize(WorldObjects.WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            base.Initialize(actor, sprites);
            channelingSprite = sprites["channeling"];
        }

        #endregion

        /// <summary>
        /// Builds the fireball's flight light and explosion light. The explosion light scales with
        /// splash: splash 2 gives 20 and 6 for its two scaled arguments. The flight light's scaled
        /// arguments are multiplied by zero, so they stay 0 for any splash.
        /// </summary>
        public static void FireballLights(float splash, out WorldObjects.Light projectile, out WorldObjects.Light explosion)
        {
            projectile = new WorldObjects.Light(new OpenTK.Vector2(0.0f, -0.3f), splash * 0f, new Color(0, 0, 0), new Color(0, 0, 0), new Color(0, 0, 0), splash * 0f,
                new Color(128, 0, 0), new Color(0, 0, 0), new Color(0, 0, 0));
            explosion = new WorldObjects.Light(OpenTK.Vector2.Zero, splash * 10f, Color.Blue, Color.Orange, Color.Red, splash * 3f,
                new Color(80, 80, 80), new Color(80, 60, 0), new Color(80, 0, 0));
        }

        /// <summary>
        /// Reads each tunable by key, with the default shown used when the key is absent. It must
        /// run before DoUpdate and Attack use costs, damage or projectile types.
        /// </summary>
        public override void RefreshTweakData(ResourceBank resBank)
        {
            base.RefreshTweakData(resBank);

            dmg = PlayerInfo.TweakData.GetInteger("fireball-dmg", 1);
            splash = PlayerInfo.TweakData.GetFloat("fireball-splash", 1);
            range = PlayerInfo.TweakData.GetFloat("fireball-range", 1);
            projectile = resBank.GetResource<WorldObjects.WorldObjectProducers.ProjectileType>(PlayerInfo.TweakData.GetString("fireball-projectile", null));
            fireballCost = PlayerInfo.TweakData.GetInteger("fireball-mana-cost", 0);

            FireballLights(splash, out projLight, out explLight);

            sprayDmg = PlayerInfo.TweakData.GetInteger("spray-dmg", 1);
            sprayDist = PlayerInfo.TweakData.GetFloat("spray-dist", 1);
            sprayCost = PlayerInfo.TweakData.GetInteger("spray-mana-cost", 1);

            novaEnabled = PlayerInfo.TweakData.GetBoolean("nova", false);
            novaRange = PlayerInfo.TweakData.GetInteger("nova-rng", 1);
            novaShards = PlayerInfo.TweakData.GetInteger("nova-shards", 1);
            novaCost = PlayerInfo.TweakData.GetInteger("nova-mana-cost", 1);
            iceShard = resBank.GetResource<WorldObjects.WorldObjectProducers.ProjectileType>(PlayerInfo.TweakData.GetString("nova-projectile", null));

            meteorEnabled = PlayerInfo.TweakData.GetBoolean("meteor", false);
            meteorDmg = PlayerInfo.TweakData.GetInteger("meteor-dmg", 1);
            meteorCount = PlayerInfo.TweakData.GetInteger("meteor-amount", 1);
            meteorCost = PlayerInfo.TweakData.GetInteger("meteor-mana-cost", 1);

            // Stored as a percentage: 25 becomes 0.25.
            shieldChance = PlayerInfo.TweakData.GetInteger("shield-chance", 1) / 100f;

            combustEnabled = PlayerInfo.TweakData.GetBoolean("combust", false);
            // Converts seconds to milliseconds: 1.5 becomes 1500.
            combustTime = (int)(PlayerInfo.TweakData.GetFloat("combust-dur", 1) * 1000);
            combustDmg = PlayerInfo.TweakData.GetInteger("combust-dmg", 1);
        }

        /// <summary>
        /// Returns PlayerInfo.Dead. Casting has a fixed priority of spray, then fireball, then
        /// nova, then meteor, so at most one starts per frame.
        /// </summary>
        protected override bool DoUpdate(int ms)
        {
            if (Sprite.Update(ms))
                RefreshSize();

            var dir = new OpenTK.Vector2(0, 0);

            // Saves last frame's spray state and clears the current one. The spray branch sets it
            // again only while Attack2 is held and mana suffices.
            var prevSpraying = spraying;
            spraying = false;
            // Input is read only while no fireball attack is running and no meteor volley is
            // channeling. Otherwise dir stays zero and the player stands still.
            if (actor.Attacking == false && meteorCounter <= 0)
            {
                dir = PlayerInfo.Controls.Direction;

                if (PlayerInfo.Controls.Attack2 && CheckMana(sprayCost))
                {
                    spraying = true;
                    // Fires one burst every 100 ms. Adding 100 instead of resetting keeps the
                    // leftover time: a counter of 20 and a 50 ms frame give -30, then a burst,
                    // then 70.
                    sprayCounter -= ms;
                    if (sprayCounter <= 0)
                    {
                        sprayCounter += 100;
                        PlayerInfo.Mana -= sprayCost;

                        var angle = Math.Atan2(lookDir.Y, lookDir.X);
                        for (int i = 0; i < 4; i++)
                        {
                            // Spreads each of the 4 particles randomly around the look angle.
                            // NextDouble - 0.5 lies in [-0.5, 0.5), and multiplying by π/2 and 0.6
                            // gives a spread of up to about ±0.15π, or about ±27 degrees.
                            var realAngle = angle + (float)(EnemyHiveMind.Random.NextDouble() - 0.5) * (float)(Math.PI * 0.5) * 0.6f;
                            var spray = new WizardSpray(false, actor.Position, sprayParticle, (int)(sprayDmg * damageMul), sprayDist, 2f, actor, 0.2f, sprayLight);
                            spray.SetDirection((float)Math.Cos(realAngle), (float)Math.Sin(realAngle));
                            EnemyHiveMind.Instance.BaseWorld.Place(spray.Position.X, spray.Position.Y, spray, false);
                        }
                        Networking.Network.SendToAll("PlayerRotated", lookDir);
                    }
                    // Only on the first spraying frame: starts the looping 3D sound and tells
                    // other peers the spray began.
                    if (prevSpraying == false)
                    {
                        spraySndI = spraySnd.Play3D(actor.Position, true);
                        Networking.Network.SendToAll("WizardSpray", true);
                    }
                }
                else if ((PlayerInfo.Controls.Attack1Press || PlayerInfo.Controls.Attack1Autofire) && CheckMana(fireballCost))
                {
                    // This branch only checks mana; the fireball's cost is deducted in Attack.
                    actor.Attack();
                }
                else if ((PlayerInfo.Controls.Attack3Press || PlayerInfo.Controls.Attack3Autofire) && novaEnabled && CheckMana(novaCost))
                {
                    PlayerInfo.Mana -= novaCost;
                    novaSnd.Play3D(actor.Position);

                    // Shards are evenly spaced starting from angle 0. With 8 shards they go out
                    // every 45 degrees. With 0 shards none are spawned, but the mana is still
                    // spent.
                    var offsetAngle = 0;

                    for (int i = 0; i < novaShards; i++)
                    {
                        var angle = ((float)Math.PI * 2 / novaShards) * i + offsetAngle;
                        var dr = new OpenTK.Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));

                        var proj = ProduceIceShard(actor, actor.Position, iceShard, iceParticle, novaRange, iceShardHitSnd);
                        proj.SetDirection(dr.X, dr.Y);
                        EnemyHiveMind.Instance.BaseWorld.Place(proj.Position.X, proj.Position.Y, proj, false);
                    }
                    // Restarts the current animation for the nova cast.
                    Sprite.Reset();
                    Networking.Network.SendToAll("WizardNova");
                }
                else if ((PlayerInfo.Controls.Attack4Press || PlayerInfo.Controls.Attack4Autofire) && meteorEnabled && CheckMana(meteorCost))
                {
                    PlayerInfo.Mana -= meteorCost;
                    // Starts a volley: the first meteor drops 100 ms later, and RefreshSize
                    // follows because Sprite now returns the channeling sprite.
                    meteorCounter = meteorCount;
                    meteorTimer = 100;
                    RefreshSize();
                    Networking.Network.SendToAll("WizardMeteor");
                }
            }
            else if (meteorCounter > 0)
            {
                // Channeling branch: meteors are spaced 1000 / meteorCount ms apart, so a volley
                // of 5 drops one every 200 ms and takes about a second.
                meteorTimer -= ms;
                if (meteorTimer <= 0)
                {
                    meteorTimer += 1000 / meteorCount;
                    meteorCounter--;
                    RefreshSize();
                    meterorSummonSnd.Play3D(actor.Position);
                    // After the decrement, meteorCount - meteorCounter - 1 walks the row from 0
                    // upward. With 5 meteors, the counter goes 4, 3, …, 0 and the index goes 0, 1,
                    // …, 4.
                    var target = actor.Position + meteorPositions[meteorCount - 3][meteorCount - meteorCounter - 1];
                    // The meteor's start point is shifted from the target by (6, -24).
                    var offset = target + new OpenTK.Vector2(6, -24);
                    var meteor = new WizardMeteor((int)(meteorDmg * damageMul), actor, target, offset, meteorImg, meteorParticle, 100, meteorLight, meteorExplodeLight, meteorHitSnd);
                    EnemyHiveMind.Instance.BaseWorld.Place(target.X, target.Y, meteor, false);

                    // Each marker gets its own Copy of the marker sprite rather than the shared
                    // field.
                    var meteorMarker = new MeteorMarker(target, this.meteorMarker.Copy());
                    EnemyHiveMind.Instance.BaseWorld.Place(target.X, target.Y, meteorMarker, false);
                }
            }

            // On the frame spraying stops, resets the burst timer, notifies peers and stops the
            // looping sound.
            if (spraying == false)
            {
                if (prevSpraying == true)
                {
                    sprayCounter = 100;
                    Networking.Network.SendToAll("WizardSpray", false);
                    if (spraySndI != null)
                    {
                        spraySndI.Stop();
                        spraySndI = null;
                    }
                }
            }

            // Hold turns the player toward the input without moving. Otherwise the player moves
            // unless attacking or spraying, and turns unless Strafe is held.
            var pb = actor.PhysicsBody;
            if (dir.LengthSquared > 0)
            {
                if (PlayerInfo.Controls.Hold)
                {
                    SetLookDir(dir);
                    Networking.Network.SendToAll("PlayerRotated", dir);

                    PhysicsSystem.ApplyLinearVelocity(pb, 0, 0);
                }
                else
                {
                    if (actor.Attacking == false && spraying == false)
                    {
                        // Velocity is speedMul × speed × 0.005 per axis of the input direction.
                        PhysicsSystem.ApplyLinearVelocity(pb, speedMul * dir.X * speed * 0.005f, speedMul * dir.Y * speed * 0.005f);
                    }
                    else
                    {
                        PhysicsSystem.ApplyLinearVelocity(pb, 0, 0);
                    }
                    if (PlayerInfo.Controls.Strafe == false)
                        SetLookDir(dir);
                }
            }
            else
            {
                PhysicsSystem.ApplyLinearVelocity(pb, 0, 0);
            }

            return PlayerInfo.Dead;
        }

        /// <summary>
        /// Fires a fireball along lookDir. attacking holds the attack animation's length, and the
        /// animation restarts from its first frame.
        /// </summary>
        public override void Attack(WorldObjects.WorldActor actor)
        {
            attacking = 1;
            attacking = Sprite.Length;
            Sprite.Reset();

            PlayerInfo.Mana -= fireballCost;

            attackSnd.Play3D(actor.Position);
            Networking.Network.SendToAll("PlayerAttack", lookDir);

            // Damage is scaled by damageMul and truncated: 10 × 1.25 gives 12.
            int dmgClear = (int)(dmg * damageMul);
            var proj = ProduceProjectile(actor, actor.Position, this.projectile, fireParticle, dmgClear, range, splash, hitSnd, projLight, explLight, false);
            proj.SetDirection(lookDir.X, lookDir.Y);
            EnemyHiveMind.Instance.BaseWorld.Place(proj.Position.X, proj.Position.Y, proj, false);
        }

        /// <summary>
        /// Builds a fireball from a projectile type. Every flight sprite is copied, and destroy
        /// sprites are copied where present, with null entries left null. The husk flag is passed
        /// through to WizardProjectile.
        /// </summary>
        public static WorldObjects.WorldProjectile ProduceProjectile(WorldObjects.WorldActor owner, OpenTK.Vector2 pos, WorldObjects.WorldObjectProducers.ProjectileType projectile,
            Sprite particle, int dmg, float range, float splash, Audio.Sound hitSnd, WorldObjects.Light projLight = null, WorldObjects.Light explLight = null,
            bool husk = false)
        {
            var projSprites = new Sprite[projectile.Sprites.Length];
            for (int i = 0; i < projectile.Sprites.Length; i++)
            {
                projSprites[i] = projectile.Sprites[i].Copy();
            }
            var explSprites = new Sprite[projectile.DestroySprites.Length];
            for (int i = 0; i < projectile.DestroySprites.Length; i++)
            {
                if (projectile.DestroySprites[i] != null)
                    explSprites[i] = projectile.DestroySprites[i].Copy();
            }
            return new WizardProjectile(husk, pos, projSprites, explSprites, dmg, projectile.Speed, owner, projectile.CollisionSize, splash, range,
                particle, projLight, explLight, hitSnd);
        }

        /// <summary>
        /// Builds an ice shard the same way as ProduceProjectile, but without damage, splash or
        /// lights.
        /// </summary>
        public static WorldObjects.WorldProjectile ProduceIceShard(WorldObjects.WorldActor owner, OpenTK.Vector2 pos, WorldObjects.WorldObjectProducers.ProjectileType projectile,
            Sprite particle, float range, Audio.Sound hitSnd,
            bool husk = false)
        {
            var projSprites = new Sprite[projectile.Sprites.Length];
            for (int i = 0; i < projectile.Sprites.Length; i++)
            {
                projSprites[i] = projectile.Sprites[i].Copy();
            }
            var explSprites = new Sprite[projectile.DestroySprites.Length];
            for (int i = 0; i < projectile.DestroySprites.Length; i++)
            {
                if (projectile.DestroySprites[i] != null)
                    explSprites[i] = projectile.DestroySprites[i].Copy();
            }
            return new WizardIceShard(husk, pos, projSprites, explSprites, particle, range, projectile.Speed, owner, projectile.CollisionSize, hitSnd);
        }

        /// <summary>
        /// Returns null when combust is disabled; otherwise it returns a new burn effect on every
        /// call.
        /// </summary>
        public HitEffects.BurnHitEffect GetCombustEffect()
        {
            if (combustEnabled == false)
                return null;

            return new HitEffects.BurnHitEffect(actor, combustTime, combustDmg, fireParticle);
        }

        /// <summary>
        /// If damage is positive, the attacker is an actor and the random roll beats shieldChance,
        /// the attacker may be frosted. That happens only when it has a BaseEnemyBehavior that does
        /// not ignore hit effects, and then the damage is halved but kept at least 1: 7 becomes 3,
        /// and 1 stays 1.
        /// </summary>
        public override bool Damaged(WorldObjects.WorldObject attacker, int dmg, IBuff buff, bool canKill = true)
        {
            if (dmg > 0 && attacker is WorldObjects.WorldActor && EnemyHiveMind.Random.NextDouble() < shieldChance)
            {
                var behavior = ((WorldObjects.WorldActor)attacker).Behavior as BaseEnemyBehavior;
                if (behavior != null && behavior.IgnoreHitEffects == false)
                {
                    var effect = new HitEffects.FrostHitEffect(5000, 0.33f, iceParticle);
                    if (behavior.AddHitEffect(effect))
                    {
                        // Peers are told only when AddHitEffect reports the effect was added.
                        Networking.Network.SendToAll("UnitHitEffectApplied", attacker.NodeId, effect.EffectId);
                    }
                    dmg = Math.Max(1, dmg / 2);
                }
            }
            return base.Damaged(attacker, dmg, buff, canKill);
        }

        /// <summary>
        /// Stops any looping spray sound that is still playing, since the spray branch of DoUpdate
        /// no longer runs for this actor to stop it.
        /// </summary>
        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            if (spraySndI != null)
            {
                spraySndI.Stop();
            }
            base.OnDestroy(worldNode);
        }
    }
}
