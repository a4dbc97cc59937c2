/*
 * Plays a knight's visuals and sounds when driven by Attack, NetHeal and NetWhirlwind calls rather
 * than by reading controls or dealing damage. The constructor loads fixed sounds and effect
 * sprites, Initialize takes the channeling and whirlwind sprites, and RefreshTweakData builds the
 * heal particle spawners and the eight sword-arc sprites; DoUpdate, NetHeal(false) and OnDestroy
 * all touch the spawners, so RefreshTweakData must run first. The Sprite override and DoUpdate
 * read the whirlwind timer and healing flag that the Net methods set. While healing, each update
 * moves one spawner onto every wounded player in range.
 */
using System.Collections.Generic;
using ARPGGame.Behaviors.HitEffects;
using OpenTK;
using DortaZa;
using DortaZa.Audio;
using DortaZa.WorldObjects;
using HitEffect = ARPGGame.ActorBehaviors.HitEffects.HitEffects;

namespace ARPGGame.Behaviors.Players.Knight
{
    class PlayerKnightActorHuskBehavior : PlayerActorHuskBehavior
    {
        private Sprite channelingSprite, whirlwindSprite;
        private bool healing;
        private ParticleSpawner[] pSpawners;
        private Sprite healFx;
        private ObjectAttachedEffect healFxI;
        private Sprite[] attackEffects;
        private int whirlDur, whirlTimer;

        private Sound whirlSnd;
        private SoundInstance whirlSndI;
        private Sound attackSnd, healSnd;
        private SoundInstance healSndI;
        private Sprite dustParticle, bashEffect;

        public override Sprite Sprite
        {
            // The whirlwind pose wins over the heal channeling pose, which wins over the base
            // sprite.
            get { return whirlTimer > 0 ? whirlwindSprite : (healing ? channelingSprite : base.Sprite); }
        }

        public PlayerKnightActorHuskBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
            : base(player, resBank, lookDir)
        {
            dustParticle = resBank.GetResource<Sprite>("effects/particles.xml:dust-particle");
            bashEffect = resBank.GetResource<Sprite>("effects/misc.xml:stun");
            healFx = resBank.GetResource<Sprite>("effects/player_effects.xml:knight_heal_range");

            attackSnd = resBank.GetResource<Sound>("sound/players.xml:knight_attack");
            healSnd = resBank.GetResource<Sound>("sound/players.xml:knight_heal");
            whirlSnd = resBank.GetResource<Sound>("sound/players.xml:knight_whirlwind");
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            base.Initialize(actor, sprites);
            channelingSprite = sprites["channeling"];
            whirlwindSprite = sprites["whirlwind"];
        }

        public override void RefreshTweakData(ResourceBank resBank)
        {
            base.RefreshTweakData(resBank);

            var healParticle = resBank.GetResource<Sprite>("effects/particles.xml:player_heal");
            // One spawner per entry of GameBase.Instance.Players, matched by list index in
            // DoUpdate, so that list must hold no more than four players.
            pSpawners = new ParticleSpawner[4];
            for (var i = 0; i < pSpawners.Length; i++)
            {
                pSpawners[i] = ParticleSystem.Instance.SpawnParticleSpawner(
                    Vector2.Zero, 0.25f, healParticle, -Vector2.UnitY, 0, 0.1f, int.MaxValue, 15, 25, PlayerKnightActorBehavior.healLight);
                // Spawners start disabled and are switched on only by DoUpdate while healing.
                if (pSpawners[i] != null) pSpawners[i].Enabled = false;
            }

            var fx = PlayerInfo.TweakData.GetString("sword-arc-gfx", null);
            // Attack indexes this array by the inherited direction, so slots run from west
            // clockwise through north, east and south, and direction must stay within 0 to 7.
            attackEffects = new Sprite[8];
            attackEffects[0] = resBank.GetResource<Sprite>(fx + ":west");
            attackEffects[1] = resBank.GetResource<Sprite>(fx + ":northwest");
            attackEffects[2] = resBank.GetResource<Sprite>(fx + ":north");
            attackEffects[3] = resBank.GetResource<Sprite>(fx + ":northeast");
            attackEffects[4] = resBank.GetResource<Sprite>(fx + ":east");
            attackEffects[5] = resBank.GetResource<Sprite>(fx + ":southeast");
            attackEffects[6] = resBank.GetResource<Sprite>(fx + ":south");
            attackEffects[7] = resBank.GetResource<Sprite>(fx + ":southwest");

            // Tweak value is in seconds; 3 becomes 3000 ms for the whirlwind timer.
            whirlDur = PlayerInfo.TweakData.GetInteger("whirl-dur", 1) * 1000;
        }

