/*
 * Concrete skills for the composite enemy. Passive ones (armor, retaliate, drop) react in
 * OnDamaged and announce a proc with CompositeActorDoSkill so other instances replay its sound and
 * effect through NetSyncDo. Active ones implement ActivateSkill, which runs on each instance that
 * ran the cast; blink, teleport, summon and event return early where Network.IsClient is true, and
 * the first three send their outcome with CompositeActorDoSkillPos or CompositeActorDoSkillData.
 * Channelled skills (ground hit, whirlnova, whirlwind, spew) keep a counter that makes Channeling
 * true and do their per-tick work in Channel, and those with looping sounds stop them in Destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using OpenTK;

using  DortaZa;
using  DortaZa.Audio;
using  DortaZa.WorldObjects;
using  DortaZa.WorldObjects.ScriptNodes;
using  DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.Networking;


namespace ARPGGame.Behaviors.Enemies.Composite
{
    partial class CompositeActorBehavior
    {
        /// <summary>
        /// Passive damage reduction: on a successful roll it lowers the incoming damage.
        /// </summary>
        private class ArmorSkill : CompositeActorBehaviorPassiveSkill
        {
            float chance;
            int dmgSub;
            float dmgMul;

            public ArmorSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                // chance is an integer percentage in the data: 25 gives a 0.25 probability per
                // hit.
                chance = data.Get("chance").GetInteger() / 100f;
                dmgSub = data.Get("dmg-sub").GetInteger();
                dmgMul = data.Get("dmg-mul").GetFloat();
            }

            public override void OnDamaged(WorldObject attacker, ref int dmg, ref IBuff buff, ref bool canKill)
            {
                // SkillAvailable is checked before the random roll, so rolls happen only while
                // uses remain and the cooldown is over; hits without an attacker or with damage of
                // 0 or less never trigger it.
                if (attacker != null && SkillAvailable() && EnemyHiveMind.Random.NextDouble() < chance && dmg > 0)
                {
                    UsedSkill();

                    this.PlaySound();
                    this.PlayEffect();

                    // Other instances only replay the use, sound and effect; the damage change
                    // happens here alone.
                    Network.SendToAll("CompositeActorDoSkill", this.actor.NodeId, this.SkillId);
                    // Damage becomes (dmg - dmgSub) * dmgMul rounded half up, never below 1: 20
                    // with dmg-sub 5 and dmg-mul 0.5 gives 15 * 0.5 + 0.5 = 8.
                    dmg = Math.Max(1, (int)((dmg - dmgSub) * dmgMul + 0.5f));
                }
            }

            /// <summary>
            /// Replay on another instance charges a use so usage counts and cooldowns stay in step,
            /// then plays the feedback.
            /// </summary>
            public override void NetSyncDo()
            {
                UsedSkill();
                this.PlaySound();
                this.PlayEffect();
            }
        }

        /// <summary>
        /// Jumps the caster a fixed distance away from its target, or toward it when that way is
        /// blocked.
        /// </summary>
        private class BlinkSkill : CompositeActorBehaviorSkill
        {
            private Sprite effect;
            float dist;

            public BlinkSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                dist = data.Get("dist").GetFloat();

                var et = data.Get("effect");
                if (et.Type == SValueType.String)
                {
                    effect = resBank.GetResource<Sprite>(et.GetString());
                }
            }

            protected override void ActivateSkill()
            {
                // Only the instance where Network.IsClient is false picks the destination; others
                // receive it.
                if (Network.IsClient)
                {
                    return;
                }

                // Direction from target to caster scaled to dist: caster at (0,0), target at (3,0)
                // and dist 2 give dir (-2,0), so the first try lands at (-2,0) and the fallback at
                // (2,0).
                Vector2 dir = this.actor.Position - this.behavior.target.Position;
                dir.Normalize();
                dir *= dist;

                Vector2? newPos = null;
                if (PhysicsSystem.QueryRayWalkable(this.actor.Position, this.actor.Position + dir))
                {
                    newPos = this.actor.Position + dir ;
                }
                else if (PhysicsSystem.QueryRayWalkable(this.actor.Position, this.actor.Position - dir))
                {
                    newPos = this.actor.Position - dir;
                }

                // If both rays are blocked the blink does nothing and nothing is sent.
                if (newPos != null)
                {
                    // The position is broadcast and applied locally through the same NetSyncDo.
                    Network.SendToAll("CompositeActorDoSkillPos", this.actor.NodeId, this.SkillId, newPos.Value);
                    this.NetSyncDo(newPos.Value);
                }
            }

            public override void NetSyncDo(Vector2 pos)
            {
                this.PlaySound();

                // Effects play at the old and the new position before the actor moves.
                if (this.effect != null)
                {
                    CompositeActorBehavior.CompositeActorBehaviorSkill.PlayEffect(this.effect, this.actor.Position);
                    CompositeActorBehavior.CompositeActorBehaviorSkill.PlayEffect(this.effect, pos);
                }

                this.actor.Position = pos;
            }
        }

        /// <summary>
        /// Applies a buff to actors in a square around the caster, optionally limited to one
        /// category.
        /// </summary>
        private class BuffSkill : CompositeActorBehaviorSkill
        {
            private CustomBuffProducer buff;
            float range;
            ActorCategory? category;

            public BuffSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                buff = resBank.GetResource<CustomBuffProducer>(data.Get("buff").GetString());
                range = data.Get("cast-range").GetFloat();
                var et = data.Get("category");
                if (et.Type == SValueType.String)
                {
                    // The category name must match an ActorCategory member; Enum.Parse throws
                    // otherwise.
                    category = (ActorCategory)Enum.Parse(typeof(ActorCategory), et.GetString());
                }
            }

            protected override void ActivateSkill()
            {
                this.PlaySound();

                // Sound plays on every instance, but buffs are applied only where Network.IsClient
                // is false unless the category is Player, in which case each instance applies
                // them.
                if ((!category.HasValue || category.Value != ActorCategory.Player) && Network.IsClient)
                {
                    return;
                }

                // The query area is an axis-aligned square of side 2 * range centred on the
                // caster, so its corners reach range times the square root of 2.
                RectangleF rect = new RectangleF(this.actor.Position.X - range, this.actor.Position.Y - range, range * 2, range * 2);
                PhysicsSystem.QueryRect(rect, (WorldObject obj) =>
                {
                    var act = obj as WorldActor;
                    if (act == null)
                    {
                        return;
                    }
                    // With a category set, only actors of exactly that category are buffed.
                    if (category != null)
                    {
                        if (category != act.Category)
                        {
                            return;
                        }
                    }
                    var aib = act.Behavior as BaseEnemyBehavior;
                    if (aib != null)
                    {
                        // Enemies that are dead or ignore hit effects are skipped; actors with
                        // other behaviors are not checked.
                        if (aib.IsDead || aib.IgnoreHitEffects)
                        {
                            return;
                        }
                    }
                    // The buff is delivered as a zero-damage hit, with a freshly produced buff for
                    // each actor.
                    act.Hit(this.actor, 0, this.buff.Produce(this.actor), true);
                });
            }
        }

        /// <summary>
        /// Damages everything in line of sight within splash, scaled down with distance, and can
        /// kill the caster afterwards.
        /// </summary>
        private class ExplodeSkill : CompositeActorBehaviorSkill
        {
            private int dmg;
            private float splash;
            private bool suicide;
            private Light light;
            private CustomBuffProducer buff;
            private Sprite effect;
            private Sprite particle;
            private ActorCategory? category;
            /// <summary>
            /// Object the current raycast is aimed at; BombSplash reads it so the ray does not pass
            /// through the very object it is looking for.
            /// </summary>
            private WorldObject lookingFor;

            public ExplodeSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                this.splash = data.Get("splash").GetFloat();
                this.dmg = data.Get("dmg").GetInteger();
                var et = data.Get("buff");
                if (et.Type == SValueType.String)
                {
                    this.buff = resBank.GetResource<CustomBuffProducer>(et.GetString());
                }
                et = data.Get("effect");
                if (et.Type == SValueType.String)
                {
                    this.effect = resBank.GetResource<Sprite>(et.GetString());
                }
                et = data.Get("particle");
                if (et.Type == SValueType.String)
                {
                    this.particle = resBank.GetResource<Sprite>(et.GetString());
                }
                et = data.Get("category");
                if (et.Type == SValueType.String)
                {
                    category = (ActorCategory)Enum.Parse(typeof(ActorCategory), et.GetString());
                }
                et = data.Get("light");
                if (et.Type == SValueType.Object)
                {
                    light = Light.LoadLight(et.GetObject(), resBank);
                }
                et = data.Get("suicide");
                if (et.Type == SValueType.Boolean)
                {
                    suicide = et.GetBoolean();
                }
            }

            protected override void ActivateSkill()
            {
                this.PlaySound();

                CompositeActorBehavior.CompositeActorBehaviorSkill.PlayEffect(this.effect, this.actor.Position);

                if (particle != null)
                {
                    // With a particle sprite, two particle spawners sized by splash are started,
                    // the second carrying the light; with only a light, a spawner without
                    // particles carries it.
                    ParticleSystem.Instance.SpawnParticleSpawner(actor.Position, 0.15f, particle, Vector2.Zero, 2, this.splash * 0.2f, 50, 3, 100);
                    ParticleSystem.Instance.SpawnParticleSpawner(actor.Position, 0.15f, particle, Vector2.Zero, 2, this.splash * 0.3f, 75, 1, 100, this.light);
                }
                else if (this.light != null)
                {
                    ParticleSystem.Instance.SpawnParticleSpawner(actor.Position, 1, null, Vector2.Zero, 0, 0, 75, int.MaxValue, 100, this.light);
                }


                // Candidates are gathered first and processed after the query returns.
                var foundObjs = new List<WorldObject>();
                RectangleF rect = new RectangleF(this.actor.Position.X - this.splash, this.actor.Position.Y - this.splash, this.splash * 2, this.splash * 2);
                PhysicsSystem.QueryRect(rect, foundObjs.Add);

                Vector2 dir = new Vector2(0, 0);
                foreach (WorldObject foundObj in foundObjs)
                {
                    // Projectiles and the caster itself are never hit.
                    if (foundObj is WorldProjectile || foundObj == this.actor)
                    {
                        continue;
                    }

                    dir = foundObj.Position - this.actor.Position;
                    dir.Normalize();
                    lookingFor = foundObj;
                    // The ray runs from the caster toward the object for exactly splash units, so
                    // objects beyond splash or shielded by a blocking body are missed.
                    RaycastResult rr = PhysicsSystem.RayCastToWithIgnore(
                        this.actor.Position.X,
                        this.actor.Position.Y,
                        this.actor.Position.X + dir.X * this.splash,
                        this.actor.Position.Y + dir.Y * this.splash, this.BombSplash);
                    if (rr.HitBody == foundObj.PhysicsBody)
                    {
                        // Distance is measured to the ray's hit point minus 0.33, clamped at 0;
                        // damage is (1 - dist / splash) * dmg, at least 1. With splash 4, dmg 100
                        // and a hit point 2.33 away: dist 2, damage 50.
                        var dist = (this.actor.Position - rr.HitPosition).Length;
                        dist = Math.Max(0, dist - 0.33f);
                        var act = foundObj as WorldActor;
                        // Category filtering applies to actors; non-actor objects skip this check.
                        if (act != null && category != null)
                        {
                            if (category != act.Category)
                            {
                                continue;
                            }
                        }
                        // With dmg 0 nothing is hit, even if a buff is configured.
                        if (this.dmg > 0)
                        {
                            var buff2 = this.buff == null ? null
                                : this.buff.Produce(this.actor);
                            foundObj.Hit(
                                this.actor, Math.Max(1, (int)((1 - (dist / this.splash)) * dmg)), buff2);
                        }

                        if (act != null)
                        {
                            // Hit actors also get a particle burst pointed along the blast
                            // direction.
                            if (this.particle != null)
                            {
                                ParticleSystem.Instance.SpawnParticles(actor.Position,
                                    particle, dir, 4, 6, 1.2f, 0.2f, 4);
                            }
                        }
                    }
                }

                if (suicide)
                {
                    // Suicide comes after the blast, so the explosion lands before the caster's
                    // health drops to 0.
                    this.behavior.Health = 0;
                }
            }

            /// <summary>
            /// Returns true for shoot-through bodies, actors and projectiles, and false for the
            /// object being sought and for everything else; since the hit counts only when the ray
            /// reports that object's body, bodies this returns false for shield it.
            /// </summary>
            bool BombSplash(WorldObject obj)
            {
                if (obj == lookingFor)
                {
                    return false;
                }

                if (PhysicsSystem.IsShootThrough(obj.PhysicsBody))
                {
                    return true;
                }

                if (obj is WorldActor || obj is WorldProjectile)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// On a successful roll strikes back at the attacker without changing the incoming damage.
        /// </summary>
        private class RetaliateSkill : CompositeActorBehaviorPassiveSkill
        {
            int dmg;
            float chance;
            CustomBuffProducer buff;

            public RetaliateSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                this.dmg = data.Get("dmg").GetInteger();
                // Percentage chance: 30 becomes 0.3.
                chance = data.Get("chance").GetInteger() / 100f;
                var et = data.Get("buff");
                if (et.Type == SValueType.String)
                {
                    buff = resBank.GetResource<CustomBuffProducer>(et.GetString());
                }
            }

            public override void OnDamaged(WorldObject attacker, ref int dmg, ref IBuff buff, ref bool canKill)
            {
                if (attacker != null && SkillAvailable() && EnemyHiveMind.Random.NextDouble() < chance)
                {
                    UsedSkill();

                    this.PlaySound();
                    this.PlayEffect();

                    Network.SendToAll("CompositeActorDoSkill", this.actor.NodeId, this.SkillId);
                    // Counter damage scales with the behavior's damage multiplier and truncates:
                    // dmg 10 at 1.25 gives 12.
                    var tdmg = (int)(this.dmg * this.behavior.DamageMul);
                    if (this.buff == null)
                    {
                        attacker.Hit(this.actor, tdmg);
                    }
                    else
                    {
                        attacker.Hit(this.actor, tdmg, this.buff.Produce(actor));
                    }
                }
            }

            /// <summary>
            /// Replay on another instance charges a use and plays feedback; the counter hit happens
            /// only on the instance that rolled it.
            /// </summary>
            public override void NetSyncDo()
            {
                UsedSkill();
                this.PlaySound();
                this.PlayEffect();
            }
        }

        /// <summary>
        /// Spawns loot each time the enemy has taken hp worth of damage.
        /// </summary>
        private class DropSkill : CompositeActorBehaviorPassiveSkill
        {
            private LootTable lootTable;
            int hp;
            /// <summary>
            /// Damage still needed before the next drop; starts at hp.
            /// </summary>
            int hpCounter;
            public DropSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                this.lootTable = new LootTable(data.Get("loot"), resBank);
                this.hp = data.Get("hp").GetInteger();
                this.hpCounter = this.hp;
            }

            public override void OnDamaged(WorldObject attacker, ref int dmg, ref IBuff buff, ref bool canKill)
            {
                // Only instances where Network.IsClient is false count damage and spawn loot.
                if (Network.IsClient)
                    return;

                // Counted damage is capped at Health * maxHp truncated, so damage beyond that does
                // not bring drops closer.
                hpCounter -= Math.Min(dmg, (int)(this.behavior.Health * this.behavior.maxHp));
                bool didDrop = false;
                // One hit can cross several thresholds: hp 100, counter 30 and 250 counted damage
                // give -220, then three drops as the counter climbs to -120, -20 and 80.
                // Thresholds still advance when the skill is unavailable, so those drops are
                // skipped.
                while (hpCounter <= 0)
                {
                    if (SkillAvailable())
                    {
                        UsedSkill();
                        this.lootTable.SpawnLoot(EnemyHiveMind.Instance.BaseWorld, this.actor.Position);
                        didDrop = true;
                    }
                    hpCounter += hp;
                }

                // One message covers however many drops happened; other instances only replay
                // sound and effect.
                if (didDrop)
                {
                    Network.SendToAll("CompositeActorDoSkill", this.actor.NodeId, this.SkillId);
                    this.PlaySound();
                    this.PlayEffect();
                }
            }

            public override void NetSyncDo()
            {
                this.PlaySound();
                this.PlayEffect();
            }
        }

        /// <summary>
        /// Marks up to max-targets players within range with an effect and, after dmg-delay,
        /// damages actors near each marked spot.
        /// </summary>
        private class GroundHitSkill : CompositeActorBehaviorSkill
        {
            private Sprite[] anim;
            private string animName;
            private CustomBuffProducer buff;
            private Sprite effect;
            private int numTargets;
            private int dmgDelay;
            private int dmg;
            private float dmgRange;
            /// <summary>
            /// Channel timer: set to the attack effect's length when the skill marks someone and
            /// has a channel animation, and counted down by Channel.
            /// </summary>
            int attackDur;

            public override Sprite Sprite
            {
                get
                {
                    if (this.Channeling && this.anim != null)
                    {
                        if (this.anim.Length == 1)
                        {
                            return anim[0];
                        }
                        else
                        {
                            return anim[behavior.direction];
                        }
                    }
                    else
                        return base.Sprite;
                }
            }

            /// <summary>
            /// While attackDur is positive the behavior updates only this skill and its channel
            /// animation is shown.
            /// </summary>
            public override bool Channeling
            {
                get
                {
                    return this.attackDur > 0;
                }
            }

            protected override void Channel(int ms)
            {
                this.attackDur -= ms;
            }

            public GroundHitSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                this.effect = resBank.GetResource<Sprite>(data.Get("attack-effect").GetString());
                this.numTargets = data.Get("max-targets").GetInteger();
                this.dmgDelay = data.Get("dmg-delay").GetInteger();
                this.dmgRange = data.Get("dmg-range").GetFloat();
                this.dmg = data.Get("dmg").GetInteger();

                var et = data.Get("buff");
                if (et.Type == SValueType.String)
                {
                    buff = resBank.GetResource<CustomBuffProducer>(et.GetString());
                }

                et = data.Get("chnl-anim-set");
                if (et.Type == SValueType.String)
                {
                    animName = et.GetString();
                }
                else
                {
                    et = data.Get("chnl-anim");
                    if (et.Type == SValueType.String)
                    {
                        anim = new Sprite[1];
                        animName = et.GetString();
                    }
                }
            }
            public override void Initialize(WorldActor actor, Dictionary<String, Sprite> sprites)
            {
                base.Initialize(actor, sprites);
                if (this.animName != null)
                {
                    if (this.anim != null)
                    {
                        this.anim[0] = sprites[animName];
                    }
                    else
                    {
                        this.anim = new Sprite[8];
                        this.anim[0] = sprites["west-" + animName];
                        this.anim[1] = sprites["northwest-" + animName];
                        this.anim[2] = sprites["north-" + animName];
                        this.anim[3] = sprites["northeast-" + animName];
                        this.anim[4] = sprites["east-" + animName];
                        this.anim[5] = sprites["southeast-" + animName];
                        this.anim[6] = sprites["south-" + animName];
                        this.anim[7] = sprites["southwest-" + animName];
                    }
                }
            }

            protected override void ActivateSkill()
            {
                this.PlaySound();

                int found = 0;
                // Targets are players only, in the order GetPlayers returns; the range test
                // excludes both bounds.
                var players = GameBase.Instance.GetPlayers();
                float dist;
                foreach (var player in players)
                {
                    dist = (player.Position - this.actor.Position).LengthSquared;
                    if (dist < this.maxRangeSq && dist > this.minRangeSq)
                    {
                        EnemyHiveMind.Instance.BaseWorld.Place(
                            player.Position.X, player.Position.Y,
                            new WorldEffect(player.Position, effect.Copy(), 19));
                        found++;
                        // The spot is captured when the skill fires; pos is declared per
                        // iteration, so each delayed callback keeps its own spot and players who
                        // move off it before the delay avoid the damage.
                        var pos = player.Position;
                        EventSystem.Instance.AddDelayedCallback(this.dmgDelay, () =>
                        {
                            var foundObjs = new List<WorldObject>();
                            RectangleF rect = new RectangleF(pos.X - this.dmgRange, pos.Y - this.dmgRange, this.dmgRange * 2, this.dmgRange * 2);
                            PhysicsSystem.QueryRect(rect, foundObjs.Add);

                            Vector2 dir = new Vector2(0, 0);
                            foreach (WorldObject foundObj in foundObjs)
                            {
                                if (foundObj is WorldActor)
                                {
                                    dir = foundObj.Position - pos;
                                    dir.Normalize();
                                    bool hit = false;
                                    // An actor is hit if the spot lies inside it or a ray from the
                                    // spot toward it reaches its body first.
                                    PhysicsSystem.QueryPoint(pos, (WorldObject obj) =>
                                    {
                                        if (obj == foundObj)
                                        {
                                            hit = true;
                                        }
                                    });
                                    var rr = PhysicsSystem.RayCastTo(
                                        pos.X, pos.Y,
                                        pos.X + dir.X * this.dmgRange,
                                        pos.Y + dir.Y * this.dmgRange);
                                    if (hit || rr.HitBody == foundObj.PhysicsBody)
                                    {
                                        var buff2 = this.buff == null ? null
                                                : this.buff.Produce(this.actor);
                                        // Actors of the caster's own category are spared.
                                        if (((WorldActor)foundObj).Category != this.actor.Category)
                                        {
                                            // Damage is dmg scaled by DamageMul and truncated.
                                            foundObj.Hit(this.actor, (int)(dmg * behavior.DamageMul), buff2);
                                        }
                                    }
                                }
                            }
                        });
                        // With max-targets 2 and four players in range, the first two in list
                        // order are marked.
                        if (found >= this.numTargets)
                        {
                            break;
                        }
                    }
                }
                // The channel phase runs only when someone was marked and a channel animation
                // exists, lasting as long as the effect.
                if (found > 0 && anim != null)
                {
                    this.attackDur = effect.Length;
                }
            }

        }

        /// <summary>
        /// Stands still and fires projectiles around itself at a fixed interval for a set duration.
        /// </summary>
        private class WhirlnovaSkill : CompositeActorBehaviorSkill
        {
            private Sprite[] anim;
            private string animName;
            private DortaZa.Audio.SoundInstance sndI;
            int duration;
            int durCounter;
            private ProjectileType projectile;
            int projDelay;
            int perRev;

            public WhirlnovaSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                duration = data.Get("duration").GetInteger();
                durCounter = 0;
                projectile = resBank.GetResource<ProjectileType>(data.Get("projectile").GetString());
                projDelay = data.Get("proj-delay").GetInteger();
                perRev = data.Get("per-revolution").GetInteger();


                var et = data.Get("chnl-anim-set");
                if (et.Type == SValueType.String)
                {
                    animName = et.GetString();
                }
                else
                {
                    et = data.Get("chnl-anim");
                    if (et.Type == SValueType.String)
                    {
                        anim = new Sprite[1];
                        animName = et.GetString();
                    }
                }
            }
            public override void Initialize(WorldActor actor, Dictionary<String, Sprite> sprites)
            {
                base.Initialize(actor, sprites);
                if (this.animName != null)
                {
                    if (this.anim != null)
                    {
                        this.anim[0] = sprites[animName];
                    }
                    else
                    {
                        this.anim = new Sprite[8];
                        this.anim[0] = sprites["west-" + animName];
                        this.anim[1] = sprites["northwest-" + animName];
                        this.anim[2] = sprites["north-" + animName];
                        this.anim[3] = sprites["northeast-" + animName];
                        this.anim[4] = sprites["east-" + animName];
                        this.anim[5] = sprites["southeast-" + animName];
                        this.anim[6] = sprites["south-" + animName];
                        this.anim[7] = sprites["southwest-" + animName];
                    }
                }
            }

            protected override void ActivateSkill()
            {
                if (this.doSnd != null)
                {
                    // The sound is started looping and kept so Destroy can stop it.
                    this.sndI = this.doSnd.Play3D(this.actor.Position, true);
                }
                this.durCounter = this.duration;
                // The body is pinned for the whole channel; Destroy restores OriginallyStatic at
                // the end or when the actor is removed.
                this.actor.PhysicsBody.IsStatic = true;
            }

            /// <summary>
            /// Also called from Channel when the duration runs out.
            /// </summary>
            public override void Destroy()
            {
                if (sndI != null)
                {
                    sndI.Stop();
                    sndI = null;
                }
                this.actor.PhysicsBody.IsStatic = this.actor.PhysicsBody.OriginallyStatic;
            }

            public override Sprite Sprite
            {
                get
                {
                    if (this.durCounter > 0 && this.anim != null)
                    {
                        if (this.anim.Length == 1)
                        {
                            return anim[0];
                        }
                        else
                        {
                            return anim[behavior.direction];
                        }
                    }
                    else
                        return base.Sprite;

                }
            }

            public override bool Channeling
            {
                get { return durCounter > 0; }
            }

            protected override void Channel(int ms)
            {
                // Fires when this tick crosses a multiple of projDelay, at most once per tick.
                // With duration 1000, projDelay 100, perRev 8 and 16 ms ticks, the first tick
                // fires (1000 % 100 = 0 < 16) with count 10 and angle 2pi / 8 * 10; count drops by
                // one per shot, so each shot turns by one eighth.
                if (this.durCounter % this.projDelay < ms)
                {
                    var count = this.durCounter / this.projDelay;
                    var ang = Math.PI * 2 / this.perRev * count;
                    var proj = projectile.Produce(this.actor, this.actor.Position, this.behavior.DamageMul);
                    proj.SetDirection((float)Math.Cos(ang), (float)Math.Sin(ang));
                    EnemyHiveMind.Instance.BaseWorld.Place(proj.Position.X, proj.Position.Y, proj, true);
                }

                this.durCounter -= ms;
                if (this.durCounter <= 0)
                {
                    this.Destroy();
                }
            }
        }

        /// <summary>
        /// Damages nearby actors of other categories in pulses while channelling; unlike the
        /// whirlnova it does not pin the body.
        /// </summary>
        private class WhirlwindSkill : CompositeActorBehaviorSkill
        {
            private Sprite[] anim;
            private string animName;
            private DortaZa.Audio.SoundInstance sndI;
            int duration;
            int durCounter;
            private int dmg;
            private float dist;
            private CustomBuffProducer buff;

            public WhirlwindSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                duration = data.Get("duration").GetInteger();
                durCounter = 0;
                dmg = data.Get("dmg").GetInteger();
                dist = data.Get("dist").GetFloat();
                var et = data.Get("buff");
                if (et.Type == SValueType.String)
                {
                    buff = resBank.GetResource<CustomBuffProducer>(et.GetString());
                }
                et = data.Get("chnl-anim-set");
                if (et.Type == SValueType.String)
                {
                    animName = et.GetString();
                }
                else
                {
                    et = data.Get("chnl-anim");
                    if (et.Type == SValueType.String)
                    {
                        anim = new Sprite[1];
                        animName = et.GetString();
                    }
                }
            }
            public override void Initialize(WorldActor actor, Dictionary<String, Sprite> sprites)
            {
                base.Initialize(actor, sprites);
                if (this.animName != null)
                {
                    if (this.anim != null)
                    {
                        this.anim[0] = sprites[animName];
                    }
                    else
                    {
                        this.anim = new Sprite[8];
                        this.anim[0] = sprites["west-" + animName];
                        this.anim[1] = sprites["northwest-" + animName];
                        this.anim[2] = sprites["north-" + animName];
                        this.anim[3] = sprites["northeast-" + animName];
                        this.anim[4] = sprites["east-" + animName];
                        this.anim[5] = sprites["southeast-" + animName];
                        this.anim[6] = sprites["south-" + animName];
                        this.anim[7] = sprites["southwest-" + animName];
                    }
                }
            }

            protected override void ActivateSkill()
            {
                if (this.doSnd != null)
                {
                    this.sndI = this.doSnd.Play3D(this.actor.Position, true);
                }
                this.durCounter = this.duration;
            }

            public override void Destroy()
            {
                if (sndI != null)
                {
                    sndI.Stop();
                    sndI = null;
                }
            }

            public override Sprite Sprite
            {
                get
                {
                    if (this.durCounter > 0 && this.anim != null)
                    {
                        if (this.anim.Length == 1)
                        {
                            return anim[0];
                        }
                        else
                        {
                            return anim[behavior.direction];
                        }
                    }
                    else
                        return base.Sprite;

                }
            }

            public override bool Channeling
            {
                get { return durCounter > 0; }
            }

            protected override void Channel(int ms)
            {
                // A pulse fires whenever this tick crosses a multiple of 250 of the remaining
                // time, at most once per tick; a 1000 duration with 16 ms ticks pulses four times,
                // at 1000 and near 750, 500 and 250.
                if (this.durCounter % 250 < ms)
                {
                    RectangleF rect = new RectangleF(this.actor.Position.X - dist, this.actor.Position.Y - dist, dist * 2, dist * 2);
                    PhysicsSystem.QueryRect(rect, (WorldObject obj) =>
                    {
                        var act = obj as WorldActor;
                        // Non-actors and actors sharing the caster's category are skipped.
                        if (act == null || act.Category == this.actor.Category)
                        {
                            return;
                        }
                        Vector2 dir = obj.Position - this.actor.Position;
                        dir.Normalize();
                        // A ray of length dist toward the actor must reach its body first, so
                        // blocking bodies shield it and the square's corners beyond dist are out
                        // of reach.
                        var rr = PhysicsSystem.RayCastTo(
                            this.actor.Position.X,
                            this.actor.Position.Y,
                            this.actor.Position.X + dir.X * dist,
                            this.actor.Position.Y + dir.Y * dist);
                        if (rr.HitBody == obj.PhysicsBody)
                        {
                            // Pulse damage is dmg scaled by DamageMul and truncated.
                            var tdmg = (int)(dmg * this.behavior.DamageMul);
                            if (this.buff == null)
                            {
                                obj.Hit(this.actor, tdmg);
                            }
                            else
                            {
                                obj.Hit(this.actor, tdmg, this.buff.Produce(this.actor));
                            }
                        }
                    });
                }

                this.durCounter -= ms;
                if (this.durCounter <= 0)
                {
                    this.Destroy();
                }
            }
        }

        /// <summary>
        /// Heals wounded living enemies in a square around the caster.
        /// </summary>
        private class HealSkill : CompositeActorBehaviorSkill
        {
            private int amount;
            private float range;
            private Sprite particle;

            public HealSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                this.amount = data.Get("heal").GetInteger();
                this.range = data.Get("cast-range").GetFloat();
                this.particle = resBank.GetResource<Sprite>(data.Get("particle").GetString());
            }

            /// <summary>
            /// Besides the base checks, at least one actor in the square with a BaseEnemyBehavior
            /// must be alive, below full health and not ignoring hit effects, so the skill waits
            /// until someone needs healing.
            /// </summary>
            protected override bool SkillAvailable()
            {
                if (!base.SkillAvailable())
                {
                    return false;
                }
                bool anyTarget = false;

                RectangleF rect = new RectangleF(this.actor.Position.X - range, this.actor.Position.Y - range, range * 2, range * 2);
                PhysicsSystem.QueryRect(rect, (WorldObject obj) =>
                {
                    var act = obj as WorldActor;
                    if (act == null)
                    {
                        return;
                    }

                    var aib = act.Behavior as BaseEnemyBehavior;
                    if (aib == null)
                    {
                        return;
                    }
                    if (aib.IsDead || aib.FullHealth || aib.IgnoreHitEffects)
                    {
                        return;
                    }
                    anyTarget = true;
                });
                return anyTarget;
            }

            protected override void ActivateSkill()
            {
                this.PlaySound();

                RectangleF rect = new RectangleF(this.actor.Position.X - this.range, this.actor.Position.Y - this.range, this.range * 2, this.range * 2);
                // No category check: every actor in the square whose BaseEnemyBehavior passes the
                // same tests as SkillAvailable is healed.
                PhysicsSystem.QueryRect(rect, (WorldObject obj) =>
                {
                    var act = obj as WorldActor;
                    if (act == null)
                    {
                        return;
                    }

                    var aib = act.Behavior as BaseEnemyBehavior;
                    if (aib == null)
                    {
                        return;
                    }
                    if (aib.IsDead || aib.FullHealth || aib.IgnoreHitEffects)
                    {
                        return;
                    }
                    aib.Heal(amount);
                    // Subtracting (0, -0.5) shifts the spawner 0.5 toward +Y from the healed
                    // actor, with particles moving toward -Y.
                    ParticleSystem.Instance.SpawnParticleSpawner(act.Position - new Vector2(0, -0.5f),
                        0.3f, particle, -Vector2.UnitY,
                        0, 0.1f, 300, 15, 25);
                });
            }
        }

        /// <summary>
        /// Single-target melee strike against the behavior's target at the end of the cast.
        /// </summary>
        private class HitSkill : CompositeActorBehaviorSkill
        {
            int dmg;
            /// <summary>
            /// Squared melee reach from MeleeActorBehavior, checked in addition to the data's
            /// range.
            /// </summary>
            float rangeSq;
            CustomBuffProducer buff;

            /// <summary>
            /// The body is pinned while the cast plays.
            /// </summary>
            protected override bool ShouldBeStaticPhysics
            {
                get { return true; }
            }

            public HitSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                this.dmg = data.Get("dmg").GetInteger();
                var et = data.Get("buff");
                if (et.Type == SValueType.String)
                {
                    buff = resBank.GetResource<CustomBuffProducer>(et.GetString());
                }
            }

            public override void Initialize(WorldActor actor, Dictionary<String, Sprite> sprites)
            {
                // The reach depends only on the actor, so it is computed before base.Initialize.
                float range = MeleeActorBehavior.GetMeleeRange(actor);
                this.rangeSq = range * range;
                base.Initialize(actor, sprites);
            }

            protected override bool SkillAvailable()
            {
                // The target must be strictly inside melee reach before the base checks apply.
                if ((this.behavior.target.Position - actor.Position).LengthSquared >= this.rangeSq)
                {
                    return false;
                }
                return base.SkillAvailable();
            }

            protected override void ActivateSkill()
            {
                // Availability is checked again when the cast ends, so a target that stepped out
                // of reach during the cast takes no damage.
                if (!SkillAvailable())
                {
                    return;
                }

                this.PlaySound();

                var pcb = this.behavior.target;
                var rr = PhysicsSystem.RayCastTo(
                    this.actor.Position.X,
                    this.actor.Position.Y,
                    pcb.Position.X,
                    pcb.Position.Y);
                // A ray from caster to target must hit the target's body first; anything in
                // between blocks the strike.
                if (rr.HitBody == pcb.PhysicsBody)
                {
                    var tdmg = (int)(this.dmg * this.behavior.DamageMul);
                    if (this.buff == null)
                    {
                        pcb.Hit(this.actor, tdmg);
                    }
                    else
                    {
                        pcb.Hit(this.actor, tdmg, this.buff.Produce(this.actor));
                    }
                }
            }
        }



        /// <summary>
        /// Sprays projectiles toward the target, or a fixed direction, at a fixed rate for a set
        /// duration.
        /// </summary>
        private class SpewSkill : CompositeActorBehaviorSkill
        {
            private Sprite[] anim;
            private string animName;
            private DortaZa.Audio.SoundInstance sndI;
            private ProjectileType projectile;
            int spawnRate;
            /// <summary>
            /// Time until the next projectile; it is not reset when the skill starts, so leftover
            /// time carries into the next use.
            /// </summary>
            int spawnCounter;
            float spread;
            int duration;
            int durCounter;
            bool staticDir;
            float staticAng;
            float angOffset;

            public SpewSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                this.projectile = resBank.GetResource<ProjectileType>(data.Get("proj").GetString());
                this.spread = data.Get("spread").GetFloat();
                this.spawnRate = data.Get("rate").GetInteger();
                this.spawnCounter = spawnRate;
                this.duration = data.Get("duration").GetInteger();
                this.durCounter = 0;
                var et = data.Get("ang-offset");
                if (et.Type == SValueType.Integer)
                {
                    // ang-offset is integer degrees converted to radians: 90 gives pi/2.
                    angOffset = et.GetInteger() * (2 * (float)Math.PI / 360.0f);
                }
                et = data.Get("chnl-anim-set");
                if (et.Type == SValueType.String)
                {
                    animName = et.GetString();
                }
                else
                {
                    et = data.Get("chnl-anim");
                    if (et.Type == SValueType.String)
                    {
                        anim = new Sprite[1];
                        animName = et.GetString();
                    }
                }
                et = data.Get("static-dir");
                if (et.Type == SValueType.Boolean)
                {
                    staticDir = et.GetBoolean();
                }
            }
            public override void Initialize(WorldActor actor, Dictionary<String, Sprite> sprites)
            {
                base.Initialize(actor, sprites);
                if (this.animName != null)
                {
                    if (this.anim != null)
                    {
                        this.anim[0] = sprites[animName];
                    }
                    else
                    {
                        this.anim = new Sprite[8];
                        this.anim[0] = sprites["west-" + animName];
                        this.anim[1] = sprites["northwest-" + animName];
                        this.anim[2] = sprites["north-" + animName];
                        this.anim[3] = sprites["northeast-" + animName];
                        this.anim[4] = sprites["east-" + animName];
                        this.anim[5] = sprites["southeast-" + animName];
                        this.anim[6] = sprites["south-" + animName];
                        this.anim[7] = sprites["southwest-" + animName];
                    }
                }
                else
                {
                    // Without a channel animation the cast animation stays on during the channel.
                    this.anim = this.castAnim;
                }
            }

            protected override void ActivateSkill()
            {
                if (this.doSnd != null)
                {
                    this.sndI = this.doSnd.Play3D(this.actor.Position, true);
                }
                this.durCounter = this.duration;
                if (this.staticDir)
                {
                    // With static-dir the aim is fixed at activation; otherwise Channel re-aims at
                    // the target for every projectile.
                    this.staticAng = (float)Math.Atan2(
                        this.behavior.target.Position.Y - this.actor.Position.Y,
                        this.behavior.target.Position.X - this.actor.Position.X) + this.angOffset;
                }
            }

            public override void Destroy()
            {
                if (sndI != null)
                {
                    sndI.Stop();
                    sndI = null;
                }
            }

            public override Sprite Sprite
            {
                get
                {
                    if (this.durCounter > 0 && this.anim != null)
                    {
                        if (this.anim.Length == 1)
                        {
                            return anim[0];
                        }
                        else
                        {
                            return anim[behavior.direction];
                        }
                    }
                    else
                        return base.Sprite;

                }
            }

            public override bool Channeling
            {
                get { return durCounter > 0; }
            }

            protected override void Channel(int ms)
            {
                this.spawnCounter -= ms;
                var root = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(this.actor.Position.X, this.actor.Position.Y, 0);
                // Catches up when a tick is longer than the rate: with rate 50, counter 50 and a
                // 120 ms tick, the counter goes to -70, two projectiles spawn, and it ends at 30.
                while (this.spawnCounter <= 0)
                {
                    this.spawnCounter += spawnRate;
                    var proj = projectile.Produce(this.actor, this.actor.Position, this.behavior.DamageMul);
                    double ang;
                    float tang;
                    if (this.staticDir)
                    {
                        tang = this.staticAng;
                    }
                    else
                    {
                        tang = (float)Math.Atan2(
                           this.behavior.target.Position.Y - this.actor.Position.Y,
                           this.behavior.target.Position.X - this.actor.Position.X) + this.angOffset;
                    }
                    // Random spread of up to spread * pi / 2 on either side: spread 0.5 gives plus
                    // or minus pi/4 around the aim.
                    ang = tang + (EnemyHiveMind.Random.NextDouble() - 0.5) * Math.PI * this.spread;
                    proj.SetDirection((float)Math.Cos(ang), (float)Math.Sin(ang));
                    // Projectiles go into the depth-0 container at the caster's position, looked
                    // up once per tick.
                    root.Place(proj.Position.X, proj.Position.Y, proj);
                }

                this.durCounter -= ms;
                if (this.durCounter <= 0)
                {
                    this.Destroy();
                }
            }
        }

        /// <summary>
        /// Fires a named event in the EventSystem when the cast ends.
        /// </summary>
        private class EventSkill : CompositeActorBehaviorSkill
        {
            string name;

            public EventSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                this.name = data.Get("event").GetString();
            }

            protected override void ActivateSkill()
            {
                // Only where Network.IsClient is false, so clients do not fire the event.
                if (Network.IsClient)
                {
                    return;
                }
                EventSystem.Instance.FireEvent(name);
            }
        }

        /// <summary>
        /// Moves the caster to a random enabled path node within a distance band around it.
        /// </summary>
        private class TeleportSkill : CompositeActorBehaviorSkill
        {
            private Sprite effect;
            bool trail;
            float minDistSq;
            float maxDistSq;

            public TeleportSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                // trail, min-dist and max-dist are required; the distances are squared for
                // comparison.
                this.trail = data.Get("trail").GetBoolean();
                this.minDistSq = data.Get("min-dist").GetFloat();
                minDistSq *= minDistSq;
                this.maxDistSq = data.Get("max-dist").GetFloat();
                maxDistSq *= maxDistSq;
                var et = data.Get("effect");
                if (et.Type == SValueType.String)
                {
                    effect = resBank.GetResource<Sprite>(et.GetString());
                }
            }

            protected override void ActivateSkill()
            {
                if (Network.IsClient)
                {
                    return;
                }

                List<Vector2> poss = new List<Vector2>();
                // Every leaf of the world is scanned, so the cost grows with the number of world
                // items.
                EnemyHiveMind.Instance.BaseWorld.ExecuteOnAllChildLeafs((leaf) =>
                {
                    foreach (var f in leaf.AllItems())
                    {
                        if (f is PathNode && ((PathNode)f).Enabled)
                        {
                            var dist = (this.actor.Position - f.Position).LengthSquared;
                            // Both bounds are exclusive: with min-dist 3 and max-dist 10, a node
                            // exactly 3 units away is rejected and one 5 units away accepted.
                            if (dist > this.minDistSq && dist < this.maxDistSq)
                            {
                                poss.Add(f.Position);
                            }
                        }
                    }
                });

                // With no candidate node the teleport does nothing and nothing is sent.
                if (poss.Count > 0)
                {
                    var newPos = poss[EnemyHiveMind.Random.Next(poss.Count)];
                    Network.SendToAll("CompositeActorDoSkillPos", this.actor.NodeId, this.SkillId, newPos);
                    this.NetSyncDo(newPos);
                }
            }

            public override void NetSyncDo(Vector2 pos)
            {
                this.PlaySound();

                if (this.effect != null)
                {
                    CompositeActorBehavior.CompositeActorBehaviorSkill.PlayEffect(this.effect, this.actor.Position);
                    CompositeActorBehavior.CompositeActorBehaviorSkill.PlayEffect(this.effect, pos);
                }

                if (this.trail)
                {
                    // The trail draws the actor's current sprite along the line from old to new
                    // position at alpha 127 of 255, before the move.
                    ParticleSystem.Instance.SpawnParticleLine(this.actor.Position, pos, this.actor.Sprite, 1, 0f, 0f, this.actor.Layer, new DortaZa.Color(255, 255, 255, 127));
                }

                this.actor.Position = pos;
            }
        }

        /// <summary>
        /// Fires a ring of projectiles around the caster when the cast ends.
        /// </summary>
        private class NovaSkill : CompositeActorBehaviorSkill
        {
            private ProjectileType projectile;
            int numProjs;

            public NovaSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                this.projectile = resBank.GetResource<ProjectileType>(data.Get("proj").GetString());
                this.numProjs = data.Get("num").GetInteger();
            }

            protected override void ActivateSkill()
            {
                this.PlaySound();

                var root = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(this.actor.Position.X, this.actor.Position.Y, 0);
                for (int i = 0; i < numProjs; i++)
                {
                    // Projectiles are spaced evenly from angle 0: num 4 gives 0, pi/2, pi and
                    // 3pi/2.
                    var ang = (float)Math.PI * 2 / numProjs * i;
                    var proj = projectile.Produce(this.actor, this.actor.Position, this.behavior.DamageMul);
                    proj.SetDirection((float)Math.Cos(ang), (float)Math.Sin(ang));
                    root.Place(proj.Position.X, proj.Position.Y, proj);
                }
            }
        }

        /// <summary>
        /// Spawns actors in an arc on the caster's far side from its target.
        /// </summary>
        private class SummonSkill : CompositeActorBehaviorSkill
        {
            private IWorldItemProducer sActor;
            private Sprite effect;
            int num;
            float dist;
            float arc;
            bool doRaycast;

            public SummonSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                this.sActor = resBank.GetResource<IWorldItemProducer>(data.Get("actor").GetString());
                this.num = data.Get("num").GetInteger();
                var et = data.Get("effect");
                if (et.Type == SValueType.String)
                {
                    effect = resBank.GetResource<Sprite>(et.GetString());
                }
                var et2 = data.Get("dist");
                // Defaults: dist 1.5 unless given as a float, arc 120 degrees unless given as
                // integer degrees, safety raycast on.
                this.dist = et2.Type == SValueType.Float ? et2.GetFloat() : 1.5f;
                et2 = data.Get("arc");
                this.arc = et2.Type == SValueType.Integer ? et2.GetInteger() * (float)Math.PI / 180 : (float)(2 * Math.PI / 3);
                et2 = data.Get("safety-raycast");
                this.doRaycast = et2.Type == SValueType.Boolean ? et2.GetBoolean() : true;
            }

            protected override void ActivateSkill()
            {
                if (Network.IsClient)
                {
                    return;
                }

                this.PlaySound();

                var root = EnemyHiveMind.Instance.BaseWorld;
                var arr = new LinkedList<SValue>();
                Vector2 pos = new Vector2();
                var dirX = this.behavior.target.Position.X - this.actor.Position.X;
                var dirY = this.behavior.target.Position.Y - this.actor.Position.Y;
                // Slots are centred in equal parts of the arc around the direction away from the
                // target: num 3 and arc 120 give slots at -40, 0 and +40 degrees from that
                // direction.
                float baseAng = (float)Math.Atan2(-dirY, -dirX) - arc / 2f + arc / num / 2f;
                for (int i = 0; i < num; i++)
                {
                    var ang = arc / num * i + baseAng;
                    pos.X = this.actor.Position.X + (float)Math.Cos(ang) * dist;
                    pos.Y = this.actor.Position.Y + (float)Math.Sin(ang) * dist;
                    // With the raycast enabled, a slot is skipped when QuickRayCastTo between
                    // caster and slot returns true, so fewer than num actors may appear.
                    if (!doRaycast || !PhysicsSystem.QuickRayCastTo(this.actor.Position.X, this.actor.Position.Y, pos.X, pos.Y))
                    {
                        var t = this.sActor.Produce(pos);
                        root.Place(pos.X, pos.Y, t, true);
                        CompositeActorBehavior.CompositeActorBehaviorSkill.PlayEffect(this.effect, pos);
                        // Each spawned actor adds a triple of node id, x and y to the message.
                        arr.AddLast(t.NodeId); arr.AddLast(pos.X); arr.AddLast(pos.Y);
                    }
                }
                // The message is sent even when every slot was skipped, carrying an empty array.
                Network.SendToAll("CompositeActorDoSkillData", this.actor.NodeId, this.SkillId,
                    new SValue(arr.ToArray()));
            }

            /// <summary>
            /// Recreates each summoned actor at its sent position with the sender's node id, so the
            /// copies match across instances; non-array data is ignored.
            /// </summary>
            public override void NetSyncDo(SValue data)
            {
                if (data.Type != SValueType.Array)
                {
                    return;
                }

                this.PlaySound();

                var root = EnemyHiveMind.Instance.BaseWorld;
                var arr = data.GetArray();
                // Reads the array three values at a time, matching the triples ActivateSkill
                // sends.
                for (int i = 0; i < arr.Length; i += 3)
                {
                    int num = arr[i].GetInteger();
                    Vector2 pos = new Vector2(arr[i + 1].GetFloat(), arr[i + 2].GetFloat());
                    var t = this.sActor.Produce(pos);
                    t.NodeId = num;
                    root.Place(pos.X, pos.Y, t, true);
                    CompositeActorBehavior.CompositeActorBehaviorSkill.PlayEffect(this.effect, pos);
                }
            }
        }

        /// <summary>
        /// Fires one projectile at the target or a fan centred on it.
        /// </summary>
        private class ShootSkill : CompositeActorBehaviorSkill
        {

            private ProjectileType projectile;
            int numProjs;
            float projSpan;

            public ShootSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
                : base(skillId, data, resBank)
            {
                this.projectile = resBank.GetResource<ProjectileType>(data.Get("proj").GetString());
                // num and span go together: with num present, span in integer degrees is required;
                // without num a single projectile is fired.
                if (data.Get("num").Type != SValueType.Null)
                {
                    this.numProjs = data.Get("num").GetInteger();
                    this.projSpan = data.Get("span").GetInteger() * (float)Math.PI / 180;
                }
                else
                {
                    numProjs = 1;
                }
            }

            protected override void ActivateSkill()
            {
                this.PlaySound();

                float dirX = this.behavior.target.Position.X - this.actor.Position.X;
                float dirY = this.behavior.target.Position.Y - this.actor.Position.Y;
                if (numProjs == 1)
                {
                    var proj = projectile.Produce(this.actor, this.actor.Position, this.behavior.DamageMul);
                    // A single projectile is aimed with the raw, unnormalised offset to the
                    // target.
                    proj.SetDirection(dirX, dirY);
                    EnemyHiveMind.Instance.BaseWorld.Place(proj.Position.X, proj.Position.Y, proj);
                }
                else
                {
                    var root = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(this.actor.Position.X, this.actor.Position.Y, 0);
                    // Atan2 of the negated offset plus pi points at the target, and the fan is
                    // centred there: num 3 and span 30 degrees give projectiles at -10, 0 and +10
                    // degrees.
                    float baseAng = (float)Math.Atan2(-dirY, -dirX) - this.projSpan / 2f + (float)Math.PI + this.projSpan / this.numProjs / 2f;
                    for (int i = 0; i < numProjs; i++)
                    {
                        var ang = this.projSpan / this.numProjs * i + baseAng;
                        var proj = projectile.Produce(this.actor, this.actor.Position, this.behavior.DamageMul);
                        proj.SetDirection((float)Math.Cos(ang), (float)Math.Sin(ang));
                        root.Place(proj.Position.X, proj.Position.Y, proj);
                    }
                }
            }
        }
    }
}
