/*
 * Runs the ranger's copy for other players: calls from the network and from Attack play sounds and
 * spawn arrows and bombs here. RefreshTweakData loads the bow, bomb, snare and spread settings
 * that the other methods use, so it must run before they do. NetSpread queues a ring of arrows
 * that DoUpdate fires one at a time while the channeling sprite shows. NetDodge starts a black
 * tint that DoUpdate fades out.
 */
using System;
using System.Collections.Generic;
using DortaZa;
using DortaZa.Audio;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using HitEffect = ARPGGame.ActorBehaviors.HitEffects.HitEffects;

namespace ARPGGame.Behaviors.Players.Ranger
{
    class PlayerRangerActorHuskBehavior : PlayerActorHuskBehavior
    {
        private Sprite channelingSprite;

        private int penetration;

        private ProjectileType projectile;

        private float bombSplash;

        private ItemType bombItem;

        private int growthDuration;
        private Sprite growthEffect;

        private int spreadArrows;

        private int spreadWaves;

        /// <summary>
        /// Arrows still to fire in the current spread. While it is above zero, Sprite returns the
        /// channeling sprite.
        /// </summary>
        private int spreadWaveCount;
        /// <summary>
        /// Milliseconds left until the next spread arrow is fired.
        /// </summary>
        private int spreadWaveCounter;
        private Sound spreadSnd;

        /// <summary>
        /// Tint strength from 0 to 1. NetDodge sets it to 1 and DoUpdate lowers it by 1 per 500 ms,
        /// so it is 0.5 after 250 ms.
        /// </summary>
        private float dodgeEffectColor;
        private Sound dodgeSnd;

        private Sound attackSnd;

        private Sound hitSnd;

        private Sound bombSnd;

        public override Color SpriteColor
        {
            get
            {
                // Blends the normal colour towards black by the dodge tint, so the tint has no
                // effect at 0.
                return BaseEnemyBehavior.ColorLerp(base.SpriteColor, Color.Black, dodgeEffectColor);
            }
        }

        public override Sprite Sprite
        {
            get
            {
                if (spreadWaveCount <= 0)
                    return base.Sprite;
                return channelingSprite;
            }
        }

        public PlayerRangerActorHuskBehavior(PlayerInfo player, ResourceBank resBank, OpenTK.Vector2 lookDir)
            : base(player, resBank, lookDir)
        {
            growthEffect = resBank.GetResource<Sprite>("effects/misc.xml:snare");
            attackSnd = resBank.GetResource<Sound>("sound/players.xml:ranger_shoot");
            hitSnd = resBank.GetResource<Sound>("sound/players.xml:ranger_hit");
            dodgeSnd = resBank.GetResource<Sound>("sound/players.xml:ranger_dodge");
            bombSnd = resBank.GetResource<Sound>("sound/players.xml:ranger_plant_bomb");
            spreadSnd = resBank.GetResource<Sound>("sound/players.xml:ranger_spread");
            dodgeEffectColor = 0;
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            base.Initialize(actor, sprites);
            channelingSprite = sprites["channeling"];
        }

        public override void RefreshTweakData(ResourceBank resBank)
        {
            base.RefreshTweakData(resBank);
            penetration = PlayerInfo.TweakData.GetInteger("bow-penetration", 1);
            projectile = resBank.GetResource<ProjectileType>(PlayerInfo.TweakData.GetString("bow-projectile", null));
            bombItem = resBank.GetResource<ItemType>(PlayerInfo.TweakData.GetString("bomb-item", null));
            bombSplash = PlayerInfo.TweakData.GetFloat("bomb-splash", 1);
            // Tweak value is in seconds and is stored in milliseconds, e.g. 1.5 becomes 1500.
            growthDuration = (int)(PlayerInfo.TweakData.GetFloat("growth-duration", 1) * 1000);
            spreadArrows = PlayerInfo.TweakData.GetInteger("spread-arrows", 1);
            spreadWaves = PlayerInfo.TweakData.GetInteger("spread-waves", 1);
            // Refreshing tweak data stops any spread that is in progress.
            spreadWaveCount = 0;
        }

        public override void Attack(WorldActor actor)
        {
            attacking = 1;
            attacking = Sprite.Length;
            Sprite.Reset();
            attackSnd.Play3D(actor.Position);
            ShootArrow(lookDir);
        }

        protected override bool DoUpdate(int ms)
        {
            if (spreadWaveCount > 0)
            {
                spreadWaveCounter -= ms;
                // One long update can span several arrow intervals, so the loop may fire more than
                // one arrow per call.
                while (spreadWaveCounter <= 0)
                {
                    spreadWaveCounter += channelingSprite.Length / spreadArrows;
                    spreadWaveCount--;
                    spreadSnd.Play3D(actor.Position);
                    const float initalAngle = 0;
                    // The remaining count picks the direction. With 4 arrows and 8 queued, the
                    // first shot has count 7, so i is 3 and the angle is 270°. The next shots go
                    // to 180°, 90° and 0°, and then the ring repeats.
                    int i = spreadWaveCount % spreadArrows;
                    float angle = (float)(Math.PI * 2 / spreadArrows) * i + initalAngle;
                    ShootArrow(new OpenTK.Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)));
                }
            }

            if (dodgeEffectColor > 0)
            {
                // Clamped so the tint never goes below zero.
                dodgeEffectColor = Math.Max(0, dodgeEffectColor - ms / 500f);
            }

            // The return value reports whether the player is dead.
            return PlayerInfo.Dead;
        }

        public override IBuff GetHitEffect(uint effectId)
        {
            // Only the snare id gives an effect, lasting growthDuration ms. Every other id returns
            // null.
            if (effectId == (uint) HitEffect.Snare)
                return new HitEffects.SnareHitEffect(growthDuration, growthEffect);
            return null;
        }

        private void ShootArrow(OpenTK.Vector2 dir)
        {
            // Builds the arrow from the bow tweak data, with true as the last argument, then sets
            // its direction and places it into the world.
            WorldProjectile proj = PlayerRangerActorBehavior.ProduceProjectile(actor, actor.Position, projectile, 0, penetration, hitSnd, 0, true);
            proj.SetDirection(dir.X, dir.Y);
            EnemyHiveMind.Instance.BaseWorld.Place(proj.Position.X, proj.Position.Y, proj, false);
        }

        public void NetPlaceBomb(OpenTK.Vector2 pos)
        {
            WorldItem bomb = (WorldItem)bombItem.Produce(actor.Position);
            ((WorldItemBehaviors.WorldItemBombBehavior)bomb.Behavior).Configure(actor, 0, bombSplash);
            EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, bomb, false);
            bombSnd.Play3D(actor.Position);
        }

        public void NetDodge()
        {
            dodgeEffectColor = 1;
            dodgeSnd.Play3D(actor.Position);
        }

        public void NetSpread()
        {
            // For example, 2 waves of 4 arrows queues 8 shots, spaced a quarter of the channeling
            // sprite's length apart (integer division).
            spreadWaveCount = spreadWaves * spreadArrows;
            spreadWaveCounter = channelingSprite.Length / spreadArrows;
        }
    }
}
