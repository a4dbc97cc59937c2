/*
 * Stuns an actor for a countdown in milliseconds. While the buff is active it reports zero speed,
 * unchanged damage, a white tint and the stunned flag, and each Update keeps the actor's physics
 * body static. Add places a copy of the effect sprite at the actor that plays for the remaining
 * time. Remove puts back the body's original static flag and stops that sprite. Refresh keeps the
 * longer of the two remaining times.
 */
using System;
using ARPGGame;
using OpenTK;
using DortaZa;
using DortaZa.WorldObjects;
using HitEffect = ARPGGame.ActorBehaviors.HitEffects.HitEffects;


namespace ARPGGame.Behaviors.HitEffects
{
    public class StunHitEffect : IBuff
    {
        /// <summary>
        /// Remaining stun time in milliseconds. Update counts it down, and Add reads it as the
        /// effect sprite's playtime.
        /// </summary>
        private int ttl;
        Sprite effect;
        WorldEffect worldEffect;

        #region IBuff Members

        public Color ColorModifier
        {
            get { return Color.White; }
        }
        public float SpeedModifier
        {
            get { return 0; }
        }
        public float DamageModifier
        {
            get { return 1; }
        }
        public bool Stunned
        {
            get { return true; }
        }
        public uint EffectId
        {
            get { return (uint) HitEffect.Stun; }
        }

        public StunHitEffect(int time, Sprite effect)
        {
            this.ttl = time;
            this.effect = effect;
        }


        public void Refresh(IBuff buff)
        {
            // The incoming buff is cast to StunHitEffect and the longer time is kept. For example,
            // 300 ms left and a new stun of 1000 ms gives 1000.
            this.ttl = Math.Max(ttl, ((StunHitEffect)buff).ttl);
        }

        public bool Update(int ms, DortaZa.WorldObjects.WorldActor worldActor)
        {
            ttl -= ms;
            // The body is set static on every tick so the actor stays frozen. The buff ends once
            // ttl is zero or below: 16 ms left with a 20 ms tick gives -4, and Update returns
            // false.
            worldActor.PhysicsBody.IsStatic = true;
            return ttl > 0;
        }

        public void Add(DortaZa.WorldObjects.WorldActor actor)
        {
            Vector2 pos = actor.Position + new Vector2(0, 0.01f);
            // The sprite is copied so this stun plays its own instance and not the shared
            // template.
            Sprite sprite = effect.Copy();
            this.worldEffect = new WorldEffect(pos, sprite, actor.Layer, null);
            worldEffect.SetPlaytime(this.ttl);
            EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, worldEffect, false);

        }

        public void Remove(DortaZa.WorldObjects.WorldActor actor)
        {
            // Restores the body's own setting, so a body that was static before the stun stays
            // static.
            actor.PhysicsBody.IsStatic = actor.PhysicsBody.OriginallyStatic;
            if (worldEffect != null)
            {
                worldEffect.Stop();
            }
        }

        public void OnDestroy(DortaZa.WorldObjects.WorldActor actor)
        {

        }

        #endregion
    }
}
