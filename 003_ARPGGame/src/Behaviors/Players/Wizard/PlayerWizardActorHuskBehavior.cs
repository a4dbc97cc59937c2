/*
 * Spawns a wizard player's attacks into EnemyHiveMind's base world for a player actor: fireballs
 * from Attack, and spray, nova shards and meteors from the public NetSpray, NetNova and NetMeteor
 * methods. The constructor loads sprites and sounds, and Initialize picks the channeling sprite.
 * RefreshTweakData must run before any ability fires, because ranges, splash, counts and
 * projectile types all come from the player's tweak data. DoUpdate drives two timed states that
 * the Net methods only switch on: a meteor countdown (meteorCounter and meteorTimer) and a spray
 * flag with its own tick counter. Shared position tables, lights and projectile factories come
 * from PlayerWizardActorBehavior.
 */
using System;
using System.Collections.Generic;
using System.Text;
using OpenTK;
using DortaZa;
using DortaZa.Audio;
using DortaZa.WorldObjects;
using WorldObjectProducers = DortaZa.WorldObjects.WorldObjectProducers;
using HitEffect = ARPGGame.ActorBehaviors.HitEffects.HitEffects;

namespace ARPGGame.Behaviors.Players.Wizard
{
    class PlayerWizardActorHuskBehavior : PlayerActorHuskBehavior
    {
        private Sprite channelingSprite;

        private float splash;
        private float range;
        private Light projLight;
        private Light explLight;
        private Sound spraySnd;

        private float sprayDist;
        private int sprayCounter;
        private bool spraying;
        private Sprite sprayParticle;
        private SoundInstance spraySndI;

        private int novaShards;
        private int novaRange;
        private Sound novaSnd;
        private Sound iceShardHitSnd;
        private WorldObjectProducers.ProjectileType iceShard;
        private Sprite iceParticle;

        private int meteorCount;
        private int meteorCounter;
        private int meteorTimer;
        private Sprite meteorImg;
        private Sound meteorHitSnd;
        private Sound meterorSummonSnd;
        private Sprite meteorParticle;
        private Sprite meteorMarker;

        private int combustTime;
        private int combustDmg;

        private WorldObjectProducers.ProjectileType projectile;
        private Sprite fireParticle;

        private Sound attackSnd;
        private Sound hitSnd;

        public override DortaZa.Sprite Sprite
        {
            get
            {
                // While meteors are still queued, the channeling sprite is shown, so any
                // Sprite.Length read during a channel uses its length.
                if (meteorCounter > 0)
                    return channelingSprite;
                else
                    return base.Sprite;
            }
        }

        public PlayerWizardActorHuskBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
            : base(player, resBank, lookDir)
        {
            fireParticle = resBank.GetResource<Sprite>("effects/particles.xml:fire-particle");
            sprayParticle = resBank.GetResource<Sprite>("effects/particles.xml:spray-particle");
            iceParticle = resBank.GetResource<Sprite>("effects/particles.xml:ice-particle");
            meteorParticle = resBank.GetResource<Sprite>("effects/particles.xml:meteor-particle");
            meteorImg = resBank.GetResource<Sprite>("effects/meteor.xml:meteor");
            meteorMarker = resBank.GetResource<Sprite>("effects/player_effects.xml:meteor_marker");

            attackSnd = resBank.GetResource<Sound>("sound/players.xml:wizard_shoot");
            hitSnd = resBank.GetResource<Sound>("sound/players.xml:wizard_fireball_explode");
            spraySnd = resBank.GetResource<Sound>("sound/players.xml:wizard_spray");
            meterorSummonSnd = resBank.GetResource<Sound>("sound/players.xml:wizard_meteor_summon");
            meteorHitSnd = resBank.GetResource<Sound>("sound/players.xml:wizard_meteor_hit");
            novaSnd = resBank.GetResource<Sound>("sound/players.xml:wizard_nova");
            iceShardHitSnd = resBank.GetResource<Sound>("sound/players.xml:wizard_ice_shard_hit");
        }

