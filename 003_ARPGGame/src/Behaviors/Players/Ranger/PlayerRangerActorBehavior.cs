/*
 * Drives a ranger from the player's controls. Each DoUpdate first fades the dodge tint, then, when
 * no attack animation or spread is running, starts at most one ability in priority order: growth,
 * spread, shot, then bomb. After that it applies movement. Spread is channeled over later updates:
 * spreadWaveCount holds the arrows left and spreadWaveCounter times them from the channeling
 * sprite's length. Damaged rolls a dodge before the base damage runs. Tweak values come from
 * RefreshTweakData, the channeling sprite from Initialize, and the static ProduceProjectile builds
 * arrows with the given owner and husk flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ARPGGame.Behaviors.HitEffects;
using ARPGGame.WorldItemBehaviors;
using FarseerPhysics.Dynamics;
using OpenTK;
using DortaZa;
using DortaZa.Audio;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using Color = DortaZa.Color;

namespace ARPGGame.Behaviors.Players.Ranger
{
    class PlayerRangerActorBehavior : PlayerActorBehavior
    {
        private Sprite channelingSprite;

        //general attacks
        private int dmg;
        private int penetration;

        //bomb
        private int bombDmg;
        private float bombSplash;
        private int bombCost;
        private Sound bombSnd;
        private ItemType bombItem;

        //growth
        private bool growthEnabled;
        private float growthRange;
        private int growthDuration;
        private int growthCost;
        private Sound growthSnd;
        private Sprite growthEffect;

        //spread
        private bool spreadEnabled;
        private int spreadArrows, spreadWaves;
        private int spreadWaveCount, spreadWaveCounter;
        private int spreadCost;
        private Sound spreadSnd;

        //talents
        private float critChance;
        private float dodgeChance;
        private float dodgeEffectColor;
        private Sound dodgeSnd;

        private ProjectileType projectile;
        private Sound attackSnd, hitSnd;

        /// <summary>
        /// dodgeEffectColor is set to 1 on a dodge and fades to 0 in DoUpdate; it is the lerp
        /// weight toward black.
        /// </summary>
        public override Color SpriteColor { get { return BaseEnemyBehavior.ColorLerp(base.SpriteColor, Color.Black, dodgeEffectColor); } }

        /// <summary>
        /// The channeling pose shows while any spread arrows remain.
        /// </summary>
        public override Sprite Sprite { get { return spreadWaveCount > 0 ? channelingSprite : base.Sprite; } }

        public PlayerRangerActorBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
            : base(player, resBank, lookDir)
        {
            growthEffect = resBank.GetResource<Sprite>("effects/misc.xml:snare");
            attackSnd = resBank.GetResource<Sound>("sound/players.xml:ranger_shoot");
            hitSnd = resBank.GetResource<Sound>("sound/players.xml:ranger_hit");
            dodgeSnd = resBank.GetResource<Sound>("sound/players.xml:ranger_dodge");
            bombSnd = resBank.GetResource<Sound>("sound/players.xml:ranger_plant_bomb");
            spreadSnd = resBank.GetResource<Sound>("sound/players.xml:ranger_spread");
            growthSnd = resBank.GetResource<Sound>("sound/players.xml:ranger_overgrowth");
            dodgeEffectColor = 0f;
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            base.Initialize(actor, sprites);
            channelingSprite = sprites["channeling"];
        }

        public override void RefreshTweakData(ResourceBank resBank)
        {
            base.RefreshTweakData(resBank);

            dmg = PlayerInfo.TweakData.GetInteger("bow-dmg", 1);
            penetration = PlayerInfo.TweakData.GetInteger("bow-penetration", 1);
            projectile = resBank.GetResource<ProjectileType>(PlayerInfo.TweakData.GetString("bow-projectile", null));
            bombItem = resBank.GetResource<ItemType>(PlayerInfo.TweakData.GetString("bomb-item", null));
            bombSplash = PlayerInfo.TweakData.GetFloat("bomb-splash", 1f);
            bombDmg = PlayerInfo.TweakData.GetInteger("bomb-dmg", 1);
            bombCost = PlayerInfo.TweakData.GetInteger("bomb-mana-cost",1);
            growthEnabled = PlayerInfo.TweakData.GetBoolean("growth", false);
            growthRange = PlayerInfo.TweakData.GetFloat("growth-range", 1f);
            // Seconds to milliseconds: 2.5 becomes 2500.
            growthDuration = (int) (PlayerInfo.TweakData.GetFloat("growth-duration", 1f) * 1000);
            growthCost = PlayerInfo.TweakData.GetInteger("growth-mana-cost",1);
            spreadEnabled = PlayerInfo.TweakData.GetBoolean("spread", false);
            spreadArrows = PlayerInfo.TweakData.GetInteger("spread-arrows", 1);
            spreadWaves = PlayerInfo.TweakData.GetInteger("spread-waves", 1);
            spreadCost = PlayerInfo.TweakData.GetInteger("spread-mana-cost", 1);
            // A refresh cancels any spread in progress.
            spreadWaveCount = 0;
            // Percent to fraction for the NextDouble rolls: 15 becomes 0.15.
            critChance = PlayerInfo.TweakData.GetInteger("crit-chance", 1) / 100f;
            dodgeChance = PlayerInfo.TweakData.GetInteger("dodge-chance", 1) / 100f;
        }

        protected override bool DoUpdate(int ms)
        {
            // The size is refreshed only when the sprite's update returns true.
            if (Sprite.Update(ms)) RefreshSize();
            if (dodgeEffectColor > 0)
                dodgeEffectColor = Math.Max(0, dodgeEffectColor - ms / 500f);

            var dir = PlayerInfo.Controls.Direction;
            // The else-if chain lets only one ability start per tick, checked in the order below.
            if (!actor.Attacking && spreadWaveCount <= 0)
            {
                //growth
                if ((PlayerInfo.Controls.Attack3Press ||
                     PlayerInfo.Controls.Attack3Autofire) &&
                    growthEnabled && CheckMana(growthCost))
                {
                    attacking = 3;
                    attacking = Sprite.Length;
                    Sprite.Reset();

                    // Mana is charged only when at least one target was counted, though the
                    // animation plays regardless.
                    var numGrown = 0;
                    // The physics query covers a square of side 2 * growthRange around the actor;
                    // the distance check inside trims it to a circle.
                    PhysicsSystem.QueryRect(new RectangleF(
                        actor.Position.X - growthRange,
                        actor.Position.Y - growthRange,
                        growthRange * 2, growthRange * 2),
                    (obj) =>
                    {
                        var act = obj as WorldActor;
                        // Only actors outside the ranger's own category are considered, and
                        // non-enemy behaviors or ones that ignore hit effects are skipped.
                        if (act != null && act.Category != this.Category)
                        {
                            var be = act.Behavior as BaseEnemyBehavior;
                            if (be == null || be.IgnoreHitEffects) return;
                            if ((actor.Position - act.Position).LengthSquared > growthRange * growthRange) return;
                            var effect = new SnareHitEffect(growthDuration, growthEffect);
                            // The hit effect is sent to all only if AddHitEffect accepts it, but
                            // numGrown counts every enemy in range either way.
                            if (be.AddHitEffect(effect)) Network.SendToAll("UnitHitEffectApplied", act.NodeId, effect.EffectId);
                            numGrown++;
                        }
                    });
                    
                    if (numGrown > 0)
                    {
                        growthSnd.Play3D(actor.Position);
                        PlayerInfo.Mana -= growthCost;
                    }
                }

                //spread
                else if ((PlayerInfo.Controls.Attack4Press || PlayerInfo.Controls.Attack4Autofire) && spreadEnabled && CheckMana(spreadCost))
                {
                    // Spread mana is paid in full up front.
                    PlayerInfo.Mana -= spreadCost;
                    // Total arrows to fire: 3 waves of 8 arrows gives 24.
                    spreadWaveCount = spreadWaves*spreadArrows;
                    // Arrows are spaced so each wave fills one channeling animation; an 800 ms
                    // animation with 8 arrows fires every 100 ms.
                    spreadWaveCounter = channelingSprite.Length/spreadArrows;
                    Network.SendToAll("RangerSpread");
                }

                //shoot
                else if (PlayerInfo.Controls.Attack1Press || PlayerInfo.Controls.Attack1Autofire) actor.Attack();

                //bomb
                else if (((PlayerInfo.Controls.Attack2Press || PlayerInfo.Controls.Attack2Autofire)) && CheckMana(bombCost))
                {
                    PlayerInfo.Mana -= bombCost;
                    var bomb = (WorldItem)bombItem.Produce(actor.Position);
                    ((WorldItemBombBehavior) bomb.Behavior).Configure(actor, (int) (bombDmg * damageMul), bombSplash);
                    EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, bomb);

                    bombSnd.Play3D(actor.Position);
                    // Sent to all with the planting position.
                    Network.SendToAll("RangerPlantBomb", actor.Position);
                }
            }
            else if (spreadWaveCount > 0)
            {
                spreadWaveCounter -= ms;
                // A loop rather than an if, so a long tick that crosses several intervals fires
                // several arrows.
                while (spreadWaveCounter <= 0)
                {
                    spreadWaveCounter += channelingSprite.Length / spreadArrows;
                    spreadWaveCount--;
                    spreadSnd.Play3D(actor.Position);

                    var offset = 0;
                    // The remaining count modulo spreadArrows picks an evenly spaced angle around
                    // the circle; with 8 arrows the steps are 45 degrees, and a remaining count of
                    // 23 gives m = 7, which is 315 degrees.
                    var m = spreadWaveCount % spreadArrows;
                    var angle = (MathHelper.TwoPi / spreadArrows) * m + offset;
                    ShootArrow(new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)));
                }
            }

            var phys = actor.PhysicsBody;
            if (dir.LengthSquared > 0)
            {
                // Hold turns the ranger to face the input without moving, and the new facing is
                // sent to all.
                if (PlayerInfo.Controls.Hold)
                {
                    SetLookDir(dir);
                    Network.SendToAll("PlayerRotated", dir);
                    PhysicsSystem.ApplyLinearVelocity(phys, 0, 0);
                }
                else
                {
                    // The ranger can't move while a spread is being fired.
                    if (spreadWaveCount <= 0)
                    {
                        // Movement is halved while the attack animation runs.
                        var s = speedMul * (actor.Attacking ? 0.5f : 1);
                        PhysicsSystem.ApplyLinearVelocity(phys, s * dir.X * speed * 0.005f, s * dir.Y * speed * 0.005f);
                    }
                    else
                    {
                        PhysicsSystem.ApplyLinearVelocity(phys, 0, 0);
                    }

                    // Strafe keeps the current facing while moving.
                    if (!PlayerInfo.Controls.Strafe) SetLookDir(dir);
                }
            }
            else PhysicsSystem.ApplyLinearVelocity(phys, 0f, 0f);

            return PlayerInfo.Dead;
        }

        public override bool Damaged(WorldObject attacker, int dmg, IBuff buff, bool canKill)
        {
            // With dodgeChance 0.15, about 15% of hits are dodged; returning false skips the base
            // damage entirely.
            if (EnemyHiveMind.Random.NextDouble() < dodgeChance)
            {
                dodgeEffectColor = 1f;
                dodgeSnd.Play3D(actor.Position);
                Network.SendToAll("RangerDodged");
                return false;
            }

            return base.Damaged(attacker, dmg, buff, canKill);
        }

        public override void Attack(WorldActor actor)
        {
            attacking = 1;
            attacking = Sprite.Length;
            Sprite.Reset();
            attackSnd.Play3D(actor.Position);

            // Normal shots go along the current look direction, which is also sent to all.
            ShootArrow(lookDir);
            Network.SendToAll("PlayerAttack", lookDir);
        }

        private void ShootArrow(Vector2 dir)
        {
            // Local shots pass husk as false; damage is scaled by damageMul and truncated.
            var pr = ProduceProjectile(actor, actor.Position, projectile, (int)(dmg * damageMul), penetration, hitSnd, critChance, false);
            pr.SetDirection(dir.X, dir.Y);
            EnemyHiveMind.Instance.BaseWorld.Place(pr.Position.X, pr.Position.Y, pr);
        }

        public static WorldProjectile ProduceProjectile(WorldActor owner, Vector2 pos, ProjectileType projectile, int dmg, int penetration, Sound hitSnd, float critChance, bool husk)
        {
            // Copy() is called on each flight sprite for every new projectile, and on destroy
            // sprites only where the slot isn't null, so null slots stay null.
            var sprites = new Sprite[projectile.Sprites.Length];
            for (var i = 0; i < projectile.Sprites.Length; i++)
                sprites[i] = projectile.Sprites[i].Copy();
            var destroySprites = new Sprite[projectile.DestroySprites.Length];
            for (var i = 0; i < projectile.DestroySprites.Length; i++)
                if (projectile.DestroySprites[i] != null)
                    destroySprites[i] = projectile.DestroySprites[i].Copy();

            // The object initializer sets Position to the spawn point after construction.
            return new RangerProjectile(husk, sprites, destroySprites,
                dmg, projectile.Speed, owner, projectile.CollisionSize, penetration, hitSnd, critChance) { Position = pos };
        }
    }
}