        public override void Attack(WorldActor actor)
        {
            attacking = 1;
            attacking = Sprite.Length;
            Sprite.Reset();

            var pos = new Vector2(actor.Position.X, actor.Position.Y + 0.01f);
            EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, new WorldEffect(pos, attackEffects[direction].Copy(), 20));
            attackSnd.Play3D(actor.Position);
        }

        protected override bool DoUpdate(int ms)
        {
            if (whirlTimer > 0)
            {
                // Spawns dust when the timer's remainder modulo 125 is no more than this tick's
                // ms, so about once per 125 ms. For example, timer 3010 and ms 16 give 10 - 16 < 0
                // and spawn; the next tick at 2994 gives 119 - 16 > 0 and does not.
                if (whirlTimer % 125 - ms <= 0)
                    ParticleSystem.Instance.SpawnParticles(actor.Position, dustParticle, Vector2.Zero, 2, 4, 0.2f, 1, 20);
                // Keeps the looping whirlwind sound on the moving actor.
                if (whirlSndI != null) whirlSndI.Position = actor.Position;
                whirlTimer -= ms;
                // Only stop the looping sound once the timer has expired; a new NetWhirlwind
                // before then stops the old one and replaces the handle.
                if (whirlTimer <= 0 && whirlSndI != null) { whirlSndI.Stop(); whirlSndI = null; }
            }

            if (healing)
            {
                // i advances for every player, skipped ones included, so each spawner stays tied
                // to the same list slot.
                var i = 0;
                foreach (var p in GameBase.Instance.Players)
                {
                    // Compares squared distances so no square root is needed: a player whose
                    // offset position is 3 units from the knight gives 9 < 12.25 and gets
                    // particles.
                    if (p.Actor != null && !p.Dead && !p.FullHealth &&
                        ((p.Actor.Position + PlayerKnightActorBehavior.HealOffset - actor.Position).LengthSquared < 3.5f * 3.5f))
                    {
                        pSpawners[i].Enabled = true;
                        pSpawners[i].Position = p.Actor.Position;
                    }
                    else pSpawners[i].Enabled = false;
                    i++;
                }
            }

            return PlayerInfo.Dead;
        }

        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            // Stops the looping sound and effects so they don't run on after the actor is gone.
            if (healSndI != null) healSndI.Stop();
            if (healFxI != null) healFxI.Stop();
            if (whirlSndI != null) whirlSndI.Stop();
            for (var i = 0; i < pSpawners.Length; i++)
                pSpawners[i].Enabled = false;
            base.OnDestroy(worldNode);
        }

        public override IBuff GetHitEffect(uint effectId)
        {
            // Only the stun id yields a buff, a 2000 ms stun shown with the bash sprite; every
            // other id returns null.
            if (effectId == (uint) HitEffect.Stun) return new StunHitEffect(2 * 1000, bashEffect);
            return null;
        }

        public void NetHeal(bool enable)
        {
            if (enable)
            {
                healing = true;
                // Looping 3D sound; its handle is kept so NetHeal(false) or OnDestroy can stop it.
                healSndI = healSnd.Play3D(actor.Position, true);
                healFxI = new ObjectAttachedEffect(actor, PlayerKnightActorBehavior.HealOffset, null, healFx.Copy(), true, 18);
                // Plays until Stop is called by NetHeal(false) or OnDestroy.
                healFxI.SetPlaytime(int.MaxValue);
                EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, healFxI);
            }
            else
            {
                healing = false;
                if (healSndI != null)
                {
                    healSndI.Stop();
                    healSndI = null;
                }
                if (healFxI != null)
                {
                    healFxI.Stop();
                    healFxI = null;
                }
                for (var i = 0; i < pSpawners.Length; i++)
                    pSpawners[i].Enabled = false;
            }
        }

        public void NetWhirlwind()
        {
            // Each call restarts the full duration, so repeated whirlwinds extend rather than
            // stack.
            whirlTimer = whirlDur;
            // Stops the previous loop first so only one whirlwind sound plays at a time.
            if (whirlSndI != null) whirlSndI.Stop();
            whirlSndI = whirlSnd.Play3D(actor.Position, true);
        }
    }
}
