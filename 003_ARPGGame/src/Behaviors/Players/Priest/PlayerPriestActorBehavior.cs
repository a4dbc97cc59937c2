using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using DortaZa;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.Audio;

using FarseerPhysics;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics;

namespace ARPGGame.Behaviors.Players.Priest
{
	class PlayerPriestActorBehavior : PlayerActorBehavior
	{
		//Sphere
		private int smiteDmg;
		private float smiteRange;
		private float smiteArea;
		private float smiteSpeedMul;
		private Sound smiteSnd;
		private Sprite smiteEffect;

		//Beam
		private int beamDmg;
		private int beamHeal;
		private float beamRange;
		private int beamCost;
		private Sprite beamSpr;
		private Sprite beamStartSpr;
		private Sprite beamEndSpr;
		private Sound beamSnd;
		private SoundInstance beamSndI;
		private PriestBeam beamInstance;
		private int beamCounter;

		//Area
		private bool areaEnabled;
		private float areaRange;
		private int areaDur;
		private int areaDmg;
		private float areaHealMul;
		private int areaLimit;
		private int areaCost;
		private Sprite areaEffect;
		private Sound areaSnd;
		public int placedAreas;

		//Aura
		private bool auraEnabled;
		private float auraRange;
		private CustomBuffProducer auraBuff;
		private int auraCost;
		private int auraDrain;
		private int auraCounter;
		private bool auraTurnedOn;
		private Sprite auraEffect;
		private PlayerAttachedEffect auraEffectI;
		private Sound auraSnd;
		private SoundInstance auraSndI;

		//Shield
		float shieldDistr; //0.5 means will try to eat half of the damage
		float shieldDmgPerMana; //so prevents (mana*dmgPerMana) damage amount, and consumes damagePrevented/dmgPerMana mana
		Sound shieldSnd;
		Sprite shieldEffect;

		//HP Regen
		int hpRegen; //ms time between health regen ticks
		int hpRegenCounter;

		private WorldObject lookingFor;

		public override bool NoManaRegen
		{
			// Mana regen is stopped while the aura is on, which with the drain makes the aura a
			// steady cost.
			get { return auraTurnedOn; } //when aura is active, the boosting of mana regen is stopped
		}

		public PlayerPriestActorBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir) : base(player, resBank, lookDir)
		{
			//Preload ones that we need to copy
			beamSpr = resBank.GetResource<Sprite>(@"effects/priest_beam.xml:beam");
			beamStartSpr = resBank.GetResource<Sprite>(@"effects/priest_beam.xml:start");
			beamEndSpr = resBank.GetResource<Sprite>(@"effects/priest_beam.xml:end");
			smiteSnd = resBank.GetResource<Sound>(@"sound/players.xml:priest_smite");
			beamSnd = resBank.GetResource<Sound>(@"sound/players.xml:priest_beam");
			areaSnd = resBank.GetResource<Sound>(@"sound/players.xml:priest_area");
			auraSnd = resBank.GetResource<Sound>(@"sound/players.xml:priest_aura");
			shieldSnd = resBank.GetResource<Sound>(@"sound/players.xml:priest_shield");
		}

