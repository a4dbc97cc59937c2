/*
 * Drives a lich boss that stays frozen until an "Activate Boss" event or its first networked hit,
 * then walks and melees its target while two timers on the non-client side trigger special moves.
 * The mirror move first plays the mirror sprite for its length, then teleports the boss to a
 * random nearby path node and spawns clones at others. The tele-strike move teleports the boss to
 * a path node near the target and fires a fan of projectiles. Each special move is broadcast over
 * the network, and the public Net methods replay it on the receiving side. A melee swing is
 * started by Attack and its damage is applied later by DoAttack, once the attack countdown ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DortaZa;
using DortaZa.WorldObjects;
using OpenTK;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.Audio;
using ARPGGame.Behaviors;
using DortaZa.Networking;

namespace ARPGGame.Behaviors
{
    class BossLichActorBehavior : BaseEnemyBehavior
    {
        /// <summary>
        /// False until ActivateBoss runs; while false the body stays static and DoUpdate only
        /// animates the sprite.
        /// </summary>
        bool bossActivated;
        Sprite inactiveSpr;

        /// <summary>
        /// Set by Attack and cleared by DoAttack, so one swing's damage is applied once, after the
        /// attacking countdown reaches zero.
        /// </summary>
        bool attackQueued;
        int dmg;
        float range;
        /// <summary>
        /// Boss-to-target offset at the start of the swing; DoAttack compares it with the offset at
        /// impact.
        /// </summary>
        Vector2 hitDir;

        ActorType mirrorActor;
        /// <summary>
        /// Milliseconds left in the mirror channel; while positive the boss is held still and shows
        /// the mirror sprite.
        /// </summary>
        int mirrorDelay;
        /// <summary>
        /// mirrorTimer counts down to the next mirror attempt and mirrorCountdown holds the full
        /// interval it is reset to.
        /// </summary>
        int mirrorTimer, mirrorCountdown;
        int mirrorNum, mirrorNumLimit;
        float mirrorRange;
        Sprite mirrorEffect;
        Sound mirrorSound;
        Sprite mirrorSpr;

        /// <summary>
        /// Clones spawned locally by DoMirror, counted against mirrorNumLimit before each new
        /// mirror; disposed or dead clones remain in the list but are not counted.
        /// </summary>
        List<WorldActor> mirrors;

        ProjectileType tStrikeProj;
        Sprite tStrikeEffect;
        Sound tStrikeSound;
        int tStrikeTimer, tStrikeCountdown;
        int tStrikeNumProjs;
        /// <summary>
        /// Total fan angle of the tele-strike projectiles in radians, converted from degrees in the
        /// constructor.
        /// </summary>
        float tStrikeProjSpan;
        float tStrikeRange;


        public override Sprite Sprite
        {
            get
            {
                // The mirror channel takes priority, so the channel animation also plays while the
                // boss is active.
                if (mirrorDelay > 0)
                {
                    return mirrorSpr;
                }
                else
                {
                    if (bossActivated)
                    {
                        return base.Sprite;
                    }
                    else
                    {
                        return inactiveSpr;
                    }
                }
            }
        }

        public BossLichActorBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            dmg = obj.Get("dmg").GetInteger();
            aggroRange = obj.Get("aggro-range").GetFloat();
            lookRange = obj.Get("max-range").GetFloat();

            // The mirror and tele-strike blocks are optional; each is read only when its key holds
            // an object.
            if (obj.Get("mirror").Type == SValueType.Object)
            {
                SObject mirror = obj.Get("mirror").GetObject();
                mirrorActor = resBank.GetResource<ActorType>(mirror.Get("actor").GetString());
                mirrorEffect = resBank.GetResource<Sprite>(mirror.Get("effect").GetString());
                mirrorRange = mirror.Get("range").GetFloat();
                mirrorSound = resBank.GetResource<Sound>(mirror.Get("sound").GetString());
                mirrorNum = mirror.Get("num").GetInteger();
                mirrorNumLimit = mirror.Get("num-limit").GetInteger();
                mirrorTimer = mirror.Get("timer").GetInteger();
                mirrorCountdown = mirrorTimer;
                mirrors = new List<WorldActor>();
            }

            if (obj.Get("tele-strike").Type == SValueType.Object)
            {
                SObject teleStrike = obj.Get("tele-strike").GetObject();
                tStrikeProj = resBank.GetResource<ProjectileType>(teleStrike.Get("projectile").GetString());
                tStrikeNumProjs = teleStrike.Get("num-projectiles").GetInteger();
                // Degrees to radians, e.g. a span of 90 becomes about 1.571.
                tStrikeProjSpan = teleStrike.Get("projectile-span").GetInteger() * (float)Math.PI / 180f;
                tStrikeRange = teleStrike.Get("range").GetFloat();
                tStrikeEffect = resBank.GetResource<Sprite>(teleStrike.Get("effect").GetString());
                tStrikeSound = resBank.GetResource<Sound>(teleStrike.Get("sound").GetString());
                tStrikeTimer = teleStrike.Get("timer").GetInteger();
                tStrikeCountdown = tStrikeTimer;
                mirrors = new List<WorldActor>();
            }

            bossActivated = false;
            // Any "Activate Boss" event wakes this boss through ActivateBoss.
            EventSystem.Instance.Subscribe("Activate Boss", ActivateBoss);
        }

        void ActivateBoss()
        {
            // The subscription outlives the actor, so a disposed actor ignores the event.
            if (!actor.IsDisposed)
            {
                actor.PhysicsBody.IsStatic = false;
                bossActivated = true;
            }
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            // Kept static so the dormant boss cannot be pushed; ActivateBoss and DoAttack release
            // it.
            actor.PhysicsBody.IsStatic = true;
            range = MeleeActorBehavior.GetMeleeRange(actor);
            inactiveSpr = sprites["default"];
            // The sprite dictionary must contain both "default" and "mirror" entries.
            mirrorSpr = sprites["mirror"];

            base.Initialize(actor, sprites);
        }

        protected override bool DoUpdate(int ms)
        {
            // A dormant boss only advances its inactive animation and skips all timers, attacks
            // and movement.
            if (!bossActivated)
            {
                if (Sprite.Update(ms))
                {
                    RefreshSize();
                }
                return false;
            }

            if (Attacking)
            {
                attacking -= ms;
            }

            // The queued swing lands once the attacking countdown set by Attack has run out.
            if (attackQueued && !Attacking)
            {
                DoAttack(actor);
            }

            if (mirrorDelay > 0)
            {
                mirrorDelay -= ms;
                PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0, 0);

                // When the channel ends, candidate landing spots are path nodes farther than 2
                // units (squared distance over 4) and within mirrorRange of the boss.
                if (mirrorDelay <= 0)
                {
                    List<Vector2> poss = new List<Vector2>();

                    WorldNode baseWorld = EnemyHiveMind.Instance.BaseWorld;
                    baseWorld.ExecuteOnAllChildLeafs((leaf) =>
                    {
                        foreach (WorldObject worldObject in leaf.AllItems())
                        {
                            if (worldObject is DortaZa.WorldObjects.ScriptNodes.PathNode)
                            {
                                float dist = (actor.Position - worldObject.Position).LengthSquared;
                                if (dist > 4 && dist < mirrorRange * mirrorRange)
                                {
                                    poss.Add(worldObject.Position);
                                }
                            }
                        }
                    });

                    if (poss.Count > 0)
                    {
                        Random rand = EnemyHiveMind.Random;
                        // One random candidate becomes the boss's new position; random removals
                        // then leave at most mirrorNum others as clone spots, e.g. 7 candidates
                        // and mirrorNum 3 gives 1 boss spot and 3 clones.
                        int index = rand.Next(poss.Count);
                        Vector2 pos = poss[index];
                        poss.RemoveAt(index);

                        while (poss.Count > mirrorNum)
                        {
                            poss.RemoveAt(rand.Next(poss.Count));
                        }

                        DoMirror(pos, poss);
                    }
                }
            }
            else
            {
                bool moved = false;

                mirrorTimer -= ms;
                tStrikeTimer -= ms;

                // Mirror is checked before tele-strike, so when both timers have expired in the
                // same update only the mirror runs; tele-strike fires on a later update.
                if (mirrorTimer <= 0 && !Network.IsClient)
                {
                    int mirrorsCount = 0;
                    foreach (WorldActor unit in mirrors)
                    {
                        if (!unit.IsDisposed && !((BaseEnemyBehavior)unit.Behavior).IsDead)
                        {
                            mirrorsCount++;
                        }
                    }

                    // Below the clone limit the channel starts, lasting one play of the mirror
                    // sprite; at the limit the attempt is retried after 1000 ms.
                    if (mirrorsCount < mirrorNumLimit)
                    {
                        mirrorTimer = mirrorCountdown;
                        mirrorDelay = mirrorSpr.Length;
                    }
                    else
                    {
                        mirrorTimer = 1000;
                    }
                }
                else if (tStrikeTimer <= 0 && !Network.IsClient)
                {
                    // The timer is reset even when no node qualifies, so a failed search waits a
                    // full interval.
                    tStrikeTimer = tStrikeCountdown;

                    Vector2? pos = null;
                    float minDist = float.MaxValue;
                    EnemyHiveMind.Instance.BaseWorld.ExecuteOnAllChildLeafs((leaf) =>
                    {
                        foreach (WorldObject worldObject in leaf.AllItems())
                        {
                            if (worldObject is DortaZa.WorldObjects.ScriptNodes.PathNode)
                            {
                                float dist = (worldObject.Position - target.Position).LengthSquared;
                                // A node qualifies when it is closer to the target than the best
                                // so far, within tStrikeRange of it, more than 3 units from it,
                                // and has a walkable ray to it; the break ends the scan of that
                                // leaf at its first qualifying node.
                                if (dist < minDist && dist < tStrikeRange * tStrikeRange && dist > 9 && Pathfinder.Instance.QueryRayWalkable(worldObject.Position, target.Position))
                                {
                                    minDist = dist;
                                    pos = worldObject.Position;
                                    break;
                                }
                            }
                        }
                    });

                    if (pos.HasValue)
                    {
                        // Runs locally, then broadcasts the boss id and destination.
                        NetTeleStrike(pos.Value);
                        Network.SendToAll("BossLichTeleStrike", actor.NodeId, pos.Value);
                    }
                }
                else if (!actor.Attacking)
                {
                    Vector2 worldDiff = actor.Position - target.Position;
                    // In melee range the actor starts an attack instead of moving.
                    if (worldDiff.LengthSquared < range * range)
                    {
                        actor.Attack();
                    }
                    else if (!pathfinding)
                    {
                        pathfindCooldown -= ms;

                        // A new path is requested when none exists or its end lies more than about
                        // 2.45 units (squared 6) from the target.
                        if (path == null || (path[path.Length - 1] - target.Position).LengthSquared > 6)
                        {
                            Pathfind(target.Position);
                        }
                        else
                        {
                            if (path.Length > (currPathNode + 1))
                            {
                                // Advances to the next node once the boss's projection lies
                                // between the current and next node, e.g. nodes (0,0) and (4,0)
                                // with the boss at (1,0) give a dot of 12, below the segment's 16,
                                // so it advances; at (-1,0) the dot of 20 does not.
                                float dot = Vector2.Dot(path[currPathNode] - path[currPathNode + 1], actor.Position - path[currPathNode + 1]);
                                if (dot > 0)
                                {
                                    if (dot < (path[currPathNode] - path[currPathNode + 1]).LengthSquared)
                                    {
                                        currPathNode++;
                                    }
                                }
                            }
                            else if (path.Length > currPathNode)
                            {
                                // At the final node, getting within 0.5 units marks the path as
                                // used up, and the boss then heads straight for the target.
                                if ((actor.Position - path[currPathNode]).LengthSquared < 0.25f)
                                {
                                    currPathNode = path.Length;
                                }
                            }

                            Vector2 diff;
                            if (path.Length > currPathNode)
                            {
                                diff = path[currPathNode] - actor.Position;
                            }
                            else
                            {
                                diff = target.Position - actor.Position;
                            }

                            diff.Normalize();
                            // Normalizing a zero vector gives NaN, so the boss stands still this
                            // update and moves on to the next node.
                            if (float.IsNaN(diff.X) || float.IsNaN(diff.Y))
                            {
                                diff.X = diff.Y = 0;
                                currPathNode++;
                            }
                            else
                            {
                                diff *= 0.005f * Speed;
                            }

                            PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, diff.X, diff.Y);
                            moved = true;

                            if (!idle)
                            {
                                // Adding pi maps the angle to 0..2pi; dividing by pi/4 and adding
                                // 0.5 before truncating gives 8 sectors of 45 degrees, e.g. diff
                                // (1,0) gives 4.5, so 4, and diff (-1,0) gives 8.5, so 0.
                                float angle = (float)System.Math.Atan2(diff.Y, diff.X) + (float)System.Math.PI;
                                direction = (int)(angle / (0.25f * (float)System.Math.PI) - 0.5f + 1) % 8;
                            }
                            else
                            {
                                RefreshSize();
                            }
                        }
                    }
                }

                // Any branch that did not set a velocity stops the body, so it does not drift.
                if (!moved)
                {
                    PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0, 0);
                }
            }

            // Uses the Sprite property, so whichever of the mirror, active or inactive sprite is
            // current is advanced.
            if (Sprite.Update(ms))
            {
                RefreshSize();
            }

            return false;
        }

        /// <summary>
        /// Applies a tele-strike: effects at both ends, a dark translucent trail, the sound at the
        /// destination, the move, then the projectile fan if a target is set.
        /// </summary>
        public void NetTeleStrike(Vector2 pos)
        {
            EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, new WorldEffect(actor.Position, tStrikeEffect.Copy(), 26, null), false);
            EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, new WorldEffect(pos, tStrikeEffect.Copy(), 26, null), false);

            ParticleSystem.Instance.SpawnParticleLine(actor.Position, pos, base.Sprite, 1, 0, 0, Layer, new Color(0, 0, 0, 127));

            tStrikeSound.Play3D(pos, false, -1);

            actor.Position = pos;

            if (target != null)
            {
                float diffX = target.Position.X - actor.Position.X;
                float diffY = target.Position.Y - actor.Position.Y;

                WorldNode containerNode = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);

                // Aims from the boss toward the target, then steps back half the span and forward
                // half a slice so each projectile sits at the centre of an equal slice, e.g. 3
                // projectiles over 90 degrees fly at -30, 0 and +30 degrees from the target
                // direction.
                float ang = (float)Math.Atan2(-diffY, -diffX) - tStrikeProjSpan / 2 + (float)Math.PI + tStrikeProjSpan / tStrikeNumProjs / 2;
                for (int i = 0; i < tStrikeNumProjs; i++)
                {
                    float pAng = tStrikeProjSpan / tStrikeNumProjs * i + ang;
                    // Every projectile starts at the boss's new position and is placed in the
                    // depth-0 container holding that point.
                    WorldProjectile proj = tStrikeProj.Produce(actor, actor.Position, DamageMul, false, -1, null);
                    proj.SetDirection((float)Math.Cos(pAng), (float)Math.Sin(pAng));
                    containerNode.Place(proj.Position.X, proj.Position.Y, proj, false);
                }
            }
        }

        void PlaceMirrorEffect(Vector2 pos)
        {
            EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, new WorldEffect(pos, mirrorEffect.Copy(), 26, null), false);
            mirrorSound.Play3D(pos, false, -1);
        }

        /// <summary>
        /// Spawns a clone at each point in poss, sending each with its NodeId so peers create it
        /// with the same id, then moves the boss to pos and sends -1 as the unit id to mark the
        /// boss's own move.
        /// </summary>
        void DoMirror(Vector2 pos, IEnumerable<Vector2> poss)
        {
            WorldNode baseWorld = EnemyHiveMind.Instance.BaseWorld;
            foreach (Vector2 p in poss)
            {
                PlaceMirrorEffect(p);

                WorldObject m = mirrorActor.Produce(p);
                baseWorld.Place(p.X, p.Y, m, true);
                mirrors.Add((WorldActor)m);

                ParticleSystem.Instance.SpawnParticleLine(actor.Position, p, base.Sprite, 1, 0, 0, Layer, new Color(255, 255, 255, 127));

                Network.SendToAll("BossLichMirror", actor.NodeId, p, m.NodeId);
            }

            ParticleSystem.Instance.SpawnParticleLine(actor.Position, pos, base.Sprite, 1, 0, 0, Layer, new Color(255, 255, 255, 127));
            PlaceMirrorEffect(actor.Position);
            PlaceMirrorEffect(pos);

            actor.Position = pos;

            Network.SendToAll("BossLichMirror", actor.NodeId, pos, -1);
        }

        /// <summary>
        /// Replays one DoMirror message: a unit id of -1 moves the boss and places an effect at
        /// both ends, any other id spawns a clone with that NodeId; clones made here are not added
        /// to mirrors, whose count is only checked when not a client.
        /// </summary>
        public void DoNetMirror(Vector2 pos, int unitId)
        {
            ParticleSystem.Instance.SpawnParticleLine(actor.Position, pos, base.Sprite, 1, 0, 0, Layer, new Color(255, 255, 255, 127));
            
            PlaceMirrorEffect(pos);

            if (unitId == -1)
            {
                PlaceMirrorEffect(actor.Position);
                actor.Position = pos;
            }
            else
            {
                WorldObject o = mirrorActor.Produce(pos);
                o.NodeId = unitId;
                EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, o, true);
            }
        }

        public override void Attack(WorldActor actor)
        {
            if (target == null)
            {
                return;
            }

            Vector2 diff = actor.Position - target.Position;
            // The 0.5 margin on the squared range lets a target just past melee range still start
            // the swing.
            if (diff.LengthSquared > range * range + 0.5f)
            {
                return;
            }

            hitDir = actor.Position - target.Position;

            attacking = 1;
            // The attack lasts one play of the current sprite, and the body is held static until
            // DoAttack releases it.
            attacking = Sprite.Length;
            Sprite.Reset();
            RefreshSize();
            attackQueued = true;
            actor.PhysicsBody.IsStatic = true;

            if (attackSnd != null)
            {
                attackSnd.Play3D(actor.Position, false, -1);
            }
        }

        void DoAttack(WorldActor actor)
        {
            // The body is freed and the queue cleared before the checks, so a swing that misses
            // still ends normally.
            actor.PhysicsBody.IsStatic = false;
            attackQueued = false;
            RefreshSize();

            if (target == null)
            {
                return;
            }

            Vector2 diff = actor.Position - target.Position;
            if (diff.LengthSquared > range * range + 0.5f)
            {
                return;
            }

            diff.Normalize();
            hitDir.Normalize();
            // The target must still be within 60 degrees (cosine 0.5) of its direction when the
            // swing began, and a ray from the boss must reach its body first.
            if (Vector2.Dot(hitDir, diff) < 0.5)
            {
                return;
            }

            RaycastResult result = PhysicsSystem.RayCastTo(actor.Position.X, actor.Position.Y, target.Position.X, target.Position.Y);
            if (result.HitBody == target.PhysicsBody)
            {
                target.Hit(actor, (int)(dmg * DamageMul), null, true);
            }
        }

        public override void DamagedFromNet(int dmg, Vector2 dir, IBuff buff)
        {
            // A hit on a dormant boss wakes it; the event wakes other subscribers, and the direct
            // call activates this boss.
            if (!bossActivated)
            {
                EventSystem.Instance.FireEvent("Activate Boss");
                ActivateBoss();
            }

            base.DamagedFromNet(dmg, dir, buff);
        }
    }
}
