/*
 * Applies network messages about enemy units to the local world held by
 * EnemyHiveMind.Instance.BaseWorld. A message handler first returns silently when no world is
 * loaded, then looks up the unit by id and casts it to WorldActor and then to the behavior type
 * the message needs. If either step fails it logs to the console and drops the message; otherwise
 * it forwards the arguments to a Net-style method on that behavior. Hit effects arrive as uint
 * codes that GetHitEffect turns into IBuff objects, and composite-actor messages share one lookup
 * in GetCompositeActor.
 */
using ARPGGame.Behaviors;
using ARPGGame.Behaviors.Enemies.Composite;
using ARPGGame.Behaviors.Players;
using OpenTK;
using System;
using System.Collections.Generic;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.Networking
{
    /// <summary>
    /// Stateless dispatcher: every member is static and reads shared state only through
    /// EnemyHiveMind.Instance, GameBase.Instance and PlayerHandler, so handlers can be called in
    /// any order.
    /// </summary>
    static class UnitHandler
    {
        /// <summary>
        /// Delivers a path computed elsewhere to an enemy unit; the path array is handed to
        /// NetFoundPath exactly as received.
        /// </summary>
        public static void PathfindingResult(int peerId, int unitId, object[] path)
        {
            // Messages that arrive before a world exists, or after it is gone, are dropped without
            // logging, unlike a missing unit.
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            // The actor test alone covers both cases, but keeping obj separate lets the log tell a
            // missing id (both null) from an object that exists but is not a WorldActor (obj
            // printed, actor null).
            if (obj == null || actor == null)
            {
                Console.WriteLine("(PathfindingResult) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            // Only units driven by a BaseEnemyBehavior accept this message; player actors or other
            // behaviors with the same id are logged and ignored.
            var upd = actor.Behavior as BaseEnemyBehavior;
            if (upd == null)
            {
                Console.WriteLine("(PathfindingResult) Unit is no enemy " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }

            upd.NetFoundPath(path);
        }

        /// <summary>
        /// Sets or clears an enemy's target; targetId selects which.
        /// </summary>
        public static void SetTarget(int peerId, int unitId, int targetId)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(SetTarget) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            var upd = actor.Behavior as BaseEnemyBehavior;
            if (upd == null)
            {
                Console.WriteLine("(SetTarget) Unit is no enemy " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }
            // Any negative targetId, typically -1, means clear the target and reaches
            // SetTarget(null); zero and above are treated as real ids.
            if (targetId > -1)
            {
                obj = EnemyHiveMind.Instance.BaseWorld.FindObject(targetId);
                var target = obj as WorldActor;
                if (obj == null || target == null)
                {
                    Console.WriteLine("(SetTarget) Couldn't find target unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (target == null ? "null" : target.ToString()));
                    // When the target id is given but not found, the unit keeps whatever target it
                    // had, because SetTarget is never called on this path.
                    return;
                }
                upd.SetTarget(target);
            }
            else upd.SetTarget(null);
        }

        /// <summary>
        /// Damage without a hit effect; the shared private overload receives null for the effect.
        /// </summary>
        public static void UnitDamaged(int peerId, int unitId, int dmg)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            UnitDamaged(unitId, dmg, null);
        }

        /// <summary>
        /// GetHitEffect may itself return null, for example for code 0, so this can behave exactly
        /// like UnitDamaged.
        /// </summary>
        public static void UnitDamagedWithHitEffect(int peerId, int unitId, int dmg, uint hitEffect)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            UnitDamaged(unitId, dmg, GetHitEffect(peerId, hitEffect));
        }

        /// <summary>
        /// Applies a hit effect with no damage; nothing happens to the unit when the code resolves
        /// to no buff.
        /// </summary>
        public static void UnitHitEffectApplied(int peerId, int unitId, uint hitEffect)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(UnitHitEffectApplied) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            var upd = actor.Behavior as BaseEnemyBehavior;
            if (upd == null)
            {
                Console.WriteLine("(UnitHitEffectApplied) Unit is no enemy " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }

            var buff = GetHitEffect(peerId, hitEffect);
            if (buff != null)
                upd.AddHitEffect(buff);
        }

        /// <summary>
        /// Turns a hit-effect code into a buff. Code 0 means none and gives null. Codes 7 and above
        /// are resource hashes looked up as CustomBuffProducer. Codes 1 to 6 are resolved by the
        /// sending peer's own player actor. For example, code 3 from peer 5 goes to
        /// PlayerHandler.GetActor(5) and then to its behavior's GetHitEffect(3). It does not check
        /// BaseWorld itself.
        /// </summary>
        public static IBuff GetHitEffect(int peerId, uint hitEffect)
        {
            if (hitEffect == 0)
                return null;

            // The threshold 7 splits the uint range: everything from 7 up is a resource key, so a
            // small code can never reach the resource lookup.
            if (hitEffect >= 7)
            {
                var res = GameBase.Instance.resources.GetResource<CustomBuffProducer>(hitEffect); 
                // An unknown resource hash yields no effect instead of an error, so callers only
                // have to handle null.
                if (res == null)
                    return null;

                return res.Produce(null, true);
            }
            else
            {
                var act = PlayerHandler.GetActor(peerId);
                // A peer with no actor, or one already disposed, gives no effect, so hits from a
                // player who just left are applied without their buff.
                if (act == null || act.IsDisposed)
                    return null;

                // Direct cast: the peer's actor must carry a PlayerActorHuskBehavior, otherwise
                // this throws InvalidCastException instead of returning null.
                var buff = ((PlayerActorHuskBehavior)act.Behavior).GetHitEffect(hitEffect);
                return buff;
            }
        }

        /// <summary>
        /// Shared body of both damage messages. It reads BaseWorld without a null check, so the
        /// public callers must test for a missing world before calling it.
        /// </summary>
        static void UnitDamaged(int unitId, int dmg, IBuff hitEffect)
        {
            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(UnitDamaged) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            var upd = actor.Behavior as BaseEnemyBehavior;
            if (upd == null)
            {
                Console.WriteLine("(UnitDamaged) Unit is no enemy " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }

            upd.DamagedFromNet(dmg, Vector2.Zero, hitEffect);
        }

        /// <summary>
        /// Death that also carries the killing blow's hit effect.
        /// </summary>
        public static void UnitDiedWithHitEffect(int peerId, int unitId, uint hitEffect)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                // The log prefix matches the one in UnitDied, so console output does not tell the
                // two death messages apart.
                Console.WriteLine("(UnitDied) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            var upd = actor.Behavior as BaseEnemyBehavior;
            if (upd == null)
            {
                Console.WriteLine("(UnitDied) Unit is no enemy " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }

            var buff = GetHitEffect(peerId, hitEffect);
            // The buff is added before DiedFromNet runs, so the death handling sees the unit with
            // the effect already attached.
            if (buff != null)
                upd.AddHitEffect(buff);
            upd.DiedFromNet();
        }

        /// <summary>
        /// Plain death message; no effect is resolved, so peerId is not used past the world check.
        /// </summary>
        public static void UnitDied(int peerId, int unitId)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(UnitDied) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            var upd = actor.Behavior as BaseEnemyBehavior;
            if (upd == null)
            {
                Console.WriteLine("(UnitDied) Unit is no enemy " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }

            upd.DiedFromNet();
        }

        /// <summary>
        /// Marks an enemy as aggroed by the sending player.
        /// </summary>
        public static void Aggroed(int peerId, int unitId)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            WorldActor player = PlayerHandler.GetActor(peerId);
            // Unlike the other handlers, this one needs the sender's player actor; an unknown peer
            // drops the message without logging.
            if (player == null) return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(Aggroed) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            // The behavior is looked up only to reject non-enemy units; the static NetAggroed call
            // below receives the actor, not upd.
            var upd = actor.Behavior as BaseEnemyBehavior;
            if (upd == null)
            {
                Console.WriteLine("(Aggroed) Unit is no enemy " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }

            BaseEnemyBehavior.NetAggroed(player, actor);
        }

        /// <summary>
        /// Creates a unit that another peer spawned. unitHash selects the ActorType resource and
        /// unitId becomes the new actor's NodeId.
        /// </summary>
        public static void SpawnUnit(int peerId, uint unitHash, int unitId, Vector2 pos)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var actorType = GameBase.Instance.resources.GetResource<ActorType>(unitHash);
            // An unknown type hash is logged with both the hash and the id, and nothing is placed.
            if (actorType == null)
            {
                Console.WriteLine("(SpawnUnit) Couldn't find unit type " + unitHash + " for unit " + unitId);
                return;
            }
            var actor = actorType.Produce(pos);
            // The id is assigned before Place, so the actor already carries the sender's id when
            // it enters the world, instead of one chosen locally.
            actor.NodeId = unitId;
            EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, actor, false);
        }

        /// <summary>
        /// Replays an attack. No behavior check is made, so any WorldActor with this id attacks,
        /// enemy or not.
        /// </summary>
        public static void UnitAttack(int peerId, int unitId)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(UnitAttack) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            actor.Attack();
        }

        /// <summary>
        /// Replays a summon by a caster enemy. spawnedUnitId is passed along so the summoned unit
        /// can take the id the sender chose.
        /// </summary>
        public static void CasterSpawnUnit(int peerId, int unitId, int spawnedUnitId, Vector2 pos)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(CasterSpawnUnit) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            // Only CasterActorBehavior units can summon or blink; other units are logged and the
            // message is dropped.
            var caster = actor.Behavior as CasterActorBehavior;
            if (caster == null)
            {
                Console.WriteLine("(CasterSpawnUnit) Unit is not a caster " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }

            caster.NetSummonActor(pos, spawnedUnitId);
        }

        /// <summary>
        /// Replays a caster's blink to pos.
        /// </summary>
        public static void CasterBlink(int peerId, int unitId, Vector2 pos)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(CasterBlink) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            var caster = actor.Behavior as CasterActorBehavior;
            if (caster == null)
            {
                Console.WriteLine("(CasterBlink) Unit is not a caster " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }

            caster.NetBlink(pos);
        }

        /// <summary>
        /// Replays a knight boss ability selected by a small integer code.
        /// </summary>
        public static void BossKnightAbility(int peerId, int unitId, Vector2 pos, int ability)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(BossKnightAbility) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            var knight = actor.Behavior as BossKnightActorBehavior;
            if (knight == null)
            {
                Console.WriteLine("(BossKnightAbility) Unit is not a knight boss " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }

            // Only codes 1 (whirlwind) and 2 (strike) do anything; any other value, including 0,
            // is silently ignored with no log.
            switch(ability)
            {
                case 1:knight.NetWhirlwind(pos);break;
                case 2:knight.NetStrike(pos);break;
            }
        }

        /// <summary>
        /// Replays the lich boss's mirror, passing the new unit id along with the position so the
        /// copy can use the sender's id.
        /// </summary>
        public static void BossLichMirror(int peerId, int unitId, Vector2 pos, int newUnitId)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(BossLichMirror) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            var knight = actor.Behavior as BossLichActorBehavior;
            if (knight == null)
            {
                Console.WriteLine("(BossLichMirror) Unit is not a lich boss " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }

            knight.DoNetMirror(pos, newUnitId);
        }

        /// <summary>
        /// Replays the lich boss's tele-strike toward pos.
        /// </summary>
        public static void BossLichTeleStrike(int peerId, int unitId, Vector2 pos)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(BossLichTeleStrike) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            var knight = actor.Behavior as BossLichActorBehavior;
            if (knight == null)
            {
                Console.WriteLine("(BossLichTeleStrike) Unit is not a lich boss " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }

            knight.NetTeleStrike(pos);
        }

        /// <summary>
        /// Replays a dragon boss ability; unlike the knight, the codes start at 0.
        /// </summary>
        public static void BossDragonAbility(int peerId, int unitId, int ability)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(BossDragonAbility) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            var knight = actor.Behavior as BossDragonActorBehavior;
            if (knight == null)
            {
                Console.WriteLine("(BossDragonAbility) Unit is not a lich boss " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }

            // 0 starts the spray, 1 shoots a fireball, 2 stomps; other codes are ignored silently.
            switch(ability)
            {
                case 0:knight.NetStartSpray();break;
                case 1: knight.NetShootFireball(); break;
                case 2: knight.NetStomp(); break;
            }
        }

        /// <summary>
        /// Replays a meteor strike whose target positions arrive as an untyped object array.
        /// </summary>
        public static void BossDragonMeteorStrike(int peerId, int unitId, object[] pos)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(BossDragonMeteorStrike) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            var knight = actor.Behavior as BossDragonActorBehavior;
            if (knight == null)
            {
                Console.WriteLine("(BossDragonMeteorStrike) Unit is not a dragon boss " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }
            List<Vector2> posses = new List<Vector2>();
            // The foreach unboxes each element as a Vector2, so any element of another type throws
            // InvalidCastException. An empty array still starts the meteor, with an empty list.
            foreach (Vector2 v in pos)
                posses.Add(v);
            knight.NetStartMeteor(posses);
        }

        /// <summary>
        /// Sends the worm boss toward a position instead of a unit.
        /// </summary>
        public static void BossWormSetTarget(int peerId, int unitId, Vector2 pos)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(BossWormSetTarget) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            var knight = actor.Behavior as BossWormActorBehavior;
            if (knight == null)
            {
                Console.WriteLine("(BossWormSetTarget) Unit is not a worm boss " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }

            knight.NetSetTarget(pos);
        }

        /// <summary>
        /// Same effect as UnitAttack, but accepted only for units whose behavior is a
        /// BossWormActorBehavior.
        /// </summary>
        public static void BossWormChomp(int peerId, int unitId)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(BossWormChomp) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return;
            }

            var knight = actor.Behavior as BossWormActorBehavior;
            if (knight == null)
            {
                Console.WriteLine("(BossWormChomp) Unit is not a worm boss " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return;
            }

            actor.Attack();
        }

        /// <summary>
        /// Shared lookup for the composite-actor messages. It returns null silently when no world
        /// is loaded and with a log line when the unit is missing or not composite, so callers only
        /// need one null check.
        /// </summary>
        static CompositeActorBehavior GetCompositeActor(int unitId)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return null;

            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
            var actor = obj as WorldActor;
            if (obj == null || actor == null)
            {
                Console.WriteLine("(GetCompositeActor) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
                return null;
            }

            var casteract = actor.Behavior as CompositeActorBehavior;
            if (casteract == null)
            {
                Console.WriteLine("(GetCompositeActor) Unit is not a composite actor " + unitId + ": " + actor + ", " + (actor.Behavior == null ? "null" : actor.Behavior.ToString()));
                return null;
            }

            return casteract;
        }

        /// <summary>
        /// Syncs which skill a composite actor has chosen, through NetSyncSkill, as opposed to the
        /// DoSkill handlers below that go through NetSyncDoSkill.
        /// </summary>
        public static void CompositeActorSkill(int peerId, int unitId, int skillId)
        {
            var casteract = GetCompositeActor(unitId);
            if (casteract == null) return;
            casteract.NetSyncSkill(skillId);
        }

        /// <summary>
        /// Triggers the skill without extra data; the two handlers after it reach other
        /// NetSyncDoSkill overloads that add a position or an SValue payload.
        /// </summary>
        public static void CompositeActorDoSkill(int peerId, int unitId, int skillId)
        {
            var casteract = GetCompositeActor(unitId);
            if (casteract == null) return;
            casteract.NetSyncDoSkill(skillId);
        }

        /// <summary>
        /// Position form of the skill trigger, for skills aimed at a point.
        /// </summary>
        public static void CompositeActorDoSkillPos(int peerId, int unitId, int skillId, Vector2 pos)
        {
            var casteract = GetCompositeActor(unitId);
            if (casteract == null) return;
            casteract.NetSyncDoSkill(skillId, pos);
        }

        /// <summary>
        /// Payload form: data is passed through unchanged for the skill itself to read.
        /// </summary>
        public static void CompositeActorDoSkillData(int peerId, int unitId, int skillId, SValue data)
        {
            var casteract = GetCompositeActor(unitId);
            if (casteract == null) return;
            casteract.NetSyncDoSkill(skillId, data);
        }
    }
}
