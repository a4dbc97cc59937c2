/*
 * Moves and turns the composite enemy. MakeMovementStrategy picks one of three strategies from the
 * data's type; each keeps the actor and its CompositeActorBehavior from Initialize and, on Update,
 * writes behavior.direction and the physics body's velocity. Melee and ranged strategies chase the
 * target through FollowPath, which walks the behavior's shared path array and node index, or asks
 * the behavior to pathfind when that path no longer ends near the target. Movement stops while the
 * actor is attacking, when a melee enemy is in reach, or when a ranged enemy is in range with a
 * clear shot; the passive strategy sets no velocity.
 */
using System;
using System.Collections.Generic;

using OpenTK;

using  DortaZa.WorldObjects;


namespace ARPGGame.Behaviors.Enemies.Composite
{
    partial class CompositeActorBehavior
    {
        /// <summary>
        /// Base strategy; subclasses share the actor and behavior references set in Initialize and
        /// the FollowPath helper.
        /// </summary>
        private abstract class CompositeActorBehaviorMovement
        {
            protected WorldActor actor;
            protected CompositeActorBehavior behavior;



            public abstract void Update(int ms);

            public virtual void Initialize(WorldActor actor, Dictionary<String, DortaZa.Sprite> sprites)
            {
                this.actor = actor;
                this.behavior = (CompositeActorBehavior)actor.Behavior;
                // Every strategy starts the enemy facing a random one of the eight directions.
                behavior.direction = DortaZa.EnemyHiveMind.Random.Next(8);
            }

            /// <summary>
            /// Unknown type strings return null.
            /// </summary>
            public static CompositeActorBehaviorMovement MakeMovementStrategy(DortaZa.SObject data)
            {
                var type = data.Get("type").GetString();
                switch (type)
                {
                    case "melee":
                        return new CompositeActorBehaviorMeleeMovement(data);
                    case "ranged":
                        return new CompositeActorBehaviorRangedMovement(data);
                    case "passive":
                        return new CompositeActorBehaviorPassiveMovement(data);
                }
                return null;
            }

            /// <summary>
            /// Moves one step along the behavior's path and returns true when it set a velocity. It
            /// reuses the path while its final node is within squared distance 6 of the target's
            /// current position; otherwise it calls Pathfind and returns false, leaving the
            /// velocity to the caller.
            /// </summary>
            protected bool FollowPath(int ms)
            {
                bool moving = false;
                // The pathfinding cooldown counts down on every call, whether or not a new path is
                // requested.
                behavior.pathfindCooldown -= ms;
                if (behavior.path != null && (behavior.path[behavior.path.Length - 1] - this.behavior.target.Position).LengthSquared <= 6)
                {
                    if (behavior.path.Length > behavior.currPathNode + 1)
                    {
                        // Projects the actor onto the segment from the next node back to the
                        // current one: the dot product is positive and below the segment's squared
                        // length exactly when the actor lies between the two nodes, so the current
                        // node counts as passed. Nodes (0,0) then (4,0) with the actor at (1,0)
                        // give (-4,0)·(-3,0) = 12 < 16, so the index advances.
                        var dot = Vector2.Dot(behavior.path[behavior.currPathNode] - behavior.path[behavior.currPathNode + 1], actor.Position - behavior.path[behavior.currPathNode + 1]);
                        if (dot > 0)
                        {
                            if (dot < (behavior.path[behavior.currPathNode] - behavior.path[behavior.currPathNode + 1]).LengthSquared)
                            {
                                behavior.currPathNode++;
                            }
                        }

                    }
                    else if (behavior.path.Length > behavior.currPathNode)
                    {
                        // On the final node the path is finished once the actor is within 0.5
                        // units (squared 0.25); the index is pushed past the end so the code below
                        // heads straight for the target.
                        if ((actor.Position - behavior.path[behavior.currPathNode]).LengthSquared < 0.25f)
                        {
                            behavior.currPathNode = behavior.path.Length;
                        }
                    }

                    Vector2 dir;
                    // Steer toward the current node, or toward the target itself once the path is
                    // used up.
                    if (behavior.path.Length > behavior.currPathNode)
                    {
                        dir = behavior.path[behavior.currPathNode] - actor.Position;
                    }
                    else
                    {
                        dir = behavior.target.Position - actor.Position;
                    }
                    dir.Normalize();
                    // Normalizing a zero vector gives NaN, which happens when the actor stands
                    // exactly on the point; velocity is set to zero and the index moves on so the
                    // next call aims at the following node.
                    if (float.IsNaN(dir.X) || float.IsNaN(dir.Y))
                    {
                        dir.X = dir.Y = 0;
                        behavior.currPathNode++;
                    }
                    else
                    {
                        // The unit direction is scaled by the behavior's Speed times 0.005 to form
                        // the velocity.
                        dir *= 0.005f * behavior.Speed;
                    }
                    DortaZa.PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, dir.X, dir.Y);
                    moving = true;
                    // Facing is updated only when idle is false; otherwise the size is refreshed
                    // instead.
                    if (!behavior.idle)
                    {
                        var angle = (float)Math.Atan2(dir.Y, dir.X) + (float)Math.PI;
                        // Atan2 plus pi lies in (0, 2pi] and is cut into eighths with a half-step
                        // offset: a vector toward +X gives pi, 4.5 and index 4 (east), one toward
                        // -X gives 2pi, 8.5 and 8 % 8 = 0 (west), and one toward -Y gives 2.5 and
                        // index 2 (north).
                        behavior.direction = (int)(angle / (Math.PI / 4.0) - 0.5 + 1f) % 8;
                    }
                    else
                        behavior.RefreshSize();
                }
                else
                {
                    behavior.Pathfind(behavior.target.Position);
                }
                return moving;
            }
        }

