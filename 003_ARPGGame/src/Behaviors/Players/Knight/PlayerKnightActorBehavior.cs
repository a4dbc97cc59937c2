/*
 * Drives a knight player actor each frame: DoUpdate reads the controls and picks one action, in
 * priority order whirlwind spin, channelled area heal, whirlwind start, then walking with a sword
 * swing or a charge, and turns the result into physics velocity, particles, sounds and network
 * messages. RefreshTweakData must run before DoUpdate, Attack or OnDestroy, because it creates the
 * heal particle spawners and the directional swing sprites they use. A charge lives in chargePos:
 * it ends on a repeat Attack1 press, on reaching chargeDist, or when OnCollision meets a head-on
 * contact. Attack gathers targets with two QueryArc sweeps into the shared foundObjs list, then
 * hits only those in line of sight. Damaged blocks blockable enemy hits during a whirlwind or
 * inside the shield arc.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

using DortaZa;
using DortaZa.Audio;
using DortaZa.WorldObjects;
using DortaZa.Networking;

using OpenTK;

using ARPGGame.Behaviors.HitEffects;

using FarseerPhysics.Dynamics;

namespace ARPGGame.Behaviors.Players.Knight
{
	class PlayerKnightActorBehavior : PlayerActorBehavior
	{
		/// <summary>
		/// Largest distance from the knight to a healed player's visual center; it is compared
		/// squared, so 3.5 becomes 12.25.
		/// </summary>
		public const float HealRange = 3.5f;

		/// <summary>
		/// Moves the measured heal point and the attached range effect up from the actor position.
		/// </summary>
		public static readonly Vector2 HealOffset = new Vector2(0, 0.25f);

		/// <summary>
		/// One shared static light, passed to every heal particle spawner.
		/// </summary>
		public static Light healLight = new Light(
			Vector2.Zero, 2,
			DortaZa.Color.Green,
			DortaZa.Color.Green,
			DortaZa.Color.Green,
			0, new DortaZa.Color(0, 128, 0), new DortaZa.Color(0, 0, 0), new DortaZa.Color(0, 0, 0));

		private Sprite channelingSprite;
		private Sprite whirlwindSprite;

		private float range;
		private float ang;
		private int dmg;

		private float chargeDist, chargeSpeed, chargeDmgMultiplier;
		private int chargeCost;
		/// <summary>
		/// Start point of the current charge; null means no charge. The distance from here limits
		/// how far the charge runs.
		/// </summary>
		private Vector2? chargePos = null;
		/// <summary>
		/// Milliseconds left until the next dust puff during a charge.
		/// </summary>
		private int chargeDustCounter;
		private Sound chargeSnd;

		private bool healEnabled;
		private int healAmount, healCost;
		/// <summary>
		/// Milliseconds until the next heal tick. It is reset to 250 on every frame without
		/// healing, so the first tick lands 250 ms into a channel and later ticks every 500 ms.
		/// </summary>
		private int healCounter = 0;
		private bool healing;
		private Sound healSnd;
		private SoundInstance healSndI;
		private ParticleSpawner[] pSpawners;
		private Sprite healFx;
		private ObjectAttachedEffect healFxI;

		private bool whirlEnabled;
		/// <summary>
		/// whirlTimer holds the milliseconds left in the spin. While above zero it picks the
		/// sprite, makes blocks automatic and paces the spin ticks.
		/// </summary>
		private int whirlCost, whirlDur, whirlTimer;
		private float whirlDmgMul, whirlRange;
		private Sound whirlSnd;
		private SoundInstance whirlSndI;
		
		/// <summary>
		/// Half-angle of the shield in radians, measured to either side of lookDir.
		/// </summary>
		private float shieldArc;
		/// <summary>
		/// Fraction from 0 to 1 for a stun on each whirlwind or sword hit.
		/// </summary>
		private float bashChance;

		public override Sprite Sprite
		{
			get
			{
				// Whirlwind wins over channelling, and channelling wins over the base sprite.
				if (whirlTimer > 0)
					return whirlwindSprite;
				else if (healing)
					return channelingSprite;
				else
					return base.Sprite;
			}
		}

		private Sprite dustParticle;
		private Sprite bashEffect;

		private Sound attackSnd, hitSnd, blockSnd;

		private Sprite[] attackEffects;
		/// <summary>
		/// Last moving actor the charge went through, so later contacts with it during the same
		/// charge pass without a second hit.
		/// </summary>
		private WorldObject lastChargedThrough;

		public PlayerKnightActorBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
			: base(player, resBank, lookDir)
		{
			dustParticle = resBank.GetResource<Sprite>("effects/particles.xml:dust-particle");
			bashEffect = resBank.GetResource<Sprite>("effects/misc.xml:stun");
			healFx = resBank.GetResource<Sprite>("effects/player_effects.xml:knight_heal_range");

			attackSnd = resBank.GetResource<Sound>("sound/players.xml:knight_attack");
			hitSnd = resBank.GetResource<Sound>("sound/players.xml:knight_hit");
			blockSnd = resBank.GetResource<Sound>("sound/players.xml:knight_block");
			chargeSnd = resBank.GetResource<Sound>("sound/players.xml:knight_charge");
			healSnd = resBank.GetResource<Sound>("sound/players.xml:knight_heal");
			whirlSnd = resBank.GetResource<Sound>("sound/players.xml:knight_whirlwind");
			// Created once and cleared at the start of each Attack.
			foundObjs = new List<WorldObject>();
		}

		public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
		{
			base.Initialize(actor, sprites);
			// Dictionary indexers throw if a key is missing, so the sprite set must hold
			// "channeling" and "whirlwind".
			this.channelingSprite = sprites["channeling"];
			this.whirlwindSprite = sprites["whirlwind"];
		}

		public override void RefreshTweakData(ResourceBank resBank)
		{
			base.RefreshTweakData(resBank);

			this.range = this.PlayerInfo.TweakData.GetFloat("sword-range", 1);
			this.dmg = this.PlayerInfo.TweakData.GetInteger("sword-dmg", 1);
			// Degrees to radians, for example 90 gives about 1.571.
			this.ang = this.PlayerInfo.TweakData.GetInteger("sword-arc", 1) * (float)Math.PI / 180f;

			this.chargeDist = this.PlayerInfo.TweakData.GetFloat("charge-dist", 1);
			this.chargeSpeed = this.PlayerInfo.TweakData.GetFloat("charge-speed", 1);
			this.chargeDmgMultiplier = this.PlayerInfo.TweakData.GetFloat("charge-dmg-multiplier", 1);
			this.chargeCost = this.PlayerInfo.TweakData.GetInteger("charge-mana-cost", 1);

			this.healEnabled = this.PlayerInfo.TweakData.GetBoolean("heal", false);
			this.healAmount = this.PlayerInfo.TweakData.GetInteger("heal-amount", 1);
			this.healCost = this.PlayerInfo.TweakData.GetInteger("heal-mana-cost", 1);

			Sprite healParticle = resBank.GetResource<Sprite>("effects/particles.xml:player_heal");
			// One disabled spawner per player slot; DoUpdate turns on the one whose index matches
			// the player's position in the players list.
			this.pSpawners = new ParticleSpawner[4];
			for (int i = 0; i < this.pSpawners.Length; i++)
			{
				this.pSpawners[i] = ParticleSystem.Instance.SpawnParticleSpawner(Vector2.Zero, 0.25f, healParticle, -Vector2.UnitY, 0, 0.1f, int.MaxValue, 15, 25, healLight);
				this.pSpawners[i].Enabled = false;
			}

			this.whirlEnabled = this.PlayerInfo.TweakData.GetBoolean("whirl", false);
			this.whirlDmgMul = this.PlayerInfo.TweakData.GetFloat("whirl-dmg-multiplier", 1);
			this.whirlRange = this.PlayerInfo.TweakData.GetFloat("whirl-range", 1);
			// Tweak value is in seconds, for example 3 gives 3000 ms.
			this.whirlDur = this.PlayerInfo.TweakData.GetInteger("whirl-dur", 1) * 1000;
			this.whirlCost = this.PlayerInfo.TweakData.GetInteger("whirl-mana-cost", 1);
			
			string attackEffectString = this.PlayerInfo.TweakData.GetString("sword-arc-gfx");
			// Index order must match the direction value: Attack picks attackEffects[direction],
			// and QueryArc aims at direction·π/4 + π, so index 0 faces π (west) and index 4 faces
			// 2π (east).
			this.attackEffects = new Sprite[8];
			this.attackEffects[0] = resBank.GetResource<Sprite>(attackEffectString + ":west");
			this.attackEffects[1] = resBank.GetResource<Sprite>(attackEffectString + ":northwest");
			this.attackEffects[2] = resBank.GetResource<Sprite>(attackEffectString + ":north");
			this.attackEffects[3] = resBank.GetResource<Sprite>(attackEffectString + ":northeast");
			this.attackEffects[4] = resBank.GetResource<Sprite>(attackEffectString + ":east");
			this.attackEffects[5] = resBank.GetResource<Sprite>(attackEffectString + ":southeast");
			this.attackEffects[6] = resBank.GetResource<Sprite>(attackEffectString + ":south");
			this.attackEffects[7] = resBank.GetResource<Sprite>(attackEffectString + ":southwest");
			
			// Full arc in degrees halved to a half-angle, for example 120 gives 60° or about 1.047
			// rad.
			this.shieldArc = this.PlayerInfo.TweakData.GetInteger("shield-arc", 1) * (float)Math.PI / 180f / 2;
			// Percent to a fraction, for example 25 gives 0.25.
			this.bashChance = this.PlayerInfo.TweakData.GetInteger("bash-chance", 1) / 100f;
		}

		protected override bool DoUpdate(int ms)
		{
			if (this.Sprite != null)
			{
				// The animation plays at double speed during a charge. Size is refreshed only when
				// Update returns true.
				if (this.Sprite.Update(this.chargePos != null ? ms * 2 : ms))
					this.RefreshSize();
			}

			// The last frame's state is kept to catch the first and last frames of a channel.
			var prevHealing = this.healing;
			this.healing = false;
			
			Vector2 dir = new Vector2();

			if (this.chargePos != null)
			{
				// Pressing Attack1 again cancels the charge.
				if (this.PlayerInfo.Controls.Attack1Press)
					this.chargePos = null;
			}

			// No new action starts during a swing or charge. dir stays zero, so the velocity code
			// below stops the knight unless a charge is running.
			if (this.actor.Attacking == false && this.chargePos == null)
			{
				if (this.whirlTimer > 0)
				{
					// During the spin the knight can move, but heal, charge and swing are locked
					// out.
					dir = this.PlayerInfo.Controls.Direction;
				}
				else if (this.PlayerInfo.Controls.Attack3 &&
					this.healEnabled &&
					this.CheckMana(healCost))
				{
					this.healing = true;
					this.healCounter -= ms;
					
					if (this.healCounter <= 0)
					{
						// Example with 100 ms frames: 250, 150, 50, then -50 fires a tick, and 500
						// is added to give 450.
						this.healCounter += 500;

						int healedPlayers = 0, pInd = -1;

						// pInd counts skipped players too, so each spawner stays tied to one list
						// position.
						foreach (PlayerInfo player in GameBase.Instance.Players)
						{
							pInd++;
							this.pSpawners[pInd].Enabled = false;

							// Dead players, players at full health and players without an actor
							// get nothing and use no mana.
							if (player.Dead || player.FullHealth || player.Actor == null)
								continue;

							var visualCenter = player.Actor.Position + HealOffset;
							
							var diff = visualCenter - this.actor.Position;
							if (diff.LengthSquared > HealRange * HealRange)
								continue;

							this.pSpawners[pInd].Enabled = true;
							this.pSpawners[pInd].Position = player.Actor.Position; // We want the heal range visual in the center

							WorldDrawer.AddHitText(player.Actor.Position + new Vector2(0, -0.9f), this.healAmount.ToString(CultureInfo.InvariantCulture), HitTextType.PlayerHealed);

							// Every peer shows the heal text. Health itself changes only on the
							// owning machine: a local player is changed here, and a remote
							// player's owner gets a "Healed" message.
							Network.SendToAll("ShowPlayerHealed", player.PeerID, this.healAmount);

							healedPlayers++;

							if (player.IsLocalPlayer)
								player.ChangeHealth(this.healAmount);
							else
								Network.SendToPeer(player.PeerID, "Healed", player.PeerID, this.healAmount);
						}

						// Only affect mana if you were able to heal someone
						if (healedPlayers > 0)
							this.PlayerInfo.Mana -= this.healCost;
					}

					// On the first heal frame, start the looping sound, attach the range effect to
					// the knight and tell peers the channel began.
					if (prevHealing == false)
					{
						this.healSndI = this.healSnd.Play3D(this.actor.Position, true, 25);
						
						this.healFxI = new ObjectAttachedEffect(this.actor, HealOffset, null, this.healFx.Copy(), true, 18);
						EnemyHiveMind.Instance.BaseWorld.Place(this.actor.Position.X, this.actor.Position.Y, this.healFxI);

						Network.SendToAll("KnightHeal", true);
					}
				}
				else if (this.PlayerInfo.Controls.Attack4Press &&
					this.whirlEnabled &&
					this.CheckMana(this.whirlCost))
				{
					// A whirlwind costs mana once, when it starts.
					this.PlayerInfo.Mana -= this.whirlCost;

					ParticleSystem.Instance.SpawnParticles(this.actor.Position, this.dustParticle, Vector2.Zero, 6, 8, 0.4f, 1f, 20, 0);

					this.whirlTimer = this.whirlDur;
					this.whirlSndI = this.whirlSnd.Play3D(this.actor.Position, true, -1);

					Network.SendToAll("KnightWhirlwind");
				}
				else
				{
					dir = this.PlayerInfo.Controls.Direction;

					if (this.PlayerInfo.Controls.Attack1Press ||
						this.PlayerInfo.Controls.Attack1Autofire)
					{
						this.actor.Attack();
					}
					else if (this.PlayerInfo.Controls.Attack2Press ||
						this.PlayerInfo.Controls.Attack2Autofire)
					{
						// The charge runs along the current lookDir. Mana is checked and paid once
						// at the start.
						if (this.CheckMana(this.chargeCost))
						{
							this.PlayerInfo.Mana -= this.chargeCost;
							this.chargePos = this.actor.Position;
							this.chargeSnd.Play3D(this.actor.Position, false, 25);
							this.lastChargedThrough = null;

							// Objects already touching the knight go through OnCollision now,
							// because a contact that is already open gives no new collision.
							PhysicsSystem.ForeachContact(this.actor.PhysicsBody, this.OnCollision);

							ParticleSystem.Instance.SpawnParticles(this.actor.Position, this.dustParticle, -Vector2.UnitY, 5, 7, 0.3f, 0.66f, 20, 0);
							// Dust spacing shrinks as speed grows, for example speed 10 gives 15
							// ms.
							this.chargeDustCounter = (int)(150 / this.chargeSpeed);
						}
					}
				}
			}

			if (this.healing == false)
			{
				// A new channel waits 250 ms before its first tick.
				this.healCounter = 250;

				if (prevHealing == true)
				{
					Network.SendToAll("KnightHeal", false);

					if (this.healSndI != null)
					{
						this.healSndI.Stop();
						this.healSndI = null;
					}
					if (this.healFxI != null)
					{
						this.healFxI.Stop();
						this.healFxI = null;
					}

					for (int i = 0; i < this.pSpawners.Length; i++)
						this.pSpawners[i].Enabled = false;
				}
			}

			if (this.whirlTimer > 0)
			{
				// Fires on the frame where the timer crosses a multiple of 125 ms. For example,
				// with the timer at 3010 and a 16 ms frame, 3010 % 125 = 10 and 10 − 16 < 0, so it
				// spawns. Frames longer than 125 ms fire every time.
				if (this.whirlTimer % 125 - ms <= 0)
				{
					ParticleSystem.Instance.SpawnParticles(
						this.actor.Position,
						this.dustParticle,
						Vector2.Zero,
						1, 3, 0.35f, 1);
				}

				// The same crossing test on a 250 ms grid sets the spin damage rate.
				if (this.whirlTimer % 250 - ms <= 0)
				{
					var foundObjects = new List<WorldObject>();

					// A square box finds candidates fast. The raycast below keeps only those whose
					// body is hit first along a ray of length whirlRange, so walls shield targets
					// and the square's corners fall away.
					RectangleF box = new RectangleF(
						this.actor.Position.X - this.whirlRange,
						this.actor.Position.Y - this.whirlRange,
						this.whirlRange * 2, this.whirlRange * 2);

					PhysicsSystem.QueryRect(box, foundObjects.Add);

					foreach (WorldObject o in foundObjects)
					{
						if (o is WorldProjectile)
							continue;
						bool isActor = o is WorldActor;
						// Actors in the knight's own category are never hit.
						if (isActor && (o as WorldActor).Category == this.actor.Category)
							continue;

						var hitDir = o.Position - this.actor.Position;
						hitDir.Normalize();

						RaycastResult res = PhysicsSystem.RayCastTo(
							this.actor.Position.X, this.actor.Position.Y,
							this.actor.Position.X + hitDir.X * this.whirlRange,
							this.actor.Position.Y + hitDir.Y * this.whirlRange);

						if (res.HitBody == o.PhysicsBody)
						{
							IBuff buff = null;

							if (this.bashChance > 0 && EnemyHiveMind.Random.NextDouble() < this.bashChance)
								buff = new StunHitEffect(2000, this.bashEffect);

							// A true result from Hit on an actor counts toward ComboKill.
							if (o.Hit(this.actor, (int)(this.dmg * this.whirlDmgMul * this.damageMul), buff, true))
							{
								if (isActor)
									this.ComboKill();
							}

							if (isActor)
							{
								ParticleSystem.Instance.SpawnParticles(
									o.Position,
									this.dustParticle,
									hitDir,
									1, 2, 1.2f, 0.2f, 4, 0);
							}
						}
					}
				}

				if (this.whirlSndI != null)
					this.whirlSndI.Position = this.actor.Position;

				// The timer drops after the tick checks, so those tests use this frame's starting
				// value.
				this.whirlTimer -= ms;

				if (this.whirlTimer <= 0 && this.whirlSndI != null)
				{
					this.whirlSndI.Stop();
					this.whirlSndI = null;
				}
			}

			var body = this.actor.PhysicsBody;

			if (this.chargePos != null)
			{
				// Squared distances avoid a square root; the charge stops once it has covered
				// chargeDist.
				if ((this.chargePos.Value - this.actor.Position).LengthSquared < this.chargeDist * this.chargeDist)
				{
					PhysicsSystem.ApplyLinearVelocity(body, lookDir.X * this.chargeSpeed * 0.005f, lookDir.Y * this.chargeSpeed * 0.005f);

					this.chargeDustCounter -= ms;
					if (chargeDustCounter <= 0)
					{
						ParticleSystem.Instance.SpawnParticles(this.actor.Position, this.dustParticle, -Vector2.UnitY, 1, 2, 0.2f, 1.2f, 20, 0);
						// The next puff comes 100 to 199 ms later, divided by chargeSpeed.
						this.chargeDustCounter += (int)((100 + EnemyHiveMind.Random.Next(100)) / this.chargeSpeed);
					}
				}
				else
				{
					PhysicsSystem.ApplyLinearVelocity(body, 0, 0);
					this.chargePos = null;
				}
			}
			else if (dir.LengthSquared > 0)
			{
				// Hold only turns the knight. It also sends the new facing, because no swing or
				// movement will carry it.
				if (this.PlayerInfo.Controls.Hold)
				{
					this.SetLookDir(dir);
					Network.SendToAll("PlayerRotated", dir);
					PhysicsSystem.ApplyLinearVelocity(body, 0, 0);
				}
				else
				{
					if (this.actor.Attacking == false)
						PhysicsSystem.ApplyLinearVelocity(body, this.speedMul * dir.X * this.speed * 0.005f, this.speedMul * dir.Y * this.speed * 0.005f);
					else
						PhysicsSystem.ApplyLinearVelocity(body, 0, 0);

					// Strafe keeps the facing fixed while moving.
					if (this.PlayerInfo.Controls.Strafe == false)
						this.SetLookDir(dir);
				}
			}
			else
			{
				PhysicsSystem.ApplyLinearVelocity(body, 0, 0);
			}

			// Returns the player's dead flag.
			return this.PlayerInfo.Dead;
		}

		/// <summary>
		/// Other players always get false. Outside a charge every other object gets true. During a
		/// charge, projectiles get false, and a hit target or a non-static body gets false so the
		/// charge keeps going.
		/// </summary>
		public override bool OnCollision(WorldObject obj, Vector2 normal)
		{
			var wActor = obj as WorldActor;
			if (wActor != null && wActor.Category == ActorCategory.Player)
				return false;
			
			if (this.chargePos == null)
				return true;

			if (obj is WorldProjectile)
				return false;

			if (wActor == null || wActor.Category != ActorCategory.Player)
			{
				// Each object is hit once per contact, and the last moving actor charged through
				// is skipped.
				if (this.lastChargedThrough != obj &&
					obj.Hit(
					this.actor,
					(int)(this.dmg * this.chargeDmgMultiplier * this.damageMul),
					null, true))
				{
					if (wActor != null)
						this.ComboKill();
					return false;
				}

				if (obj.PhysicsBody.OriginallyStatic == false)
				{
					this.lastChargedThrough = wActor;
					return false;
				}
			}

			// A contact normal more than 0.25 aligned with lookDir is head-on and ends the charge;
			// glancing scrapes keep it going.
			if (Math.Abs(Vector2.Dot(normal, this.lookDir)) > 0.25f)
				this.chargePos = null;
			
			return true;
		}

		/// <summary>
		/// Only attackers whose behaviour is a blockable BaseEnemyBehavior can be blocked. Blocked
		/// hits play a sound and never reach base.Damaged.
		/// </summary>
		public override bool Damaged(WorldObject attacker, int dmg, IBuff buff, bool canKill)
		{
			if (this.shieldArc > 0 && attacker is WorldActor)
			{
				var enemy = (attacker as WorldActor).Behavior as BaseEnemyBehavior;
				if (enemy != null && enemy.Blockable)
				{
					bool block = (this.whirlTimer > 0);

					if (block == false)
					{
						float pang = (float)Math.Atan2(this.lookDir.Y, this.lookDir.X);
						float eang = (float)Math.Atan2(attacker.Position.Y - this.actor.Position.Y, attacker.Position.X - this.actor.Position.X);

						float diff = pang - eang;

						// Wraps the angle gap into −π..π. For example, facing 170° with the
						// attacker at −170° gives 340°, which wraps to −20°, inside a 60°
						// half-arc.
						if (diff > (float)Math.PI) diff += -(float)Math.PI * 2;
						else if (diff < -(float)Math.PI) diff += (float)Math.PI * 2;

						block = Math.Abs(diff) < this.shieldArc;
					}

					if (block)
					{
						this.blockSnd.Play3D(this.actor.Position, false, -1);
						return false;
					}
				}
			}

			return base.Damaged(attacker, dmg, buff, canKill);
		}

		/// <summary>
		/// Walks an arc of width ang, centered on direction·π/4 + π, as numRays chords between
		/// points on a circle of radius range. Only the first end point also gets a point query.
		/// For example, direction 4 with ang π/2 runs from 7π/4 to 9π/4, centered east.
		/// </summary>
		public static void QueryArc(Vector2 pos, int numRays, float range, Action<WorldObject> foundObject, int direction, float ang)
		{
			Vector2 rayPos = new Vector2();
			Vector2 rayTo = new Vector2();
			float currAngle = direction * (float)(Math.PI / 4) - (ang / 2) + (float)Math.PI;

			for (int i = 0; i < numRays; i++)
			{
				float angleOne = ((ang / numRays) * i) + currAngle;
				float angleTwo = ((ang / numRays) * (i + 1)) + currAngle;

				rayPos.X = (float)Math.Cos(angleOne) * range + pos.X;
				rayPos.Y = (float)Math.Sin(angleOne) * range + pos.Y;
				rayTo.X = (float)Math.Cos(angleTwo) * range + pos.X;
				rayTo.Y = (float)Math.Sin(angleTwo) * range + pos.Y;

				if (i == 0)
					PhysicsSystem.QueryPoint(rayPos, foundObject);

				PhysicsSystem.QueryRay(rayPos, rayTo, foundObject);
			}
		}

		List<WorldObject> foundObjs;

		/// <summary>
		/// Both arcs and neighbouring rays can report the same object; this linear scan keeps each
		/// one once.
		/// </summary>
		private void AddToFoundObjs(WorldObject obj)
		{
			foreach (WorldObject o in this.foundObjs)
			{
				if (o == obj)
					return;
			}

			this.foundObjs.Add(obj);
		}

		public override void Attack(WorldActor actor)
		{
			this.attacking = 1;
			this.attacking = this.Sprite.Length;
			// Restarts the animation, and attacking is set to the sprite length.
			this.Sprite.Reset();

			Network.SendToAll("PlayerAttack", this.lookDir);

			Vector2 gfxPos = new Vector2(actor.Position.X, actor.Position.Y + 0.01f);
			var toPlace = new WorldEffect(
				gfxPos,
				this.attackEffects[direction].Copy(), 20);

			EnemyHiveMind.Instance.BaseWorld.Place(gfxPos.X, gfxPos.Y, toPlace);

			foundObjs.Clear();

			// Big arc
			QueryArc(actor.Position, (int)(2 * this.ang + 0.5f), this.range, this.AddToFoundObjs, this.direction, this.ang);

			// Small arc
			QueryArc(actor.Position, (int)(1 * this.ang + 0.5f), this.range / 2 + 0.1f, this.AddToFoundObjs, this.direction, this.ang);

			// Mark stuff as hit, while being careful that it is NOT hit through walls
			Vector2 origin = actor.Position;
			bool foundEnemy = false;
			foreach (var obj in foundObjs)
			{
				if (obj is WorldProjectile)
					continue;

				// A target counts only if it is the first body on the line from the knight,
				// skipping shoot-through bodies. Players are skipped after this check.
				var rcr = PhysicsSystem.RayCastToWithIgnore(origin.X, origin.Y, obj.Position.X, obj.Position.Y, IgnoreFunc);
				if (rcr.HitBody == obj.PhysicsBody)
				{
					var actorObj = obj as WorldActor;
					if (actorObj != null && actorObj.Category == ActorCategory.Player)
						continue;

					IBuff buff = null;
					if (this.bashChance > 0 && EnemyHiveMind.Random.NextDouble() < this.bashChance)
						buff = new StunHitEffect(2000, this.bashEffect);

					if (obj.Hit(actor, (int)(this.dmg * this.damageMul), buff, true))
					{
						if (actorObj != null)
							this.ComboKill();
					}

					if (foundEnemy == false && obj is WorldActor)
						foundEnemy = true;
				}
			}

			// The swing sound always plays. The hit sound plays only if a non-player actor was in
			// line of sight.
			this.attackSnd.Play3D(actor.Position, false, -1);
			if (foundEnemy)
				this.hitSnd.Play3D(actor.Position, false, -1);
		}

		/// <summary>
		/// Tells raycasts to pass through bodies marked as shoot-through.
		/// </summary>
		public static bool IgnoreFunc(WorldObject obj)
		{
			return PhysicsSystem.IsShootThrough(obj.PhysicsBody);
		}

		/// <summary>
		/// Stops the looping sounds and effects and disables the spawners so they do not keep
		/// playing once the actor is destroyed.
		/// </summary>
		public override void OnDestroy(DortaZa.WorldNodeLeaf worldNode)
		{
			if (this.healSndI != null)
				this.healSndI.Stop();
			if (this.healFxI != null)
				this.healFxI.Stop();
			if (this.whirlSndI != null)
				this.whirlSndI.Stop();
			for (int i = 0; i < this.pSpawners.Length; i++)
				this.pSpawners[i].Enabled = false;
			base.OnDestroy(worldNode);
		}
	}
}
