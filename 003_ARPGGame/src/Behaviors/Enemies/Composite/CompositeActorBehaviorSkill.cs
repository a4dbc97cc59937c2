/*
 * Base for active skills, which are configured from data, started by a cast and fired when the
 * cast ends. Where Network.IsClient is false, Update counts the cooldown down and, once
 * SkillAvailable passes and the behavior is not attacking, broadcasts CompositeActorSkill and
 * calls NetSync, which starts the cast timer and animation; CompositeActorBehavior.NetSyncSkill
 * calls the same NetSync. When the cast timer runs out, Update restarts the cooldown, charges a
 * use and calls ActivateSkill if a target exists. Channelling subclasses then get Channel ticks
 * instead of Update's normal work until their counter ends. MakeSkill maps type strings to
 * concrete skills.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using OpenTK;

using  DortaZa;
using  DortaZa.Audio;
using  DortaZa.WorldObjects;
using  DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.Networking;


namespace ARPGGame.Behaviors.Enemies.Composite
{
    partial class CompositeActorBehavior
    {
        /// <summary>
        /// Active skills implement NetSyncableSkill so the behavior can route start-cast and replay
        /// messages to them by id.
        /// </summary>
        private abstract class CompositeActorBehaviorSkill : NetSyncableSkill
        {
            protected readonly int SkillId;
            protected WorldActor actor;
            protected CompositeActorBehavior behavior;

            /// <summary>
            /// Ranges are kept squared so checks compare squared lengths without a square root;
            /// minRangeSq stays 0 unless min-range is given.
            /// </summary>
            protected readonly float maxRangeSq;
            protected readonly float minRangeSq;
            /// <summary>
            /// timer is the cooldown countdown; it starts at cooldown, so a positive value delays
            /// the first use, and -1 (no cooldown key) allows an immediate one.
            /// </summary>
            int cooldown;
            int timer;
            /// <summary>
            /// Cast animation: null for none, one sprite for "anim", or eight directional sprites
            /// for "anim-set"; the array length decides which is shown.
            /// </summary>
            protected Sprite[] castAnim;
            string animName;
            int usages;
            protected DortaZa.Audio.Sound doSnd;
            private bool checkShootable;

            protected Func<float, bool>[] conditionals;

            // Also called once for each net copy of the entity
            protected abstract void ActivateSkill();

            /// <summary>
            /// Skills that return true pin the actor's body through IsStatic for the whole cast;
            /// Update restores OriginallyStatic when the cast ends.
            /// </summary>
            protected virtual bool ShouldBeStaticPhysics
            {
                get { return false; }
            }

            /// <summary>
            /// Time left in the current cast; above zero means the skill is casting.
            /// </summary>
            int castingTimer;
            /// <summary>
            /// Returns the cast animation while casting, indexed by the behavior's direction when
            /// it has eight frames, else null so other skills or the base sprites are used.
            /// </summary>
            public virtual Sprite Sprite
            {
                get
                {
                    if (this.castingTimer > 0)
                    {
                        if (this.castAnim != null)
                        {
                            if (this.castAnim.Length == 1)
                            {
                                return castAnim[0];
                            }
                            else
                            {
                                return castAnim[behavior.direction];
                            }
                        }
                    }
                    return null;
                }
            }

            public bool Casting
            {
                get { return this.castingTimer > 0; }
            }

            protected CompositeActorBehaviorSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
            {
                SkillId = skillId;
                castingTimer = 0;
                var et = data.Get("cooldown");
                if (et.Type == DortaZa.SValueType.Integer)
                {
                    this.cooldown = et.GetInteger();
                }
                else
                {
                    this.cooldown = -1;
                }
                timer = cooldown;
                // Range is required and squared here: range 5 gives maxRangeSq 25.
                maxRangeSq = data.Get("range").GetFloat();
                maxRangeSq *= maxRangeSq;
                // anim-set wins over anim; for anim, a one-element array is allocated now as a
                // marker and filled in Initialize once sprites are available.
                et = data.Get("anim-set");
                if (et.Type == DortaZa.SValueType.String)
                {
                    animName = et.GetString();
                }
                else
                {
                    et = data.Get("anim");
                    if (et.Type == DortaZa.SValueType.String)
                    {
                        castAnim = new Sprite[1];
                        animName = et.GetString();
                    }
                }
                // When the value's type is not Float, minRangeSq stays 0 and there is no minimum
                // range.
                et = data.Get("min-range");
                if (et.Type == DortaZa.SValueType.Float)
                {
                    minRangeSq = et.GetFloat() * et.GetFloat();
                }

                et = data.Get("sound");
                if (et.Type == DortaZa.SValueType.String)
                {
                    this.doSnd = resBank.GetResource<DortaZa.Audio.Sound>(et.GetString());
                }

                // check-shootable makes availability also require a shootable ray to the target.
                et = data.Get("check-shootable");
                if (et.Type == DortaZa.SValueType.Boolean)
                {
                    this.checkShootable = et.GetBoolean();
                }

                et = data.Get("usages");
                if (et.Type == DortaZa.SValueType.Integer)
                {
                    this.usages = et.GetInteger();
                }
                else
                {
                    this.usages = -1;
                }

                // Health conditions use the same "and"-separated "hp op value" syntax as passive
                // skills; unknown variables are dropped and unknown operators add a null that is
                // ignored.
                et = data.Get("conditional");
                if (et.Type == DortaZa.SValueType.String)
                {
                    LinkedList<Func<float, bool>> conditionalList = new LinkedList<Func<float, bool>>();

                    String[] cs = et.GetString().Split(new string[] { "and" }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var s in cs)
                    {
                        Func<float, bool> conditional = null;

                        var splits = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        String var = splits[0].Trim().ToLowerInvariant();
                        String op = splits[1].Trim().ToLowerInvariant();
                        float val = float.Parse(splits[2], CultureInfo.InvariantCulture);

                        if (var == "hp" || var == "health")
                        {
                            Func<float, bool> opNounA = null;
                            switch (op)
                            {
                                case "lt":
                                    if (opNounA == null)
                                    {
                                        opNounA = hp => hp < val;
                                    }
                                    conditional = opNounA;
                                    break;
                                case "gt":
                                    if (opNounA == null)
                                    {
                                        opNounA = hp => hp > val;
                                    }
                                    conditional = opNounA;
                                    break;
                                case "eq":
                                    if (opNounA == null)
                                    {
                                        opNounA = hp => hp == val;
                                    }
                                    conditional = opNounA;
                                    break;
                                case "le":
                                    if (opNounA == null)
                                    {
                                        opNounA = hp => hp <= val;
                                    }
                                    conditional = opNounA;
                                    break;
                                case "ge":
                                    if (opNounA == null)
                                    {
                                        opNounA = hp => hp >= val;
                                    }
                                    conditional = opNounA;
                                    break;
                                case "ne":
                                    if (opNounA == null)
                                    {
                                        opNounA = hp => hp != val;
                                    }
                                    conditional = opNounA;
                                    break;
                                default:
                                    break;
                            }

                            conditionalList.AddLast(conditional);
                        }
                    }

                    if (conditionalList.Count > 0)
                    {
                        this.conditionals = conditionalList.ToArray();
                    }

                }
            }

            public virtual void Initialize(WorldActor actor, Dictionary<String, Sprite> sprites)
            {
                this.actor = actor;
                this.behavior = (CompositeActorBehavior)actor.Behavior;
                // Directional sets need all eight "<direction>-<name>" keys, such as "west-cast"
                // for anim-set "cast"; a missing key throws.
                if (this.animName != null)
                {
                    if (this.castAnim != null)
                    {
                        this.castAnim[0] = sprites[animName];
                    }
                    else
                    {
                        this.castAnim = new Sprite[8];
                        this.castAnim[0] = sprites["west-" + animName];
                        this.castAnim[1] = sprites["northwest-" + animName];
                        this.castAnim[2] = sprites["north-" + animName];
                        this.castAnim[3] = sprites["northeast-" + animName];
                        this.castAnim[4] = sprites["east-" + animName];
                        this.castAnim[5] = sprites["southeast-" + animName];
                        this.castAnim[6] = sprites["south-" + animName];
                        this.castAnim[7] = sprites["southwest-" + animName];
                    }
                }
            }

            /// <summary>
            /// Runs each frame unless another skill is channeling; a skill in its channel phase
            /// gets Channel instead of cast or cooldown handling.
            /// </summary>
            public void Update(int ms)
            {
                if (Channeling)
                {
                    this.Channel(ms);
                }
                else
                {
                    if (castingTimer > 0)
                    {
                        // When the cast ends, the cooldown restarts, a pinned body is restored,
                        // and the skill fires only if there is still a target; without one no use
                        // is charged.
                        castingTimer -= ms;
                        if (castingTimer <= 0)
                        {
                            castingTimer = 0;
                            timer = cooldown;
                            if (ShouldBeStaticPhysics)
                            {
                                this.actor.PhysicsBody.IsStatic = this.actor.PhysicsBody.OriginallyStatic;
                            }
                            if (behavior.target != null)
                            {
                                usages--;
                                ActivateSkill();
                            }
                        }
                    }
                    else
                    {
                        // Cooldown and the decision to cast happen only where Network.IsClient is
                        // false; clients get casts only by NetSync being called for them.
                        if (!Network.IsClient)
                        {
                            timer -= ms;
                            if (timer <= 0)
                            {
                                // The timer is clamped at 0 and stays there, so the skill fires on
                                // the first frame it becomes available.
                                timer = 0;
                                if (!behavior.Attacking && SkillAvailable())
                                {
                                    // Other instances are told which actor and skill id to cast
                                    // before the local cast starts.
                                    Network.SendToAll("CompositeActorSkill", actor.NodeId, SkillId);
                                    NetSync();
                                }

                            }
                        }
                    }
                }
            }

            /// Casts the skill without checking anything
            public void NetSync()
            {
                // With no animation the cast lasts 1, so it fires on the next Update; with one, it
                // lasts the reset animation's Length, so a 600-long animation fires ActivateSkill
                // after 600 ms of updates.
                if (ShouldBeStaticPhysics)
                {
                    this.actor.PhysicsBody.IsStatic = true;
                }
                // Setting the timer before reading Sprite makes Casting true, so Sprite returns
                // the cast animation if one exists.
                this.castingTimer = 1;
                var snc = this.Sprite;
                if (snc != null)
                {
                    snc.Reset();
                    castingTimer = snc.Length;
                    // The cast frame may differ in size, so the behavior's size is refreshed.
                    behavior.RefreshSize();
                }
            }

            /// Plays the sound at the position or the actor
            protected void PlaySound(Vector2? pos = null)
            {
                if (doSnd == null)
                {
                    return;
                }

                if (pos == null)
                {
                    doSnd.Play3D(this.actor.Position);
                }
                else
                {
                    doSnd.Play3D(pos.Value);
                }
            }

            /// <summary>
            /// Checks in order: uses left, a target, distance between minimum and maximum range,
            /// health clauses, then the optional shootable ray. With range 5 and min-range 2, a
            /// target 1 unit away fails (1 &lt; 4) and one 3 units away passes (4 &lt;= 9 &lt;=
            /// 25).
            /// </summary>
            protected virtual bool SkillAvailable()
            {
                if (usages == 0)
                {
                    return false;
                }
                if (behavior.target == null)
                {
                    return false;
                }
                var dist = (behavior.target.Position - actor.Position).LengthSquared;
                if (dist > maxRangeSq)
                {
                    return false;
                }
                if (dist < minRangeSq)
                {
                    return false;
                }
                if (this.conditionals != null)
                {
                    foreach (var cond in this.conditionals)
                    {
                        if (cond != null && !cond(this.behavior.Health))
                        {
                            return false;
                        }
                    }
                }
                if (checkShootable)
                {
                    if (!PhysicsSystem.QueryRayShootable(this.actor.Position, this.behavior.target.Position))
                    {
                        return false;
                    }

                }
                return true;
            }

            /// <summary>
            /// Channeling skills override this; while any skill channels, the behavior updates only
            /// that skill.
            /// </summary>
            public virtual bool Channeling
            {
                get { return false; }
            }

            /// <summary>
            /// Per-frame work during the channel phase; the overriding skill ends the phase by
            /// bringing its own counter to zero.
            /// </summary>
            protected virtual void Channel(int ms)
            {
            }

            /// <summary>
            /// Replay hooks for messages a skill's ActivateSkill sent from another instance; the
            /// default ignores them.
            /// </summary>
            public virtual void NetSyncDo()
            {
            }

            public virtual void NetSyncDo(OpenTK.Vector2 pos)
            {
            }

            public virtual void NetSyncDo(DortaZa.SValue data)
            {
            }

            /// <summary>
            /// Called when the actor is destroyed; skills with looping sounds or physics changes
            /// undo them here.
            /// </summary>
            public virtual void Destroy()
            {
            }

            /// <summary>
            /// Unknown type strings return null.
            /// </summary>
            public static CompositeActorBehaviorSkill MakeSkill(int id, DortaZa.SObject data, ResourceBank resBank)
            {
                string skillType = data.Get("type").GetString();
                switch (skillType)
                {
                    case "shoot":
                        return new ShootSkill(id, data, resBank);
                    case "blink":
                        return new BlinkSkill(id, data, resBank);
                    case "summon":
                        return new SummonSkill(id, data, resBank);
                    case "nova":
                        return new NovaSkill(id, data, resBank);
                    case "teleport":
                        return new TeleportSkill(id, data, resBank);
                    case "event":
                        return new EventSkill(id, data, resBank);
                    case "spew":
                        return new SpewSkill(id, data, resBank);
                    case "hit":
                        return new HitSkill(id, data, resBank);
                    case "buff":
                        return new BuffSkill(id, data, resBank);
                    case "heal":
                        return new HealSkill(id, data, resBank);
                    case "whirlwind":
                        return new WhirlwindSkill(id, data, resBank);
                    case "whirlnova":
                        return new WhirlnovaSkill(id, data, resBank);
                    case "ground-hit":
                        return new GroundHitSkill(id, data, resBank);
                    case "explode":
                        return new ExplodeSkill(id, data, resBank);
                }
                return null;
            }

            /// <summary>
            /// Places a one-off world effect at pos from a copy of the sprite; a null sprite is
            /// ignored.
            /// </summary>
            protected static void PlayEffect(Sprite effect, Vector2 pos)
            {
                if (effect == null)
                {
                    return;
                }
                var eff = new WorldEffect(pos, effect.Copy());
                EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, eff);
            }
        }
    }
}
