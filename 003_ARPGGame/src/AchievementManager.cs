/*
 * Turns game events and direct gameplay calls into Steam achievement awards and stat updates, and
 * on the non-client side also ends the match. Initialize wires named EventSystem events to private
 * handlers, while GotMoney, KilledEnemy, GotCombo and GotPresent are called directly by gameplay
 * code. Every path except the end-of-match broadcast first checks CanAwardAchievement.
 */
using System;
using DortaZa;
using DortaZa.Networking;
using ARPGGame.Networking;

namespace ARPGGame
{
    class AchievementManager
    {
        /// <summary>
        /// Static handle set by the constructor, so the most recently constructed instance is the
        /// one other code reaches.
        /// </summary>
        public static AchievementManager Instance;

        public AchievementManager()
        {
            Instance = this;
        }

        /// <summary>
        /// Needs EventSystem.Instance to exist already; each lambda fixes its handler's argument,
        /// so "killed_boss_3" becomes BossKilled("3") and "easter_egg_2" becomes EasterEgg(2).
        /// </summary>
        public void Initialize()
        {
            EventSystem.Instance.Subscribe("end_game", new Action(() => { FinishGame(false); }));
            EventSystem.Instance.Subscribe("end_game_survive", new Action(() => { FinishGame(true); }));

            EventSystem.Instance.Subscribe("killed_boss_1", new Action(() => { BossKilled("1"); }));
            EventSystem.Instance.Subscribe("killed_boss_2", new Action(() => { BossKilled("2"); }));
            EventSystem.Instance.Subscribe("killed_boss_3", new Action(() => { BossKilled("3"); }));
            EventSystem.Instance.Subscribe("killed_boss_4", new Action(() => { BossKilled("4"); }));
            EventSystem.Instance.Subscribe("killed_boss_surv", new Action(() => { BossKilled("surv"); }));

            EventSystem.Instance.Subscribe("easter_egg_1", new Action(() => { EasterEgg(1); }));
            EventSystem.Instance.Subscribe("easter_egg_2", new Action(() => { EasterEgg(2); }));
            EventSystem.Instance.Subscribe("easter_egg_3", new Action(() => { EasterEgg(3); }));
            EventSystem.Instance.Subscribe("easter_egg_4", new Action(() => { EasterEgg(4); }));

            EventSystem.Instance.Subscribe("almost_out", new Action(() => { Achievement("almost_out"); }));
            EventSystem.Instance.Subscribe("grisly_grotto", new Action(() => { Achievement("grisly_grotto"); }));
            EventSystem.Instance.Subscribe("ghost_and", new Action(() => { Achievement("ghost_and"); }));
        }

        /// <summary>
        /// The survive achievement is awarded wherever the event fires, clients included, but only
        /// a non-client gathers statistics, shows the END menu locally and sends the same header,
        /// description and stats through "EndGame" so peers show matching results.
        /// </summary>
        private void FinishGame(bool survive)
        {
            if (survive && CanAwardAchievement())
            { SteamManager.AwardAchievement("end_survive"); }

            if (!Network.IsClient)
            {
                SValue stats = SystemHandler.GetStatisticsData();

                String header = "e.win-congrats";
                String desc = survive ? "e.win-survive" : "e.win-died";

                GameBase.Instance.SetMenu(MenuType.END, header, desc, stats);
                Network.SendToAll("EndGame", header, desc, stats);
            }
        }

        public void GotMoney(int diff)
        {
            if (!CanAwardAchievement()) { return; }
            // diff is added exactly as passed, so a negative value would lower the stat.
            SteamManager.IncrementStat("money", diff);
        }

        public void KilledEnemy()
        {
            if (!CanAwardAchievement()) { return; }
            SteamManager.IncrementStat("kills", 1);
        }

        public void GotCombo(int combo)
        {
            if (!CanAwardAchievement()) { return; }
            // Passes the combo length through SetStatBigger instead of adding it, unlike the
            // counters above.
            SteamManager.SetStatBigger("combo", combo);
        }

        public void GotPresent()
        {
            if (!CanAwardAchievement()) { return; }
            SteamManager.IncrementStat("presents", 1);
        }

        private void BossKilled(String boss)
        {
            if (!CanAwardAchievement()) { return; }
            GameBase game = GameBase.Instance;

            // Any active crutch modifier disqualifies every boss achievement.
            if (game.GameModifiers.NumCrutches() > 0)
            { return; }

            // The boss id is appended to a difficulty prefix: "surv" on HARD gives
            // "hard_boss_surv", "2" on MEDIUM gives "medium_boss_2". EASY awards nothing.
            switch (game.Difficulty)
            {
                case Difficulty.EASY: break;
                case Difficulty.MEDIUM: SteamManager.AwardAchievement("medium_boss_" + boss); break;
                case Difficulty.HARD: SteamManager.AwardAchievement("hard_boss_" + boss); break;
            }
        }

        private void EasterEgg(int egg)
        {
            if (!CanAwardAchievement()) { return; }
            SteamManager.AwardAchievement("easter_egg_" + egg);
        }

        private void Achievement(String name)
        {
            if (!CanAwardAchievement()) { return; }
            SteamManager.AwardAchievement(name);
        }

        /// <summary>
        /// Returns true unconditionally, so each guard that calls it passes.
        /// </summary>
        private Boolean CanAwardAchievement()
        {
            return true;
        }
    }
}
