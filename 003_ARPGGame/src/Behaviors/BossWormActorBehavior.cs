/*
 * Drives a burrowing boss worm that travels unseen as a shadow and surfaces to bite. Once
 * activated, each update either counts down a bite in progress, slides the actor toward a chosen
 * point with its physics body disabled, or, on the server only, rolls a random number to pick a
 * new destination or start a bite. Each choice is broadcast, and clients replay it through
 * NetSetTarget and Attack. A bite re-enables the body after a delay and damages whatever collides
 * during that update. Every worm shares a static list, which is used to keep bites apart and to
 * pass destroyed worms' counts on to a survivor.
 */
using ARPGGame.Menus;
using OpenTK;
using System;
using System.Collections.Generic;
using DortaZa;
using DortaZa.Audio;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.Behaviors
{
	class BossWormActorBehavior : BaseEnemyBehavior
	{
		Sprite shadowSpr;
		Sprite attackSpr;
		bool bossActivated;
		Vector2 originPos;
		Vector2 targetPos;
		float moveSpeed;
		float moveT;
		int chompDelay;
		int chompDelayCounter;
		int chompDmg;
		Sound chompSnd;
		bool justChomped;
		bool doChompDmg;
		protected int OthersHp;

		/// <summary>
		/// Shared by all worm instances. Entries are added in Initialize and removed in OnDestroy.
		/// </summary>
		static List<WorldActor> bossWorms = new List<WorldActor>();

		public override int Layer
		{
			get
			{
				// attacking is the remaining attack time. At zero or below, the worm is burrowed
				// and uses layer -5 instead of 0.
				if (attacking <= 0)
				{
					return -5;
				}
				else
				{
					return 0;
				}
			}
		}

		public override Sprite Sprite
		{
			get
			{
				if (attacking <= 0)
				{
					return shadowSpr;
				}
				else
				{
					return attackSpr;
				}
			}
		}

		public BossWormActorBehavior(BehaviorData obj, ResourceBank resBank)
			: base(obj, resBank)
		{
			aggroRange = 40;
			lookRange = 40;
			// The chomp block is optional. Without it, damage and delay stay 0 and the sound stays
			// unset.
			if (obj.Get("chomp").Type == SValueType.Object)
			{
				var chompObj = obj.Get("chomp").GetObject();

				chompDmg = chompObj.Get("dmg").GetInteger();
				chompDelay = chompObj.Get("dmg-delay").GetInteger();
				chompSnd = resBank.GetResource<Sound>(chompObj.Get("sound").GetString());
			}

			OthersHp = 0;
			bossActivated = false;

			// ActivateBoss checks IsDisposed, so an event that arrives after the actor is disposed
			// does not flip the flag.
			EventSystem.Instance.Subscribe("Activate Boss", ActivateBoss);
		}

		void ActivateBoss()
		{
			if (!actor.IsDisposed)
				bossActivated = true;
		}

		public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
		{
			shadowSpr = sprites["default"];
			attackSpr = sprites["attack"];
			base.Initialize(actor, null);
			RefreshSize();
			// Activation happens here as well, so a worm does not wait for the event.
			ActivateBoss();

			bossWorms.Add(actor);
		}

		public override bool Update(int ms, WorldActor worldActor, FarseerPhysics.Dynamics.Body body)
		{
			
			// OthersHp counts worms destroyed earlier and handed to this one. With OthersHp 2,
			// SetBossHealth(false, 0) is called twice per update.
			if (OthersHp > 0)
			{
				// update boss bar
				GameHUD HUD = GameBase.Instance.GetMenu<GameHUD>();
				
				if(HUD != null)
					for (int i = 0; i < OthersHp; ++i)
					{
						HUD.SetBossHealth(false, 0);
					}
			}
			
			return base.Update(ms, worldActor, body);
		}

		protected override bool DoUpdate(int ms)
		{
			if (!bossActivated)
			{
				if (Sprite.Update(ms))
					RefreshSize();
				return false;
			}
			// Cleared every update, so the damage flag set by DoChomp only lasts until the next
			// DoUpdate.
			doChompDmg = false;
			if (Attacking)
			{
				attacking -= ms;
				// The counter starts at chompDelay in Attack. With a delay of 300 and 16 ms
				// updates, the 19th update (304 ms) drives it to zero or below and fires DoChomp
				// once.
				if (chompDelayCounter > 0)
				{
					chompDelayCounter -= ms;
					if (chompDelayCounter <= 0)
						DoChomp();
				}
			}
			else if (moveSpeed > 0)
			{
				// moveSpeed is the fraction of the trip covered per ms. A 10-unit trip at _speed 5
				// gives 0.01 per ms, so the move takes 100 ms.
				moveT += ms * moveSpeed;
				if (moveT < 1.0f)
					actor.Position = Vector2.Lerp(originPos, targetPos, moveT);
				else
				{
					actor.Position = targetPos;
					// A negative speed marks the move as finished, so the next update falls
					// through to the server's decision branch.
					moveSpeed = -1;
				}
			}
			else if (!Network.IsClient)
			{
				// only server
				int rand = EnemyHiveMind.Random.Next(9);
				// Next(9) yields 0–8. Values 0–5 aim near the target, 6 picks a path node, and 7–8
				// try to bite.
				if (rand <= 6)
				{
					Vector2? newTarget = null;
					Vector2 dir;
					if (rand <= 5)
					{
						// target the main player, or some other place radomly
						if (target != null)
						{
							dir = target.Position;
							// Each axis is offset by a uniform amount in [-1.125, 1.125).
							dir.X += ((float)EnemyHiveMind.Random.NextDouble() - 0.5f) * 2f * 1.125f;
							dir.Y += ((float)EnemyHiveMind.Random.NextDouble() - 0.5f) * 2f * 1.125f;
							newTarget = dir;
						}
					}
					else
					{
						// travel down some path
						List<Vector2> poss = new List<Vector2>();
						var world = EnemyHiveMind.Instance.BaseWorld;

						world.ExecuteOnAllChildLeafs(
							delegate(WorldNodeLeaf leaf)
							{
								foreach (WorldObject obj in leaf.AllItems())
								{
									// Only enabled path nodes whose squared distance from the
									// target exceeds 5 (about 2.24 units) are collected. With no
									// target, nothing is collected and no move happens.
									if (target != null && obj is PathNode && ((PathNode)obj).Enabled)
									{
										float distSq = (target.Position - obj.Position).LengthSquared;
										if (distSq > 5)
											poss.Add(obj.Position);
									}
								}
							});

						if (poss.Count > 0)
						{
							int index = EnemyHiveMind.Random.Next(poss.Count);
							newTarget = poss[index];
						}
					}

					if (newTarget != null)
					{
						// The move is applied locally and then sent with the node id. Only the
						// destination travels, so each side interpolates from its own current
						// position.
						NetSetTarget(newTarget.Value);
						Network.SendToAll("BossWormSetTarget", actor.NodeId, newTarget.Value);
					}
				}
				else if(!justChomped)
				{
					bool willBeCool = false;
					// The spacing threshold is the shadow frame's scaled width, squared to compare
					// with LengthSquared. justChomped stops a second bite until NetSetTarget runs.
					float cool = shadowSpr.Frame.Width * shadowSpr.Scale;
					cool *= cool;
					foreach (var boss in bossWorms)
					{
						if (boss != actor && boss.Attacking)
						{
							if ((boss.Position - actor.Position).LengthSquared < cool)
							{
								// too close
								willBeCool = true;
								break;
							}
						}
					}

					if (!willBeCool)
					{						
						actor.Attack();
						Network.SendToAll("BossWormChomp", actor.NodeId);
					}
				}
			}

			if (Sprite.Update(ms))
				RefreshSize();
			
			return false;
		}

		public void NetSetTarget(Vector2 pos)
		{
			originPos = actor.Position;
			targetPos = pos;
			// This gives the fraction of the trip covered per ms, so the trip takes length * 50 /
			// _speed ms.
			moveSpeed = 1f / (originPos - targetPos).Length * _speed / 50;
			moveT = 0;
			// The body stays disabled while burrowed and travelling. DoChomp turns it back on.
			actor.PhysicsBody.Enabled = false;
			justChomped = false;
		}

		public override bool OnCollision(WorldObject worldObject, Vector2 normal)
		{
			// During the bite update, any collision receives chomp damage scaled by DamageMul, and
			// normal collision handling is skipped.
			if (doChompDmg)
			{
				worldObject.Hit(actor, (int)(chompDmg * DamageMul), null, true);
				return false;
			}
			else
				return base.OnCollision(worldObject, normal);
		}

		public override void Attack(WorldActor actor)
		{
			// attacking is set positive first, so the Sprite getter returns attackSpr when Length
			// and Reset are read.
			attacking = 1; // Just in case
			attacking = Sprite.Length;
			Sprite.Reset();
			RefreshSize();
			chompDelayCounter = chompDelay;
			chompSnd.Play3D(actor.Position, false, -1);
		}

		public void DoChomp()
		{
			actor.PhysicsBody.Enabled = true;
			justChomped = true;
			doChompDmg = true;
		}

		public override void OnDestroy(WorldNodeLeaf worldNode)
		{
			base.OnDestroy(worldNode);
			bossWorms.Remove(Actor);

			// The destroyed worm's inherited count plus one for itself goes to the first remaining
			// worm, which reports it in Update.
			if (bossWorms.Count > 0)
			{
				((BossWormActorBehavior)bossWorms[0].Behavior).OthersHp += OthersHp + 1;
			}
		}
	}
}
