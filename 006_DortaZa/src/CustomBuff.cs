/*
 * Timed status effect on a world actor, configured by a CustomBuffProducer. Add starts the
 * producer's sub-effects and may pin the physics body in place. Update ticks those effects,
 * applies periodic damage or healing and mana changes, and counts down the lifetime. Remove
 * restores the body and stops the effects.
 */
using FarseerPhysics.Dynamics;
using OpenTK;
using System;
using System.Linq;
using DortaZa.WorldObjects;

namespace DortaZa {
	class CustomBuff : IBuff {
		CustomBuffProducer producer;
		int ttl;
		bool stunned;
		IBuffEffect[] effects;
		WorldObject owner;
		int dmgCounter;
		int manaCounter;

		public uint EffectId { get { return producer.Id; } }
		public Color ColorModifier { get { return producer.Color; } }
		public float SpeedModifier { get { return producer.SpeedMul; } }
		public float DamageModifier { get { return producer.DamageMul; } }
		public bool Stunned { get { return producer.Stun; } }

		internal CustomBuff(int duration, CustomBuffProducer producer, WorldObject owner, bool husk) {
			this.producer = producer;
			this.owner = owner;
			ttl = duration;

			// -1 turns periodic damage off, so husk buffs and producers with a non-positive
			// DamageFreq never tick.
			dmgCounter = -1;
			if (!husk && producer.DamageFreq > 0) dmgCounter = producer.DamageFreq;

			manaCounter = -1;
			if (!husk && producer.ManaFreq > 0) manaCounter = producer.ManaFreq;
		}

		public void Refresh(IBuff buff) {
			// Keeps the longer of the two remaining lifetimes, so re-applying a buff never
			// shortens it; the argument must be a CustomBuff or the cast throws.
			ttl = Math.Max(ttl, ((CustomBuff)buff).ttl);
		}

		public bool Update(int ms, WorldActor worldActor) {
			if (effects != null) foreach (var i in effects) i.Update(ms, worldActor);

			// Check if any additional effects (damage etc) should be applied
			if (dmgCounter > 0) {
				dmgCounter -= ms;
				if (dmgCounter <= 0) {
					// Carries the overshoot into the next period but fires at most once per call:
					// with DamageFreq 500, counter 100 and ms 150, the counter becomes 450. A gap
					// longer than a full period clamps to 1, so the next Update fires again.
					dmgCounter = Math.Max(dmgCounter + producer.DamageFreq, 1);
					// Zero or negative Damage heals by its negation.
					if (producer.Damage > 0) {
						worldActor.Hit(owner, producer.Damage, null, producer.CanKill);
					} else {
						// Heal
						worldActor.Behavior.Heal(-producer.Damage);
					}
				}
			}
			if (manaCounter > 0) {
				manaCounter -= ms;
				if (manaCounter <= 0) {
					manaCounter = Math.Max(manaCounter + producer.ManaFreq, 1);
					worldActor.Behavior.ManaChange(-producer.ManaDamage);
				}
			}


			ttl -= ms;
			// False tells the caller the buff has expired.
			return ttl > 0;
		}

		public void Add(WorldActor actor) {
			// Apply all effects
			if (producer.Effects != null) {
				effects = new IBuffEffect[producer.Effects.Length];
				int i = 0;
				foreach (IBuffEffectProducer prod in producer.Effects) {
					IBuffEffect ef = prod.Produce(actor);
					ef.Start(actor);
					effects[i++] = ef;
				}
			}

			// Stun or snare holds the body in place
			if (producer.Stun || producer.Snare) {
				if (!actor.PhysicsBody.IsStatic) {
					actor.PhysicsBody.IsStatic = true;
					// Records that this buff made the body static, so Remove restores it only in
					// that case.
					stunned = true;
				}
			}
		}

		public void Remove(WorldActor actor) {
			if (stunned) actor.PhysicsBody.IsStatic = actor.PhysicsBody.OriginallyStatic;

			// Remove all effects
			if (effects != null) foreach (var i in effects) i.Stop(actor);
		}

		public void OnDestroy(WorldActor actor) {

		}
	}
}
