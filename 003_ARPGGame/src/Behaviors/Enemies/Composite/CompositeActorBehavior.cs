/*
 * Drives a data-configured enemy that combines one movement strategy, up to 64 active and passive
 * skills, and a 16-frame directional sprite set. The constructor builds the strategy and skills
 * from BehaviorData, Initialize binds them to the actor and its sprites, and DoUpdate ticks
 * passive skills, then active skills, then movement, then the current sprite. Active and passive
 * skills share one id space, actives first, which GetSkill uses to route the NetSync calls. Skill
 * sprites override the base sprite while a skill casts or channels, and incoming damage is offered
 * to each passive skill in turn through OnDamaged.
 */
using System;
using System.Collections.Generic;

using OpenTK;

using  DortaZa;
using  DortaZa.WorldObjects;
using  DortaZa.WorldObjects.WorldObjectProducers;


namespace ARPGGame.Behaviors.Enemies.Composite
{
    internal partial class CompositeActorBehavior : BaseEnemyBehavior
    {
        private CompositeActorBehaviorMovement movement;
        /// <summary>
        /// Active skills; a skill's index here is its id in the shared id space, so the order in
        /// the data fixes the ids sent over the network.
        /// </summary>
        private CompositeActorBehaviorSkill[] skills;
        /// <summary>
        /// Passive skills; their ids continue after the active ones, so pskills[i] has id
        /// skills.Length + i.
        /// </summary>
        private CompositeActorBehaviorPassiveSkill[] pskills;

        /// <summary>
        /// Skills are asked in array order and the first non-null sprite wins, so an earlier
        /// skill's cast or channel animation hides a later one's.
        /// </summary>
        public override Sprite Sprite
        {
            get
            {
                foreach (var skill in skills)
                {
                    var skillSprite = skill.Sprite;
                    if (skillSprite != null)
                    {
                        return skillSprite;
                    }
                }
                // Indices 0-7 are standing frames and 8-15 walking frames in the same direction
                // order; direction 4 while not idle selects sprites[12], the east walk.
                return sprites[direction + (idle ? 0 : 8)];
            }
        }