		public override void RefreshTweakData(ResourceBank resBank)
		{
			//Base
			base.RefreshTweakData(resBank);

			//Get tweak data for sphere
			smiteDmg = PlayerInfo.TweakData.GetInteger("smite-dmg", 1);
			smiteRange = PlayerInfo.TweakData.GetFloat("smite-range", 1);
			smiteArea = PlayerInfo.TweakData.GetFloat("smite-area", 1);
			smiteEffect = resBank.GetResource<Sprite>(PlayerInfo.TweakData.GetString("smite-effect", null));
			// smite-speed-pen is a percentage. For example, 30 gives a 0.7 move speed multiplier
			// while attacking.
			smiteSpeedMul = 1-(PlayerInfo.TweakData.GetInteger("smite-speed-pen", 1)/100f);

			//Get tweak data for beam
			beamDmg = PlayerInfo.TweakData.GetInteger("beam-dmg", 1);
			beamHeal = PlayerInfo.TweakData.GetInteger("beam-heal", 1);
			beamRange = PlayerInfo.TweakData.GetFloat("beam-range", 1);
			beamCost = PlayerInfo.TweakData.GetInteger("beam-mana-cost", 1);

			//Get tweak data for area
			areaEnabled = PlayerInfo.TweakData.GetBoolean("area", false);
			areaRange = PlayerInfo.TweakData.GetFloat("area-range", 1);
			areaDur = PlayerInfo.TweakData.GetInteger("area-duration", 1);
			areaEffect = resBank.GetResource<Sprite>(PlayerInfo.TweakData.GetString("area-effect", null));
			areaDmg = PlayerInfo.TweakData.GetInteger("area-dmg", 1);
			areaHealMul = PlayerInfo.TweakData.GetFloat("area-heal-mul", 1);
			areaLimit = PlayerInfo.TweakData.GetInteger("area-limit", 1);
			areaCost = PlayerInfo.TweakData.GetInteger("area-mana-cost", 1);

			//Get tweak data for aura
			auraEnabled = PlayerInfo.TweakData.GetBoolean("aura", false);
			auraRange = PlayerInfo.TweakData.GetFloat("aura-range", 1);
			auraEffect = resBank.GetResource<Sprite>(PlayerInfo.TweakData.GetString("aura-effect", null));
			auraBuff = resBank.GetResource<CustomBuffProducer>(PlayerInfo.TweakData.GetString("aura-buff", null));
			auraCost = PlayerInfo.TweakData.GetInteger("aura-mana-cost", 1);
			auraDrain = PlayerInfo.TweakData.GetInteger("aura-mana-drain", 1);

			//Get tweak data for defensive field
			shieldDistr = PlayerInfo.TweakData.GetInteger("shield-distr", 1)/100f;
			shieldDmgPerMana = PlayerInfo.TweakData.GetFloat("shield-dmg-per-mana", 1);
			shieldEffect = resBank.GetResource<Sprite>(PlayerInfo.TweakData.GetString("shield-effect", null));

			//Get tweak data for health regen
			hpRegen = (int)(PlayerInfo.TweakData.GetFloat("hp-regen", 1) * 1000); //convert from seconds to ms
		}

		public static bool BeamIgnoreFunc(WorldObject obj)
		{
			//Ignore projectiles
			if (obj is WorldProjectile)
				return true;

			//Ignore those things you shoot through
			if(PhysicsSystem.IsShootThrough(obj.PhysicsBody))
				return true;

			return false;
		}

		/// <summary>
		/// Smite rays pass through players so allies never block the smite; beam rays stop on
		/// players so they can be healed.
		/// </summary>
		public static bool SmiteIgnoreFunc(WorldObject obj)
		{
			//Don't care about players
			WorldActor actor = obj as WorldActor;
			if (actor != null)
			{
				//Test if player
				if (actor.Behavior.Category == ActorCategory.Player)
					return true;
			}

			//Ignore things like bullets, etc
			if (obj is WorldProjectile)
				return true;

			//Ignore those things you shoot through
			if (PhysicsSystem.IsShootThrough(obj.PhysicsBody))
				return true;

			return false;
		}

		void TurnOffAura()
		{
			auraTurnedOn = false;

			if (auraSndI != null)
				auraSndI.Stop();
			if (auraEffectI != null)
				auraEffectI.Stop();

			// Sent even when the aura was already off, for example from OnDestroy, so peers always
			// end up with it off.
			Network.SendToAll("PriestAura", false);
		}

		void TurnOffBeam()
		{
			if (beamInstance != null)
			{
				beamInstance.Active = false;
				beamInstance = null;
			}
			if (beamSndI != null)
				beamSndI.Stop();
			if (beamSndI != null)
				beamSndI.Stop();

			// Always broadcasts, so calling this with no beam still sends an off message.
			Network.SendToAll("PriestBeam", false);
		}