        private class CompositeActorBehaviorPassiveMovement : CompositeActorBehaviorMovement
        {
            /// <summary>
            /// Set from the optional set-dir flag; when false this strategy does nothing at all.
            /// </summary>
            private bool setDirection;
            public CompositeActorBehaviorPassiveMovement(DortaZa.SObject data)
            {
                var et = data.Get("set-dir");
                if (et.Type == DortaZa.SValueType.Boolean)
                {
                    setDirection = et.GetBoolean();
                }
            }

            public override void Update(int ms)
            {
                if (setDirection)
                {
                    // Turns to face the target with the same eight-way mapping as FollowPath, and
                    // leaves the facing alone while attacking.
                    if (!this.actor.Attacking && this.behavior.target != null)
                    {
                        var dir = this.behavior.target.Position - this.actor.Position;
                        var angle = (float)Math.Atan2(dir.Y, dir.X) + (float)Math.PI;
                        this.behavior.direction = (int)(angle / (Math.PI / 4.0) - 0.5 + 1f) % 8;
                    }
                }
            }
        }

        private class CompositeActorBehaviorMeleeMovement : CompositeActorBehaviorMovement
        {
            /// <summary>
            /// Melee reach, read from MeleeActorBehavior at Initialize rather than from the data.
            /// </summary>
            private float range;
            private float speed;
            public CompositeActorBehaviorMeleeMovement(DortaZa.SObject data)
            {
                this.speed = data.Get("speed").GetFloat();
            }

            public override void Initialize(WorldActor actor, Dictionary<String, DortaZa.Sprite> sprites)
            {
                base.Initialize(actor, sprites);
                // The configured speed becomes the behavior's movement speed, which FollowPath
                // scales into velocity.
                this.behavior._speed = this.speed;
                this.range = MeleeActorBehavior.GetMeleeRange(actor);
            }

            public override void Update(int ms)
            {
                bool didMove = false;
                if (!actor.Attacking)
                {
                    // Inside melee reach the enemy only turns toward the target; outside it
                    // follows the path unless a path search is still running.
                    if ((actor.Position - this.behavior.target.Position).LengthSquared < range * range)
                    {
                        var dir = this.behavior.target.Position - this.actor.Position;
                        var angle = (float)Math.Atan2(dir.Y, dir.X) + (float)Math.PI;
                        this.behavior.direction = (int)(angle / (Math.PI / 4.0) - 0.5 + 1f) % 8;
                    }
                    else if (!behavior.pathfinding)
                    {
                        didMove |= FollowPath(ms);
                    }
                }

                // Any frame without a FollowPath step zeroes the velocity, so the enemy stops
                // while attacking, in reach, or waiting for a path.
                if (!didMove)
                {
                    DortaZa.PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0, 0);
                }
            }
        }

        private class CompositeActorBehaviorRangedMovement : CompositeActorBehaviorMovement
        {
            private float range;
            private float speed;
            public CompositeActorBehaviorRangedMovement(DortaZa.SObject data)
            {
                this.speed = data.Get("speed").GetFloat();
                this.range = data.Get("range").GetFloat();
            }

            public override void Initialize(WorldActor actor, Dictionary<String, DortaZa.Sprite> sprites)
            {
                base.Initialize(actor, sprites);
                this.behavior._speed = this.speed;
            }

            public override void Update(int ms)
            {
                bool didMove = false;
                if (!actor.Attacking)
                {
                    // The enemy holds position only when the target is within range and a
                    // shootable ray connects them; in range but behind a wall it still moves. With
                    // range 6, a target 5 units away with a clear ray (25 < 36) keeps it still.
                    if (!((actor.Position - this.behavior.target.Position).LengthSquared < range * range && DortaZa.PhysicsSystem.QueryRayShootable(actor.Position, this.behavior.target.Position)))
                    {
                        if (!behavior.pathfinding)
                        {
                            didMove |= FollowPath(ms);
                        }
                    }
                }

                // Whenever it did not move this frame, including while attacking, the ranged enemy
                // turns to face the target and its velocity is zeroed.
                if (!didMove)
                {
                    var dir = this.behavior.target.Position - this.actor.Position;
                    var angle = (float)Math.Atan2(dir.Y, dir.X) + (float)Math.PI;
                    this.behavior.direction = (int)(angle / (Math.PI / 4.0) - 0.5 + 1f) % 8;
                    DortaZa.PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0, 0);
                }
            }
        }
    }
}
