/*
 * Controls a boss knight that stays static with its inactive sprite until the "Activate Boss"
 * event fires or it takes network damage. Once active, each update advances queued melee swings
 * and any live lightning strikes. It then runs the first matching state: a strike cast, a
 * whirlwind spin, or normal behaviour. In normal behaviour the ability timers count down, and when
 * one expires the server starts that ability and broadcasts "BossKnightAbility" so clients can
 * replay it through NetWhirlwind or NetStrike. Otherwise the boss melees or pathfinds toward its
 * target. A melee swing runs in two steps: Attack records the direction and locks the body for the
 * animation, and DoAttack applies the hit once the animation ends.
 */
using System;
using OpenTK;
using System.Collections.Generic;
using System.Drawing;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.Networking;
using DortaZa.WorldObjects.WorldObjectProducers;
using ARPGGame.Behaviors.Players;
using DortaZa.Audio;
namespace ARPGGame.Behaviors
{
	class BossKnightActorBehavior : BaseEnemyBehavior
	{
		#region Attacking
		bool attackQueued;
		int dmg;
		float range;
		#endregion
		#region Whirlwind Attack
		int wwDmg;
		float wwRange;
		/// <summary>
		/// wwTimer counts down to the next whirlwind, and wwDurTimer holds what is left of the
		/// current one, with 0 meaning none is running.
		/// </summary>
		int wwDelay, wwTimer;
		int wwDur, wwDurTimer;
		/// <summary>
		/// wwShardCount counts shard volleys fired in the current whirlwind and drives their
		/// rotation; wwShardSpin is how many distinct base angles the volleys cycle through.
		/// </summary>
		int wwShardCount, wwShardSpin;
		ProjectileType wwShard;
		Sprite wwSpr;
		Sound wwSnd;
		SoundInstance wwSndI;
		#endregion
		#region Strike Attack
		int strikeDelay, strikeTimer;
		int strikeDmg;
		int strikeDur, strikeDurTimer;
		Sprite strikeParticle;
		Sprite strikeSpr;
		/// <summary>
		/// Live strike segments that advance in DoUpdate. They are cleared and rebuilt each time a
		/// strike cast finishes.
		/// </summary>
		List<Strike> strikes;
		Sound strikeSnd;
		#endregion
		#region Combat Data
		Vector2 hitDir;
		#endregion
		bool bossActivated;
		Sprite inactiveSpr;
		public override Sprite Sprite {
			// A running strike takes priority over a running whirlwind, and both take priority
			// over the normal animation; before activation the inactive sprite is shown.
			get { return strikeDurTimer > 0 ? strikeSpr : (wwDurTimer > 0 ? wwSpr : (bossActivated ? base.Sprite : inactiveSpr)); }
		}
		public BossKnightActorBehavior(BehaviorData obj, ResourceBank resBank) : base(obj, resBank) {
			//Melee
			dmg = obj.Get("dmg").GetInteger();
			//Whirlwind
			wwDmg = obj.Get("whirlwind-dmg").GetInteger();
			wwDelay = obj.Get("whirlwind-timer").GetInteger();
			wwDur = obj.Get("whirlwind-dur").GetInteger();
			wwShardSpin = obj.Get("whirlwind-shard-spin").GetInteger();
			wwRange = obj.Get("whirlwind-range").GetFloat();
			wwShard = resBank.GetResource<ProjectileType>(obj.Get("whirlwind-shard").GetString());
			wwSnd = resBank.GetResource<Sound>(obj.Get("whirlwind-sound").GetString());
			wwTimer = wwDelay;
			wwDurTimer = 0;
			//Strike
			strikeDmg = obj.Get("strike-dmg").GetInteger();
			strikeDelay = obj.Get("strike-timer").GetInteger();
			strikeParticle = resBank.GetResource<Sprite>(obj.Get("strike-effect").GetString());
			strikeTimer = strikeDelay;
			strikeDurTimer = 0;
			strikes = new List<Strike>();
			strikeSnd = resBank.GetResource<Sound>(obj.Get("strike-sound").GetString());
			//AI
			aggroRange = obj.Get("aggro-range").GetFloat();
			lookRange = obj.Get("max-range").GetFloat();
			bossActivated = false;
			EventSystem.Instance.Subscribe("Activate Boss", ActivateBoss);
		}
		void ActivateBoss() {
			if (!actor.IsDisposed) {
				actor.PhysicsBody.IsStatic = false;
				bossActivated = true;
			}
		}
		public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites) {
			// The body stays static so the boss cannot be pushed around until ActivateBoss
			// releases it.
			actor.PhysicsBody.IsStatic = true;
			range = MeleeActorBehavior.GetMeleeRange(actor);
			inactiveSpr = sprites["default"];
			wwSpr = sprites["whirlwind"];
			strikeSpr = sprites["strike"];
			strikeDur = strikeSpr.Length - strikeSpr[strikeSpr.FrameCount-1].Item1;
			base.Initialize(actor, sprites);
		}
		public override void OnDestroy(WorldNodeLeaf worldNode) {
			// The whirlwind sound loops, so it has to be stopped here or it would keep playing
			// after the boss is gone.
			if (wwSndI!=null) {
				wwSndI.Stop();
				wwSndI = null;
			}
			base.OnDestroy(worldNode);
		}
		protected override bool DoUpdate(int ms) {
			if (!bossActivated) {
				if (Sprite.Update(ms)) {
					RefreshSize();
				}
				return false;
			}
			#region Updating Attacks
			if (Attacking) {
				attacking -= ms;
			}
			// The swing lands only after the animation time set in Attack has run out.
			if (attackQueued && !Attacking) {
				DoAttack(actor);
			}
			// Iterates backwards because expired strikes are removed in place. Each strike steps
			// every 200 ms, moving 2.5 units per step for up to 10 steps, so one strike reaches at
			// most 25 units before any wobble or branching.
			for (int i = strikes.Count - 1; i >= 0; i--) {
				Strike s = strikes[i];
				s.Timer -= ms;
				if (s.Timer<=0) {
					Random rand = EnemyHiveMind.Random;
					const float range = 2.5f;
					Vector2 dir = new Vector2((float)Math.Cos(s.Angle), (float)Math.Sin(s.Angle));
					// Places a particle spawner every 0.5 units along the step, which gives 5
					// spawners for a 2.5-unit step.
					for (float j = 0; j < range; j += 0.5f) {
						Vector2 pos = s.Position + dir * j;
						ParticleSystem.Instance.SpawnParticleSpawner(pos, 0.2f, strikeParticle, Vector2.Zero, 0f, 0f, 25, 5, 20);
					}
					Vector2 endPos = s.Position + dir * range;
					Vector2 p = s.Position - endPos;
					// Three parallel rays, the centre one and one 0.2 units to each side, widen
					// the hit band. stuffHit makes sure a player is damaged at most once per step
					// even when several rays touch them.
					Vector2 leftOrth = p.PerpendicularLeft;
					leftOrth.NormalizeFast();
					leftOrth *= 0.2f;
					List<WorldObject> stuffHit = new List<WorldObject>();
					Action<WorldObject> addHit = (obj) => {
						WorldActor a = obj as WorldActor;
						if (a!=null && a.Behavior is PlayerActorBehavior && !stuffHit.Contains(obj)) {
							a.Hit(actor, (int)(strikeDmg * DamageMul));
							stuffHit.Add(obj);
						}
					};
					PhysicsSystem.QueryRay(s.Position, endPos, addHit);
					PhysicsSystem.QueryRay(s.Position+leftOrth, endPos+leftOrth, addHit);
					PhysicsSystem.QueryRay(s.Position - leftOrth, endPos - leftOrth, addHit);
					s.Position = endPos;
					s.Timer += 200;
					s.TTL--;
					if (s.TTL<=0) {
						strikes.RemoveAt(i);
					} else {
						if (rand.Next(6)==0 && s.CanSplit) { // Chance at branching
							// Branch angle
							float a1 = (float)((rand.NextDouble() * 0.5 + 0.5) * Math.PI / 3.0);
							if (rand.Next(2)==0) {
								a1 *= -1;
							}
							Strike ns = new Strike(250, s.Position, s.Angle + a1);
							ns.TTL = s.TTL;
							ns.CanSplit = false;
							strikes.Add(ns);
						}
						// Ending angle
						s.Angle += (float)((rand.NextDouble() - 0.5) * Math.PI / 9.0);
					}
				}
			}
			// While a strike cast runs, the boss is held still and its strike cooldown is held at
			// full.
			if (strikeDurTimer>0) {
				strikeDurTimer -= ms;
				strikeTimer = strikeDelay;
				PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0, 0);
				if (strikeDurTimer<=0) {
					strikes.Clear();
					Vector2 startPos = actor.Position;
					startPos.X -= 1.5f;
					startPos.Y += 0.1f;
					IEnumerable<WorldActor> players = GameBase.Instance.GetPlayers();
					foreach (WorldActor player in players) {
						// Each player's angle is measured from a point offset 1.5 units left and
						// 0.1 units along Y, but their main strike starts at the boss itself. The
						// current target also gets two extra strikes from the offset point, at
						// ±120 degrees.
						float playerAngle = (float)Math.Atan2(player.Position.Y - startPos.Y, player.Position.X - startPos.X);
						strikes.Add(new Strike(0, actor.Position, playerAngle));
						if (player==target) {
							strikes.Add(new Strike(0, startPos, playerAngle + MathHelper.PiOver3 * 2));
							strikes.Add(new Strike(0, startPos, playerAngle - MathHelper.PiOver3 * 2));
						}
					}
				}
			} else if (wwDurTimer>0) {
				// Shards and area damage start only once the whirlwind sprite's length has passed
				// since the spin began.
				if (wwDurTimer<wwDur - wwSpr.Length) {
					// This fires when the countdown crosses a multiple of 75 ms during this tick.
					// For example, with ms 16 and wwDurTimer 1210, 1210 % 75 = 10 is below 16, so
					// a volley fires.
					if (wwDurTimer % 75 < ms) {
						WorldNode place = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);
						wwShardCount++;
						// Each volley fires 5 shards 72 degrees apart. The whole fan is rotated by
						// a base angle that cycles through wwShardSpin steps, plus 0.033 rad per
						// volley. With a spin of 8 and a count of 3, the base angle is 3π/4.
						float baseAngle = MathHelper.TwoPi / wwShardSpin * (wwShardCount % wwShardSpin);
						for (int i = 0; i < 5; i++) {
							float angle = i * MathHelper.TwoPi / 5.0f + wwShardCount * 0.033f;
							WorldProjectile projectile = wwShard.Produce(actor, actor.Position, DamageMul);
							projectile.SetDirection((float)Math.Cos(baseAngle + angle), (float)Math.Sin(baseAngle + angle));
							place.Place(projectile.Position.X, projectile.Position.Y, projectile, false);
						}
					}
					// Every 250 ms, actors of another category within wwRange take wwDmg, but only
					// if a ray cast toward them hits their body first.
					if (wwDurTimer % 250 < ms) {
						RectangleF hitRange = new RectangleF(actor.Position.X - wwRange, actor.Position.Y - wwRange, wwRange * 2, wwRange * 2);
						PhysicsSystem.QueryRect(hitRange, (obj) => {
							WorldActor a = (obj as WorldActor);
							if (a==null || a.Category == actor.Category) return;
							Vector2 dir = obj.Position - actor.Position;
							dir.Normalize();
							if (PhysicsSystem.RayCastTo(actor.Position.X, actor.Position.Y, actor.Position.X + dir.X * wwRange, actor.Position.Y + dir.Y * wwRange).HitBody == obj.PhysicsBody) {
								obj.Hit(actor, wwDmg);
							}
						});
					}
				}
				wwDurTimer -= ms;
				wwTimer = wwDelay;
				PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0, 0);
				if (wwDurTimer<=0 && wwSndI!=null) {
					wwSndI.Stop();
					wwSndI = null;
				}
			} else {
				bool moving = false;
				strikeTimer -= ms;
				wwTimer -= ms;
				// Only the server starts abilities. When both timers have expired on the same
				// tick, the whirlwind is checked first and wins.
				if (wwTimer<=0 && !Network.IsClient) {
					// Whirlwind
					wwDurTimer = wwDur;
					wwShardCount = 0;
					wwSndI = wwSnd.Play3D(actor.Position, true);
					Network.SendToAll("BossKnightAbility", actor.NodeId, actor.Position, 1);
				} else if (strikeTimer<=0 && !Network.IsClient) {
					// Strike
					strikeSnd.Play3D(actor.Position);
					strikeDurTimer = strikeDur;
					strikeSpr.Reset();
					Network.SendToAll("BossKnightAbility", actor.NodeId, actor.Position, 2);
				} else if (!actor.Attacking) {
					// Melee
					Vector2 diff = actor.Position - target.Position;
					if (diff.LengthSquared < range * range) {
						actor.Attack();
					} else if (!pathfinding) {
						#region Collision detection
						pathfindCooldown -= ms;
						// A new path is requested when there is none or when its end lies more
						// than √6 (about 2.45) units from the target.
						if (path == null || (path[path.Length - 1] - target.Position).LengthSquared > 6f) {
							Pathfind(target.Position);
						} else {
							if (path.Length > currPathNode + 1) { // Determing if we should be moving toward the next node
								// The dot product is positive and below the squared segment length
								// when the actor's projection lies between the current node and
								// the next one. In that case the current node is already passed,
								// so the boss advances to the next.
								float dot = Vector2.Dot(path[currPathNode] - path[currPathNode + 1], actor.Position - path[currPathNode + 1]);
								if (dot > 0) {
									if (dot < (path[currPathNode] - path[currPathNode + 1]).LengthSquared) {
										currPathNode++;
									}
								}
							} else if (path.Length > currPathNode) { // Determining if we're near the last node, as we should use the target position instead of the node if so. This is to prevent orbiting
								if ((actor.Position - path[currPathNode]).LengthSquared < 0.25f) {
									currPathNode = path.Length;
								}
							}
							#endregion
							#region Movement
							Vector2 headingPos;
							if (path.Length>currPathNode) { // Setting the heading (heading node or target position)
								headingPos = path[currPathNode] - actor.Position;
							} else {
								headingPos = target.Position - actor.Position;
							}
							headingPos.Normalize();
							// Normalizing a zero vector gives NaN when the actor sits exactly on
							// its heading point; the boss then stops for this tick and skips that
							// node.
							if (float.IsNaN(headingPos.X) || float.IsNaN(headingPos.Y)) {
								headingPos.X = headingPos.Y = 0;
								currPathNode++;
							} else {
								headingPos *= 0.005f * Speed;
							}
							PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, headingPos.X, headingPos.Y);
							moving = true;
							if (!idle) { // Setting the direction parameter if the unit is not idle
								float radDir = (float)Math.Atan2(headingPos.Y, headingPos.X) + (float)Math.PI;
								// Adding π puts the angle in 0..2π. Dividing by π/4 and
								// effectively adding 0.5 rounds it to the nearest of 8 sectors.
								// For a heading along +X, π/(π/4) = 4, plus 0.5 is 4.5, which
								// gives direction 4.
								direction = (int)(radDir / (float)(Math.PI / 4.0) - 0.5f + 1f) % 8;
							} else { // If it is idle just refresh it while moving to avoid touch physics errors
								RefreshSize();
							}
							#endregion
						}
					}
				}
				if (!moving) {
					PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0, 0);
				}
			}
			#endregion
			if (Sprite.Update(ms)) {
				RefreshSize();
			}
			return false;
		}

		public override void Attack(WorldActor actor) {
			if (target==null) return;
			// The squared range check allows 0.5 extra so a target at the edge still triggers a
			// swing.
			if ((actor.Position - target.Position).LengthSquared > range * range + 0.5f){ // Can't attack from here
				return;
			}
			hitDir = actor.Position - target.Position;
			attacking = 1;
			// The wind-up lasts the full attack animation, and during it the body is made static
			// so the boss stays put until DoAttack releases it.
			attacking = Sprite.Length;
			Sprite.Reset();
			RefreshSize();
			attackQueued = true;
			actor.PhysicsBody.IsStatic = true;
			if (attackSnd!=null) {
				attackSnd.Play3D(actor.Position);
			}
		}
		void DoAttack(WorldActor actor) {
			actor.PhysicsBody.IsStatic = false;
			attackQueued = false;
			RefreshSize();
			if (target==null) return;
			if ((actor.Position - target.Position).LengthSquared > range * range + 0.5f){ // Target out of range, can't hit
				return;
			}
			Vector2 dir = actor.Position - target.Position;
			dir.Normalize();
			hitDir.Normalize();
			// The hit lands only if the target is still within about 60 degrees of the direction
			// recorded when the swing started, and then only if nothing blocks line of sight.
			if (Vector2.Dot(hitDir, dir) < 0.5) { // Target not in proper direction
				return;
			}
			if (PhysicsSystem.RayCastTo(actor.Position.X, actor.Position.Y, target.Position.X, target.Position.Y).HitBody ==
				target.PhysicsBody) {
				target.Hit(actor, (int)(dmg * DamageMul));
			}
		}
		public override void DamagedFromNet(int dmg, Vector2 dir, IBuff buff) {
			if (!bossActivated) {
				// Damage arriving from the network wakes the boss even if the activation event has
				// not reached it yet.
				EventSystem.Instance.FireEvent("Activate Boss");
				ActivateBoss();
			}
			base.DamagedFromNet(dmg, dir, buff);
		}
		/// <summary>
		/// Replays a whirlwind started by the server: it snaps to the sent position and starts the
		/// spin and its looping sound without broadcasting again.
		/// </summary>
		public void NetWhirlwind(Vector2 pos) {
			actor.Position = pos;
			wwDurTimer = wwDur;
			wwShardCount = 0;
			wwSndI = wwSnd.Play3D(actor.Position, true);
		}
		public void NetStrike(Vector2 pos) {
			actor.Position = pos;
			strikeDurTimer = strikeDur;
			strikeSpr.Reset();
			strikeSnd.Play3D(pos);
		}
		/// <summary>
		/// A single lightning segment: Timer is the milliseconds until its next step, and TTL is
		/// the number of steps left, starting at 10.
		/// </summary>
		class Strike
		{
			public int TTL;
			public int Timer;
			public Vector2 Position;
			public float Angle;
			public bool CanSplit;
			public Strike(int timer, Vector2 pos, float ang) {
				TTL = 10;
				Timer = timer;
				Position = pos;
				Angle = ang;
				CanSplit = true;
			}
		}
	}
}