		protected override bool DoUpdate(int ms)
		{
			//Update sprite
			if (Sprite.Update(ms))
				RefreshSize();

			//Determine state
			bool beam = false;
			Vector2 dir = PlayerInfo.Controls.Direction;
			if (!actor.Attacking)
			{
				// Area casts are limited by placedAreas against areaLimit; this class never
				// changes placedAreas, so it is public for the placed areas to track themselves.
				if ((PlayerInfo.Controls.Attack3Press || PlayerInfo.Controls.Attack3Autofire) && areaEnabled && placedAreas < areaLimit && CheckMana(areaCost))
				{
					//Allow using area
					PlayerInfo.Mana -= areaCost;
					// The first assignment is overwritten at once; the effective value is the
					// sprite length, which keeps actor.Attacking true until the cast animation
					// ends.
					attacking = 1; //Prevents speedup, so cast at 1 so that 0 knows it's over
					attacking = Sprite.Length;
					Sprite.Reset();
					PriestLifestealArea area = new PriestLifestealArea(actor, actor.Position, areaEffect.Copy(), areaRange, (int)(areaDmg * damageMul), areaHealMul, areaDur, areaSnd);
					EnemyHiveMind.Instance.BaseWorld.Place(area.Position.X, area.Position.Y, area, false);

					//Tell everyone else
					Network.SendToAll("PriestArea", area.Position);
				}
				else if (PlayerInfo.Controls.Attack4Press && auraEnabled)
				{
					// Pressing Attack4 toggles the aura. Turning it off is free; turning it on
					// costs auraCost up front and then auraDrain every tick.
					if (auraTurnedOn)
					{
						//Will stop outside
						attacking = 1; //Prevents speedup, so cast at 1 so that 0 knows it's over
						attacking = Sprite.Length;
						Sprite.Reset();

						TurnOffAura();
					}
					else if (CheckMana(auraCost))
					{
						PlayerInfo.Mana -= auraCost;
						auraTurnedOn = true;
						// Zero makes the first buff tick happen on this same frame.
						auraCounter = 0;

						//Cast and get effect
						auraEffectI = new PlayerAttachedEffect(actor, auraEffect.Copy(), 19);
						auraEffectI.SetPlaytime(int.MaxValue); //forever
						EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, auraEffectI, false);
						attacking = 1; //Prevents speedup, so cast at 1 so that 0 knows it's over
						attacking = Sprite.Length;
						Sprite.Reset();

						//Play sound and get instance to control
						auraSndI = auraSnd.Play3D(actor.Position, true, -1);

						//Tell everyone else
						Network.SendToAll("PriestAura", true);
					}
				}
				else if (PlayerInfo.Controls.Attack1Press || PlayerInfo.Controls.Attack1Autofire)
				{
					//Do attack
					actor.Attack();
				}
				else if (PlayerInfo.Controls.Attack2 && CheckMana(beamCost))
				{
					//Use additional attack lines
					Vector2 p1 = actor.Position;
					Vector2 p2 = p1 + (lookDir * beamRange);
					Vector2 off = new Vector2(-lookDir.Y, lookDir.X);
					// Five parallel rays, the centre and two offsets each side along the
					// perpendicular, widen the hit line so thin targets between rays are not
					// missed. The closest hit among them wins.
					float[] sides = new float[] { 0f, -0.1f, 0.1f, -0.2f, 0.2f };
					List<RaycastResult> resultsAll = new List<RaycastResult>();
					foreach(float side in sides)
					{
						//Determine coords
						RaycastResult result = PhysicsSystem.RayCastToWithIgnore(p1.X + off.X * side, p1.Y + off.Y * side, p2.X + off.X * side, p2.Y + off.Y * side, BeamIgnoreFunc);

						//Only add ones that hit something
						if(result.Hit)
							resultsAll.Add(result);
					}

					//Sort results and get best/closest one
					resultsAll.Sort(delegate(RaycastResult a, RaycastResult b)
					{
						return a.Dist.CompareTo(b.Dist);
					});
					// A default RaycastResult stands for "no hit", so the beam reaches full range
					// and damages nothing.
					RaycastResult rr = (resultsAll.Count == 0 ? new RaycastResult() : resultsAll[0]);

					//Damage
					beam = true;
					// The counter keeps its value between beam uses, so a fresh beam may tick at
					// once or wait up to 200 ms.
					beamCounter -= ms;
					if (beamCounter <= 0)
					{
						// Adding rather than resetting keeps the average rate at 5 ticks a second
						// even when frames overshoot the 200 ms boundary.
						beamCounter += 200; //5x a sec
						if (rr.Hit)
						{
							//Actor?
							WorldActor hit = (rr.HitBody.UserData as WorldActor);
							// Local players are healed directly. Husks stand for remote players,
							// so their heal goes as a message to the owning peer, which applies it
							// to its own player state.
							if (hit != null && hit.Behavior is PlayerActorBehavior)
							{
								hit.Behavior.Heal(beamHeal);
							}
							else if (hit != null && hit.Behavior is PlayerActorHuskBehavior)
							{
								int peerID = ((PlayerActorHuskBehavior)hit.Behavior).PlayerInfo.PeerID;
								Network.SendToPeer(peerID, "PriestHeal", peerID, beamHeal);
							}
							else
							{
								//Damage
								((WorldObject)rr.HitBody.UserData).Hit(actor, (int)(beamDmg * damageMul), null, true);
							}
						}

						//Send where we are looking to target
						Network.SendToAll("PlayerRotated", lookDir);

						//Drain mana
						PlayerInfo.Mana -= beamCost;
					}

					//Create or update beam/effect. Creates one beam/effect and updates its positions until destoryed instead of creating them seperately.
					if (beamInstance == null)
					{
						beamInstance = new PriestBeam(beamSpr.Copy(), beamStartSpr.Copy(), beamEndSpr.Copy());
						EnemyHiveMind.Instance.BaseWorld.Place(p1.X, p1.Y, beamInstance, false);

						//Play sound
						beamSndI = beamSnd.Play3D(p1, true, -1);

						//Tell all
						Network.SendToAll("PriestBeam", true);
					}
					else if (beamSndI != null)
						beamSndI.Position = p1;

					//If hit, the hit position. otherwise the end position.
					float dist = beamRange;
					if (rr.Hit)
						dist = (p1 - rr.HitPosition).Length;

					//Reconfigure with a displacement of -0.2 on the Y, so it appears in hands
					beamInstance.Configure(p1 + new Vector2(0, -0.2f), lookDir, dist);
				}
			}