        /// <summary>
        /// While any skill channels, only a skill that is both casting and channeling counts as
        /// attacking; otherwise any casting skill does. Skills check behavior.Attacking before
        /// starting a new cast.
        /// </summary>
        public override bool Attacking
        {
            get
            {
                bool anyChanneling = false;
                foreach (var skill in skills)
                {
                    if (skill.Channeling)
                    {
                        anyChanneling = true;
                        break;
                    }
                }

                foreach (var skill in skills)
                {
                    if (skill.Casting)
                    {
                        if (!anyChanneling || skill.Channeling)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public CompositeActorBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            aggroRange = obj.Get("aggro-range").GetFloat();
            lookRange = obj.Get("max-range").GetFloat();
            // The strategy is chosen by the movement object's type string; an unrecognised type
            // leaves movement null.
            movement = CompositeActorBehaviorMovement.MakeMovementStrategy(obj.Get("movement").GetObject());

            var skillData = obj.Get("skills").GetArray();
            // At most 64 active skills are built and extra entries are ignored; 70 entries give 64
            // skills and leave no room for passives.
            skills = new CompositeActorBehaviorSkill[Math.Min(64, skillData.Length)];
            for (int i = 0; i < skills.Length; i++)
            {
                skills[i] = CompositeActorBehaviorSkill.MakeSkill(i, skillData[i].GetObject(), resBank);
            }

            var et = obj.Get("pskills");
            // Passive skills are optional; any non-array value gives an empty list.
            if (et.Type == SValueType.Array)
            {
                var pskillData = et.GetArray();
                // Passives get only the slots left out of 64: with 60 actives and 10 passive
                // entries, only 4 passives are built, with ids 60 to 63.
                pskills = new CompositeActorBehaviorPassiveSkill[Math.Min(64 - skills.Length, pskillData.Length)];
                for (int i = 0; i < pskills.Length; i++)
                {
                    pskills[i] = CompositeActorBehaviorPassiveSkill.MakeSkill(skills.Length + i, pskillData[i].GetObject(), resBank);
                }
            }
            else
            {
                pskills = new CompositeActorBehaviorPassiveSkill[0];
            }
        }

        public override void Initialize(WorldActor actor, Dictionary<String, Sprite> sprites)
        {
            this.actor = actor;
            // Frames are stored as west, northwest, north, northeast, east, southeast, south,
            // southwest, matching the direction values the movement code computes; all 16 keys
            // must be present or the dictionary indexer throws KeyNotFoundException.
            this.sprites = new Sprite[16];
            this.sprites[0] = sprites["west"];
            this.sprites[1] = sprites["northwest"];
            this.sprites[2] = sprites["north"];
            this.sprites[3] = sprites["northeast"];
            this.sprites[4] = sprites["east"];
            this.sprites[5] = sprites["southeast"];
            this.sprites[6] = sprites["south"];
            this.sprites[7] = sprites["southwest"];
            this.sprites[8] = sprites["west-walk"];
            this.sprites[9] = sprites["northwest-walk"];
            this.sprites[10] = sprites["north-walk"];
            this.sprites[11] = sprites["northeast-walk"];
            this.sprites[12] = sprites["east-walk"];
            this.sprites[13] = sprites["southeast-walk"];
            this.sprites[14] = sprites["south-walk"];
            this.sprites[15] = sprites["southwest-walk"];
            // The death sprite is optional and stays null when absent.
            if (!sprites.TryGetValue("death", out deathSprite))
            {
                deathSprite = null;
            }

            // Movement and skill Initialize cast actor.Behavior to this class and movement picks a
            // random starting direction, so actor.Behavior must already be this instance and the
            // sprite table must be filled first.
            movement.Initialize(actor, sprites);
            foreach (var skill in skills)
            {
                skill.Initialize(actor, sprites);
            }
            foreach (var pskill in pskills)
            {
                pskill.Initialize(actor, sprites);
            }
            // Size is refreshed only after every part is bound, since the current Sprite may come
            // from a skill.
            RefreshSize();
        }

        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            base.OnDestroy(worldNode);
            // Skill Destroy runs after the base cleanup; channelling skills use it to stop looping
            // sounds, and the whirlnova to restore the body's static flag.
            foreach (var skill in skills)
            {
                skill.Destroy();
            }
            foreach (var pskill in pskills)
            {
                pskill.Destroy();
            }
        }

        public override void OnDamaged(WorldObject attacker, ref int dmg, ref IBuff buff, ref bool canKill)
        {
            // Each passive sees dmg, buff and canKill as left by the passives before it, so data
            // order matters: an armor skill listed first can turn 20 damage into 8 before a later
            // drop skill counts it.
            foreach (var pskill in pskills)
            {
                pskill.OnDamaged(attacker, ref dmg, ref buff, ref canKill);
            }
        }

        protected override bool DoUpdate(int ms)
        {
            // Passive cooldowns tick every frame whatever the active skills are doing.
            foreach (var pskill in pskills)
            {
                pskill.Update(ms);
            }

            bool channeled = false;
            // If a skill is channeling, only the first channeling skill is advanced; every other
            // active skill's cooldown and cast timer is frozen until the channel ends.
            foreach (var skill in skills)
            {
                if (skill.Channeling)
                {
                    skill.Update(ms);
                    channeled = true;
                    break;
                }
            }

            if (!channeled)
            {
                foreach (var skill in skills)
                {
                    skill.Update(ms);
                }
            }

            // Movement runs after the skills, so it sees casting state started or finished this
            // frame.
            movement.Update(ms);
            // The sprite here may be a skill animation; when its Update returns true the size is
            // recomputed.
            if (Sprite.Update(ms))
            {
                RefreshSize();
            }
            return false;
        }

        /// <summary>
        /// Maps a shared id to a skill: with 3 actives and 2 passives, id 1 gives skills[1], id 4
        /// gives pskills[1], and id 5 or any negative id gives null.
        /// </summary>
        private NetSyncableSkill GetSkill(int skillId)
        {
            if (skillId < 0)
            {
                return null;
            }
            if (skillId < skills.Length)
            {
                return skills[skillId];
            }
            skillId -= skills.Length;
            if (skillId < pskills.Length)
            {
                return pskills[skillId];
            }
            return null;
        }

        /// <summary>
        /// Starts a cast of the identified skill on this instance without any availability checks;
        /// unknown ids are ignored.
        /// </summary>
        public void NetSyncSkill(int skillId)
        {
            var skill = GetSkill(skillId);
            if (skill != null)
            {
                skill.NetSync();
            }
        }

        /// <summary>
        /// Replays a skill announced without extra data, such as an armor, retaliate or drop proc.
        /// </summary>
        public void NetSyncDoSkill(int skillId)
        {
            var skill = GetSkill(skillId);
            if (skill != null)
            {
                skill.NetSyncDo();
            }
        }

        /// <summary>
        /// Replays a skill at a given position, as blink and teleport send.
        /// </summary>
        public void NetSyncDoSkill(int skillId, Vector2 pos)
        {
            var skill = GetSkill(skillId);
            if (skill != null)
            {
                skill.NetSyncDo(pos);
            }
        }

        /// <summary>
        /// Replays a skill with structured data, as summon sends with its spawned node ids and
        /// positions.
        /// </summary>
        public void NetSyncDoSkill(int skillId, SValue data)
        {
            var skill = GetSkill(skillId);
            if (skill != null)
            {
                skill.NetSyncDo(data);
            }
        }

        /// <summary>
        /// Attacks come entirely from the skills, so this override does nothing.
        /// </summary>
        public override void Attack(WorldActor actor)
        {
        }
    }
}
