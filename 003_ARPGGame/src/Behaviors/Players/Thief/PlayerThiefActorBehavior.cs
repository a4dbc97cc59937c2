/*
 * Runs the thief player's per-frame control and combat. DoUpdate reads input and, while no attack
 * is playing, starts at most one action per frame, in this priority: a smoke cloud that buffs
 * nearby actors, a chain that pulls the player to a ray-cast hit, a basic knife swing, or a knife
 * fan. The chain sets a charge state (chargePos, chargeDist, chainSprites, lastChargedThrough).
 * DoUpdate, OnCollision, StopCharge and OnDestroy all read or clear that state. Abilities spend
 * mana and money, and knife kills can grant money and fervor stacks that speed up attacks. The
 * public static helpers touch no instance state and take everything they need as arguments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.OpenGL; 
using FarseerPhysics.Dynamics;
using DortaZa;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.Audio;
using ARPGGame.Behaviors.Projectiles;
using ARPGGame.Menus;
using ARPGGame.Behaviors.Players.Knight;
using Color = DortaZa.Color;

namespace ARPGGame.Behaviors.Players.Thief
{
	class PlayerThiefActorBehavior : PlayerActorBehavior
	{
		/// <summary>
		/// Knife reach, knife arc width in radians, and a value added to movement speed while an
		/// attack is playing.
		/// </summary>
		float range, ang, attackSpeedMod;
        int dmg;
        int kfanDmg;
		int kfanProjs;
		float kfanArc;

        /// <summary>
        /// Each ability's Cost field is mana and its MCost field is money; the smoke and chain
        /// fields follow the same pattern.
        /// </summary>
        ProjectileType kfanProj;
        Sound kfanSnd;
		int kfanCost, kfanMCost;

        // Smoke
        bool smokeEnabled;
        float smokeRange;
        CustomBuffProducer smokeBuff;
		int smokeCost, smokeMCost;

        Sound smokeSnd;

		// Harpoon
        CustomBuffProducer chainStun;
        Sprite chainLink;

        /// <summary>
        /// A non-null chargePos means a chain pull is in progress and holds the actor's start
        /// position; chargeDist is how far the actor travels before the pull ends.
        /// </summary>
        Vector2? chargePos;
        float   chargeDist;
        /// <summary>
        /// Link particles still showing along the current pull; the first one is removed as the
        /// actor passes it.
        /// </summary>
        List<Particle> chainSprites;

        Sound chainSnd, chainFailSnd;

		bool  chainEnabled;
		float chainRange, chainSpeed;
		int chainCost, chainMCost;
		
		// Money chance
		float moneyChance;

		// Fervor
		int fervorTimer;
		/// <summary>
		/// fervorCount rises by one per knife kill up to fervorMax and resets when fervorTimer runs
		/// out; Attack turns it into attackSpeed.
		/// </summary>
		int fervorCount, fervorMax;
        float attackSpeed;

        Sprite dustParticle;

        Sound   attackSnd;
        Sound   hitSnd;
        Sprite[] attackEffects;
        /// <summary>
        /// Scratch list reused by Attack for physics query results; it is cleared before each
        /// query.
        /// </summary>
        List<WorldObject> foundObjs;

        Sound   nocashSnd;
        /// <summary>
        /// Last no-money sound instance, kept so the warning doesn't restart while it is still
        /// playing.
        /// </summary>
        SoundInstance nocashSndI;

        /// <summary>
        /// Dynamic object most recently charged through; it is skipped for the stun so one pull
        /// doesn't hit it again; reset to null when a pull starts.
        /// </summary>
        WorldObject lastChargedThrough;

        /// <summary>
        /// Loads only fixed sprites and sounds; all tunable numbers and the tweak-named resources
        /// are set in RefreshTweakData.
        /// </summary>
        public PlayerThiefActorBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
            : base(player, resBank, lookDir)
        {
            dustParticle    = resBank.GetResource<Sprite>("effects/particles.xml:dust-particle");
            chainLink       = resBank.GetResource<Sprite>("effects/misc.xml:chain-link");
            nocashSnd       = resBank.GetResource<Sound>("sound/players.xml:no_money");

            attackSnd       = resBank.GetResource<Sound>("sound/players.xml:thief_attack");
            hitSnd          = resBank.GetResource<Sound>("sound/players.xml:thief_hit");
            kfanSnd         = resBank.GetResource<Sound>("sound/players.xml:thief_kfan");

            smokeSnd        = resBank.GetResource<Sound>("sound/players.xml:thief_smoke");

            chainSnd        = resBank.GetResource<Sound>("sound/players.xml:thief_chain");
			chainFailSnd    = resBank.GetResource<Sound>("sound/players.xml:thief_chain_fail");

            foundObjs = new List<WorldObject>();
            chainSprites = new List<Particle>();
		}

	 	/// <summary>
	 	/// Re-reads every tunable value from the player's tweak data, using the second argument as
	 	/// the default when an entry is absent.
	 	/// </summary>
	 	public override void RefreshTweakData(ResourceBank resBank)
		{
			base.RefreshTweakData(resBank);
			
            range       = PlayerInfo.TweakData.GetFloat    ("knives-range", 1.0f);
            dmg         = PlayerInfo.TweakData.GetInteger  ("knives-dmg", 1);
            // Arcs are stored as whole degrees: a value of 90 becomes about 1.571 radians.
            ang         = PlayerInfo.TweakData.GetInteger  ("knives-arc", 1) * (float)Math.PI / 180; // convert from degrees to radians
			attackSpeedMod = PlayerInfo.TweakData.GetFloat ("knives-speed-mod", 1.0f);

            kfanDmg     = PlayerInfo.TweakData.GetInteger  ("kfan-dmg", 1);
			kfanArc     = PlayerInfo.TweakData.GetInteger  ("kfan-arc", 1) * (float)Math.PI / 180;
            kfanProjs   = PlayerInfo.TweakData.GetInteger  ("kfan-projs", 1);
            kfanProj    = resBank.GetResource<ProjectileType>(PlayerInfo.TweakData.GetString("kfan-projectile", null));
			kfanCost    = PlayerInfo.TweakData.GetInteger  ("kfan-mana-cost", 1);
			kfanMCost   = PlayerInfo.TweakData.GetInteger  ("kfan-money-cost", 1);

            smokeEnabled = PlayerInfo.TweakData.GetBoolean  ("smoke", false);
            smokeRange   = PlayerInfo.TweakData.GetFloat    ("smoke-range", 1.0f);
            smokeBuff    = resBank.GetResource<CustomBuffProducer>(PlayerInfo.TweakData.GetString("smoke-buff", null));
			smokeCost    = PlayerInfo.TweakData.GetInteger  ("smoke-mana-cost", 1);
			smokeMCost   = PlayerInfo.TweakData.GetInteger  ("smoke-money-cost", 1);

            chainEnabled = PlayerInfo.TweakData.GetBoolean  ("chain", false);
            chainStun    = resBank.GetResource<CustomBuffProducer>(PlayerInfo.TweakData.GetString("chain-buff", null));
            chainRange   = PlayerInfo.TweakData.GetFloat    ("chain-range", 1.0f);
            chainSpeed   = PlayerInfo.TweakData.GetFloat    ("chain-speed", 1.0f);
			chainCost    = PlayerInfo.TweakData.GetInteger  ("chain-mana-cost", 1);
			chainMCost   = PlayerInfo.TweakData.GetInteger  ("chain-money-cost", 1);

            // Eight directional variants of the swing graphic, in order west, northwest, north,
            // northeast, east, southeast, south, southwest; Attack picks one by the current
            // direction index.
            string effStr = PlayerInfo.TweakData.GetString("knives-arc-gfx", null);
            attackEffects    = new Sprite[8];
            attackEffects[0] = resBank.GetResource<Sprite>(effStr + ":west");
            attackEffects[1] = resBank.GetResource<Sprite>(effStr + ":northwest");
            attackEffects[2] = resBank.GetResource<Sprite>(effStr + ":north");
            attackEffects[3] = resBank.GetResource<Sprite>(effStr + ":northeast");
            attackEffects[4] = resBank.GetResource<Sprite>(effStr + ":east");
            attackEffects[5] = resBank.GetResource<Sprite>(effStr + ":southeast");
            attackEffects[6] = resBank.GetResource<Sprite>(effStr + ":south");
            attackEffects[7] = resBank.GetResource<Sprite>(effStr + ":southwest");

			// Stored as an integer percent: 25 gives a 0.25 chance per kill.
			moneyChance = PlayerInfo.TweakData.GetInteger  ("money-chance", 1) / 100.0f;
			// A value of 0 turns fervor off, because ProcKill only stacks when fervorMax is above
			// zero.
			fervorMax   = PlayerInfo.TweakData.GetInteger  ("max-fervor", 1);
        }

		/// <summary>
		/// Only tests the balance and deducts nothing. When funds are short, it plays the warning
		/// sound and shows a floating message half a unit above the actor, but only if no earlier
		/// warning is still playing.
		/// </summary>
		private bool CheckMoney(int amount)
		{
			if (PlayerInfo.Money < amount)
			{
				if (this.nocashSndI == null || !this.nocashSndI.Playing)
				{
					this.nocashSndI = nocashSnd.Play2D();
					GameHUD hud = GameBase.Instance.GetMenu<GameHUD>();
					// The message is shown only while a GameHUD menu exists.
					if (hud != null)
					{
						Vector2 pos = actor.Position - new Vector2(0.0f, 0.5f);
						String text = LanguageManager.Get("no-money", "money", amount.ToString(System.Globalization.CultureInfo.InvariantCulture));
						WorldDrawer.AddHitText(pos, text, HitTextType.PlayerNoMoney);
					}
				}
				
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Deducts without checking, so callers run CheckMoney first. A client also sends the
		/// negative change to the host, and the local balance is lowered in both cases.
		/// </summary>
		private void CostMoney(int amount)
		{
			if (Network.IsClient)
			{
				Network.SendToHost("ChangeMoney", -amount);
			}
			
			PlayerInfo.Money -= amount;
			
			Vector2 pos = actor.Position - new Vector2(0.0f, 0.5f);
			String text = LanguageManager.Get("cost-money", "money", amount.ToString(System.Globalization.CultureInfo.InvariantCulture));
			WorldDrawer.AddHitText(pos, text, HitTextType.PlayerCostMoney);
		}
		
		/// <summary>
		/// Run for each knife hit on an actor that returns true. It refreshes fervor to 1500 ms and
		/// adds a stack; with fervorMax 3 and three stacks, the count stays at 3.
		/// </summary>
		private void ProcKill()
		{
			if (fervorMax > 0)
			{
				fervorTimer = 1500;
				fervorCount = Math.Min(fervorMax, fervorCount + 1);
			}
			
			// Rolls against moneyChance: at 0.25, about one kill in four steals one coin, which is
			// reported to the host when running as a client.
			if (moneyChance > 0.0f && EnemyHiveMind.Random.NextDouble() < moneyChance)
			{
				if (Network.IsClient)
				{
					Network.SendToHost("ChangeMoney", 1);
				}
				
				PlayerInfo.Money += 1;
				
				Vector2 pos = actor.Position - new Vector2(0.0f, 0.5f);
				String text = LanguageManager.Get("steal-money", "money", "1");
				WorldDrawer.AddHitText(pos, text, HitTextType.PlayerStealMoney);
			}
		}
		
        /// <summary>
        /// Ends the chain pull and removes every remaining link particle from the world.
        /// </summary>
        private void StopCharge()
        {
            chargePos = null;
            foreach (var sprite in chainSprites)
            {
                sprite.Stop();
            }
            chainSprites.Clear();
        }

        /// <summary>
        /// Spawns the smoke visual: puffs on a jittered grid inside a circle of the given range.
        /// </summary>
        public static void SmokeEffect(Vector2 pos, float range, DortaZa.Sprite particle, Sound sound)
        {
            sound.Play3D(pos, false);

            RectangleF r = new RectangleF(pos.X - range, pos.Y - range, range * 2.0f, range * 2.0f);
            System.Random rm = EnemyHiveMind.Random;
            // For a whole-number range the grid step is 1; for range 2.5 it is 2 / 2.5 = 0.8.
            float step = (int)range / range;
            for (float x = r.Left; x < r.Right; x += step)
            {
                for (float y = r.Top; y < r.Bottom; y += step)
                {
                    // Each grid point is shifted by up to 0.25 on each axis, so the grid doesn't
                    // look regular.
                    Vector2 p = new Vector2(x + ((float)rm.NextDouble() - 0.5f) * 0.5f, y + ((float)rm.NextDouble() - 0.5f) * 0.5f);
                    float d = (pos - p).LengthSquared;
                    if (d < range * range)
                    {
                        // The delay is five times the squared distance, so the cloud grows
                        // outward: a puff 2 units away appears after 20 ms.
                        EventSystem.Instance.AddDelayedCallback((int)(d * 5), () =>
                        {
                            Color c = BaseEnemyBehavior.ColorLerp(Color.White, Color.FromNonPremultiplied(154, 148, 115, 255), (float)rm.NextDouble());
                            ParticleSystem.Instance.SpawnParticles(p, particle,
                                            new Vector2(0.0f, -1.0f), 4, 8,
                                            0.4f, 1.0f, 20, 0, null, c);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Fires numProjs projectiles spread evenly over arc and centred on dir, with each one at
        /// the middle of its slice.
        /// </summary>
        public static void ShootKFan(WorldActor actor, Vector2 dir, Sound sound, int numProjs, float arc, Func<WorldProjectile> makeProj)
        {
            sound.Play3D(actor.Position, false);
            WorldNode node = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y);

            // atan2(-y, -x) + PI is dir's own angle. Starting half an arc back plus half a slice
            // means that a 90 degree arc with 3 projectiles fires at dir -30, dir and dir +30
            // degrees.
            float startAng = (float)Math.Atan2(-dir.Y, -dir.X) - arc / 2 + (float)Math.PI + (arc / numProjs / 2);
            for (int i = 0; i < numProjs; ++i)
            {
                float ang = (arc / numProjs) * i + startAng;
                var proj = makeProj();
                proj.SetDirection((float)Math.Cos(ang), (float)Math.Sin(ang));
                // Each projectile goes into the world container found at the actor's position, at
                // the projectile's own position.
                node.Place(proj.Position.X, proj.Position.Y, proj);
            }
        }

        /// <summary>
        /// Lays one link every quarter unit along dir, which the caller normalises, and appends
        /// them to chainLinks so the caller can remove them later.
        /// </summary>
        public static void PlaceChainPrites(Vector2 pos, Vector2 dir, float length, Sprite chainLink, List<Particle> chainLinks)
        {
            float wholeCount = length * 4;
            Vector2 step = dir / 4;
            // The float bound rounds the count up: length 2.1 gives 8.4, so 9 links.
            for (int i = 0; i < wholeCount; ++i)
            {
                Particle link = new Particle(new Vector2(pos.X, pos.Y), Vector2.Zero,  
                    chainLink.Copy(), 20, Color.White);
                EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, link);
                chainLinks.Add(link);
                pos += step;
            }
        }

        /// <summary>
        /// Miss visual: links appear one every 5 ms from the start point toward the end point, then
        /// all are stopped together.
        /// </summary>
        public static void ChainMiss(Vector2 from, Vector2 to, Sprite chainLink)
        {
            Vector2 step = to-from;
            float len = step.Length;
            step /= len;
            float wholeCount = len * 4;
            Vector2 miniStep = step / 4;
            List<Particle> links = new List<Particle>();
            for (int i = 0; i < wholeCount; ++i)
            {
                // Copies the current point so each delayed callback places its link where the loop
                // stood at that step, not at the final position.
                Vector2 pt = from;
                EventSystem.Instance.AddDelayedCallback(i*5, () =>
                {
                    Particle link = new Particle(new Vector2(pt.X, pt.Y), Vector2.Zero,
                        chainLink.Copy(), 20, Color.White);
                    EnemyHiveMind.Instance.BaseWorld.Place(pt.X, pt.Y, link);
                    links.Add(link);
                });
                from += miniStep;
            }
            // Removal is scheduled at count times 5 ms, after the scheduled link placements.
            EventSystem.Instance.AddDelayedCallback((int)(wholeCount * 5), () =>
            {
                foreach (Particle link in links)
                {
                    link.Stop();
                }
            });
        }

		/// <summary>
		/// Returns PlayerInfo.Dead after applying animation, fervor decay, ability input and
		/// movement for this frame.
		/// </summary>
		protected override bool DoUpdate(int ms)
		{
            // update sprite
            if (Sprite != null)
            {
                // The animation is frozen during a pull. While fervor is active and an attack is
                // playing, it runs faster: 16 ms times 1.099 becomes 18 ms.
                if (Sprite.Update(chargePos != null
                    ? 0
                    : fervorTimer > 0 && actor.Attacking ? (int)Math.Round(ms * attackSpeed) : ms))
                {
                    RefreshSize();
                }
            }

			// fervor
			if (fervorTimer > 0)
			{
				// Stacks are not lost one at a time: they all drop when the timer reaches zero.
				fervorTimer -= ms;
				
				if (fervorTimer <= 0)
				{
					fervorCount = 0;
				}
			}
			
            // player input
            Vector2 dir = PlayerInfo.Controls.Direction;
            
            // New actions start only when no attack is playing. The else-if chain lets one action
            // start per frame.
            if (!actor.Attacking)
            {
                // Short-circuiting means CheckMoney, and its warning, runs only when there is
                // enough mana.
                if ((PlayerInfo.Controls.Attack4Press || PlayerInfo.Controls.Attack4Autofire)
                    && smokeEnabled && CheckMana(smokeCost) && CheckMoney(smokeMCost))
                {
    	            PlayerInfo.Mana -= smokeCost;
					CostMoney(smokeMCost);
							
					// The square query is narrowed to a circle by the distance check below. Dead
					// enemies and enemies that ignore hit effects are skipped, and each target
					// gets its own freshly produced buff with zero damage.
					RectangleF r = new RectangleF(actor.Position.X - smokeRange, actor.Position.Y - smokeRange,
								smokeRange * 2.0f, smokeRange * 2.0f);
        	        PhysicsSystem.QueryRect(r, (WorldObject obj) =>
		            {
                        WorldActor act = obj as WorldActor;
                        if (act == null) return;
                        if ((actor.Position - act.Position).LengthSquared > smokeRange * smokeRange) return;
				        BaseEnemyBehavior en = act.Behavior as BaseEnemyBehavior;
				        if (en != null)
				        {
					        if (en.IsDead || en.IgnoreHitEffects) return;
				        }
				        act.Hit(actor, 0, smokeBuff.Produce(actor));
        	        });
                    SmokeEffect(actor.Position, smokeRange, dustParticle, smokeSnd);
                            
                    Network.SendToAll("ThiefSmoke");
                }
                else if (PlayerInfo.Controls.Attack3Press && chainEnabled && CheckMana(chainCost) && CheckMoney(chainMCost))
                {
					PlayerInfo.Mana -= chainCost;

					// Aims along the current input when there is any, otherwise along the stored
					// facing; this local shadows the field.
					Vector2 lookDir = (dir.LengthSquared > 0.0f ? dir : this.lookDir);
					Vector2 from = actor.Position;
                    Vector2 to = actor.Position + lookDir * chainRange;
                    // The ray skips projectiles, players, and bodies whose first fixture collides
                    // with every category except Cat5.
                    var hitData = PhysicsSystem.RayCastToWithIgnore(from.X, from.Y, to.X, to.Y, (WorldObject obj) =>
                    {
                        if (obj is WorldProjectile) return true;
                        WorldActor actor = obj as WorldActor;
                        if (actor != null && actor.Category == ActorCategory.Player) return true;
                        if (obj.PhysicsBody != null && obj.PhysicsBody.FixtureList[0].CollidesWith == (FarseerPhysics.Dynamics.Category.All & ~FarseerPhysics.Dynamics.Category.Cat5)) return true;
                        return false;
                    });

                    // The visual start and the travel distance are measured half a unit ahead of
                    // the actor.
                    from += lookDir * 0.5f;
                             
                    if (hitData.Hit)
                    {
                        CostMoney(chainMCost);
                        if (hitData.HitBody.UserData != null) 
                        {
                            ((WorldObject)hitData.HitBody.UserData).Hit(this.actor, 
                                0, 
                                chainStun.Produce(this.actor));
                        }
                        to = hitData.HitPosition;
                        StopCharge();
                        // The pull ends half a unit short of the hit: a hit 4 units ahead gives
                        // chargeDist 3.5, measured from the actor's start.
                        chargeDist = (to - from).Length;
                        chargePos = actor.Position;
                        lastChargedThrough = null;
                        Vector2 newDir = to-from;
                        float len = newDir.Length;
                        newDir /= len;
                        // The facing is set to the pull direction because the movement code drives
                        // the pull along lookDir.
                        this.SetLookDir(newDir);
                        PlaceChainPrites(from, newDir, len, chainLink, chainSprites);
                        // Runs OnCollision on bodies already touching the actor, so contacts that
                        // exist when the pull starts are handled too.
                        PhysicsSystem.ForeachContact(actor.PhysicsBody, OnCollision);
                        chainSnd.Play3D(actor.Position, false);
                        Network.SendToAll("ThiefChainHit", from, to);
                    }
                    else
                    {
                        // A miss costs no money; only the visual, the fail sound and a network
                        // notice are produced.
                        ChainMiss(from, to, chainLink);
                        this.chainFailSnd.Play3D(actor.Position, false);
                        Network.SendToAll("ThiefChainMiss");
                    }
                }

                // knives
                else if (PlayerInfo.Controls.Attack1Press || PlayerInfo.Controls.Attack1Autofire)
                {
                    actor.Attack();
				}

				// fanning the knive
				else if (PlayerInfo.Controls.Attack2Press || PlayerInfo.Controls.Attack2Autofire)
				{
					// Both costs must be affordable before either is spent. The projectile
					// callback runs ComboKill when it receives an actor.
					if (CheckMana(kfanCost) && CheckMoney(kfanMCost))
					{
                        PlayerInfo.Mana -= kfanCost;
						CostMoney(kfanMCost);
						
                        // Here lookDir is the field, because the chain's local exists only inside
                        // its own branch.
                        ShootKFan(actor, lookDir, kfanSnd, kfanProjs, kfanArc, () => {
                            return kfanProj.Produce(actor, actor.Position, damageMul, false, kfanDmg,
								(WorldObject obj) =>
					            {
						            if (obj is WorldActor) ComboKill();
					            }
                            );
                        });
                        Network.SendToAll("ThiefKFan", actor.Position, lookDir);
					}
				}
            }

            Body ownBody = actor.PhysicsBody;
            
            if (chargePos != null)
            {
                // Compares squared distance travelled from the start with chargeDist squared,
                // which avoids a square root.
                float l = ((Vector2)chargePos - actor.Position).LengthSquared;
                if (l < chargeDist * chargeDist)
                {
                    PhysicsSystem.ApplyLinearVelocity(ownBody, lookDir.X * chainSpeed * 0.005f,
                                                               lookDir.Y * chainSpeed * 0.005f);
                    if (chainSprites.Count > 0)
                    {
                        Vector2 diff = actor.Position - chainSprites[0].Position;
                        // A negative dot product means the first link lies behind the actor, so it
                        // is removed; at most one link goes per frame.
                        if (Vector2.Dot(diff, ((Vector2)chargePos - actor.Position)) < 0.0f)
                        {
                            chainSprites[0].Stop();
                            chainSprites.RemoveAt(0);
                        }
                    }
                }
                else
                {
                    // Once the distance is covered, the actor stops and the pull state is cleared.
                    PhysicsSystem.ApplyLinearVelocity(ownBody, 0.0f, 0.0f);
                    StopCharge();
                }
            }
            else if (dir.LengthSquared > 0.0f)
            {
                // Hold turns the player in place without moving, and the new facing is broadcast.
                if (PlayerInfo.Controls.Hold)
                {
                    SetLookDir(dir);
                    Network.SendToAll("PlayerRotated", dir);
                    PhysicsSystem.ApplyLinearVelocity(ownBody, 0.0f, 0.0f);
                }
                else
				{
					// Moving while an attack plays adds attackSpeedMod to the speed before
					// speedMul and the 0.005 scale are applied.
					float useSpeed = speed;
					if (actor.Attacking)
					{
						useSpeed += attackSpeedMod;
					}
					
                    PhysicsSystem.ApplyLinearVelocity(ownBody, speedMul * dir.X * useSpeed * 0.005f,
                                                               speedMul * dir.Y * useSpeed * 0.005f);
                    // Strafing keeps the current facing while moving.
                    if (!PlayerInfo.Controls.Strafe)
                    {
                        SetLookDir(dir);
                    }
                }
            }
            else
            {
                PhysicsSystem.ApplyLinearVelocity(ownBody, 0.0f, 0.0f);
            }
            return PlayerInfo.Dead;
		}

        /// <summary>
        /// Always returns false for other players. During a pull, it stuns what the actor runs into
        /// and decides whether to keep going.
        /// </summary>
        public override bool OnCollision(WorldObject obj, Vector2 normal)
        {
            WorldActor act = obj as WorldActor;
            if (act != null)
            {
                if (act.Category == ActorCategory.Player) return false;
            }
            if (chargePos != null)
            {
                if (obj is WorldProjectile) return false;
                if (act == null || act.Category != ActorCategory.Player)
                {
                    // A successful stun on an actor counts toward combo, and the pull continues
                    // past it.
                    if (lastChargedThrough != obj && obj.Hit(actor, 0, chainStun.Produce(actor)))
                    {
                        if (act != null)
                        {
                            ComboKill();
                        }
                        return false;
                    }
                    // Objects that aren't originally static are remembered and passed through.
                    // Only static bodies can end the pull.
                    if (!obj.PhysicsBody.OriginallyStatic)
                    {
                        lastChargedThrough = act;
                        return false;
                    }
                }
                // Head-on contact, with the normal more than 0.25 aligned with the facing, ends
                // the pull; grazing contact such as sliding along a wall does not.
                if (Math.Abs(Vector2.Dot(normal, lookDir)) > 0.25)
                {
                    StopCharge();
                }
            }
            return true;
        }

        /// <summary>
        /// Linear duplicate check, because the two arc queries in Attack overlap.
        /// </summary>
        void AddToFoundObjs(WorldObject obj)
        {
            foreach (var fobj in foundObjs)
            {
                if (fobj == obj)
                {
                    return;
                }
            }
            foundObjs.Add(obj);
        }

        /// <summary>
        /// Runs one knife swing: it sets timing, deflects projectiles in the arc and hits other
        /// targets in line of sight.
        /// </summary>
        public override void Attack(WorldActor actor)
        {
            // Each fervor stack adds 3.3 percent: three stacks give 1.099, so a 500 ms animation
            // makes the attack last 454 ms.
            attackSpeed = 1.0f + 0.033f * fervorCount;
            attacking = 1;
            attacking = (int)(Sprite.Length / attackSpeed);
            Sprite.Reset();
            Network.SendToAll("PlayerAttack", this.lookDir);
            Vector2 pos = new Vector2(actor.Position.X, actor.Position.Y + 0.01f);
            EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, new WorldEffect(pos, attackEffects[direction].Copy()));
            foundObjs.Clear();
            RectangleF box = new RectangleF(pos.X - range, pos.Y - range, range * 2.0f, range * 2.0f);
            // First pass: projectiles inside the square that ProjectileHitFunc accepts, then
            // narrowed to the circle, the arc and line of sight.
            PhysicsSystem.QueryRect(box, foundObjs.Add);
            Vector2 apos = actor.Position;
            foreach (WorldObject obj in foundObjs)
            {
                WorldProjectile proj = obj as WorldProjectile;
                if (proj != null)
                {
                    if (NeutralBehavior.ProjectileHitFunc(proj))
                    {
                        if ((obj.Position - apos).LengthSquared < range * range)
                        {
                            float angle = (float)Math.Atan2(lookDir.Y, lookDir.X);
                            float angle2 = (float)Math.Atan2(obj.Position.Y - apos.Y, obj.Position.X - apos.X);
                            float angleDiff = angle - angle2;
                            // Wraps the difference into plus or minus pi: 170 and -170 degrees
                            // give 340, which becomes -20 degrees.
                            angleDiff += angleDiff > Math.PI ? -2 * (float)Math.PI : angleDiff < -Math.PI ? 2 * (float)Math.PI : 0.0f;
                            if (Math.Abs(angleDiff) > ang / 2.0f) continue;
                            if (PhysicsSystem.RayCastToWithIgnore(apos.X, apos.Y, obj.Position.X, obj.Position.Y,
                                IgnoreFunc).HitBody == obj.PhysicsBody)
                            {
                                obj.Hit(actor, (int)(dmg * damageMul), null);
                            }
                        }
                    }
                }
            }
            // Second pass: two arc queries, the second at half range plus 0.1, merged without
            // duplicates.
            foundObjs.Clear();
            PlayerKnightActorBehavior.QueryArc(actor.Position, (int)((2.0f * ang) + 0.5f), range, AddToFoundObjs, this.direction, ang);
            PlayerKnightActorBehavior.QueryArc(actor.Position, (int)((1.0f * ang) + 0.5f), (range/2)+0.1f, AddToFoundObjs, this.direction, ang);
            bool atkHit = false;
            foreach (WorldObject obj in foundObjs)
            {
                // Projectiles were handled in the first pass, and players are skipped below.
                if (obj is WorldProjectile) continue;
                if (PhysicsSystem.RayCastToWithIgnore(apos.X, apos.Y, obj.Position.X, obj.Position.Y,
                    IgnoreFunc).HitBody == obj.PhysicsBody)
                {
                    WorldActor act = obj as WorldActor;
                    if (act != null)
                    {
                        if (act.Category == ActorCategory.Player)
                        {
                            continue;
                        }
                    }
                    // A true result on an actor counts as a kill for money, fervor and combo.
                    bool hit = obj.Hit(actor, (int)(dmg * damageMul), null);
                    if (hit && act != null)
                    {
						ProcKill();
                        ComboKill();
                    }
                    // The hit sound plays if any actor in line of sight was struck, whatever Hit
                    // returned.
                    if (!atkHit && (obj is WorldActor))
                    {
                        atkHit = true;
                    }
                }
            }
            attackSnd.Play3D(actor.Position, false);
            if (atkHit)
            {
                hitSnd.Play3D(actor.Position, false);
            }
        }

        /// <summary>
        /// Used by every line-of-sight ray cast here, so bodies reported as shoot-through don't
        /// block a hit.
        /// </summary>
        public static bool IgnoreFunc(WorldObject obj)
		{
			return PhysicsSystem.IsShootThrough(obj.PhysicsBody);
		}

		/// <summary>
		/// Removes any leftover chain links before the base cleanup, so none stay in the world
		/// after the actor is gone.
		/// </summary>
		public override void OnDestroy(WorldNodeLeaf worldNode)
		{
			StopCharge();
			
			base.OnDestroy(worldNode);
		}
	}
}