			//If anything else happens (like start attacking normal attacks), turn off beam to prevent bugs
			if (!beam && beamInstance != null)
				TurnOffBeam();

			//Handle aura
			if(auraTurnedOn)
			{
				//Do 2x/second ticks
				auraCounter -= ms;
				if (auraCounter <= 0)
				{
					// The buff is applied every 500 ms. Player actors pass the filter, so the
					// caster and allies are buffed too.
					auraCounter += 500;
					RectangleF bounds = new RectangleF(actor.Position.X - auraRange, actor.Position.Y - auraRange, auraRange * 2, auraRange * 2);

					//Search around and add the buff to it
					PhysicsSystem.QueryRect(bounds, obj =>
						{
							//Accept only actors
							WorldActor target = obj as WorldActor;
							if (target == null)
								return;

							//Ignore those dying, or those ignoring hit effects
							BaseEnemyBehavior enemyActor = target.Behavior as BaseEnemyBehavior;
							if (enemyActor != null)
							{
								// Only enemies are filtered for death or ignored hit effects;
								// other actors always receive the buff.
								if (enemyActor.IsDead || enemyActor.IgnoreHitEffects)
									return;
							}

							//Apply buff to this actor
							target.Hit(this.actor, 0, auraBuff.Produce(this.actor, false), true);
						});

					//Drain mana
					if (auraDrain > 0)
					{
						// Mana is checked before draining, so it can drop below zero by up to
						// auraDrain before the aura shuts off on the next tick.
						if (PlayerInfo.Mana > 0)
							PlayerInfo.Mana -= auraDrain;
						else
						{
							//Out of mana - turn off
							TurnOffAura();
						}
					}
				}

				//Update aura sound pos
				if (auraSndI != null)
					auraSndI.Position = actor.Position;
			}

			//Handle HP regen
			if (hpRegen > 0)
			{
				hpRegenCounter -= ms;
				// A loop rather than an if, so a long frame still grants every regen tick it
				// covered. Example: hpRegen 500 and a 1200 ms frame from counter 0 gives 3 ticks,
				// leaving the counter at 300.
				while (hpRegenCounter <= 0)
				{
					hpRegenCounter += hpRegen;
					PlayerInfo.ChangeHealth(1);
				}
			}

			//Allow movement
			Body physics = actor.PhysicsBody;
			if (dir.LengthSquared > 0)
			{
				//Fits with movement-speed stat
				float moveSpeed = speedMul * speed * 0.005f;

				//Hold?
				if (PlayerInfo.Controls.Hold)
				{
					//Freeze-in-place
					SetLookDir(dir);
					Network.SendToAll("PlayerRotated", dir);
					PhysicsSystem.ApplyLinearVelocity(physics, 0f, 0f);
				}
				else
				{
					//Are busy attacking?
					if (actor.Attacking)
						moveSpeed *= smiteSpeedMul; //Smite penalty

					//Move, like usual
					PhysicsSystem.ApplyLinearVelocity(physics, dir.X * moveSpeed, dir.Y * moveSpeed);

					//Face way we are going?
					if (!PlayerInfo.Controls.Strafe)
						SetLookDir(dir);
				}
			}
			else
				PhysicsSystem.ApplyLinearVelocity(physics, 0f, 0f);

