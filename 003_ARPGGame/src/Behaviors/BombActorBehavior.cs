/*
 * Drives a stationary bomb enemy that reacts to how far its target is. Beyond maxRange it shows
 * its idle sprite, between maxRange and minRange it pulses faster as the target gets closer, and
 * inside minRange it counts down explodeDelay. When the countdown runs out it plays the explode
 * animation, and when that finishes DoUpdate calls Attack. Attack deals line-of-sight area damage
 * with falloff and reports the death over the network. On destruction, only a non-client spawns
 * the configured follow-up units and broadcasts each one.
 */
using System;
using OpenTK;
using System.Collections.Generic;
using System.Drawing;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.Networking;
using DortaZa.WorldObjects.WorldObjectProducers;
namespace ARPGGame.Behaviors {
    class BombActorBehavior : BaseEnemyBehavior {
        int dmg;
        CustomBuffProducer buff;
        /// <summary>
        /// exploding stays -1 until detonation and then holds the milliseconds left in the explode
        /// animation. explodeTimer only drains while the target is inside minRange and is reset to
        /// explodeDelay as soon as the target leaves.
        /// </summary>
        int exploding, explodeTimer, explodeDelay;
        float minRange, maxRange, dmgRange;
        int pulseStates, pulseState;
        ActorType spawnOnDeath;
        int spawnOnDeathCount;
        bool inactive;
        public override bool IsWalkable { get { return false; } }
        /// <summary>
        /// Sprite slots: 0 is idle, 1 is explode, and 2 onward are the pulse frames, so pulseState
        /// must stay below pulseStates.
        /// </summary>
        public override Sprite Sprite { get { return sprites[inactive ? 0 : (exploding > 0 ? 1 : 2 + pulseState)]; } }
        public BombActorBehavior(BehaviorData obj, ResourceBank resBank) : base(obj, resBank) {
            dmg = obj.Get("dmg").GetInteger();
            explodeDelay = obj.Get("explode-delay").GetInteger();
            explodeTimer = explodeDelay;
            minRange = obj.Get("min-range").GetFloat();
            maxRange = obj.Get("max-range").GetFloat();
            lookRange = aggroRange = maxRange;
            dmgRange = obj.Get("dmg-range").GetFloat();
            pulseStates = obj.Get("pulse-states").GetInteger();
            exploding = -1;
            inactive = true;
            string name = obj.Get("spawn-on-death").GetString();
            spawnOnDeath = name == null ? null : resBank.GetResource<ActorType>(name);
            SValue val = obj.Get("spawn-on-death-count");
            // A missing or non-integer count falls back to spawning one unit.
            spawnOnDeathCount = val.Type != SValueType.Integer ? 1 : val.GetInteger();
            val = obj.Get("buff");
            if (val.Type==SValueType.String) {
                buff = resBank.GetResource<CustomBuffProducer>(val.GetString());
            }
        }
        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites) {
            this.actor = actor;
			// Sets the slot layout that the Sprite property relies on, so the sprite set must
			// contain "default", "explode" and "pulse-0" up to "pulse-(pulseStates-1)".
			this.sprites = new Sprite[2 + pulseStates];
			this.sprites[0] = sprites["default"];
			this.sprites[1] = sprites["explode"];
			for (int i = 0; i < pulseStates; i++) {
				this.sprites[2 + i] = sprites["pulse-" + i];
			}
			RefreshSize();
        }
        protected override bool DoUpdate(int ms) {            
            if (exploding>0) {
                exploding -= ms;
                if (exploding<=0) {
                    Attack(actor);
                    return true;
                }
            } else {
                float dist = (actor.Position - target.Position).Length;
                inactive = true;
                // Inside minRange the fastest pulse is used and the fuse burns down.
                if (dist<minRange) {
                    inactive = false;
                    pulseState = 0;
                    explodeTimer -= ms;
                } else {
                    explodeTimer = explodeDelay;
                    // per maps the band between minRange and maxRange onto 0..1. With pulseStates
                    // 4 and per 0.5, pulseState is (int)(1.5)+1 = 2, and because per is below 1
                    // the result never exceeds pulseStates-1.
                    float per = (dist-minRange)/(maxRange-minRange);
                    if (per<1) {
                        inactive = false;
                        pulseState = (int)(per * (pulseStates - 1)) + 1;
                    }
                }
                if (explodeTimer<=0) {
                    inactive = false;
                    // Setting exploding first makes Sprite point at the explode sprite, so the
                    // following Reset restarts that animation.
                    exploding = sprites[1].Length - ms;
                    Sprite.Reset();
                }
            }
            if (Sprite.Update(ms)) {
                RefreshSize();
            }
            // Returning true reports the bomb as finished, either after the explosion or when its
            // health is gone.
            return Health <= 0;
        }
        public override void Attack(WorldActor actor) {
            Network.SendToAll("UnitDied", actor.NodeId);
            dead = true;
            // Keeps exploding positive so Sprite stays on the explode sprite, and the sprite is
            // pushed to its final moment.
            exploding = 1;
            Sprite.Reset();
            Sprite.Update(Sprite.Length - 1);
            if (deathSnd!=null) {
                deathSnd.Play3D(actor.Position);
            }
            List<WorldObject> results = new List<WorldObject>();
            RectangleF collisionRange = new RectangleF(actor.Position.X - dmgRange, actor.Position.Y - dmgRange, dmgRange * 2, dmgRange * 2);
            PhysicsSystem.QueryRect(collisionRange, results.Add);
            Vector2 pos = actor.Position;
            float r2 = dmgRange * dmgRange;
            // The rectangle query is only a coarse filter; an object is damaged only if it is
            // within the circular radius and a ray from the bomb hits its body first.
            foreach (WorldObject obj in results) {
                if (obj==actor) continue;
                bool ray = false;
                float distLSq = ((pos - obj.Position).LengthSquared);
                if (distLSq<r2) {
                    ray = PhysicsSystem.RayCastTo(pos.X, pos.Y, obj.Position.X, obj.Position.Y).HitBody == obj.PhysicsBody;
                }
                if (ray) {
                    // Damage falls off with squared distance over squared radius, so it drops toward
                    // the edge. With dmg 100 and radius 4, a target at distance 2 takes
                    // 100 * (1 - 4/16) = 75 before DamageMul.
                    int val = (int)(dmg * (1 - distLSq / r2) * DamageMul);
                    if (buff==null) {
                        obj.Hit(actor, val);
                    } else {
                        obj.Hit(actor, val, buff.Produce(actor, false));
                    }
                }
            }
        }
        public override void OnDestroy(WorldNodeLeaf worldNode) {
            base.OnDestroy(worldNode);
            // Spawning happens only where Network.IsClient is false, and each spawn is broadcast
            // so other peers can create the same unit.
            if (spawnOnDeath!=null && spawnOnDeathCount>0 && !Network.IsClient) {
                Vector2 p = actor.Position;
                for (int i = 0; i < spawnOnDeathCount; i++) {
                    // Each offset lies within ±0.5 on each axis around the bomb's position.
                    float x = (float)EnemyHiveMind.Random.NextDouble() - 0.5f;
                    float y = (float)EnemyHiveMind.Random.NextDouble() - 0.5f;
                    Vector2 pos = p + new Vector2(x, y);
                    WorldObject unit = spawnOnDeath.Produce(pos);
                    EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, unit);
                    Network.SendToAll("SpawnUnit", ResourceBank.PathHash(spawnOnDeath.Name), unit.NodeId, pos);
                }
            }
        }
    }
}
