/*
 * Drives a spell-casting enemy whose abilities (blink, nova, summon, homing seekers and area
 * healing) are each enabled by an optional section of its behavior data. DoUpdate runs a countdown
 * for each ability and appends the ability to a queue when its countdown expires. When the caster
 * is idle, DoUpdate first tries to blink away from a nearby target, then to cast the head of the
 * queue, and otherwise walks a path toward the target. A cast goes through actor.Attack(), which
 * plays the attack animation. When that animation ends, DoAttack pops the queue, performs the
 * ability and restarts its countdown. The same update also steers the live seeker projectiles
 * toward their targets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using OpenTK;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.Audio;
using DortaZa.Networking;
using Value = DortaZa.SValue;
using System.Drawing;

namespace ARPGGame.Behaviors
{
    class CasterActorBehavior : BaseEnemyBehavior
    {
        /// <summary>
        /// Maximum distance at which a queued non-healing ability is cast; beyond it the caster
        /// walks toward its target.
        /// </summary>
        private float range;
        private bool attackQueued;

        private ProjectileType novaProjectile;
        private int novaParts;
        /// <summary>
        /// The "Timer" fields are the live countdowns and the "Countdown" fields are the periods
        /// added back after each use.
        /// </summary>
        private int novaTimer;
        private int novaCountdown;
        private Sound novaSnd;

        private ActorType summonActor;
        private Sprite summonEffect;
        private int summonParts;
        private int summonTimer;
        private int summonCountdown;
        private Sound summonSnd;

        private ProjectileType seekerProjectile;
        private int seekerParts;
        private int seekerTTL;
        private float seekerSpan;
        private float seekerAngSpeed;
        private int seekerTimer;
        private int seekerCountdown;
        /// <summary>
        /// Time left until the next 50 ms seeker steering step.
        /// </summary>
        private int seekerProjTimer;
        /// <summary>
        /// Stays null unless a seeker section is configured, which disables the steering pass.
        /// </summary>
        private List<LichSeekerAttack> seekingProjectiles;
        private Sound seekerSnd;

        private Sprite healingParticle;
        private int healingAmnt;
        private float healingRange;
        private int healingCountdown;
        private int healingTimer;
        private Sound healingSnd;

        private Sprite blinkEffect;
        private float blinkRange;
        private float blinkDist;
        private int blinkTimer;
        private int blinkCountdown;
        private Sound blinkSnd;

        /// <summary>
        /// Abilities ready to cast, in the order they became ready; only the head is considered for
        /// casting.
        /// </summary>
        private List<LichAttacks> queuedAttacks;


        public CasterActorBehavior(BehaviorData obj, ResourceBank resBank) : base(obj, resBank)
        {
            queuedAttacks = new List<LichAttacks>();
            aggroRange = obj.Get("aggro-range").GetFloat();
            lookRange = aggroRange;
            range = obj.Get("range").GetFloat();

            // Each ability loads only when its section is an object. Otherwise its key field stays
            // null, and the null checks in DoUpdate skip that ability.
            if (obj.Get("blink").Type == SValueType.Object)
            {
                SObject blink = obj.Get("blink").GetObject();
                blinkEffect = resBank.GetResource<Sprite>(blink.Get("effect").GetString());
                blinkRange = blink.Get("range").GetFloat();
                blinkDist = blink.Get("dist").GetFloat();
                blinkTimer = blink.Get("timer").GetInteger();
                blinkCountdown = blinkTimer;
                blinkSnd = resBank.GetResource<Sound>(blink.Get("sound").GetString());
            }
            if (obj.Get("nova").Type == SValueType.Object)
            {
                SObject nova = obj.Get("nova").GetObject();
                novaProjectile = resBank.GetResource<ProjectileType>(nova.Get("projectile").GetString());
                novaParts = nova.Get("parts").GetInteger();
                novaTimer = nova.Get("timer").GetInteger();
                novaCountdown = novaTimer;
                novaSnd = resBank.GetResource<Sound>(nova.Get("sound").GetString());
            }
            if (obj.Get("summon").Type == SValueType.Object)
            {
                SObject summon = obj.Get("summon").GetObject();
                summonActor = resBank.GetResource<ActorType>(summon.Get("actor").GetString());
                summonEffect = resBank.GetResource<Sprite>(summon.Get("effect").GetString());
                summonParts = summon.Get("parts").GetInteger();
                summonTimer = summon.Get("timer").GetInteger();
                summonCountdown = summonTimer;
                summonSnd = resBank.GetResource<Sound>(summon.Get("sound").GetString());
            }
            if (obj.Get("seeker").Type == SValueType.Object)
            {
                SObject seeker = obj.Get("seeker").GetObject();
                seekerProjectile = resBank.GetResource<ProjectileType>(seeker.Get("projectile").GetString());
                seekerParts = seeker.Get("parts").GetInteger();
                seekerTimer = seeker.Get("timer").GetInteger();
                seekerTTL = seeker.Get("ttl").GetInteger();
                // Configured in whole degrees and stored in radians, so 90 becomes π/2.
                seekerSpan = seeker.Get("span").GetInteger() * MathHelper.Pi / 180;
                seekerAngSpeed = seeker.Get("ang-speed").GetFloat();
                seekerCountdown = seekerTimer;
                seekingProjectiles = new List<LichSeekerAttack>();
                seekerSnd = resBank.GetResource<Sound>(seeker.Get("sound").GetString());
            }
            if (obj.Get("healing").Type == SValueType.Object)
            {
                SObject healing = obj.Get("healing").GetObject();
                healingParticle = resBank.GetResource<Sprite>(healing.Get("particle").GetString());
                healingAmnt = healing.Get("health").GetInteger();
                healingRange = healing.Get("range").GetFloat();
                healingTimer = healing.Get("timer").GetInteger();
                healingCountdown = healingTimer;
                healingSnd = resBank.GetResource<Sound>(healing.Get("sound").GetString());
            }
        }

        protected override bool DoUpdate(int ms)
        {
            bool moved = false;

            // Idle means the actor has a zero-length move direction at the start of this update.
            idle = (actor.MoveDirection.X * actor.MoveDirection.X + actor.MoveDirection.Y * actor.MoveDirection.Y) <= 0;

            // During an attack animation the caster stands still and keeps facing its target.
            if (Attacking)
            {
                attacking -= ms;
                PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0, 0);
                moved = true;

                Vector2 dir = target.Position - actor.Position;
                float angle = (float)Math.Atan2(dir.Y, dir.X) + MathHelper.Pi;
                // Maps the angle to one of 8 facings, rounding to the nearest one. A target due
                // east gives atan2 0, +π = π, and 4 + 0.5 truncates to 4. A target due west gives
                // 2π, and 8.5 truncates to 8, which % 8 wraps to 0.
                direction = ((int)(angle / MathHelper.PiOver4 - 0.5f + 1)) % 8;
            }

            // The queued ability fires only after Attack's animation has finished.
            if (attackQueued && !Attacking)
            {
                DoAttack(actor);
            }

            if (seekingProjectiles != null)
            {
                // Steering runs every 50 ms rather than every frame, and each projectile's TTL is
                // reduced by the 50 ms step interval when a step runs.
                seekerProjTimer -= ms;
                if (seekerProjTimer <= 0)
                {
                    seekerProjTimer += 50;
                    // Iterating backwards lets RemoveAt drop entries without skipping the next
                    // one.
                    for (int i = seekingProjectiles.Count - 1; i >= 0; i--)
                    {
                        LichSeekerAttack attack = seekingProjectiles[i];
                        attack.TTL -= 50;
                        // An expired or already finished projectile is marked finished by this
                        // caster and is no longer steered.
                        if (attack.TTL <= 0 || attack.Projectile.Finished != null)
                        {
                            attack.Projectile.Finished = actor;
                            seekingProjectiles.RemoveAt(i);
                            continue;
                        }
                        WorldActor iTarget = seekingProjectiles[i].Target;
                        WorldProjectile iProj = seekingProjectiles[i].Projectile;
                        float r1 = (float)Math.Atan2(iProj.Direction.Y, iProj.Direction.X);
                        float r2 = (float)Math.Atan2(iTarget.Position.Y - iProj.Position.Y, iTarget.Position.X - iProj.Position.X);
                        float rdiff = r2 - r1;
                        // Wraps the turn into the range -π to π so the projectile turns the short
                        // way. For example, heading 170° toward a bearing of -170° gives -340°,
                        // which becomes +20°.
                        rdiff += rdiff > MathHelper.Pi ? -MathHelper.TwoPi : (rdiff < -MathHelper.Pi ? MathHelper.TwoPi : 0);
                        float rnew = r1;
                        // The turn is a fixed step of seekerAngSpeed each interval, even when the
                        // remaining angle is smaller than one step.
                        if (rdiff > 0) 
                            rnew += seekerAngSpeed;
                        else 
                            rnew -= seekerAngSpeed;

                        iProj.SetDirection((float)Math.Cos(rnew), (float)Math.Sin(rnew));
                    }
                }
            }

            bool shouldBlink = false;
            // shouldBlink is true only in the frame where this timer expires. Re-arming it at 175
            // ms makes a blink that did not happen get retried shortly after.
            if (blinkEffect != null)
            {
                blinkTimer -= ms;
                if (blinkTimer <= 0)
                {
                    shouldBlink = true;
                    blinkTimer = 175;
                }
            }

            // Each ability can be queued at most once, because its timer stays at or below zero
            // until DoAttack adds its period back. Once any ability is waiting, these countdowns
            // run only while three or fewer abilities are queued.
            if (queuedAttacks.Count <= 3)
            {
                if (novaProjectile != null && novaTimer > 0)
                {
                    novaTimer -= ms;
                    if (novaTimer <= 0)
                    {
                        queuedAttacks.Add(LichAttacks.NOVA);
                    }
                }
                if (summonActor != null && summonTimer > 0)
                {
                    summonTimer -= ms;
                    if (summonTimer <= 0)
                    {
                        queuedAttacks.Add(LichAttacks.SUMMON);
                    }
                }
                if (seekerProjectile != null && seekerTimer > 0)
                {
                    seekerTimer -= ms;
                    if (seekerTimer <= 0)
                    {
                        queuedAttacks.Add(LichAttacks.SEEKER);
                    }
                }
                if (healingParticle != null && healingTimer > 0)
                {
                    healingTimer -= ms;
                    if (healingTimer <= 0)
                    {
                        // Healing is queued only if the square area holds at least one living,
                        // damaged enemy that accepts hit effects; otherwise the healing check
                        // repeats 150 ms later.
                        bool anyTarget = false;
                        RectangleF rect = new RectangleF(actor.Position.X - healingRange, actor.Position.Y - healingRange, healingRange * 2, healingRange * 2);
                        PhysicsSystem.QueryRect(rect, delegate(WorldObject obj) {
                            WorldActor act = obj as WorldActor;
                            if (act == null) return;
                            Behaviors.BaseEnemyBehavior behavior = act.Behavior as BaseEnemyBehavior;
                            if (behavior == null) return;
                            if (behavior.IsDead || behavior.FullHealth || behavior.IgnoreHitEffects) return;
                            anyTarget = true;
                        });
                        if (anyTarget)
                            queuedAttacks.Add(LichAttacks.HEALING);
                        else
                            healingTimer += 150; // Try in a few moments instead
                    }
                }
            }

            if (!actor.Attacking)
            {
                float distanceSqr = (actor.Position - target.Position).LengthSquared;
                // Blink takes priority over casting. It happens only on the host, with the target
                // inside blinkRange and the blink timer just expired. When no blink section is
                // configured, shouldBlink stays false.
                if (distanceSqr < blinkRange * blinkRange && shouldBlink && !Network.IsClient)
                {
                    // Only a blink attempt within range resets the full period. A blink attempt
                    // out of range keeps the 175 ms retry instead.
                    blinkTimer = blinkCountdown;
                    Vector2 dir = actor.Position - target.Position;
                    dir.Normalize();
                    dir *= blinkDist;
                    Vector2? inWorldPos1 = null;
                    // Tries to jump directly away from the target first, then the same distance
                    // toward it. If neither ray is walkable, the caster does not move.
                    if (PhysicsSystem.QueryRayWalkable(actor.Position, actor.Position + dir))
                    {
                        inWorldPos1 = actor.Position + dir;
                    }
                    else if (PhysicsSystem.QueryRayWalkable(actor.Position, actor.Position - dir))
                    {
                        inWorldPos1 = actor.Position - dir;
                    }

                    if (inWorldPos1 != null)
                    {
                        // The host broadcasts the new position and applies the same blink locally
                        // through NetBlink.
                        Network.SendToAll("CasterBlink", actor.NodeId, inWorldPos1.Value);
                        NetBlink(inWorldPos1.Value);
                    }
                }
                else if (queuedAttacks.Count > 0 && (queuedAttacks[0] == LichAttacks.HEALING || (distanceSqr < range * range
                    && PhysicsSystem.QueryRayShootable(actor.Position, target.Position))))
                {
                    // A healing cast at the head of the queue ignores range and line of sight. Any
                    // other ability needs the target within range and a shootable ray; until then
                    // it blocks the abilities behind it.
                    actor.Attack();
                }
                else if (!pathfinding && distanceSqr > range * range)
                {
                    // Walking is used only when no path request is pending and the target is
                    // beyond casting range.
                    pathfindCooldown -= ms;
                    // Requests a new path when there is none, or when its end is more than √6
                    // (about 2.45) units from where the target now is.
                    if (path == null || (path[path.Length - 1] - target.Position).LengthSquared > 6f)
                    {
                        Pathfind(target.Position);
                    }
                    else
                    {
                        if ((path.Length > (currPathNode + 1)))
                        {
                            // A dot product strictly between 0 and the squared segment length
                            // means the actor's projection lies between the current and next node.
                            // In that case the current node counts as passed.
                            float dot = Vector2.Dot(path[currPathNode] - path[currPathNode + 1], actor.Position - path[currPathNode + 1]);
                            if (dot > 0)
                                if (dot < (path[currPathNode] - path[currPathNode + 1]).LengthSquared)
                                    currPathNode++;
                        }
                        else if (path.Length > currPathNode)
                        {
                            // Within 0.5 units (0.25 squared) of the last node the path is treated
                            // as finished, and steering then heads straight for the target.
                            if ((actor.Position - path[currPathNode]).LengthSquared < .25f )
                                currPathNode = path.Length;
                        }

                        Vector2 normal;
                        if (path.Length > currPathNode)
                        { 
                            normal = path[currPathNode] - actor.Position;
                        }
                        else
                        {
                            normal = target.Position - actor.Position;
                        }
                        normal.Normalize();

                        // Normalizing a zero vector yields NaN. When the actor sits exactly on the
                        // node, it stops for this frame and moves on to the next node.
                        if (float.IsNaN(normal.X) || float.IsNaN(normal.Y))
                        {
                            normal.X = normal.Y = 0;
                            currPathNode++;
                        }
                        else
                            normal *= 0.005f * Speed;
                        // The normalized heading is scaled by 0.005 × Speed to give the velocity.
                        PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, normal.X, normal.Y);
                        moved = true;
                        // Facing follows the movement only when the actor was already moving at
                        // the start of the update; otherwise only the size is refreshed.
                        if (!idle)
                        {
                            float angle = (float)Math.Atan2(normal.Y, normal.X) + MathHelper.Pi;
                            direction = ((int)(angle / MathHelper.PiOver4 - 0.5f + 1)) % 8;
                        }
                        else
                        {
                            RefreshSize();
                        }
                    }
                }
            }

            // Zeroes any leftover velocity when no branch drove or froze the body this update.
            if (!moved)
                PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0, 0);

            if (Sprite.Update(ms))
            {
                RefreshSize();
            }

            return false;
        }

        public override void Attack(WorldActor actor) // DO NOT CALL, call actor.Attack()
        {
            // Only sets up the animation and the flag; DoUpdate calls DoAttack to perform the
            // queued ability once this animation ends.
            attacking = 1;
            attacking = Sprite.Length;
            Sprite.Reset();
            attackQueued = true;

            if (attackSnd != null)
                attackSnd.Play3D(actor.Position);
        }

        private void DoAttack(WorldActor actor)
        {
            attackQueued = false;
            // DoUpdate calls actor.Attack() only while the queue is non-empty, so the head exists
            // here.
            LichAttacks attack = queuedAttacks[0];
            queuedAttacks.RemoveAt(0);
            switch (attack)
            {
                case LichAttacks.NOVA:
                    ShootNova();
                    // Adding the period rather than assigning it keeps the overshoot. For example,
                    // a timer at -30 with a 4000 ms period becomes 3970.
                    novaTimer += novaCountdown;
                    break;
                case LichAttacks.SUMMON:
                    SummonActor();
                    summonTimer += summonCountdown;
                    break;
                case LichAttacks.SEEKER:
                    ShootSeekers();
                    seekerTimer += seekerCountdown;
                    break;
                case LichAttacks.HEALING:
                    Heal();
                    healingTimer += healingCountdown;
                    break;
            }
        }

        public void Heal()
        {
            healingSnd.Play3D(actor.Position);
            // The search area is a square of side 2 × healingRange, so corner actors farther than
            // healingRange away still qualify; the caster itself can be healed too.
            RectangleF rect = new RectangleF(actor.Position.X - healingRange, actor.Position.Y - healingRange, healingRange * 2, healingRange * 2);
            PhysicsSystem.QueryRect(rect, delegate(WorldObject obj)
            {
                WorldActor act = obj as WorldActor;
                if (act == null) return;
                Behaviors.BaseEnemyBehavior behavior = act.Behavior as BaseEnemyBehavior;
                if (behavior == null) return;
                if (behavior.IsDead || behavior.FullHealth || behavior.IgnoreHitEffects) return;
                behavior.Heal(healingAmnt);
                // Subtracting (0, -0.5) places the particles half a unit below the healed actor in
                // +Y.
                ParticleSystem.Instance.SpawnParticleSpawner(act.Position - new OpenTK.Vector2(0, -.5f), .3f, healingParticle, -Vector2.UnitY, 0, 0.1f, 300, 15, 25);
            });
        }

        public void ShootNova()
        {
            novaSnd.Play3D(actor.Position);
            WorldNode level = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);
            for (int i = 0; i < novaParts; i++)
            {
                float dir = MathHelper.TwoPi / novaParts * i;
                WorldProjectile proj = novaProjectile.Produce(actor, actor.Position, DamageMul);
                proj.SetDirection((float)Math.Cos(dir), (float)Math.Sin(dir));

                level.Place(proj.Position.X, proj.Position.Y, proj, false);
            }
        }

        public void SummonActor()
        {
            // Only the host creates minions; clients build them through NetSummonActor when the
            // "CasterSpawnUnit" message arrives.
            if (Network.IsClient)
                return;

            WorldNode level = EnemyHiveMind.Instance.BaseWorld;
            Vector2 newpos = new Vector2();
            double radCone = Math.PI * 2 / 3;
            // Spreads the minions over a 120° cone centred on the facing, each at the centre of
            // its slice. Facing index × π/4 already includes the +π added when the index was
            // computed, so adding π again points the cone toward the target. With 3 parts the
            // slices are 40°, giving -40°, 0° and +40° from the facing.
            double angOffset = (direction * MathHelper.PiOver4) - radCone / 2 + MathHelper.Pi + radCone / summonParts / 2;
            for (int i = 0; i < summonParts; i++)
            {
                double rad = radCone / summonParts * i + angOffset;
                newpos.X = actor.Position.X + (float)Math.Cos(rad) * 1.5f;
                newpos.Y = actor.Position.Y + (float)Math.Sin(rad) * 1.5f;
                // A minion is placed only where QuickRayCastTo returns false for the line from the
                // caster to the point 1.5 units out; blocked slots are skipped.
                if (!PhysicsSystem.QuickRayCastTo(actor.Position.X, actor.Position.Y, newpos.X, newpos.Y))
                {
                    Vector2 tileMidpoint = new Vector2(newpos.X, newpos.Y);
                    WorldObject obj = summonActor.Produce(tileMidpoint);
                    level.Place(tileMidpoint.X, tileMidpoint.Y, obj, true);
                    level.Place(tileMidpoint.X, tileMidpoint.Y, new WorldEffect(tileMidpoint, summonEffect.Copy(), 26));
                    // Sends the caster id, the new unit's NodeId and its position so receivers can
                    // recreate the same unit.
                    Network.SendToAll("CasterSpawnUnit", actor.NodeId, obj.NodeId, tileMidpoint);
                    summonSnd.Play3D(tileMidpoint);
                }
            }
        }

        public void NetSummonActor(Vector2 pos, int unitId)
        {
            WorldNode level = EnemyHiveMind.Instance.BaseWorld;
            WorldObject obj = summonActor.Produce(pos);
            // Reusing the host's NodeId lets later network messages refer to the same minion on
            // every side.
            obj.NodeId = unitId;
            level.Place(pos.X, pos.Y, obj, true);
            level.Place(pos.X, pos.Y, new WorldEffect(pos, summonEffect.Copy(), 26));
            summonSnd.Play3D(pos);
        }

        public void NetBlink(Vector2 pos)
        {
            blinkSnd.Play3D(actor.Position);
            WorldNode level = EnemyHiveMind.Instance.BaseWorld;
            // The departure effect must be placed before the position changes, or both effects
            // would appear at the destination.
            level.Place(actor.Position.X, actor.Position.Y, new WorldEffect(actor.Position, blinkEffect.Copy(), 26));
            level.Place(pos.X, pos.Y, new WorldEffect(pos, blinkEffect.Copy(), 26));
            actor.Position = pos;
        }

        public void ShootSeekers()
        {
            seekerSnd.Play3D(actor.Position);
            WorldNode level = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);
            // Same slice layout as SummonActor but over seekerSpan. For example, a span of 90°
            // with 3 parts gives shots at -30°, 0° and +30° from the facing.
            float angOffset = direction * MathHelper.PiOver4 - seekerSpan / 2 + MathHelper.Pi + seekerSpan / seekerParts / 2;
            for (int i = 0; i < seekerParts; i++)
            {
                float dir = seekerSpan / seekerParts * i + angOffset;
                WorldProjectile proj = seekerProjectile.Produce(actor, actor.Position, DamageMul);
                proj.SetDirection((float)Math.Cos(dir), (float)Math.Sin(dir));
                level.Place(proj.Position.X, proj.Position.Y, proj, false);
                // Each seeker stays locked to the target held at firing time, and DoUpdate steers
                // it until its TTL runs out.
                seekingProjectiles.Add(new LichSeekerAttack(proj, target, seekerTTL));
            }
        }
    }

    /// <summary>
    /// Pairs a homing projectile with the actor it chases and its remaining steering time.
    /// </summary>
    class LichSeekerAttack
    {
        public WorldProjectile Projectile;
        public WorldActor Target;
        /// <summary>
        /// Milliseconds of steering left, reduced by 50 each steering step in DoUpdate.
        /// </summary>
        public int TTL;

        public LichSeekerAttack(WorldProjectile proj, WorldActor target, int ttl)
        {
            Projectile = proj;
            Target = target;
            TTL = ttl;
        }
    }
}
