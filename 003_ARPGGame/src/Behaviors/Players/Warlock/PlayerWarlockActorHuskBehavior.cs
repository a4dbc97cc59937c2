/*
 * Stands in for a warlock controlled on another machine. It draws that player's cast animations
 * and replays the warlock's abilities when the Net methods are called with received data, but
 * deals no damage itself. The lightning ball, life-steal nova and storm it spawns all get zero
 * damage, and the ball is also flagged as a husk, so they only show effects. NetLightningStrike
 * draws the bolts that the owning side reports. The casting field is set by each cast and counted
 * down in DoUpdate, and it switches the Sprite property between the base sprites and the
 * per-direction cast sprites.
 */
using System.Collections.Generic;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.Audio;
using ARPGGame.Behaviors.HitEffects;
using OpenTK;
using HitEffect = ARPGGame.ActorBehaviors.HitEffects.HitEffects;

namespace ARPGGame.Behaviors.Players.Warlock
{
    class PlayerWarlockActorHuskBehavior : PlayerActorHuskBehavior
    {
        #region Vars
        int poisonDur;
        Sprite poisonParticle;
        ProjectileType lightningProj;
        Sprite lightningParticle;
        Sound lightningSnd;
        Sound castLightningSnd;
        ProjectileType stealProj;
        int stealDur;
        Sound stealSnd;
        int stormDur;
        Sound attackSnd;
        Sound hitSnd;

        /// <summary>
        /// Remaining cast animation time. It is positive while the cast sprite shows and is reduced
        /// by the elapsed ms in DoUpdate.
        /// </summary>
        int casting;
        /// <summary>
        /// Indexed by (int)Direction, with all eight entries filled in Initialize.
        /// </summary>
        Sprite[] castSprites;
        #endregion

        #region Properties
        public override Sprite Sprite
        {
            get
            {
                if (casting > 0)
                    return castSprites[direction];
                return base.Sprite;
            }
        }
        #endregion
        #region Constructor
        public PlayerWarlockActorHuskBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
            : base(player, resBank, lookDir)
        {
            lightningParticle = resBank.GetResource<Sprite>("effects/particles.xml:blue-glimmer");
            poisonParticle = resBank.GetResource<Sprite>("effects/particles.xml:poison-particle");
            lightningProj = resBank.GetResource<ProjectileType>("projectiles/lightningball.xml");
            stealProj = resBank.GetResource<ProjectileType>("projectiles/lifesteal_shard.xml");
            attackSnd = resBank.GetResource<Sound>("sound/players.xml:warlock_attack");
            hitSnd = resBank.GetResource<Sound>("sound/players.xml:warlock_hit");
            castLightningSnd = resBank.GetResource<Sound>("sound/players.xml:warlock_cast_lightning");
            lightningSnd = resBank.GetResource<Sound>("sound/players.xml:warlock_lightning");
            stealSnd = resBank.GetResource<Sound>("sound/players.xml:warlock_lifesteal_nova");
        }
        #endregion
        #region Methods
        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            base.Initialize(actor, sprites);

