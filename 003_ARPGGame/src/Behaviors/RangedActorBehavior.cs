/*
 * Ranged enemy that walks its path like the melee behavior. It starts an attack when the target is
 * in range and a shootable ray connects them. While attacking it stands still and keeps turning
 * toward the target. When the animation ends, DoAttack fires either one projectile straight at the
 * target or an evenly spread fan of projectiles.
 */
using OpenTK;
using System;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.Behaviors
{
	class RangedActorBehavior : BaseEnemyBehavior
	{
		bool attackQueued;
		float range;
		ProjectileType projectile;
		int numProjs;
		float projSpan;

		public RangedActorBehavior(BehaviorData obj, ResourceBank resBank)
			: base(obj, resBank)
		{
			range = obj.Get("range").GetFloat();
			aggroRange = obj.Get("aggro-range").GetFloat();
			lookRange = obj.Get("max-range").GetFloat();
			projectile = resBank.GetResource<ProjectileType>(obj.Get("projectile").GetString());

			if (obj.Get("num-projectiles").Type != SValueType.Null)
			{
				numProjs = obj.Get("num-projectiles").GetInteger();
				// The span is read in whole degrees and converted to radians. Without
				// num-projectiles, a single shot is used and projSpan is left unused.
				projSpan = obj.Get("projectile-span").GetInteger() * MathHelper.Pi / 180;
			}
			else
			{
				numProjs = 1;
			}
		}

		protected override bool DoUpdate(int ms)
		{
			bool set = false;
			if (Attacking)
			{
				attacking -= ms;
				// Holding still during the attack keeps the later projectiles' origin and facing
				// consistent.
				PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0, 0);
				set = true;

				// Rotate so rest of proectiles appear correctly
				Vector2 dif = target.Position - actor.Position;
				// Same eight-sector facing formula as the walking code below, here aimed at the
				// target.
				float dirC = (float)Math.Atan2(dif.Y, dif.X) + MathHelper.Pi;
				direction = ((int)(dirC / MathHelper.PiOver4 - 0.5f + 1)) % 8;
			}
			if (attackQueued && !Attacking)
			{
				DoAttack(actor);
			}

			if (!actor.Attacking)
			{
				Vector2 diff = actor.Position - target.Position;
				if (diff.LengthSquared < range * range && PhysicsSystem.QueryRayShootable(actor.Position, target.Position))
				{
					actor.Attack();
				}
				else if (!pathfinding)
				{
					pathfindCooldown -= ms;
					if (path == null || ((path[path.Length - 1] - target.Position).LengthSquared > 6))
					{
						Pathfind(target.Position);
					}
					else
					{
						// Calculate patch of last node
						if (path.Length > currPathNode + 1)
						{
							// Advances past the current node once the actor's projection lies
							// strictly between it and the next one.
							float dot = Vector2.Dot(path[currPathNode] - path[currPathNode + 1], actor.Position - path[currPathNode + 1]);
							if (dot > 0 && dot < (path[currPathNode] - path[currPathNode + 1]).LengthSquared)
							{
								currPathNode++;
							}
						}
						else if (path.Length > currPathNode)
						{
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
						// A zero-length step yields NaN. In that case the actor stops this update
						// and skips the node.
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
							direction = ((int)(dirC / MathHelper.PiOver4 - 0.5f + 1)) % 8;
						}
						else
							RefreshSize();
					}
				}
			}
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
			attacking = 1; // Just in case
			attacking = Sprite.Length;
			Sprite.Reset();
			RefreshSize();
			attackQueued = true;

			if (attackSnd != null)
				attackSnd.Play3D(actor.Position, false, -1.0f);
		}

		private void DoAttack(WorldActor actor)
		{
			attackQueued = false;
			RefreshSize();

			float x = target.Position.X - actor.Position.X;
			float y = target.Position.Y - actor.Position.Y;

			// A single shot goes into the base world. A fan goes into the depth-0 container at the
			// actor's position.
			if (numProjs == 1)
			{
				WorldProjectile proj = projectile.Produce(actor, actor.Position, DamageMul);
					proj.SetDirection(x, y);

					EnemyHiveMind.Instance.BaseWorld.Place(proj.Position.X, proj.Position.Y, proj, false);
			}
			else
			{
				var cont = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);

				// atan2(-y,-x)+π is the angle toward the target. Subtracting half the span and
				// adding half a slot centers the shots in their slots. Three shots over 90° give
				// 30° slots and angles aim-30°, aim and aim+30°.
				float offset = (float)Math.Atan2(-y, -x) - projSpan / 2 + MathHelper.Pi + projSpan / numProjs / 2;

				for (int i = 0; i < numProjs; ++i)
				{
					float angle = projSpan / numProjs * i + offset;
					WorldProjectile proj = projectile.Produce(actor, actor.Position, DamageMul);
					proj.SetDirection((float)Math.Cos(angle), (float)Math.Sin(angle));

					cont.Place(proj.Position.X, proj.Position.Y, proj, false);
				}
			}
		}
	}
}
