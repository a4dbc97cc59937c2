/*
 * Replays a remote thief player's actions on this machine. Network handlers rebuild smoke, knife
 * fan and chain effects through static helpers on PlayerThiefActorBehavior, and Attack shows the
 * directional knife-arc effect and plays its sound. A chain hit starts a charge, and DoUpdate
 * reads the shared chargePos, chargeDist and chainSprites state each frame, dropping links the
 * actor has passed and ending the charge when the actor leaves range. Every handler and OnDestroy
 * calls StopCharge first, so a new action or removal never leaves chain particles behind.
 * RefreshTweakData has to run before these handlers, because it loads the ranges, arc and
 * attackEffects array they read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FarseerPhysics.Dynamics;
using OpenTK;
using DortaZa;
using DortaZa.Audio;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.Behaviors.Players.Thief
{
    class PlayerThiefActorHuskBehavior : PlayerActorHuskBehavior
    {
        /// <summary>
        /// Indexed by direction, in the order west, northwest, north, northeast, east, southeast,
        /// south, southwest, as filled in RefreshTweakData.
        /// </summary>
        private Sprite[] attackEffects;

        private int kfanProjs;
        private float kfanArc;
        private ProjectileType kfanProj;
        private Sound kfanSnd;

        private Sprite dustParticle;
        private float smokeRange;
        private Sound smokeSnd;

        private float chainRange;
        private Sprite chainLink;
        private List<Particle> chainSprites;
        private Sound chainSnd;
        private Sound chainFailSnd;

        /// <summary>
        /// Null while no charge is active; otherwise the start point of the chain, from which
        /// DoUpdate measures how far the actor has travelled.
        /// </summary>
        private Vector2? chargePos;
        /// <summary>
        /// Chain length from a hit; the charge ends once the actor is this far or farther from
        /// chargePos.
        /// </summary>
        private float chargeDist;

        private Sound attackSnd;

        public PlayerThiefActorHuskBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
            : base(player, resBank, lookDir)
        {
            dustParticle = resBank.GetResource<Sprite>("effects/particles.xml:dust-particle");
            chainLink = resBank.GetResource<Sprite>("effects/misc.xml:chain-link");
            attackSnd = resBank.GetResource<Sound>("sound/players.xml:thief_attack");
            kfanSnd = resBank.GetResource<Sound>("sound/players.xml:thief_kfan");
            smokeSnd = resBank.GetResource<Sound>("sound/players.xml:thief_smoke");
            chainSnd = resBank.GetResource<Sound>("sound/players.xml:thief_chain");
            chainFailSnd = resBank.GetResource<Sound>("sound/players.xml:thief_chain_fail");
            chainSprites = new List<Particle>();
        }

        public override void RefreshTweakData(ResourceBank resBank)
        {
            base.RefreshTweakData(resBank);
            // The tweak value is in degrees and is converted to radians, so 90 becomes about
            // 1.571.
            kfanArc = PlayerInfo.TweakData.GetInteger("kfan-arc", 1) * (float)Math.PI / 180f;
            kfanProjs = PlayerInfo.TweakData.GetInteger("kfan-projs", 1);
            kfanProj = resBank.GetResource<ProjectileType>(PlayerInfo.TweakData.GetString("kfan-projectile"));

            smokeRange = PlayerInfo.TweakData.GetFloat("smoke-range", 1);
            chainRange = PlayerInfo.TweakData.GetFloat("chain-range", 1);

            string arcGfxPrefix = PlayerInfo.TweakData.GetString("knives-arc-gfx");
            // Eight entries, one per facing, so attackEffects[direction] in Attack always has a
            // slot.
            attackEffects = new Sprite[8];
            attackEffects[0] = resBank.GetResource<Sprite>(arcGfxPrefix + ":west");
            attackEffects[1] = resBank.GetResource<Sprite>(arcGfxPrefix + ":northwest");
            attackEffects[2] = resBank.GetResource<Sprite>(arcGfxPrefix + ":north");
            attackEffects[3] = resBank.GetResource<Sprite>(arcGfxPrefix + ":northeast");
            attackEffects[4] = resBank.GetResource<Sprite>(arcGfxPrefix + ":east");
            attackEffects[5] = resBank.GetResource<Sprite>(arcGfxPrefix + ":southeast");
            attackEffects[6] = resBank.GetResource<Sprite>(arcGfxPrefix + ":south");
            attackEffects[7] = resBank.GetResource<Sprite>(arcGfxPrefix + ":southwest");
        }

        public override void Attack(WorldActor actor)
        {
            StopCharge();
            attacking = 1;
            attacking = Sprite.Length;
            Sprite.Reset();
            var effPos = new Vector2(actor.Position.X, actor.Position.Y + 0.01f);
            // The arc sprite is copied so that this effect animates independently of the shared
            // resource.
            EnemyHiveMind.Instance.BaseWorld.Place(effPos.X, effPos.Y, new WorldEffect(effPos, attackEffects[direction].Copy(), 20),
                                                   false);
            attackSnd.Play3D(actor.Position, false);
        }

        protected override bool DoUpdate(int ms)
        {
            if (chargePos != null)
            {
                var delta = chargePos.Value - actor.Position;
                // Compares squared lengths to avoid a square root: with chargeDist 4, the charge
                // continues while the squared distance is below 16.
                if (delta.LengthSquared < chargeDist * chargeDist)
                {
                    if (chainSprites.Count > 0)
                    {
                        // Vector from the link at index 0 to the actor; delta points from the
                        // actor back toward the start.
                        var lastSpriteDir = actor.Position - chainSprites[0].Position;
                        // A negative dot product means the actor has moved past this link, away
                        // from the start, so the link is stopped and removed.
                        if (Vector2.Dot(lastSpriteDir, delta) < 0)
                        {
                            chainSprites[0].Stop();
                            chainSprites.RemoveAt(0);
                        }
                        else if (lastSpriteDir.LengthSquared > 0.5f)
                        {
                            StopCharge();
                        }
                    }
                }
                else
                {
                    StopCharge();
                }
            }
            return PlayerInfo.Dead;
        }

        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            StopCharge();
            // Chain particles are stopped before the base teardown runs.
            base.OnDestroy(worldNode);
        }

        public void NetSmoke()
        {
            StopCharge();
            PlayerThiefActorBehavior.SmokeEffect(actor.Position, smokeRange, dustParticle, smokeSnd);
        }

        public void NetKFan(Vector2 pos, Vector2 dir)
        {
            StopCharge();
            // Position and facing come from the message before firing, so the fan starts where the
            // sender was.
            SetPosition(pos.X, pos.Y);
            SetLookDir(dir);
            // The lambda creates one projectile at the actor's current position each time the
            // helper calls it.
            PlayerThiefActorBehavior.ShootKFan(actor, lookDir, kfanSnd, kfanProjs, kfanArc, () => kfanProj.Produce(actor, actor.Position));
        }

        public void NetChainMiss()
        {
            StopCharge();
            var from = actor.Position;
            // A miss is drawn as a full chainRange-length chain along the current facing.
            var to = actor.Position + lookDir * chainRange;
            PlayerThiefActorBehavior.ChainMiss(from, to, chainLink);
            chainFailSnd.Play3D(actor.Position, false);
        }

        public void NetChainHit(Vector2 from, Vector2 to)
        {
            StopCharge();
            // The actor snaps to the chain start, and chargeDist gets the whole chain length,
            // which DoUpdate then measures against.
            actor.Position = from;
            chargeDist = (to - from).Length;
            chargePos = from;
            var dif = to - from;
            var len = dif.Length;
            // Normalises dif to a unit direction, while len keeps the distance the links must
            // cover.
            dif /= len;
            PlayerThiefActorBehavior.PlaceChainPrites(from, dif, len, chainLink, chainSprites);
            chainSnd.Play3D(actor.Position, false);
        }

        /// <summary>
        /// Ends any charge and stops and clears every chain particle, which makes it safe to call
        /// even with no charge active.
        /// </summary>
        void StopCharge()
        {
            chargePos = null;
            foreach (var particle in chainSprites)
            {
                particle.Stop();
            }
            chainSprites.Clear();
        }
    }
}