            casting = 0;
            castSprites = new Sprite[8];
            // Each key must be present in sprites, because the Dictionary indexer throws
            // KeyNotFoundException for a missing one.
            castSprites[(int)Direction.West] = sprites["west-cast"];
            castSprites[(int)Direction.Northwest] = sprites["northwest-cast"];
            castSprites[(int)Direction.North] = sprites["north-cast"];
            castSprites[(int)Direction.Northeast] = sprites["northeast-cast"];
            castSprites[(int)Direction.East] = sprites["east-cast"];
            castSprites[(int)Direction.Southeast] = sprites["southeast-cast"];
            castSprites[(int)Direction.South] = sprites["south-cast"];
            castSprites[(int)Direction.Southwest] = sprites["southwest-cast"];
        }
        public override void RefreshTweakData(ResourceBank resBank)
        {
            base.RefreshTweakData(resBank);

            poisonDur = PlayerInfo.TweakData.GetInteger("poison-dur", 1);
            // Life-steal and storm durations are scaled by 1000, while poison-dur is used as read.
            // The storm counts its duration down in milliseconds, so a storm-dur of 3 gives 3000
            // ms.
            stealDur = PlayerInfo.TweakData.GetInteger("lifesteal-dur", 1) * 1000;
            stormDur = PlayerInfo.TweakData.GetInteger("storm-dur", 1) * 1000;
        }
        public override void Attack(WorldActor actor)
        {
            attacking = 1;
            attacking = Sprite.Length;
            Sprite.Reset();

            attackSnd.Play3D(actor.Position);
        }
        protected override bool DoUpdate(int ms)
        {
            // The countdown may go below zero, and any value at or below zero counts as not
            // casting.
            if (casting > 0)
                casting -= ms;
            // Returns true once the player is dead.
            return PlayerInfo.Dead;
        }
        public override IBuff GetHitEffect(uint effectId)
        {
            // Maps effect ids to buffs with zero damage, so the husk's effects only show
            // particles. Any other id gives null.
            if (effectId == (uint) HitEffect.Poison)
                return new PoisonHitEffect(actor, poisonDur, 0, poisonParticle);
            else if (effectId == (uint) HitEffect.LifestealPoison)
                return new LifestealPoisonHitEffect(actor, stealDur, 0, 0, poisonParticle);
            return null;
        }
        public void NetLightning(Vector2 dir)
        {
            SetLookDir(dir);
            castLightningSnd.Play3D(actor.Position);

            // Built as a husk with zero damage and zero bounces, so the ball only shows its flight
            // and burst. The chain bolts arrive separately through NetLightningStrike.
            WorldProjectile proj = PlayerWarlockActorBehavior.ProduceLightningBall(actor, actor.Position, lightningProj, lightningParticle, lightningSnd, true, 0, 0);
            // Uses lookDir as just set by SetLookDir from the received direction.
            proj.SetDirection(lookDir.X, lookDir.Y);
            EnemyHiveMind.Instance.BaseWorld.Place(proj.Position.X, proj.Position.Y, proj, false);

            // Setting casting to 1 first makes the Sprite getter return the cast sprite. Length
            // and Reset then read and restart the cast animation, so the countdown becomes that
            // animation's length.
            casting = 1;
            casting = Sprite.Length;
            Sprite.Reset();
        }
        public void NetLightningStrike(bool stormStrike, Vector2 from, Vector2 to)
        {
            // Storm bolts and chain bolts share the same particle line but differ in burst size,
            // lifetime, count and light. These values match those the storm and the chain strike
            // use when drawing locally.
            if (stormStrike)
            {
                ParticleSystem.Instance.SpawnParticleLine(from, to, lightningParticle, 10, 0.2f, 0.1f, 100);
                ParticleSystem.Instance.SpawnParticleSpawner(to, 0.2f, lightningParticle, Vector2.Zero, 2f, 0.7f, 125, 3, 100, PlayerWarlockActorBehavior.stormStrikeLight);
            }
            else
            {
                ParticleSystem.Instance.SpawnParticleLine(from, to, lightningParticle, 10, 0.2f, 0.1f, 100);
                ParticleSystem.Instance.SpawnParticleSpawner(to, 0.1f, lightningParticle, Vector2.Zero, 2f, 0.3f, 75, 5, 100, PlayerWarlockActorBehavior.lightningLight);
            }
        }
        public void NetNova()
        {
            // Shot with zero damage and zero steal, so the shards' hit effects harm nothing here.
            PlayerWarlockActorBehavior.ShootNova(actor, stealProj, poisonParticle, stealDur, 0, 0);
            stealSnd.Play3D(actor.Position);

            casting = 1;
            casting = Sprite.Length;
            Sprite.Reset();
        }
        public void NetStorm()
        {
            casting = 1;
            casting = Sprite.Length;
            Sprite.Reset();

            // The storm gets zero damage, so it only follows the actor with clouds, sound and
            // light and never strikes.
            EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, new WarlockLightningStorm(actor.Position, actor, lightningParticle, stormDur, 0), false);
        }
        #endregion
    }
}
