/*
 * Base for passive skills, which react to events such as incoming damage instead of being cast.
 * The constructor reads an optional cooldown, sound, effect, usage limit and health condition
 * string; Initialize binds the actor and its CompositeActorBehavior; Update counts the cooldown
 * down. Subclasses call SkillAvailable to decide whether to fire, UsedSkill to charge a use and
 * restart the cooldown, and PlaySound and PlayEffect for feedback, and override OnDamaged and
 * NetSyncDo. MakeSkill maps the data's type to drop, retaliate or armor.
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
        /// Passive skills share the NetSyncableSkill interface with active ones so the behavior can
        /// route network calls to either by id.
        /// </summary>
        private abstract class CompositeActorBehaviorPassiveSkill : NetSyncableSkill
        {
            protected readonly int SkillId;
            protected WorldActor actor;
            protected CompositeActorBehavior behavior;

            /// <summary>
            /// Cooldown in the same units as Update's ms; -1 when absent, which lets the skill fire
            /// at once since only a positive timer blocks it.
            /// </summary>
            int cooldown;
            int timer;
            /// <summary>
            /// Remaining uses, -1 when absent. Only exactly 0 blocks the skill and UsedSkill
            /// decrements any other value, so -1 becomes -2, -3 and so on and never reaches 0.
            /// </summary>
            int usages;
            protected DortaZa.Audio.Sound doSnd;
            protected DortaZa.Sprite doFx;

            /// <summary>
            /// Health tests that must all pass; null when the data has no usable condition.
            /// </summary>
            protected Func<float, bool>[] conditionals;

            protected CompositeActorBehaviorPassiveSkill(int skillId, DortaZa.SObject data, ResourceBank resBank)
            {
                SkillId = skillId;
                var et = data.Get("cooldown");
                if (et.Type == DortaZa.SValueType.Integer)
                {
                    this.cooldown = et.GetInteger();
                }
                else
                {
                    this.cooldown = -1;
                }
                // Cooldown is parsed and counted down; SkillAvailable waits for it to run out.
                timer = cooldown;

                et = data.Get("sound");
                if (et.Type == DortaZa.SValueType.String)
                {
                    this.doSnd = resBank.GetResource<DortaZa.Audio.Sound>(et.GetString());
                }

                et = data.Get("effect");
                if (et.Type == DortaZa.SValueType.String)
                {
                    this.doFx = resBank.GetResource<Sprite>(et.GetString());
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

                et = data.Get("conditional");
                if (et.Type == DortaZa.SValueType.String)
                {
                    LinkedList<Func<float, bool>> conditionalList = new LinkedList<Func<float, bool>>();

                    // The condition string is split on the text "and", so "hp gt 0.25 and hp lt
                    // 0.75" yields two clauses, both required.
                    String[] cs = et.GetString().Split(new string[] { "and" }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var s in cs)
                    {
                        Func<float, bool> conditional = null;

                        // Each clause needs at least three space-separated tokens: variable,
                        // operator and number; fewer tokens throw IndexOutOfRangeException and a
                        // malformed number throws from float.Parse.
                        var splits = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        String var = splits[0].Trim().ToLowerInvariant();
                        String op = splits[1].Trim().ToLowerInvariant();
                        // Parsing with the invariant culture means the decimal separator is a dot
                        // whatever the machine's locale.
                        float val = float.Parse(splits[2], CultureInfo.InvariantCulture);

                        // Clauses about any other variable are dropped and do not constrain the
                        // skill.
                        if (var == "hp" || var == "health")
                        {
                            Func<float, bool> opNounA = null;
                            switch (op)
                            {
                                case "lt":
                                    if (opNounA == null)
                                    {
                                        // The lambda captures this clause's val, so each clause
                                        // keeps its own threshold.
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
                                // An unknown operator leaves conditional null; it is still added
                                // and SkillAvailable skips null entries, so the clause is ignored.
                                default:
                                    break;
                            }

                            conditionalList.AddLast(conditional);
                        }
                    }

                    // If no clause survived, conditionals stays null and SkillAvailable skips the
                    // check.
                    if (conditionalList.Count > 0)
                    {
                        this.conditionals = conditionalList.ToArray();
                    }

                }
            }

            /// <summary>
            /// Must run after actor.Behavior is set to the owning CompositeActorBehavior, since it
            /// casts to that type.
            /// </summary>
            public virtual void Initialize(WorldActor actor, Dictionary<String, Sprite> sprites)
            {
                this.actor = actor;
                this.behavior = (CompositeActorBehavior)actor.Behavior;
            }

            /// <summary>
            /// The timer counts down only while positive and never restarts by itself; UsedSkill
            /// restarts it.
            /// </summary>
            public virtual void Update(int ms)
            {
                if (timer > 0)
                {
                    timer -= ms;
                }
            }

            /// <summary>
            /// Charges one use and restarts the cooldown; with cooldown 500, the skill stays
            /// blocked until 500 ms of Update calls have passed.
            /// </summary>
            protected void UsedSkill()
            {
                if (this.usages != 0)
                {
                    this.usages--;
                }
                timer = cooldown;
            }

            /// <summary>
            /// Passive skills have no cast phase, so a start-cast message does nothing for them.
            /// </summary>
            public void NetSync()
            {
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
            /// Spawns the configured effect at pos, or at the actor's position when pos is null;
            /// nothing happens without an effect.
            /// </summary>
            protected void PlayEffect(Vector2? pos = null)
            {
                if (doFx == null)
                {
                    return;
                }
                var pos2 = pos == null ? this.actor.Position : pos.Value;
                var eff = new WorldEffect(pos2, doFx.Copy());
                EnemyHiveMind.Instance.BaseWorld.Place(pos2.X, pos2.Y, eff);
            }

            /// <summary>
            /// Usable when uses remain, the cooldown has run out and every health clause accepts
            /// the behavior's current Health; for "hp lt 0.5", Health 0.4 passes and 0.6 blocks.
            /// </summary>
            protected virtual bool SkillAvailable()
            {
                if (usages == 0)
                {
                    return false;
                }
                if (timer > 0)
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
                return true;
            }

            /// <summary>
            /// Subclasses override these to replay on this instance what another instance
            /// announced; the default ignores them.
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

            public virtual void Destroy()
            {
            }

            /// <summary>
            /// Overrides may change dmg, buff and canKill through the ref parameters, and passives
            /// later in the behavior's list see the changes.
            /// </summary>
            public virtual void OnDamaged(WorldObject attacker, ref int dmg,
                ref IBuff buff, ref bool canKill)
            {
            }

            /// <summary>
            /// Builds a passive skill from its type string; unknown types return null.
            /// </summary>
            public static CompositeActorBehaviorPassiveSkill MakeSkill(int id, DortaZa.SObject data, ResourceBank resBank)
            {
                string skillType = data.Get("type").GetString();
                switch (skillType)
                {
                    case "drop":
                        return new DropSkill(id, data, resBank);
                    case "retaliate":
                        return new RetaliateSkill(id, data, resBank);
                    case "armor":
                        return new ArmorSkill(id, data, resBank);
                }
                return null;
            }

        }
    }
}