        public override void Initialize(WorldActor actor, Dictionary<string, DortaZa.Sprite> sprites)
        {
            base.Initialize(actor, sprites);
            // The sprites dictionary must hold a "channeling" entry, or the indexer throws
            // KeyNotFoundException.
            this.channelingSprite = sprites["channeling"];
        }


        public override void RefreshTweakData(ResourceBank resBank)
        {
            base.RefreshTweakData(resBank);
            this.splash = PlayerInfo.TweakData.GetFloat("fireball-splash", 1);
            this.range = PlayerInfo.TweakData.GetFloat("fireball-range", 1);
            this.projectile = resBank.GetResource<WorldObjectProducers.ProjectileType>(PlayerInfo.TweakData.GetString("fireball-projectile", null));
            // The fireball lights are derived from splash, so this call must come after splash is
            // read.
            PlayerWizardActorBehavior.FireballLights(this.splash, out projLight, out explLight);

            sprayDist = PlayerInfo.TweakData.GetFloat("spray-dist", 1);
            novaRange = PlayerInfo.TweakData.GetInteger("nova-rng", 1);
            novaShards = PlayerInfo.TweakData.GetInteger("nova-shards", 1);
            iceShard = resBank.GetResource<WorldObjectProducers.ProjectileType>(PlayerInfo.TweakData.GetString("nova-projectile", null));
            
            meteorCount = PlayerInfo.TweakData.GetInteger("meteor-amount", 1);

            // The tweak value is in seconds and is stored in milliseconds, so 1.5 becomes 1500.
            combustTime = (int)(PlayerInfo.TweakData.GetFloat("combust-dur", 1) * 1000);
            combustDmg = PlayerInfo.TweakData.GetInteger("combust-dmg", 1);
        }

        public override void Attack(WorldActor actor)
        {
            attacking = 1;
            // The attack lasts one full cycle of the current sprite, and Reset restarts that
            // animation from its first frame.
            attacking = Sprite.Length;
            Sprite.Reset();
            attackSnd.Play3D(actor.Position, false, -1);
            ShootFireball(lookDir);
        }

        protected override bool DoUpdate(int ms)
        {
            if (meteorCounter > 0)
            {
                meteorTimer -= ms;
                if (meteorTimer <= 0)
                {
                    // Adding to the timer instead of assigning it keeps any overshoot, which
                    // spreads the meteors over about one second. For example, with meteorCount 5
                    // the first meteor drops after 100 ms and each of the rest 200 ms later.
                    meteorTimer += 1000 / meteorCount;
                    meteorCounter--;
                    RefreshSize();
                    meterorSummonSnd.Play3D(actor.Position, false, -1);
                    // The outer index needs meteorCount of at least 3 and within the table. The
                    // inner index counts meteors already dropped: with a count of 5, the first
                    // drop leaves meteorCounter at 4, which gives index 0, and the last drop
                    // leaves 0, which gives index 4.
                    Vector2 target = actor.Position + PlayerWizardActorBehavior.meteorPositions[meteorCount - 3][meteorCount - meteorCounter - 1];
                    // Each meteor starts from a point offset by (6, -24) from its target.
                    Vector2 src = target + new Vector2(6, -24);
                    WizardMeteor meteor = new WizardMeteor(0, actor, target, src, meteorImg, meteorParticle, 100,
                        PlayerWizardActorBehavior.meteorLight, PlayerWizardActorBehavior.meteorExplodeLight, meteorHitSnd);
                    EnemyHiveMind.Instance.BaseWorld.Place(target.X, target.Y, meteor, false);
                    // Each marker gets meteorMarker.Copy() rather than the shared sprite field.
                    MeteorMarker marker = new MeteorMarker(target, meteorMarker.Copy());
                    EnemyHiveMind.Instance.BaseWorld.Place(target.X, target.Y, marker, false);
                }
            }
            if (spraying)
            {
                sprayCounter -= ms;
                if (sprayCounter <= 0)
                {
                    // Every 100 ms the loop below emits four spray particles.
                    sprayCounter += 100;
                    double dir = Math.Atan2(lookDir.Y, lookDir.X);
                    for (int i = 0; i < 4; i++)
                    {
                        // The random factor lies in [-0.5, 0.5), and PiOver2 * 0.6 is 0.3π, so
                        // each particle deviates from the look direction by at most about ±27
                        // degrees.
                        double angle = dir + (float)(EnemyHiveMind.Random.NextDouble() - 0.5) * MathHelper.PiOver2 * 0.6f;
                        WizardSpray spray = new WizardSpray(true, actor.Position, sprayParticle, 0, sprayDist, 2, actor, 0.2f, PlayerWizardActorBehavior.sprayLight);
                        spray.SetDirection((float)Math.Cos(angle), (float)Math.Sin(angle));
                        EnemyHiveMind.Instance.BaseWorld.Place(spray.Position.X, spray.Position.Y, spray, false);
                    }
                }
            }
            // Returns the player's dead flag as the update result.
            return PlayerInfo.Dead;
        }

