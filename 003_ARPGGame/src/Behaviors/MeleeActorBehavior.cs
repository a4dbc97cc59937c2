/*
 * Melee enemy. Each update counts down the attack timer, resolves a queued hit when the timer runs
 * out, and otherwise either starts an attack inside melee range or steers along a path toward the
 * target. Attack makes the body static and records the approach direction. DoAttack then re-checks
 * range, facing and line of sight before dealing damage with an optional buff. Walking follows the
 * path array through currPathNode and asks for a new path when the last node drifts from the
 * target.
 */
using OpenTK;
using System;
using System.Collections.Generic;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.Behaviors
{
	class MeleeActorBehavior : BaseEnemyBehavior
	{
		bool attackQueued;
		int dmg;
		CustomBuffProducer buff;
		float range;

		Vector2 hitDir;

		public MeleeActorBehavior(BehaviorData obj, ResourceBank resBank)
			: base(obj, resBank)
		{
			dmg = obj.Get("dmg").GetInteger();

			var buffVal = obj.Get("buff");
			if (buffVal.Type == SValueType.String)
				buff = resBank.GetResource<CustomBuffProducer>(buffVal.GetString());

			aggroRange = obj.Get("aggro-range").GetFloat();
			lookRange = obj.Get("max-range").GetFloat();
		}

		public static float GetMeleeRange(WorldActor actor)
		{
			// Treats mass as the area of a circle and uses that radius plus 0.33. A mass of π
			// gives radius 1 and range 1.33.
			return (float)Math.Sqrt(actor.PhysicsBody.Mass / Math.PI) + 0.33f;
		}

		public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
		{
			base.Initialize(actor, sprites);
			range = GetMeleeRange(actor);
		}

		protected override bool DoUpdate(int ms)
		{
			if (Attacking)
			{
				attacking -= ms;
			}
			if (attackQueued && !Attacking)
			{
				DoAttack(actor);
			}

			bool set = false;
			if (!actor.Attacking)
			{
				Vector2 diff = actor.Position - target.Position;
				if (diff.LengthSquared < range * range)
				{
					actor.Attack();
				}
				else if (!pathfinding)
				{
					pathfindCooldown -= ms;
					// A new path is requested when none exists or its end lies more than about
					// 2.45 units (squared distance 6) from the target.
					if (path == null || ((path[path.Length - 1] - target.Position).LengthSquared > 6))
					{
						Pathfind(target.Position);
					}
					else
					{
						// Calculate patch of last node
						if (path.Length > currPathNode + 1)
						{
							// Projects the actor onto the segment from the next node back to the
							// current one. Nodes (0,0) and (4,0) with the actor at (2,1) give dot
							// 8, inside (0, 16), so the actor already lies between them and moves
							// on.
							float dot = Vector2.Dot(path[currPathNode] - path[currPathNode + 1], actor.Position - path[currPathNode + 1]);
							if (dot > 0 && dot < (path[currPathNode] - path[currPathNode + 1]).LengthSquared)
							{
								currPathNode++;
							}
						}
						else if (path.Length > currPathNode)
						{
							// On the final node, coming within 0.5 units moves the index past the
							// end, so the actor heads straight for the target.
							if ((actor.Position - path[currPathNode]).LengthSquared < 0.5 * 0.5)
							{
								currPathNode = path.Length;
							}
						}

						Vector2 vec;
						if (path.Length > currPathNode)
							vec = path[currPathNode] - actor.Position;
						else
							vec = target.Position - actor.Position;

						vec.Normalize();
						// Normalizing a zero vector yields NaN. An actor standing exactly on its
						// waypoint stops for this update and skips to the next node.
						if (float.IsNaN(vec.X) || float.IsNaN(vec.Y))
						{
							vec.X = vec.Y = 0;
							++currPathNode;
						}
						else
							vec *= 0.005f * Speed;

						PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, vec.X, vec.Y);
						set = true;

						if (!idle)
						{
							float dirC = (float)Math.Atan2(vec.Y, vec.X) + MathHelper.Pi;
							// Maps the angle into eight sectors. Moving toward +X gives dirC π, so
							// 4 - 0.5 + 1 = 4.5, which becomes 4. Moving toward -X gives 2π, so
							// 8.5 becomes 8, and 8 % 8 = 0.
							direction = ((int)(dirC / MathHelper.PiOver4 - 0.5f + 1)) % 8;
						}
						else
							RefreshSize();
					}
				}
			}
			// Without a steering step this update, velocity is zeroed so the actor does not drift.
			if (!set)
				PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0, 0);
			if (Sprite.Update(ms))
			{
				RefreshSize();
			}
			return false;
		}
		
		public override void Attack(WorldActor actor)
		{
			if (target == null)
				return;

			// make sure the attack can actually hit, cause why not...
			if ((actor.Position - target.Position).LengthSquared > range * range + 0.5f)
				return;

			// Stored so DoAttack can check whether the target moved around the actor during the
			// swing.
			hitDir = actor.Position - target.Position;

			attacking = 1; // Just in case
			attacking = Sprite.Length;
			Sprite.Reset();
			RefreshSize();
			attackQueued = true;
			// Static during the wind-up. DoAttack restores it before any early return, so the body
			// never stays pinned.
			actor.PhysicsBody.IsStatic = true;

			if (attackSnd != null)
				attackSnd.Play3D(actor.Position, false, -1.0f);
		}

		private void DoAttack(WorldActor actor)
		{
			actor.PhysicsBody.IsStatic = actor.PhysicsBody.OriginallyStatic;
			attackQueued = false;
			RefreshSize();

			// Can't attack nothing!
			if (target == null)
				return;

			if ((actor.Position - target.Position).LengthSquared > range * range + 0.5f)
				return;

			// can't hit the player after "blocking", like if the player gets in terms

			Vector2 hitVec = actor.Position - target.Position;
			hitVec.Normalize();
			hitDir.Normalize();
			// With unit vectors, a dot below 0.5 means the target moved more than 60° around the
			// actor since the swing began, so the hit misses.
			if (Vector2.Dot(hitDir, hitVec) < 0.5)
				return;

			// Damage lands only if the ray from the actor reaches the target's body first.
			// Anything in between blocks it.
			if (PhysicsSystem.RayCastTo(actor.Position.X, actor.Position.Y, target.Position.X, target.Position.Y).HitBody == target.PhysicsBody)
			{
				// Hit!
				int unitDmg = (int)(dmg * DamageMul);
				if (buff == null)
				{
					target.Hit(actor, unitDmg, null, true);
				}
				else
				{
					target.Hit(actor, unitDmg, buff.Produce(actor, false), true);
				}
			}
		}		
	}
}
