/*
 * Makes enemies walk a chain of waypoints before they fall back to their normal AI. MoveAIProducer
 * builds MoveAI script nodes and reads an optional break range and the actor and target lists from
 * saved parameters. MovingEnemyBehavior wraps an enemy's existing behavior: it hibernates that
 * behavior's AI and forwards most properties and calls to it. In DoUpdate it dequeues waypoints,
 * pathfinds to each one and steers along the result. BreakMoveAI hands the actor back to the
 * wrapped behavior when the waypoints run out, when the target comes within the break range, or
 * when a known attacker hits while a break range is set.
 */
using System;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using OpenTK;
using ARPGGame.Behaviors;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.ScriptNodes
{
    public class MoveAIProducer : BaseScriptProducer
    {
        /// <summary>
        /// Passed to every MoveAI this producer creates.
        /// </summary>
        private ResourceBank resBank;

        public MoveAIProducer(Sprite sprite, Color color, ResourceBank resBank) : base(sprite, color)
        {
            this.resBank = resBank;
        }

        public override string Name
        {
            get { return "MoveAI"; }
        }

        public override WorldObject DoProduce()
        {
            return new MoveAI(icon, color, resBank, 0);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();
            // If break-range is missing or is not a float, the break range stays 0.
            float breakRng = 0;
            SValue breakRngVal = obj.Get("break-range");
            if (breakRngVal.Type == SValueType.Float)
            {
                breakRng = breakRngVal.GetFloat();
            }
            MoveAI ai = new MoveAI(icon, color, resBank, breakRng);
            // Parameter 0 receives the actor list and parameter 1 the target, in MoveAI's
            // parameter order.
            WorldObjectScriptNodeParameter.Deserialize(obj.Get("actors"), loader, (WorldObjectScriptNodeParameter)ai.Parameters[0]);
            WorldObjectScriptNodeParameter.Deserialize(obj.Get("target"), loader, (WorldObjectScriptNodeParameter)ai.Parameters[1]);
            return ai;
        }
    }

    class MovingEnemyBehavior : BaseEnemyBehavior
    {
        /// <summary>
        /// The enemy's own behavior, which backs every forwarded property and call; BreakMoveAI
        /// puts it back on the actor.
        /// </summary>
        private BaseEnemyBehavior orig;
        /// <summary>
        /// Set from path.Copy() in SetMovePath; DoUpdate dequeues waypoints from it.
        /// </summary>
        private PathNodePath movePath;
        /// <summary>
        /// The waypoint currently being walked to; the final straight-line leg aims at it.
        /// </summary>
        private Vector2 currMovePos;
        /// <summary>
        /// A value of zero or less turns off both proximity breaking and damage breaking.
        /// </summary>
        private float breakRange;

        public override bool Blockable           => orig.Blockable;
        public override Color SpriteColor        => orig.SpriteColor;
        public override float Speed              => orig.Speed;
        public override bool IgnoreHitEffects    => orig.IgnoreHitEffects;
        public override ActorCategory Category   => orig.Category;
        public override bool IsWalkable          => orig.IsWalkable;
        public override int Layer                => orig.Layer;
        public override Sprite Sprite            => orig.Sprite;
        public override bool IsDead              => orig.IsDead;
        public override bool FullHealth          => orig.FullHealth;

        public override bool AddHitEffect(IBuff effect)
        {
            return orig.AddHitEffect(effect);
        }

        public override bool HasHitEffect(uint effectId)
        {
            return orig.HasHitEffect(effectId);
        }

        public override void Heal(int amnt)
        {
            orig.Heal(amnt);
        }

        public override void DamagedFromNet(int dmg, Vector2 dir, IBuff buff)
        {
            orig.DamagedFromNet(dmg, dir, buff);
        }

        public override void DiedFromNet()
        {
            orig.DiedFromNet();
        }

        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            orig.OnDestroy(worldNode);
        }

        public override void Attack(WorldActor actor)
        {
            orig.Attack(actor);
        }

        public override bool Kill()
        {
            return orig.Kill();
        }

        public override bool OnCollision(WorldObject worldObject, Vector2 normal)
        {
            return orig.OnCollision(worldObject, normal);
        }

        public override bool Damaged(WorldObject attacker, int dmg, IBuff buff, bool canKill)
        {
            // Breaks out of the scripted walk when a known attacker deals the hit, but still
            // applies the damage through the wrapped behavior.
            if (breakRange > 0 && attacker != null)
            {
                BreakMoveAI();
            }
            return orig.Damaged(attacker, dmg, buff, canKill);
        }

        public MovingEnemyBehavior(BehaviorData obj, ResourceBank resBank, BaseEnemyBehavior origBehavior, float breakRng) : base(obj, resBank)
        {
            orig = origBehavior;
            // Stops the wrapped behavior's own AI while this wrapper drives movement; BreakMoveAI
            // clears the flag again.
            orig.HibernateAI = true;
            SetBreakRange(breakRng);
        }

        public void SetBreakRange(float breakRng)
        {
            breakRange = breakRng;
        }

        public void SetMovePath(PathNodePath path)
        {
            // currMovePos starts at the actor's position; the first DoUpdate finds path null and
            // dequeues the first waypoint.
            movePath = path.Copy();
            currMovePos = actor.Position;
        }

        public override bool Update(int ms, WorldActor worldActor, FarseerPhysics.Dynamics.Body body)
        {
            // The wrapped behavior updates first, and if it returns true the movement logic is
            // skipped for this frame.
            if (orig.Update(ms, worldActor, body))
            {
                return true;
            }
            return DoUpdate(ms);
        }

        private void BreakMoveAI()
        {
            // Putting orig back as the actor's behavior removes this wrapper from the actor.
            orig.HibernateAI = false;
            actor.Behavior = orig;
        }

        public override SObject Save()
        {
            SObject save = new SObject();
            save.Set("type", "moveai");
            save.Set("path", movePath.Save());
            save.Set("break-rng", breakRange);
            return save;
        }

        public static void Load(WorldNode world, SObject save, WorldActor actor, ResourceBank resBank)
        {
            // Only an enemy whose current behavior is a BaseEnemyBehavior can be wrapped; any
            // other actor keeps its behavior.
            BaseEnemyBehavior orig = actor.Behavior as BaseEnemyBehavior;
            if (orig == null)
            {
                return;
            }

            // Resolve the path
            PathNodePath path = PathNodePath.Load(world, save.Get("path"));
            if (path == null)
            {
                // No valid paths, do nothing
                return;
            }

            MovingEnemyBehavior behavior = new MovingEnemyBehavior(orig.ProducerData, resBank, orig, save.Get("break-rng").GetFloat());
            // Initialize is given the actor before SetMovePath runs, because SetMovePath reads
            // actor.Position for its starting point.
            behavior.Initialize(actor, null);
            actor.Behavior = behavior;
            behavior.SetMovePath(path);
        }

        protected override bool DoUpdate(int ms)
        {
            bool move = false;
            bool broken = false;

            // Break AI if the player is close enough
            if (breakRange > 0 && orig.Target != null)
            {
                Vector2 toTarget = orig.Target.Position - actor.Position;
                // Comparing squared lengths avoids a square root. With a break range of 4, any
                // target closer than 4 units (squared distance below 16) breaks the walk.
                if (toTarget.LengthSquared < breakRange * breakRange)
                {
                    BreakMoveAI();
                    broken = true;
                }
            }

            // No steering happens while a pathfind is pending, and the cooldown counts down only
            // when none is pending.
            if (!broken && !pathfinding)
            {
                pathfindCooldown -= ms;

                if (path == null)
                {
                    // We finished a path
                    Vector2? nextNode = movePath.Dequeue();
                    if (nextNode != null)
                    {
                        currMovePos = nextNode.Value;
                        // Until path is set again, this branch applies no steering, so the
                        // velocity is zeroed below.
                        Pathfind(currMovePos);
                    }
                    else
                    {
                        // No more paths
                        BreakMoveAI();
                    }
                }
                else
                {
                    // Update the next node if reached
                    if (path.Length > currPathNode + 1)
                    {
                        // The dot product projects the actor onto the segment from the next node
                        // back to the current one. A value between 0 and the segment's squared
                        // length means the actor has already passed the current node. Example:
                        // with current (0,0), next (10,0) and actor (4,1), (-10,0)·(-6,1) = 60,
                        // which lies between 0 and 100, so the next node becomes current.
                        float dot = Vector2.Dot(path[currPathNode] - path[currPathNode + 1], actor.Position - path[currPathNode + 1]);
                        if (dot > 0)
                        {
                            if (dot < (path[currPathNode] - path[currPathNode + 1]).LengthSquared)
                            {
                                ++currPathNode;
                            }
                        }
                    }
                    else if (path.Length > currPathNode)
                    {
                        // Only the last node remains; it counts as reached within about 0.57 units
                        // (squared distance 0.33).
                        if ((actor.Position - path[currPathNode]).LengthSquared < 0.33f)
                        {
                            currPathNode = path.Length;
                        }
                    }

                    // Calculate the velocity vector
                    Vector2 velocity;
                    if (path.Length > currPathNode)
                    {
                        velocity = path[currPathNode] - actor.Position;
                    }
                    else
                    {
                        // Reached destination, move straight to the goal
                        velocity = currMovePos - actor.Position;
                        // Clearing path makes the next update dequeue the following waypoint.
                        path = null;
                    }
                    velocity.Normalize();
                    // Normalizing a zero vector yields NaN when the actor sits exactly on its
                    // goal. The velocity then drops to zero and the node index moves on.
                    if (float.IsNaN(velocity.X) || float.IsNaN(velocity.Y))
                    {
                        velocity = Vector2.Zero;
                        ++currPathNode;
                    }
                    else
                    {
                        // The 0.005 factor scales Speed, which is taken from the wrapped behavior,
                        // into a physics velocity.
                        velocity *= 0.005f * Speed;
                    }

                    PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, velocity.X, velocity.Y);
                    move = true;
                    if (!idle)
                    {
                        orig.SetDirection(velocity);
                    }
                    else
                    {
                        this.RefreshSize();
                    }
                }
            }

            if (!move)
            {
                // Holds the actor still whenever it was not steered, including after a break or
                // while a pathfind is pending.
                PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0, 0);
            }

            if (Sprite.Update(ms))
            {
                RefreshSize();
            }
            // This always returns false here; only the wrapped behavior's Update can return true.
            return false;
        }
    }
}
