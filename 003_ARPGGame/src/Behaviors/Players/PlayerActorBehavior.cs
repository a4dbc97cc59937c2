/*
 * Runs the shared per-frame logic for a player-controlled actor: taking damage, healing, mana,
 * potions, combo kills, hit-effect buffs, low-health overlays and network broadcasts of movement
 * and state. Initialize must supply the WorldActor before Update, Damaged or CheckDead run,
 * because they all use the stored actor. Damaged, Heal, ComboKill and TargetedByEnemy change
 * PlayerInfo and the combo, potion and run timers, and damageMul, speedMul and SpriteColor read
 * those timers. Update ticks the timers in a fixed order, updates the buffs, and then calls the
 * subclass's DoUpdate unless a buff stuns the player.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DortaZa;
using DortaZa.WorldObjects;
using OpenTK;
using FarseerPhysics.Dynamics;
using DortaZa.Audio;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.Networking;
using ARPGGame.Menus;
using ARPGGame.ScriptNodes;
using ARPGGame.WorldItemBehaviors;
using System.Globalization;

namespace ARPGGame.Behaviors.Players
{
    public abstract class PlayerActorBehavior : PassiveActorBehaviour
    {
        /// <summary>
        /// Red tint strength from 0 to 1. Damaged sets it to 1, Update fades it back to 0 over 200
        /// ms, and SpriteColor lerps toward red by this amount.
        /// </summary>
        protected float hitColor;
        protected Vector2 lookDir;
        protected float speed;

        private int dmgReduction;
        private int manaRegen;
        /// <summary>
        /// Milliseconds left until the next mana point. It counts down in Update and is refilled by
        /// manaRegen per point.
        /// </summary>
        private int manaRegenCounter;
        private int healthRegenCounter;
        Sprite deathSprite;
        Sprite hitEffect = null;
        Sprite hitParticle = null;
        Sound hurtSnd;
        int potionTimer = 0;
        ParticleSpawner potionParticles = null;
        PotionType activePotion;
        List<IBuff> _activeHitEffects = null;
        float dmgMul;

        int moveSendTimer = 0;
        Sound oomSnd;
        SoundInstance oomSndI = null;
        Sound potionSnd;
        int runTimer = 0;

        /// <summary>
        /// comboTimer is the milliseconds left before the kill count resets. comboActive is the
        /// milliseconds left of the active combo state, and while it is positive it boosts damage
        /// and speed and drives the nova and heal ticks.
        /// </summary>
        int comboTimer = 0;
        int comboActive = 0;
        Sprite comboIndEffect;
        PlayerAttachedEffect comboIndicator = null;
        protected WorldActor actor;
        Vector2 prevPos;
        bool firstFrame;
        int comboTimerMax;
        int comboHeal;
        int comboNovaDamage;
        int comboNovaParts;
        int comboNovaTick;
        ProjectileType comboNovaProjectile;
        Sound comboNovaSnd;
        Sound comboActivate;
        Sound comboDeactivate;
        PlayerInfo player;
        ShopArea _shop;

        /// <summary>
        /// Static, so every player shares one set of low-health overlay sprites, loaded by the
        /// first constructor that finds it null.
        /// </summary>
        public static Sprite[] damageIndicators = null;
        PlayerAttachedEffect currDmgIndicator;
        int currDmgIndicatorIndex;
        public int noSave;
        /// <summary>
        /// Called at the end of Update unless a buff stunned the player this frame, and Update
        /// returns its result.
        /// </summary>
        protected abstract bool DoUpdate(int ms);
        public override bool AllowDeactivate
        {
            get { return false; }
        }
        public override ActorCategory Category
        {
            get { return ActorCategory.Player; }
        }
        public override Color SpriteColor
        {
            get
            {
                return BaseEnemyBehavior.ColorLerp(BaseEnemyBehavior.ModifiedColor(Color.White, _activeHitEffects), Color.Red, hitColor);
            }
        }

        /// <summary>
        /// Keeps at most one buff per EffectId in the list. A buff whose id is already active
        /// refreshes the existing instance instead of being added and applied a second time.
        /// </summary>
        public virtual void AddHitEffect(IBuff effect)
        {
            if (effect == null)
                return;

            foreach (IBuff hitEffect in _activeHitEffects)
            {
                if (hitEffect.EffectId == effect.EffectId)
                {
                    hitEffect.Refresh(effect);
                    return;
                }
            }

            _activeHitEffects.Add(effect);
            effect.Add(actor);
        }
        public float damageMul
        {
            get
            {
                // Multiplies the potion, game-modifier, combo and tweak factors and then every
                // buff's modifier. For example, a Damage potion plus an active combo with dmgMul 1
                // gives 2 × 1.4 = 2.8.
                float mul = (activePotion == PotionType.Damage ? 2 : 1)
                        * (GameBase.Instance.GameModifiers.DoubleDamage ? 2 : 1)
                        * (comboActive > 0 ? 1.4f : 1.0f) * dmgMul;

                foreach (IBuff effect in _activeHitEffects)
                {
                    mul *= effect.DamageModifier;
                }

                return mul;
            }
        }
        protected float speedMul
        {
            get
            {
                // The run bonus grows linearly once runTimer passes 15000 ms and caps at +25% at
                // 30000 ms. For example, runTimer 22500 gives 1 + 7500/15000 × 0.25 = 1.125, and
                // an active combo multiplies that by 1.4.
                float mul = (1.0f + (float)(Math.Min(Math.Max(0, runTimer - 15000), 15000) / 15000.0f * 0.25f))
                        * (comboActive > 0 ? 1.4f : 1.0f);
                
                foreach (IBuff effect in _activeHitEffects)
                    mul *= effect.SpeedModifier;

                return mul;
            }
        }

        public void TargetedByEnemy(WorldActor actor)
        {
            // Being targeted resets the run bonus that speedMul builds from runTimer.
            runTimer = 0;
        }

        public virtual bool NoManaRegen
        {
            get { return false; }
        }

        public int ComboCount
        {
            get;
            private set;
        }

        /// <summary>
        /// Kill statistics and achievements are always recorded. The combo count only advances when
        /// the player has combo enabled.
        /// </summary>
        public void ComboKill()
        {
            AchievementManager.Instance.KilledEnemy();
            player.Statistics.KilledEnemy();
            if (!player.ComboEnabled)
                return;
            
            ComboCount++;
            Network.SendToAll("SetComboCount", ComboCount);
            AchievementManager.Instance.GotCombo(ComboCount);
            // Each kill refills the combo window, so the count survives only while kills come
            // within comboTimerMax ms of each other.
            comboTimer = comboTimerMax;
            if (ComboCount >= 10)
            {
                // The indicator, sound and tick resets happen only on the transition into the
                // combo state. Setting healthRegenCounter and comboNovaTick to 0 makes the first
                // heal and nova fire on the next Update.
                if (comboActive <= 0)
                {
                    healthRegenCounter = 0;
                    comboNovaTick = 0;
                    comboActivate.Play3D(actor.Position, false, -1);
                    comboIndicator = new PlayerAttachedEffect(actor, comboIndEffect.Copy(), 21);
                    EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, comboIndicator, false);
                }
                // Every kill at 10 or more restarts the full 4000 ms of combo time and extends the
                // indicator to match.
                comboActive = 4000;
                comboIndicator.SetPlaytime(comboActive);
            }
        }

        public PlayerInfo PlayerInfo
        {
            get { return player; }
        }
        public ShopArea Shop
        {
            get
            {
                return _shop;
            }
            set
            {
                // Clearing the shop closes the ShopMenu only if that menu is showing this player's
                // current shop, so the check has to happen before _shop is overwritten.
                if (value == null)
                {
                    ShopMenu shop = GameBase.Instance.GetMenu<ShopMenu>();

                    if (shop != null && shop.Shop == _shop)
                    {
                        shop.Back(false);
                    }
                }

                _shop = value;
            }
        }

        public PlayerActorBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
            : base(1)
        {
            this.player = player;
            potionTimer = 0;
            // Tweak data is loaded first so the stats and combo settings exist before the rest of
            // the state is set.
            RefreshTweakData(resBank);

            hitEffect = resBank.GetResource<Sprite>("effects/particles.xml:blood");
            hitParticle = resBank.GetResource<Sprite>("effects/particles.xml:blood-particle");
            hurtSnd = resBank.GetResource<Sound>("sound/players.xml:hurt");
            potionSnd = resBank.GetResource<Sound>("sound/players.xml:drink_potion");
            oomSnd = resBank.GetResource<Sound>("sound/players.xml:no_mana");
            comboIndEffect = resBank.GetResource<Sprite>("effects/player_effects.xml:combo_overlay");
            comboActivate = resBank.GetResource<Sound>("sound/players.xml:combo_activate");
            comboDeactivate = resBank.GetResource<Sound>("sound/players.xml:combo_deactivate");
            comboNovaSnd = resBank.GetResource<Sound>("sound/players.xml:combo_nova");

            _activeHitEffects = new List<IBuff>();

            this.lookDir = new Vector2(lookDir.X, lookDir.Y);
            firstFrame = true;
            noSave = 100;
            // New players start with the Immortality potion state for 1000 ms, so Damaged ignores
            // every hit during that time. No particle spawner is created for it, and Update's
            // potion countdown clears it.
            activePotion = PotionType.Immortality;
            potionTimer = 1000;
            hitColor = 0.0f;

            // The first HpRegen or ReverseHpRegen tick therefore comes 5000 ms after spawn.
            healthRegenCounter = 5000;
            if (damageIndicators == null)
            {
                damageIndicators = new Sprite[4];
                damageIndicators[0] = resBank.GetResource<Sprite>("effects/player_effects.xml:lowhp_1");
                damageIndicators[1] = resBank.GetResource<Sprite>("effects/player_effects.xml:lowhp_2");
                damageIndicators[2] = resBank.GetResource<Sprite>("effects/player_effects.xml:lowhp_3");
                damageIndicators[3] = resBank.GetResource<Sprite>("effects/player_effects.xml:lowhp_4");
            }
        }

        /// <summary>
        /// Reloads the per-player tuning values, and subclasses can override it to read more.
        /// </summary>
        public virtual void RefreshTweakData(ResourceBank resBank)
        {
            this.PlayerInfo.RefreshTweakData();
            dmgReduction = this.PlayerInfo.TweakData.GetInteger("dmg-reduction", 1);
            speed = this.PlayerInfo.TweakData.GetFloat("move-speed", 1.0f);
            manaRegen = this.PlayerInfo.TweakData.GetInteger("mana-regen", 1);
            // manaRegen is the number of milliseconds per mana point, as used by Update's regen
            // loop. The countdown restarts from a full interval whenever the data is refreshed.
            manaRegenCounter = manaRegen;
            dmgMul = this.PlayerInfo.TweakData.GetFloat("dmg-mul", 1.0f);

            // The tweak value is in seconds and is converted to ms. For example, 1.5 becomes 1500.
            comboTimerMax = (int)(this.PlayerInfo.TweakData.GetFloat("combo-timer", 1.0f) * 1000.0f);
            // The heal is applied every 500 ms in Update, so halving it here makes the per-second
            // heal equal the tweak value. For example, 10 becomes 5 twice a second.
            comboHeal = this.PlayerInfo.TweakData.GetInteger("combo-heal", 1) / 2;
            comboNovaDamage = this.PlayerInfo.TweakData.GetInteger("combo-nova-dmg", 1);
            comboNovaParts = this.PlayerInfo.TweakData.GetInteger("combo-nova-parts", 1);
            comboNovaProjectile = resBank.GetResource<ProjectileType>(this.PlayerInfo.TweakData.GetString("combo-nova-projectile", null));
        }

        public override void ManaChange(int mana)
        {
            // Clamps the result to the range 0 to MaxMana. For example, Mana 90 with MaxMana 100
            // and +25 gives 100.
            PlayerInfo.Mana = Math.Max(Math.Min(PlayerInfo.MaxMana, PlayerInfo.Mana + mana), 0);
        }

        /// <summary>
        /// Returns whether the player has at least amount mana, and spends nothing. On failure the
        /// out-of-mana sound plays only if it isn't already playing, which keeps repeated failed
        /// casts from stacking the sound, HUD warning and hit text.
        /// </summary>
        protected bool CheckMana(int amount)
        {
            if (PlayerInfo.Mana < amount)
            {
                if (oomSndI == null || !oomSndI.Playing)
                {
                    oomSndI = oomSnd.Play2D(false);
                    GameHUD hud = GameBase.Instance.GetMenu<GameHUD>();

                    if (hud != null)
                    {
                        hud.LowMana(PlayerInfo.PeerID, amount);
                        Vector2 pos = actor.Position - new Vector2(0.0f, 0.5f);
                        // The text gets both the required cost and the shortfall. For example, a
                        // cost of 20 with 5 mana passes "20" and "15".
                        string text = LanguageManager.Get("no-mana", "mana", amount.ToString(CultureInfo.InvariantCulture),
                                                                     "mana-miss", (amount - PlayerInfo.Mana).ToString(CultureInfo.InvariantCulture));
                        WorldDrawer.AddHitText(pos, text, HitTextType.PlayerNoMana);
                    }
                }
                return false;
            }
            return true;
        }

        public override void Heal(int amnt)
        {
            // Caps the heal at the missing health, so the shown number and the broadcast never
            // exceed what was actually restored.
            amnt = Math.Min(player.MaxHealth - player.Health, amnt);
            player.ChangeHealth(amnt);
            WorldDrawer.AddHitText(actor.Position + new Vector2(0.0f, -0.9f), amnt.ToString(CultureInfo.InvariantCulture), HitTextType.PlayerHealed);
            Network.SendToAll("ShowPlayerHealed", player.PeerID, amnt);
            base.Heal(amnt);
        }

        public override bool Damaged(WorldObject attacker, int dmg, IBuff buff, bool canKill)
        {
            WorldActor att = attacker as WorldActor;
            // Actors of the player category never hurt players. Returning false here and in the
            // later early exits reports that the player did not die.
            if (att != null && att.Category == Category)
                return false;

            if (Immortal)
                return false;
            
            if (activePotion == PotionType.Immortality)
            {
                return false;
            }
            
            if (InGameConsole.Instance.GetVar("godmode"))
            {
                return false;
            }

            // A non-lethal hit is capped so at least 1 health remains. At 1 health it drops to 0,
            // which skips the damage branch but still applies any buff.
            if (!canKill)
                dmg = Math.Min(dmg, PlayerInfo.Health - 1);
            
            if (dmg > 0)
            {
                // Flat damage reduction, with a minimum of 1 damage per hit. For example, with
                // dmgReduction 3 a hit of 5 becomes 2 and a hit of 2 becomes 1.
                dmg = Math.Max(1, dmg - dmgReduction);
                
                player.Statistics.TookDamage(dmg);
                player.ChangeHealth(-dmg);
                hitColor = 1.0f;
                WorldDrawer.AddHitText(actor.Position + new Vector2(0.0f, -0.9f), dmg.ToString(CultureInfo.InvariantCulture), HitTextType.PlayerDamaged);

                // The blood particles fly from the attacker toward the player. With no attacker
                // the direction stays zero.
                Vector2 dir = new Vector2(0.0f, 0.0f);
                if (attacker != null)
                {
                    dir.X = actor.Position.X - attacker.Position.X;
                    dir.Y = actor.Position.Y - attacker.Position.Y;
                }
                Vector2 pos = new Vector2(actor.Position.X, actor.Position.Y);
                pos.Y -= 0.5f;
                EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, 
                    new WorldEffect(pos, hitEffect.Copy(), 25), false);
                ParticleSystem.Instance.SpawnParticles(pos, hitParticle, dir, 4, 8, 0.75f, 0.33f, 3);
                hurtSnd.Play3D(actor.Position, false, -1);
                // Checked after the health change so a killing blow starts the death sequence
                // within the same call.
                CheckDead();
                if (buff != null)
                {
                    AddHitEffect(buff);
                    Network.SendToAll("PlayerHurtWithHitEffect", buff.EffectId);
                }
                else
                {
                    Network.SendToAll("PlayerHurt");
                }
            }
            else if (buff != null)
            {
                AddHitEffect(buff);
                Network.SendToAll("PlayerApplyHitEffect", buff.EffectId);
            }

            return player.Dead;
        }

        public void CheckDead()
        {
            // Death is processed only once health has reached zero and the death delay has run
            // out. Mana is emptied, the death sprite is placed, and the game is told to wait for
            // the sprite length plus 100 ms.
            if (player.Dead && player.DeathDelay <= 0)
            {
                PlayerInfo.Mana = 0;
                EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y,
                    new WorldEffect(actor.Position, deathSprite.Copy(), 20), false);
                GameBase.Instance.PlayerDeath(PlayerInfo.PeerID, deathSprite.Length + 100);
                PlayerInfo.Statistics.Died();
            }
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            // Stores the actor and links PlayerInfo back to it. Update uses that link to tell
            // whether this behavior still owns the player. The sprites dictionary must contain a
            // "death" entry.
            base.Initialize(actor, sprites);
            this.actor = actor;
            player.Actor = actor;
            deathSprite = sprites["death"];
        }

        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            base.OnDestroy(worldNode);

            // Only unlinks if PlayerInfo still points at this actor, so a newer actor that already
            // took over the player keeps its link.
            if (player.Actor == actor)
            {
                player.Actor = null;
            }

            if (potionParticles != null)
            {
                potionParticles.Stop();
            }
            if (comboIndicator != null)
            {
                comboIndicator.Stop();
            }

            // Each buff gets OnDestroy and then Remove before the list is cleared, so none stays
            // applied to the destroyed actor.
            foreach (IBuff effect in _activeHitEffects)
            {
                effect.OnDestroy(actor);
                effect.Remove(actor);
            }
            _activeHitEffects.Clear();
        }

        public override bool Update(int ms, WorldActor worldActor, Body body)
        {
            // A stale behavior whose actor no longer owns the player does nothing and returns
            // true.
            if (PlayerInfo.Actor != worldActor)
                return true;

            if (noSave > 0)
                noSave -= ms;

            int newDir;
            Sprite particleSprite;
            if (comboTimer > 0)
            {
                comboTimer -= ms;
                // When the window runs out, the HUD announces the finished combo, then the count
                // resets and 0 is sent to all peers.
                if (comboTimer <= 0)
                {
                    GameHUD hud = GameBase.Instance.GetMenu<GameHUD>();
                    if (hud != null)
                    {
                        hud.AnnounceCombo(PlayerInfo, ComboCount);
                    }
                    comboTimer = 0;
                    ComboCount = 0;
                    Network.SendToAll("SetComboCount", 0);
                }
            }
            if (comboActive > 0)
            {
                comboActive -= ms;
                if (comboNovaDamage > 0)
                {
                    comboNovaTick -= ms;
                    if (comboNovaTick <= 0)
                    {
                        comboNovaTick += 1000;
                        int novaDamage;
                        // comboActive is zeroed for the damageMul call so the nova damage leaves
                        // out the combo's own 1.4 factor. For example, with comboNovaDamage 10 and
                        // no other modifiers each projectile deals 10, not 14.
                        int oldActive = comboActive;
                        comboActive = 0;
                        novaDamage = (int)(damageMul * comboNovaDamage);
                        comboActive = oldActive;
                        
                        WorldNode node = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);
                        for(int i = 0; i < comboNovaParts; ++i)
                        {
                            // Spreads the projectiles evenly around a full circle. For example, 8
                            // parts are 45 degrees apart, starting along +X.
                            float angle = (float)Math.PI * 2 / comboNovaParts * i;
                            WorldProjectile proj = comboNovaProjectile.Produce(actor, actor.Position, 1.0f, false, novaDamage);
                            proj.SetDirection((float)Math.Cos(angle), (float)Math.Sin(angle));
                            node.Place(proj.Position.X, proj.Position.Y, proj, false);
                        }
                        comboNovaSnd.Play3D(actor.Position, false, -1);
                    }
                }

                // Reached on the frame the combo time runs out. Later frames skip this block
                // because comboActive is then no longer positive.
                if (comboActive <= 0)
                {
                    comboDeactivate.Play3D(actor.Position, false, -1);
                    comboIndicator.Stop();
                }
            }
            float healthRatio = (float)PlayerInfo.Health / (float)PlayerInfo.MaxHealth;
            if(healthRatio < 0.33f && healthRatio > 0.0f)
            {
                // Maps health below 33% to overlay 0 through 3, with the index rising as health
                // falls. For example, ratio 0.30 gives (0.30/0.33)×4 = 3.6, which truncates to 3,
                // so index 4−3−1 = 0. Ratio 0.05 gives 0.6, which truncates to 0, so index 3.
                int newDmgIndicator = damageIndicators.Length - (int)((healthRatio / 0.33f) * damageIndicators.Length) - 1;
                // A new overlay is created only when the index changes or none exists. The old one
                // is stopped first, so at most one stays attached.
                if (newDmgIndicator != currDmgIndicatorIndex || currDmgIndicator == null)
                {
                    if (currDmgIndicator != null)
                        currDmgIndicator.Stop();
                    currDmgIndicatorIndex = newDmgIndicator;
                    currDmgIndicator = new PlayerAttachedEffect(actor, damageIndicators[currDmgIndicatorIndex].Copy(), 21);
                    EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, currDmgIndicator, false);
                }
            }
            else if(currDmgIndicator != null)
            {
                currDmgIndicator.Stop();
                currDmgIndicatorIndex = -1;
                currDmgIndicator = null;
            }
            if (currDmgIndicator != null)
                currDmgIndicator.SetPlaytime(250);
            runTimer += ms;

            if (firstFrame)
            {
                firstFrame = false;
                // On the first frame prevPos is seeded from the current position, so the first
                // frame's movement is zero.
                prevPos = new Vector2(actor.Position.X, actor.Position.Y);
            }
            hitColor = Math.Max(0.0f, hitColor - ms / 200.0f);

            // diff points from the new position back to the old one, and mag is this frame's
            // distance moved. Both feed the statistics and the network direction check below.
            Vector2 diff = prevPos - worldActor.Position;
            float mag = diff.Length;
            prevPos.X = worldActor.Position.X;
            prevPos.Y = worldActor.Position.Y;
            player.Statistics.Moved(mag);

            // Network-------------------------------------------
            moveSendTimer -= ms;
            if (moveSendTimer <= 0)
            {
                // Movement is broadcast at most once per 50 ms, and only if the actor moved during
                // the current frame.
                moveSendTimer = 50;
                if (mag > float.Epsilon)
                {
                    // Turns the reversed movement vector into one of 8 sectors on the same scale
                    // as the look direction below. Moving +X gives diff (−1,0), atan2 π, so
                    // (π+2π)/(π/4) − 0.5 + 1 = 12.5, which gives 12 mod 8 = 4. Looking +X also
                    // gives sector 4. A mismatch is sent as a strafe, together with lookDir.
                    newDir = (int)(((float)Math.Atan2((double)diff.Y, (double)diff.X) + (Math.PI * 2.0)) / (Math.PI / 4.0) - 0.5f + 1) % 8;
                    // direction still holds the previous frame's look sector here, because it is
                    // updated further down in this method.
                    if (newDir != direction)
                    {
                        Network.SendToAll("PlayerStrafed", worldActor.Position, lookDir);
                    }
                    else
                    {
                        Network.SendToAll("PlayerMoved", worldActor.Position);
                    }
                }
            }

            // Non-network---------------------------------------
            if (!GameBase.Instance.GameModifiers.NoManaRegen && !NoManaRegen)
            {
                manaRegenCounter -= ms;
                // A loop rather than a single step, so a long frame still grants one mana per
                // manaRegen ms elapsed. manaRegen must be positive or this loop never ends. Mana
                // added here is clamped to MaxMana by the Mana setter.
                while (manaRegenCounter <= 0)
                {
                    manaRegenCounter += manaRegen;
                    PlayerInfo.Mana += 1;
                }
            }

            if (comboActive > 0 && comboHeal > 0)
            {
                healthRegenCounter -= ms;
                // While the combo is active, the combo heal replaces the game-modifier regen and
                // grants comboHeal every 500 ms. The loop catches up on long frames.
                while (healthRegenCounter <= 0)
                {
                    healthRegenCounter += 500;
                    PlayerInfo.ChangeHealth(comboHeal);
                    WorldDrawer.AddHitText(PlayerInfo.Actor.Position + new Vector2(0.0f, -0.9f), comboHeal.ToString(CultureInfo.InvariantCulture), HitTextType.PlayerHealed);
                }
            }
            else if (GameBase.Instance.GameModifiers.HpRegen || GameBase.Instance.GameModifiers.ReverseHpRegen)
            {
                healthRegenCounter -= ms;
                while (healthRegenCounter <= 0)
                {
                    // If both modifiers are set, HpRegen wins. Either way health changes by 1 per
                    // 2500 ms, and health drain is followed by a death check after every tick.
                    if (GameBase.Instance.GameModifiers.HpRegen)
                    {
                        healthRegenCounter += 2500;
                        PlayerInfo.ChangeHealth(1);
                    }
                    else
                    {
                        healthRegenCounter += 2500;
                        PlayerInfo.ChangeHealth(-1);
                        CheckDead();
                    }
                }
            }

            // The actor is idle when its movement direction has zero squared length.
            idle = !(worldActor.MoveDirection.X * worldActor.MoveDirection.X + worldActor.MoveDirection.Y * worldActor.MoveDirection.Y > 0.0f);

            float lookAngle = (float)Math.Atan2((double)lookDir.Y, (double)lookDir.X) + (float)Math.PI;
            // Adding π to the look angle puts the sector index on the same scale as the movement
            // sector above. For example, looking +X gives π/(π/4) − 0.5 + 1 = 4.5, which truncates
            // to 4.
            newDir = (int)(lookAngle / (Math.PI / 4.0) - 0.5f + 1) % 8;
            direction = newDir;

            if (Attacking)
                attacking -= ms;
            if (PlayerInfo.Controls.PotionPress && PlayerInfo.Potion != PotionType.None)
            {
                // Rejuvenation takes effect at once: full health and mana, the potion is used up,
                // and it never becomes activePotion.
                if (PlayerInfo.Potion == PotionType.Rejuvenation)
                {
                    player.ChangeHealth(player.MaxHealth);
                    player.Mana = player.MaxMana;
                    PlayerInfo.Potion = PotionType.None;
                    potionSnd.Play3D(actor.Position, false, -1);
                    Network.SendToAll("ActivatedPotion", (int)activePotion);
                }
                else {
                    
                    // Any other potion replaces the running one for 10000 ms. The previous
                    // potion's particles are stopped first so only one spawner follows the player.
                    if (potionParticles != null)
                    {
                        potionParticles.Stop();
                    }
                    activePotion = PlayerInfo.Potion;
                    potionTimer = 10000;
                    PlayerInfo.Potion = PotionType.None;
                    potionSnd.Play3D(actor.Position, false, -1);
                    Network.SendToAll("ActivatedPotion", (int)activePotion);
                    particleSprite = null;
                    if (activePotion == PotionType.Immortality)
                    {
                        particleSprite = GameBase.Instance.resources.GetResource<Sprite>("effects/particles.xml:potion_immortality");
                    }
                    else if (activePotion == PotionType.Rejuvenation)
                    {
                        particleSprite = GameBase.Instance.resources.GetResource<Sprite>("effects/particles.xml:potion_speed");
                    }
                    else if (activePotion == PotionType.Damage)
                    {
                        particleSprite = GameBase.Instance.resources.GetResource<Sprite>("effects/particles.xml:potion_damage");
                    }
                    if (particleSprite != null)
                    {
                        potionParticles = ParticleSystem.Instance.SpawnParticleSpawner(actor.Position, 0.33f, particleSprite, -Vector2.UnitY, 0.0f, 0.2f, potionTimer, 15, 21);
                    }
                }
            }
            // The particles follow the actor while the potion lasts, and at zero the potion's
            // effect on Damaged and damageMul ends.
            if (potionTimer > 0)
            {
                potionTimer -= ms;
                if (potionParticles != null)
                {
                    potionParticles.Position = worldActor.Position;
                }
                if (potionTimer <= 0)
                {
                    activePotion = PotionType.None;
                }
            }

            if (Shop != null)
            {
                // While standing in a shop area, any of the four attack buttons opens the shop
                // menu instead of only attacking.
                if (PlayerInfo.Controls.Attack1Press || PlayerInfo.Controls.Attack2Press ||
                    PlayerInfo.Controls.Attack3Press || PlayerInfo.Controls.Attack4Press)
                {
                    GameBase.Instance.SetMenu(MenuType.SHOP, PlayerInfo, Shop);
                }
            }

            bool stunned = false;
            // Iterates backward so RemoveAt doesn't skip the next buff. A buff's stun counts for
            // this frame even if the buff expires in this same Update.
            for (int i = _activeHitEffects.Count - 1; i >= 0; --i)
            {
                stunned |= _activeHitEffects[i].Stunned;
                if (!_activeHitEffects[i].Update(ms, worldActor))
                {
                    _activeHitEffects[i].Remove(worldActor);
                    _activeHitEffects.RemoveAt(i);
                }
            }

            // A stunned player skips the subclass's DoUpdate for this frame, but all timers above
            // have already advanced.
            if (stunned)
                return false;

            return DoUpdate(ms);
        }

        protected void SetLookDir(Vector2 dir)
        {
            lookDir.X = dir.X;
            lookDir.Y = dir.Y;

            // When RestrictDirections is positive, the direction snaps to the nearest of that many
            // evenly spaced angles. For example, with 4 directions an angle of 0.6 rad gives
            // 0.6/(2π)×4 ≈ 0.38, which rounds to 0, so the direction becomes (1,0). Otherwise it
            // is only normalized.
            int restrictDirections = PlayerInfo.Controls.RestrictDirections;
            if (restrictDirections > 0)
            {
                double angle = Math.Atan2(lookDir.Y, lookDir.X);
                angle = Math.Round(angle / (2 * Math.PI) * restrictDirections) / restrictDirections * (Math.PI * 2);
                lookDir.X = (float)Math.Cos(angle);
                lookDir.Y = (float)Math.Sin(angle);
            }
            else
            {
                lookDir.Normalize();
            }

        }

        public override bool Kill()
        {
            return false;
        }
        public override bool OnCollision(WorldObject obj, Vector2 normal)
        {
            WorldActor actor = obj as WorldActor;
            // Returns false when colliding with any player-category actor, and true for everything
            // else.
            if (actor != null && actor.Category == ActorCategory.Player)
                return false;

            return true;
        }
        public abstract override void Attack(WorldActor actor);

    }
}
