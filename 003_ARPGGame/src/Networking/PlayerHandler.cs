/*
 * Applies incoming network messages about players to the local game state. Most handlers first
 * turn the player index into a PlayerInfo through GetPlayer, or into a live actor through
 * GetActor, and quietly drop the message when that lookup returns null. Actor handlers then cast
 * the actor's behavior to PlayerActorHuskBehavior or a class-specific husk and forward the payload
 * to it. PlayerInfo handlers write fields such as lives, money, mana or upgrades. A few handlers
 * look up a second player argument instead of the sender's peerId.
 */
using ARPGGame.Behaviors.Players;
using ARPGGame.Behaviors.Players.Ranger;
using ARPGGame.Behaviors.Players.Thief;
using ARPGGame.Behaviors.Players.Warlock;
using ARPGGame.Behaviors.Players.Wizard;
using ARPGGame.Behaviors.Players.Knight;
using ARPGGame.Behaviors.Players.Priest;
using OpenTK;
using System;
using System.Linq;
using DortaZa;
using DortaZa.WorldObjects;

namespace ARPGGame.Networking
{
    /// <summary>
    /// Holds no state of its own; everything it reads or writes lives in GameBase.Instance.Players
    /// and in the actors' behaviors.
    /// </summary>
    static class PlayerHandler
    {
        /// <summary>
        /// Uses the player number directly as an index into GameBase.Instance.Players and returns
        /// null at each failed step. For example, with two players, index 2 yields null, and index
        /// 1 yields null if that player's actor is disposed.
        /// </summary>
        public static WorldActor GetActor(int player)
        {
            if (GameBase.Instance.Players == null)
                return null;
            // The range check runs before the indexer, so negative or too-large numbers from the
            // network return null instead of throwing.
            if (player < 0 || player >= GameBase.Instance.Players.Count())
                return null;
            PlayerInfo plr = GameBase.Instance.Players[player];
            if (plr == null)
                return null;
            WorldActor actor = plr.Actor;
            // A disposed actor counts as absent, so no handler drives an actor that has already
            // been removed.
            if (actor == null || actor.IsDisposed)
                return null;
            return actor;
        }
        /// <summary>
        /// Runs the same checks as GetActor but stops at the PlayerInfo. Handlers that use it still
        /// apply when the player has no actor or a disposed one.
        /// </summary>
        public static PlayerInfo GetPlayer(int player)
        {
            if (GameBase.Instance.Players == null)
                return null;
            if (player < 0 || player >= GameBase.Instance.Players.Count())
                return null;
            PlayerInfo plr = GameBase.Instance.Players[player];
            if (plr == null)
                return null;
            return plr;
        }
        /// <summary>
        /// The direct cast requires the actor's behavior to be a PlayerActorHuskBehavior; any other
        /// behavior throws InvalidCastException. Each handler below that casts the same way has
        /// this requirement.
        /// </summary>
        public static void PlayerMoved(int peerId, Vector2 pos)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerActorHuskBehavior)actor.Behavior).SetPosition(pos.X, pos.Y);
        }
        /// <summary>
        /// Sets both position and facing, whereas PlayerMoved leaves the facing unchanged and
        /// PlayerRotated leaves the position unchanged.
        /// </summary>
        public static void PlayerStrafed(int peerId, Vector2 pos, Vector2 dir)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerActorHuskBehavior)actor.Behavior).SetPosition(pos.X, pos.Y);
            ((PlayerActorHuskBehavior)actor.Behavior).SetLookDir(dir);
        }
        public static void PlayerRotated(int peerId, Vector2 dir)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerActorHuskBehavior)actor.Behavior).SetLookDir(dir);
        }
        public static void PlayerAttack(int peerId, Vector2 dir)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerActorHuskBehavior)actor.Behavior).NetAttack(dir);
        }
        /// <summary>
        /// A plain hurt message carries no hit effect, so null goes to NetDamaged.
        /// </summary>
        public static void PlayerHurt(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerActorHuskBehavior)actor.Behavior).NetDamaged(null);
        }
        public static void PlayerHurtWithHitEffect(int peerId, uint hitEffect)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            // The effect id is resolved through UnitHandler and passed to NetDamaged.
            // PlayerApplyHitEffect below resolves it the same way but calls AddHitEffect instead
            // of NetDamaged.
            IBuff effect = UnitHandler.GetHitEffect(-1, hitEffect);
            ((PlayerActorHuskBehavior)actor.Behavior).NetDamaged(effect);
        }
        public static void PlayerApplyHitEffect(int peerId, uint hitEffect)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            IBuff effect = UnitHandler.GetHitEffect(-1, hitEffect);
            ((PlayerActorHuskBehavior)actor.Behavior).AddHitEffect(effect);
        }
        /// <summary>
        /// The number floats 0.9 units above the actor (negative Y). Invariant culture formats it
        /// the same on every locale, so 25 shows as "25".
        /// </summary>
        public static void ShowPlayerHealed(int peerId, int plrPeer, int healed)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            WorldDrawer.AddHitText(actor.Position + new Vector2(0, -0.9f), healed.ToString(System.Globalization.CultureInfo.InvariantCulture), HitTextType.PlayerHealed);
        }
        /// <summary>
        /// Adds the received data point to that player's Statistics unchanged.
        /// </summary>
        public static void StatisticsDataPoint(int peerId, SValue data)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;
            plr.Statistics.AddDataPoint(data);
        }
        /// <summary>
        /// The player to rejuvenate is chosen by plrPeerId, not by the sender's peerId.
        /// </summary>
        public static void Respawn(int peerId, int plrPeerId)
        {
            PlayerInfo plr = GetPlayer(plrPeerId);
            if (plr == null)
                return;
            plr.Rejuvenate();
        }
        /// <summary>
        /// Looks up the player by plrPeerId and hands the position and unitId to
        /// GameBase.SpawnPlayer.
        /// </summary>
        public static void SpawnPlayer(int peerId, int plrPeerId, Vector2 pos, int unitId)
        {
            PlayerInfo plr = GetPlayer(plrPeerId);
            if (plr == null)
                return;
            GameBase.Instance.SpawnPlayer(plr, pos, unitId);
        }
        /// <summary>
        /// Overwrites the count, while ChangeNumLives adds a signed delta: 3 lives with num -1
        /// gives 2.
        /// </summary>
        public static void SetNumLives(int peerId, int num)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;
            plr.Lives = num;
        }
        public static void ChangeNumLives(int peerId, int num)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;
            plr.Lives += num;
        }
        public static void SetNumCollectables(int peerId, int num)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;
            plr.Collectables = num;
        }

        /// <summary>
        /// Picks the player from the player argument, whereas ChangeMoney uses peerId and adds the
        /// value instead of replacing it.
        /// </summary>
        public static void SetMoney(int peerId, int player, int num)
        {
            PlayerInfo plr = GetPlayer(player);
            if (plr == null)
                return;
            plr.Money = num;
        }

        public static void ChangeMoney(int peerId, int num)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;
            plr.Money += num;
        }

        /// <summary>
        /// Like SetMoney, this targets the player argument rather than the sender.
        /// </summary>
        public static void SetDeaths(int peerId, int player, int num)
        {
            PlayerInfo plr = GetPlayer(player);
            if (plr == null)
                return;
            plr.Deaths = num;
        }

        /// <summary>
        /// Keys are stored per type number through PlayerInfo.SetKeys.
        /// </summary>
        public static void SetNumKeys(int peerId, int type, int num)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;
            plr.SetKeys(type, num);
        }
        public static void SetPlayerHealth(int peerId, int hp)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;
            // The sender's peerId is forwarded to NetSetHealth together with the new value.
            plr.NetSetHealth(peerId, hp);
        }
        public static void SetPlayerMana(int peerId, int mana)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;
            plr.Mana = mana;
        }
        public static void SetPlayerPotion(int peerId, int potion)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;
            // Casting an int to an enum keeps any integer, so the received number is stored as the
            // PotionType unchanged.
            plr.Potion = (WorldItemBehaviors.PotionType)potion;
        }
        public static void ActivatedPotion(int peerId, int potion)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;
            // Unlike the cast-based handlers, this checks the behavior type first, so a missing
            // actor or a different behavior skips the call instead of throwing.
            if (plr.Actor != null && plr.Actor.Behavior is PlayerActorHuskBehavior)
            {
                ((PlayerActorHuskBehavior)plr.Actor.Behavior).ActivatePotion((WorldItemBehaviors.PotionType)potion);
            }
        }
        /// <summary>
        /// Uses the same type check as ActivatedPotion before writing the combo count to the husk.
        /// </summary>
        public static void SetComboCount(int peerId, int comboCount)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;
            if (plr.Actor != null && plr.Actor.Behavior is PlayerActorHuskBehavior)
            {
                ((PlayerActorHuskBehavior)plr.Actor.Behavior).ComboCount = comboCount;
            }
        }
        /// <summary>
        /// Called on non-Host systems when a player has bought a shared
        /// upgrade
        /// </summary>
        public static void ActivatedUpgrade(int peerId, string upgrade)
        {
            // Goes straight to ShopMenu with no player lookup, so it runs even when peerId matches
            // no player.
            Menus.ShopMenu.ActivatedUpgrade(upgrade);
        }
        /// <summary>
        /// Called on Host system when a player wants to buy an upgrade
        /// </summary>
        public static void BuySharedUpgrade(int peerId, string upgrade)
        {
            // The buyer must resolve to a PlayerInfo, because ShopMenu.BuySharedUpgrade receives
            // that player.
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;
            Menus.ShopMenu.BuySharedUpgrade(plr, upgrade);
        }
        /// <summary>
        /// Called when a shared upgrade is bought by some player
        /// </summary>
        public static void BougtSharedUpgrade(int peerId, string upgrade)
        {
            // The sender must exist, but only the upgrade string is passed on.
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;
            Menus.ShopMenu.BougtSharedUpgrade(upgrade);
        }
        public static void SetPlayerUpgrades(int peerId, SValue upgrades)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;
            // The order matters: the upgrade list is loaded first, then the player's tweak data is
            // refreshed from it. The husk refreshes last, so it reads the new values together with
            // the game resources.
            plr.TweakData.LoadActiveUpgrades(upgrades);
            plr.RefreshTweakData();
            if (plr.Actor != null && plr.Actor.Behavior is PlayerActorHuskBehavior)
            {
                ((PlayerActorHuskBehavior)plr.Actor.Behavior).RefreshTweakData(GameBase.Instance.resources);
            }
        }
        public static void SetUpgradePowerups(int peerId, SValue upgrades)
        {
            PlayerInfo plr = GetPlayer(peerId);
            if (plr == null)
                return;
            // Only an object-typed SValue replaces the powerups; any other type is ignored and the
            // previous value stays.
            if (upgrades.Type == SValueType.Object)
            {
                plr.UpgradePowerups = upgrades.GetObject();
            }
        }
        /// <summary>
        /// The localized text pops up 0.5 units above every player that has an actor, not only the
        /// sender. A null player list shows nothing.
        /// </summary>
        public static void PresentPickup(int peerId, string text)
        {
            if (GameBase.Instance.Players != null)
            {
                foreach (PlayerInfo player in GameBase.Instance.Players)
                {
                    if (player.Actor != null)
                    {
                        WorldDrawer.AddHitText(player.Actor.Position + new Vector2(0, -.5f), LanguageManager.Get(text), HitTextType.PlayerPickup);
                    }
                }
            }
        }
        /// <summary>
        /// The target is plrId, and the message is dropped unless that player has an actor,
        /// although the change is made on the PlayerInfo.
        /// </summary>
        public static void Healed(int peerId, int plrId, int amount)
        {
            PlayerInfo plr = GetPlayer(plrId);
            if (plr == null || plr.Actor == null)
                return;
            plr.ChangeHealth(amount);
        }

        /// <summary>
        /// The Knight handlers cast to PlayerKnightActorHuskBehavior, so the target actor must be a
        /// knight husk or the cast throws.
        /// </summary>
        public static void KnightHeal(int peerId, bool enable)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerKnightActorHuskBehavior)actor.Behavior).NetHeal(enable);
        }
        public static void KnightWhirlwind(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerKnightActorHuskBehavior)actor.Behavior).NetWhirlwind();
        }


        /// <summary>
        /// The Ranger handlers need a PlayerRangerActorHuskBehavior and forward the bomb position
        /// or the dodge and spread events.
        /// </summary>
        public static void RangerPlantBomb(int peerId, Vector2 pos)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerRangerActorHuskBehavior)actor.Behavior).NetPlaceBomb(pos);
        }
        public static void RangerDodged(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerRangerActorHuskBehavior)actor.Behavior).NetDodge();
        }
        public static void RangerSpread(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerRangerActorHuskBehavior)actor.Behavior).NetSpread();
        }


        /// <summary>
        /// The Wizard handlers need a PlayerWizardActorHuskBehavior; spray is switched on or off by
        /// the flag, while nova and meteor are single events.
        /// </summary>
        public static void WizardSpray(int peerId, bool enable)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerWizardActorHuskBehavior)actor.Behavior).NetSpray(enable);
        }
        public static void WizardNova(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerWizardActorHuskBehavior)actor.Behavior).NetNova();
        }
        public static void WizardMeteor(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerWizardActorHuskBehavior)actor.Behavior).NetMeteor();
        }


        /// <summary>
        /// The Warlock handlers need a PlayerWarlockActorHuskBehavior. The strike message carries
        /// its own endpoints and a flag that is passed through unchanged.
        /// </summary>
        public static void WarlockLightning(int peerId, Vector2 dir)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerWarlockActorHuskBehavior)actor.Behavior).NetLightning(dir);
        }
        public static void WarlockLightningStrike(int peerId, bool stormStrike, Vector2 from, Vector2 to)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerWarlockActorHuskBehavior)actor.Behavior).NetLightningStrike(stormStrike, from, to);
        }
        public static void WarlockNova(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerWarlockActorHuskBehavior)actor.Behavior).NetNova();
        }
        public static void WarlockStorm(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerWarlockActorHuskBehavior)actor.Behavior).NetStorm();
        }

        /// <summary>
        /// The Thief handlers need a PlayerThiefActorHuskBehavior. Fan and chain-hit positions come
        /// from the message rather than from the local actor.
        /// </summary>
        public static void ThiefKFan(int peerId, Vector2 pos, Vector2 dir)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerThiefActorHuskBehavior)actor.Behavior).NetKFan(pos, dir);
        }
        public static void ThiefSmoke(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerThiefActorHuskBehavior)actor.Behavior).NetSmoke();
        }
        public static void ThiefChainMiss(int peerId)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerThiefActorHuskBehavior)actor.Behavior).NetChainMiss();
        }
        public static void ThiefChainHit(int peerId, Vector2 from, Vector2 to)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerThiefActorHuskBehavior)actor.Behavior).NetChainHit(from, to);
        }

        /// <summary>
        /// The Priest handlers need a PlayerPriestActorHuskBehavior; beam and aura take on/off
        /// states, while attack and area take a world position.
        /// </summary>
        public static void PriestAttack(int peerId, Vector2 pos)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerPriestActorHuskBehavior)actor.Behavior).NetSmite(pos);
        }
        public static void PriestBeam(int peerId, bool state)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerPriestActorHuskBehavior)actor.Behavior).NetBeam(state);
        }
        public static void PriestAura(int peerId, bool state)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerPriestActorHuskBehavior)actor.Behavior).NetAura(state);
        }
        public static void PriestArea(int peerId, Vector2 pos)
        {
            WorldActor actor = GetActor(peerId);
            if (actor == null)
                return;
            ((PlayerPriestActorHuskBehavior)actor.Behavior).NetArea(pos);
        }
        /// <summary>
        /// Heals the actor of playerId, not the sender. It calls Heal on the base behavior, so no
        /// class-specific cast is needed.
        /// </summary>
        public static void PriestHeal(int peerId, int playerId, int amnt)
        {
            WorldActor actor = GetActor(playerId);
            if (actor == null)
                return;
            actor.Behavior.Heal(amnt);
        }
    }
}
