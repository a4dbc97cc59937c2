/*
 * Gives every enemy type its shared life cycle: Update fires boss thresholds, handles death, ticks
 * hit effects and retargets on the host, and only then hands movement to the subclass's DoUpdate.
 * Health is a 0..1 fraction of maxHp, so Damaged, DamagedFromNet and Heal all convert points
 * through maxHp. The host decides damage, deaths, targets and paths and broadcasts them as network
 * messages. The Net and Set methods apply those messages on the receiving side. Hit effects live
 * in one list that feeds Speed, DamageMul, SpriteColor and stun.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using OpenTK;
using FarseerPhysics.Dynamics;
using DortaZa;
using DortaZa.Audio;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using ARPGGame.Behaviors.HitEffects;
using ARPGGame.Behaviors.Players;
using ARPGGame.Menus;

namespace ARPGGame.Behaviors
{
    /// <summary>
    /// Health, targeting, pathing, hit effects and death shared by every enemy. The host picks
    /// targets and paths and tells the clients; DoUpdate runs only while there is a target and the
    /// enemy is not stunned.
    /// </summary>
    public abstract class BaseEnemyBehavior : PassiveActorBehaviour
    {
        protected WorldActor actor;
        protected WorldActor target;

        protected float aggroRange;
        protected float lookRange;
        protected float _speed;

        protected Sound attackSnd;
        protected Sound deathSnd;
        protected Sprite deathSprite;
        protected bool dead;

        /// <summary>
        /// Waypoints toward the goal; currPathNode indexes the next one and is reset to 0 whenever
        /// a new path arrives, from the host search or from the network.
        /// </summary>
        protected Vector2[] path;
        protected int currPathNode;
        protected bool pathfinding;
        /// <summary>
        /// Pathfind refuses to start a search while this is above zero.
        /// </summary>
        protected int pathfindCooldown;

        private List<IBuff> hitEffects;
        /// <summary>
        /// Red tint strength, 1 right after a hit falling to 0; SpriteColor lerps toward red by it.
        /// </summary>
        private float hitColor;
        private LootTable loot;
        private GibStyle gib;
        private bool boss;
        /// <summary>
        /// Counts how many BossEventShares have already fired; it only grows, so each threshold
        /// event fires once per enemy.
        /// </summary>
        private int bossEventsFired;
        /// <summary>
        /// Health fractions at which a boss fires events named from the percentage, for example
        /// 0.75 gives "Boss 75%". They are in falling order, so the while loop in Update stops at
        /// the first one not yet reached.
        /// </summary>
        private static readonly float[] BossEventShares = { 0.75f, 0.5f, 0.25f };

        public WorldActor Actor { get { return actor; } }
        public WorldActor Target { get { return target; } }

        /// <summary>
        /// A hibernating enemy keeps its health, effects and target but leaves the moving to
        /// another behaviour.
        /// </summary>
        public bool HibernateAI { get; set; }

        public virtual bool Blockable { get { return true; } }
        public virtual bool IgnoreHitEffects { get { return false; } }
        public virtual bool IsDead { get { return dead || Health <= 0f; } }
        public virtual bool FullHealth { get { return Health >= 1f; } }

        /// <summary>
        /// Base speed times the difficulty multiplier times every hit effect's SpeedModifier; for
        /// example 4 units with a 1.0 multiplier and one effect of 0.5 gives 2.
        /// </summary>
        public virtual float Speed
        {
            get
            {
                float mul = EnemyHiveMind.Instance.EnemySpeedMultiplier;
                foreach (IBuff effect in hitEffects)
                    mul *= effect.SpeedModifier;
                return _speed * mul;
            }
        }

        /// <summary>
        /// Like Speed but without a base value: the difficulty's damage multiplier times each
        /// effect's DamageModifier.
        /// </summary>
        public float DamageMul
        {
            get
            {
                float mul = EnemyHiveMind.Instance.EnemyDamageMultiplier;
                foreach (IBuff effect in hitEffects)
                    mul *= effect.DamageModifier;
                return mul;
            }
        }

        /// <summary>
        /// Effect colours are applied first, then the result is pulled toward red by hitColor, so a
        /// fresh hit shows fully red and fades back within 200 ms.
        /// </summary>
        public override Color SpriteColor
        {
            get { return ColorLerp(ModifiedColor(Color.White, hitEffects), Color.Red, hitColor); }
        }

        /// <summary>
        /// maxHp is clamped to at least 1 because every damage and heal divides by it; an hp of 10
        /// under health multipliers of 0.5 and 0.1 truncates to 0 and becomes 1.
        /// </summary>
        public BaseEnemyBehavior(BehaviorData obj, ResourceBank resBank)
            : base(1)
        {
            // Health stays a fraction of maxHp, which the difficulty scales.
            maxHp = Math.Max(1, (int)(obj.Get("hp").GetInteger() * EnemyHiveMind.Instance.EnemyHealthMultiplier * EnemyHiveMind.Instance.EnemyHealthAll));
            _speed = obj.Get("speed").GetFloat();
            // A missing or non-boolean "boss" value leaves the enemy a normal one.
            boss = obj.Get("boss").Type == SValueType.Boolean && obj.Get("boss").GetBoolean();

            SValue val = obj.Get("attack-snd");
            if (val.Type == SValueType.String)
                attackSnd = resBank.GetResource<Sound>(val.GetString());
            val = obj.Get("death-snd");
            if (val.Type == SValueType.String)
                deathSnd = resBank.GetResource<Sound>(val.GetString());
            // Any non-null loot value builds a table, while sounds and the gib style are looked up
            // only from strings; an absent entry leaves its field null and the matching step in
            // Die is skipped.
            val = obj.Get("loot");
            if (val.Type != SValueType.Null)
                loot = new LootTable(val, resBank);
            val = obj.Get("gib");
            if (val.Type == SValueType.String)
                gib = resBank.GetResource<GibStyle>(val.GetString());

            hitEffects = new List<IBuff>();
        }

        /// <summary>
        /// With null sprites or no "death" entry, deathSprite stays null and Die places no death
        /// effect.
        /// </summary>
        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            this.actor = actor;
            if (sprites != null)
                sprites.TryGetValue("death", out deathSprite);
            base.Initialize(actor, sprites);
        }

        /// <summary>
        /// Subclass movement and attack step, called only when not hibernating, with a target and
        /// no stun; its return value becomes Update's.
        /// </summary>
        protected abstract bool DoUpdate(int ms);

        /// <summary>
        /// Boss thresholds and death come first, so a dead enemy does no further work; effects tick
        /// before the target check, and the stun they report gates DoUpdate. A boss falling from
        /// 0.8 to 0.4 in one hit fires "Boss 75%" and then "Boss 50%" in the same call. Returns
        /// true after Die, otherwise false or DoUpdate's result.
        /// </summary>
        public override bool Update(int ms, WorldActor worldActor, Body body)
        {
            // Each share's event fires once, in order, even when one hit passes several.
            while (boss && bossEventsFired < BossEventShares.Length && Health <= BossEventShares[bossEventsFired])
                EventSystem.Instance.FireEvent("Boss " + (int)(BossEventShares[bossEventsFired++] * 100) + "%");

            if (IsDead)
            {
                Die();
                return true;
            }

            // Fades the red tint over 200 ms: after 50 ms a fresh hit's 1 becomes 0.75.
            hitColor = Math.Max(0f, hitColor - ms / 200f);

            bool stunned = false;
            // Walks backwards so RemoveAt does not skip the next effect. Stunned is read before
            // Update, so an effect that expires this frame still stuns for this frame.
            for (int i = hitEffects.Count - 1; i >= 0; --i)
            {
                stunned |= hitEffects[i].Stunned;
                if (!hitEffects[i].Update(ms, worldActor))
                {
                    hitEffects[i].Remove(worldActor);
                    hitEffects.RemoveAt(i);
                }
            }

            // Pushed every frame, so the HUD bar follows health and immortality without a separate
            // message.
            if (boss)
            {
                GameHUD hud = GameBase.Instance.GetMenu<GameHUD>();
                if (hud != null)
                    hud.SetBossHealth(Immortal, Health);
            }

            if (!Network.IsClient)
                FindTarget();
            // Also runs on clients, using the target the host sent through SetTarget.
            if (target != null)
            {
                PlayerActorBehavior player = target.Behavior as PlayerActorBehavior;
                if (player != null)
                    player.TargetedByEnemy(actor);
            }

            if (HibernateAI)
                return false;

            // Idle when the move direction has zero length.
            idle = worldActor.MoveDirection.X * worldActor.MoveDirection.X + worldActor.MoveDirection.Y * worldActor.MoveDirection.Y <= 0f;

            // Holds the enemy still but keeps its sprite animating while it waits.
            if (target == null || stunned)
            {
                PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0, 0);
                if (Sprite.Update(ms))
                    RefreshSize();
                return false;
            }
            return DoUpdate(ms);
        }

        /// <summary>
        /// Keeps the target while it lives within lookRange, else takes the closest player within
        /// aggroRange.
        /// </summary>
        private void FindTarget()
        {
            // Starts from the current target and drops it when it is dead, disposed or beyond
            // lookRange. The keep range and the pick-up range are separate values.
            WorldActor newTarget = target;
            if (newTarget != null && (newTarget.Dead || newTarget.IsDisposed || (newTarget.Position - actor.Position).LengthSquared > lookRange * lookRange))
                newTarget = null;

            if (newTarget == null)
            {
                // Distances stay squared. A player exactly at aggroRange is not picked because the
                // test is strict, and on a tie the first player from GetPlayers wins.
                float best = aggroRange * aggroRange;
                foreach (WorldActor player in GameBase.Instance.GetPlayers())
                {
                    float dist = (player.Position - actor.Position).LengthSquared;
                    if (dist < best)
                    {
                        best = dist;
                        newTarget = player;
                    }
                }
            }

            // Only a change is broadcast, with -1 standing for no target.
            if (newTarget != target)
            {
                target = newTarget;
                Network.SendToAll("SetTarget", actor.NodeId, target == null ? -1 : target.NodeId);
            }
        }

        /// <summary>
        /// Sets the target without broadcasting it.
        /// </summary>
        public void SetTarget(WorldActor target)
        {
            this.target = target;
        }

        /// <summary>
        /// A player who hits an enemy without a target becomes its target.
        /// </summary>
        public static void NetAggroed(WorldActor player, WorldActor actor)
        {
            // A hit on an enemy that already has a target changes nothing; otherwise the host
            // broadcasts the new target.
            BaseEnemyBehavior behavior = actor.Behavior as BaseEnemyBehavior;
            if (behavior != null && behavior.target == null)
            {
                behavior.target = player;
                Network.SendToAll("SetTarget", actor.NodeId, player.NodeId);
            }
        }

        public void SetDirection(Vector2 dir)
        {
            // Adding Pi makes the angle run 0..2Pi starting from west; the - 0.5 + 1 is +0.5,
            // which rounds to the nearest eighth. For dir (1,0) the angle is Pi, 4.5 truncates to
            // 4, East; for (-1,0) it is 2Pi, 8.5 gives 8, and % 8 wraps it to 0, West; (0,-1)
            // gives 2, North.
            float angle = (float)Math.Atan2(dir.Y, dir.X) + MathHelper.Pi;
            direction = ((int)(angle / MathHelper.PiOver4 - 0.5f + 1)) % 8;
        }

        /// <summary>
        /// Only the host searches; clients get the path through PathfindingResult. The cooldown
        /// grows with the pathfinder's load.
        /// </summary>
        protected void Pathfind(Vector2 to)
        {
            if (Network.IsClient || pathfindCooldown > 0)
                return;

            pathfinding = true;
            // The callback may run later; pathfinding stays true until it does.
            pathfindCooldown = 250 * Pathfinder.Instance.QueuePathfind(actor.Position, to, (found) =>
            {
                pathfinding = false;
                // A clear straight line can leave no points in between; the goal is then the path.
                if (found != null && found.Length == 0)
                    found = new[] { to };
                path = found;
                currPathNode = 0;
                // A null result, meaning no path was found, clears the path and sends nothing.
                if (path != null)
                    Network.SendToAll("PathfindingResult", actor.NodeId, path.Cast<object>().ToArray());
            });
        }

        /// <summary>
        /// Receives the points the host sent through PathfindingResult and restarts at the first
        /// node.
        /// </summary>
        public void NetFoundPath(object[] found)
        {
            path = found.Cast<Vector2>().ToArray();
            currPathNode = 0;
        }

        /// <summary>
        /// Passive skills may change the damage, buff and canKill before the hit lands.
        /// </summary>
        public virtual void OnDamaged(WorldObject attacker, ref int dmg, ref IBuff buff, ref bool canKill)
        {
        }

        /// <summary>
        /// Checks run in order: already dead, same side, immortal; each returns false with no
        /// effect. Then OnDamaged may reshape the hit, a player attacker aggroes the enemy, a crit
        /// scales the damage, the non-lethal clamp applies, and the damage lands locally through
        /// DamagedFromNet before the clients are told. Returns true only on the killing hit.
        /// </summary>
        public override bool Damaged(WorldObject attacker, int dmg, IBuff buff, bool canKill)
        {
            if (IsDead)
                return false;

            WorldActor att = attacker as WorldActor;
            if (att != null && att.Category == Category)
                return false;

            if (Immortal)
                return false;

            OnDamaged(attacker, ref dmg, ref buff, ref canKill);

            if (att != null && att.Category == ActorCategory.Player)
            {
                if (Network.IsClient)
                    Network.SendToHost("Aggroed", actor.NodeId);
                else
                    NetAggroed(att, actor);
            }

            // The crit multiplier applies before the clamp, so a crit still cannot kill when
            // canKill is false. Clamp example: Health 0.05 of maxHp 200 is 10 points, so a
            // 30-damage hit becomes 9; with under one point left the bound is -1, and Math.Max
            // turns it into 0.
            CritHitEffect crit = buff as CritHitEffect;
            if (crit != null)
                dmg = (int)(dmg * crit.Multiplier);

            // A non-lethal hit leaves at least one hit point.
            if (!canKill)
                dmg = Math.Max(0, Math.Min(dmg, (int)(Health * maxHp) - 1));

            // A null attacker gives a zero direction.
            Vector2 dir = attacker == null ? Vector2.Zero : actor.Position - attacker.Position;
            DamagedFromNet(dmg, dir, buff);
            PlayerActorBehavior player = att == null ? null : att.Behavior as PlayerActorBehavior;
            if (player != null && player.PlayerInfo != null)
                player.PlayerInfo.Statistics.DealtDamage(dmg);

            // dead is set at once, so further hits this frame return early; Update calls Die on
            // its next run.
            if (Health <= 0f)
            {
                dead = true;
                if (buff != null)
                    Network.SendToAll("UnitDiedWithHitEffect", actor.NodeId, buff.EffectId);
                else
                    Network.SendToAll("UnitDied", actor.NodeId);
                return true;
            }

            if (buff != null)
                Network.SendToAll("UnitDamagedWithHitEffect", actor.NodeId, dmg, buff.EffectId);
            else
                Network.SendToAll("UnitDamaged", actor.NodeId, dmg);
            return false;
        }

        /// <summary>
        /// Shared by the host's Damaged and the damage messages. It subtracts dmg / maxHp, so 25 on
        /// a 100 hp enemy costs 0.25. A zero hit shows no number and no tint but still applies its
        /// effect.
        /// </summary>
        public virtual void DamagedFromNet(int dmg, Vector2 dir, IBuff buff)
        {
            if (dmg > 0)
            {
                Health -= (float)dmg / maxHp;
                hitColor = 1f;
                WorldDrawer.AddHitText(actor.Position + new Vector2(0f, -0.9f), dmg.ToString(CultureInfo.InvariantCulture),
                    buff is CritHitEffect ? HitTextType.EnemyCriticallyDamaged : HitTextType.EnemyDamaged);
            }
            AddHitEffect(buff);
        }

        /// <summary>
        /// Only marks the enemy dead; the effects and the boss event follow from Die when Update
        /// next sees IsDead.
        /// </summary>
        public virtual void DiedFromNet()
        {
            dead = true;
        }

        /// <summary>
        /// Only the host drops loot, which it then announces.
        /// </summary>
        private void Die()
        {
            dead = true;
            if (deathSprite != null)
                EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, new WorldEffect(actor.Position, deathSprite.Copy(), Layer), false);
            if (deathSnd != null)
                deathSnd.Play3D(actor.Position);
            if (gib != null)
                WorldGib.SpawnGibs(actor.Position, gib, 1f);
            if (loot != null && !Network.IsClient)
                loot.SpawnLoot(EnemyHiveMind.Instance.BaseWorld, actor.Position);
            if (boss)
                EventSystem.Instance.FireEvent("Boss Died");
        }

        /// <summary>
        /// Caps Health at full. The hit text shows the whole amount even when part of it is lost to
        /// the cap: 50 on a 200 hp enemy at 0.9 ends at 1.
        /// </summary>
        public override void Heal(int amnt)
        {
            Health = Math.Min(1f, Health + (float)amnt / maxHp);
            WorldDrawer.AddHitText(actor.Position + new Vector2(0f, -0.9f), amnt.ToString(CultureInfo.InvariantCulture), HitTextType.EnemyHealed);
        }

        /// <summary>
        /// A buff with an EffectId already present refreshes that one instead of stacking.
        /// </summary>
        public virtual bool AddHitEffect(IBuff effect)
        {
            // Returns false when nothing was applied: no effect, an enemy that ignores effects, or
            // a dead one.
            if (effect == null || IgnoreHitEffects || IsDead)
                return false;

            foreach (IBuff hitEffect in hitEffects)
            {
                if (hitEffect.EffectId == effect.EffectId)
                {
                    // Refresh keeps the old instance in the list, so Add is not called again for a
                    // repeat.
                    hitEffect.Refresh(effect);
                    return true;
                }
            }

            hitEffects.Add(effect);
            effect.Add(actor);
            return true;
        }

        public virtual bool HasHitEffect(uint effectId)
        {
            return hitEffects.Any(e => e.EffectId == effectId);
        }

        /// <summary>
        /// Each effect gets both OnDestroy and Remove, then the list is emptied.
        /// </summary>
        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            base.OnDestroy(worldNode);
            foreach (IBuff effect in hitEffects)
            {
                effect.OnDestroy(actor);
                effect.Remove(actor);
            }
            hitEffects.Clear();
        }

        /// <summary>
        /// A t of 0 gives a and 1 gives b, channel by channel with truncation; SpriteColor passes
        /// hitColor as t.
        /// </summary>
        public static Color ColorLerp(Color a, Color b, float t)
        {
            return new Color((int)(a.R + (b.R - a.R) * t), (int)(a.G + (b.G - a.G) * t), (int)(a.B + (b.B - a.B) * t), (int)(a.A + (b.A - a.A) * t));
        }

        /// <summary>
        /// Multiplies the colour by every effect's colour, channel by channel.
        /// </summary>
        public static Color ModifiedColor(Color color, IEnumerable<IBuff> effects)
        {
            foreach (IBuff effect in effects)
            {
                Color m = effect.ColorModifier;
                // Channels act as fractions of 255: white at 255 times a modifier of 128 gives 255
                // * 128 / 255 = 128.
                color = new Color(color.R * m.R / 255, color.G * m.G / 255, color.B * m.B / 255, color.A * m.A / 255);
            }
            return color;
        }
    }
}