        public override IBuff GetHitEffect(uint effectId)
        {
            // Burn lasts combustTime milliseconds, while Frost uses fixed arguments. Any other
            // effect id yields null.
            if (effectId == (uint) HitEffect.Burn)
                return new global::ARPGGame.Behaviors.HitEffects.BurnHitEffect(actor, combustTime, 0, this.fireParticle);
            else if (effectId == (uint) HitEffect.Frost)
                return new global::ARPGGame.Behaviors.HitEffects.FrostHitEffect(5000, 0.33f, this.iceParticle);
            return null;
        }

        private void ShootFireball(OpenTK.Vector2 dir)
        {
            // The projectile is created at the actor's position and aimed afterwards, then placed
            // at its own reported position.
            WorldProjectile projectile = PlayerWizardActorBehavior.ProduceProjectile(actor, actor.Position, this.projectile,
                this.fireParticle, 0, range, splash, hitSnd, projLight, explLight, true);
            projectile.SetDirection(dir.X, dir.Y);
            EnemyHiveMind.Instance.BaseWorld.Place(projectile.Position.X, projectile.Position.Y, projectile, false);
        }

        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            // The spray sound loops, so it has to be stopped explicitly when the actor is
            // destroyed.
            if (spraySndI != null)
                spraySndI.Stop();
            base.OnDestroy(worldNode);
        }

        public void NetSpray(bool enable)
        {
            if (enable)
            {
                // Starting the counter at 100 delays the first spray burst until 100 ms of updates
                // have passed.
                sprayCounter = 100;
                spraying = true;
                // The instance returned by the looping Play3D call is kept so that disabling the
                // spray or destroying the actor can stop it.
                this.spraySndI = spraySnd.Play3D(actor.Position, true, -1);
                return;
            }
            // Disabling the spray clears the flag first, so DoUpdate emits no further particles.
            spraying = false;
            if (spraySndI != null)
            {
                spraySndI.Stop();
                spraySndI = null;
            }
        }

        public void NetNova()
        {
            novaSnd.Play3D(actor.Position, false, -1);
            int offset = 0;
            for (int i = 0; i < this.novaShards; i++)
            {
                // The shards are spread evenly around a full circle starting at angle 0, since
                // offset stays 0. For example, 8 shards fly out 45 degrees apart.
                float angle = MathHelper.TwoPi / (novaShards) * i + (offset);
                Vector2 dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                WorldProjectile projectile = PlayerWizardActorBehavior.ProduceIceShard(actor, actor.Position, iceShard,
                    iceParticle, novaRange, iceShardHitSnd, true);
                projectile.SetDirection(dir.X, dir.Y);
                EnemyHiveMind.Instance.BaseWorld.Place(projectile.Position.X, projectile.Position.Y, projectile, false);
            }
            attacking = 1;
            // The nova animation runs for two cycles of the current sprite.
            attacking = Sprite.Length * 2;
            Sprite.Reset();
        }

        public void NetMeteor()
        {
            // Starting the channel makes the Sprite getter switch to channeling at once. DoUpdate
            // drops the first meteor after 100 ms and then counts meteorCounter down to zero.
            meteorCounter = meteorCount;
            meteorTimer = 100;
            RefreshSize();
        }
    }
}