			//Did the player die?
			return PlayerInfo.Dead;
		}

		public override bool Damaged(WorldObject attacker, int dmg, IBuff buff, bool canKill)
		{
			//Harness shield to
			int dmgToUse = (int)(Math.Min(PlayerInfo.Mana * shieldDmgPerMana, dmg * shieldDistr));
			if (dmgToUse > 0)
			{
				//Eat damage
				dmg -= dmgToUse;

				//Drain mana by damaged prevented
				PlayerInfo.Mana -= (int)(dmgToUse / shieldDmgPerMana);

				//Play sound
				Vector2 pos = actor.Position;
				shieldSnd.Play3D(pos, false);

				//Show bounce
				EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, new PlayerAttachedEffect(actor, shieldEffect.Copy(), 21), false);
			}

			//Return ok
			return base.Damaged(attacker, dmg, buff, canKill);
		}

		public override void OnDestroy(WorldNodeLeaf worldNode)
		{
			//If the aura is on while destroyed, things go down
			TurnOffAura();

			//Same deal with beam, although less of an issue than leaving aura around
			TurnOffBeam();

			base.OnDestroy(worldNode);
		}

		public override void Attack(WorldActor actor)
		{
			//Play attack sprite, area
			attacking = 1; //Prevents speedup, so cast at 1 so that 0 knows it's over
			attacking = Sprite.Length;
			Sprite.Reset();

			//Get player positions
			Vector2 pos1 = actor.Position;
			Vector2 pos2 = pos1 + (lookDir * smiteRange);

			//Use additional attack lines
			Vector2 off = new Vector2(-lookDir.Y, lookDir.X);
			float[] sides = new float[] { 0f, -0.1f, 0.1f, -0.2f, 0.2f };
			List<RaycastResult> resultsAll = new List<RaycastResult>();
			foreach (float side in sides)
			{
				//Determine coords
				RaycastResult result = PhysicsSystem.RayCastToWithIgnore(pos1.X + off.X * side, pos1.Y + off.Y * side, pos2.X + off.X * side, pos2.Y + off.Y * side, SmiteIgnoreFunc);

				//Only add ones that hit something
				if(result.Hit)
					resultsAll.Add(result);
			}

			//Sort results and get best/closest one
			resultsAll.Sort(delegate(RaycastResult a, RaycastResult b)
			{
				return a.Dist.CompareTo(b.Dist);
			});
			RaycastResult rr = (resultsAll.Count == 0 ? new RaycastResult() : resultsAll[0]);

			//Use desired dist if no ray, otherwise the hit spot
			float dist = smiteRange;
			if (rr.Hit)
				dist = (pos1 - rr.HitPosition).Length;

			//Get final point and display effect
			Vector2 effectPos = pos1 + (lookDir * dist);
			EnemyHiveMind.Instance.BaseWorld.Place(effectPos.X, effectPos.Y, new WorldEffect(effectPos, smiteEffect.Copy(), 20), false);

			//Play sound
			smiteSnd.Play3D(effectPos, false);

			//Search everything within dist - doing AABB
			float smiteDist = smiteArea / 2f;
			List<WorldObject> results = new List<WorldObject>();
			// Square AABB of side smiteArea centred on the impact point; it is not a circle, so
			// corners reach further.
			RectangleF rec = new RectangleF(effectPos.X - smiteDist, effectPos.Y - smiteDist, smiteDist * 2, smiteDist * 2);
			PhysicsSystem.QueryRect(rec, results.Add);

			//Go through each result
			foreach (WorldObject result in results)
			{
				//Skip projectiles
				if (result is WorldProjectile)
					continue;

				//Skip those of the same category
				bool isActor = result is WorldActor;
				// Skipping actors of the caster's category keeps the smite from damaging its own
				// side. Non-actor objects in the box are still hit.
				if (isActor && ((WorldActor)result).Category == this.actor.Category)
					continue;

				//Damage it!
				if (result.Hit(actor, (int)(smiteDmg * damageMul), null, true))
				{
					//Combo kill
					if (isActor)
						ComboKill();
				}
			}

			//Tell all
			Network.SendToAll("PriestAttack", effectPos);
		}

		bool PriestSplash(WorldObject obj)
		{
			//Skip the one we are looking for
			if (obj == lookingFor)
				return false;

			//Skip those things you shoot through
			if(PhysicsSystem.IsShootThrough(obj.PhysicsBody))
				return true;

			//Skip projectiles and actors
			if (obj is WorldActor || obj is WorldProjectile)
				return true;

			//default to including it
			return false;
		}
	}
}
