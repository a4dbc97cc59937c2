/*
 * Shows per-player statistics for one selected stat as a total and a cumulative graph, plus a
 * clock of the first local player's time. Data comes from the constructor argument, from local
 * players when not a network client, or from the host on request, with a loading widget shown
 * meanwhile. ShowStat picks a value selector per stat name and computes scales shared by all
 * players, then FillSlot draws each of four player slots against them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ARPGGame.GUI;
using DortaZa;
using OpenTK;
using DortaZa.Networking;

namespace ARPGGame.Menus {
    public class StatisticsMenu : GameMenu {

        private StatisticsTracker[] stats;
        private string currStat;
        private double maxVal;
        private int maxTime;

        /// <summary>
        /// Uses the base constructor that skips loading so currStat is set before LoadGUI; the
        /// ShowStat call inside LoadGUI then only records the stat, as no data exists yet.
        /// </summary>
        public StatisticsMenu(GameBase gameBase, ResourceBank resBank,
            StatisticsTracker[] statsData) : base(gameBase) {

            currStat = "dmgdone";
            LoadGUI(new GUILoader(resBank, this), resBank);
            if (statsData != null) {
                SetData(statsData);
            } else if (!Network.IsClient) {
                List<StatisticsTracker> stats = new List<StatisticsTracker>();
                foreach (PlayerInfo pi in gameBase.Players)
                    stats.Add(pi.Statistics);
                this.stats = stats.ToArray();
                ShowStat("dmgdone");
            } else {
                Document.GetWidget("loading").Visible = true;
                // Until SetData supplies trackers, the loading widget stays visible and no slot is
                // filled.
                Network.SendToHost("RequestStatistics");
            }
        }

        /// <summary>
        /// Drops null trackers, so slots fill in order from the remaining players, and always
        /// resets the view to damage done.
        /// </summary>
        public void SetData(StatisticsTracker[] stats) {
            List<StatisticsTracker> statsList = new List<StatisticsTracker>();
            foreach (StatisticsTracker st in stats) {
                if (st != null)
                    statsList.Add(st);
            }
            this.stats = statsList.ToArray();

            Document.GetWidget("loading").Visible = false;
            ShowStat("dmgdone");
        }

        public override void LoadGUI(GUILoader loader, ResourceBank resBank) {
            Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/statistics.xml",
                    new ErrorLogger()), game.Width / MenuScale, game.Height / MenuScale);
            ShowStat(currStat);
        }

        public override void Update(int ms, bool updateControls) {
            PlayerInfo player1 = game.Players.GetFirstLocalPlayer();
            if (player1 != null && player1.Statistics != null) {
                Widget clock = Document.GetWidget("clock");
                if (clock != null) {
                    int time = player1.Statistics.Time;
                    // Time is in milliseconds: 3,725,000 gives 1 hour, 2 minutes, 5 seconds, shown
                    // as 1:02:05.
                    int hours = time / 1000 / 60 / 60;
                    int mins = time / 1000 / 60 - hours * 60;
                    int secs = time / 1000 - (hours * 60 * 60 + mins * 60);
                    ((TextWidget)clock).SetText(string.Format("{0:0}:{1:00}:{2:00}", hours, mins, secs));
                }
            }

            base.Update(ms, updateControls);
        }

        #region Functions

        /// <summary>
        /// Records the stat even with no data so LoadGUI can show it later; an unknown name returns
        /// after that, leaving the display unchanged.
        /// </summary>
        private void ShowStat(string stat) {
            currStat = stat;

            if (stats == null)
                return;

            #region Get variable functions
            // The selector takes one segment plus the whole segment array, which the score stat
            // needs for its delta.
            Func<StatisticsData,StatisticsData[],double> getData = null;
            Func<StatisticsTracker,string> getTotalStr = null;
            #endregion

            switch (stat) {
                case "dmgdone":
                    getData = (sd,data) => { return sd.DamageDone; };
                    getTotalStr = (st) => { return st.TotalDamageDone().ToString(); };
                    break;
                case "kills":
                    getData = (sd,data) => { return sd.EnemiesKilled; };
                    getTotalStr = (st) => { return st.TotalEnemiesKilled().ToString(); };
                    break;
                case "dmgtaken":
                    getData = (sd,data) => { return sd.DamageTaken; };
                    getTotalStr = (st) => { return st.TotalDamageTaken().ToString(); };
                    break;
                case "pups":
                    getData = (sd,data) => { return sd.PickupsTaken; };
                    getTotalStr = (st) => { return st.TotalPickupsTaken().ToString(); };
                    break;
                case "dist":
                    getData = (sd,data) => { return sd.DistanceMoved; };
                    getTotalStr = (st) => { return st.TotalDistanceMoved().ToString("F0") + " m"; };
                    break;
                case "breakables":
                    getData = (sd,data) => { return sd.BreakablesDestroyed; };
                    getTotalStr = (st) => { return st.TotalBreakablesDestroyed().ToString(); };
                    break;
                case "mana":
                    getData = (sd,data) => { return sd.ManaUsed; };
                    getTotalStr = (st) => { return st.TotalManaUsed().ToString(); };
                    break;
                case "deaths":
                    getData = (sd,data) => { return sd.Deaths; };
                    getTotalStr = (st) => { return st.TotalDeaths().ToString(); };
                    break;
                case "score":
                    getData = (sd,data) => { return sd.GetScoreDelta(data); };
                    getTotalStr = (st) => { return st.GetScore().ToString(); };
                    break;
                default:
                    return;
            }

            // Both scales start at 1, keeping the graph divisors above zero when there is no data.
            // maxVal is the highest running sum any player reaches and maxTime the longest time,
            // so all graphs share one scale.
            maxTime = 1;
            maxVal = 1;
            foreach (StatisticsTracker st in stats) {
                if (st == null)
                    continue;

                StatisticsData[] sds = st.GetData();
                if (sds.Length > 0) {
                    double sum = 0;
                    for (int i = 0; i < sds.Length; i++) {
                        sum += getData(sds[i], sds);
                        if (sum > maxVal)
                            maxVal = sum;
                    }
                }

                int time = st.Time;
                if (time > maxTime)
                    maxTime = time;
            }

            // Four fixed slots; those beyond the number of trackers are hidden by FillSlot.
            FillSlot(0, getData, Document.GetWidget("player1"), getTotalStr);
            FillSlot(1, getData, Document.GetWidget("player2"), getTotalStr);
            FillSlot(2, getData, Document.GetWidget("player3"), getTotalStr);
            FillSlot(3, getData, Document.GetWidget("player4"), getTotalStr);
            {
                string statStr = LanguageManager.Get("stat." + stat);
                ((TextWidget)Document.GetWidget("player1").GetWidget("stat")).SetText(statStr);
                ((TextWidget)Document.GetWidget("player2").GetWidget("stat")).SetText(statStr);
                ((TextWidget)Document.GetWidget("player3").GetWidget("stat")).SetText(statStr);
                ((TextWidget)Document.GetWidget("player4").GetWidget("stat")).SetText(statStr);
            }
        }

        /// <summary>
        /// Builds points (time / maxTime, running sum / maxVal) from (0,0). Each segment's value is
        /// plotted at the next segment's start time, and the last at x = 1. Values 10 and 5, second
        /// start 400, maxVal 30, maxTime 1000 give (0,0), (0.4,0.33), (1,0.5).
        /// </summary>
        private void FillSlot(int player, Func<StatisticsData,StatisticsData[],double> getData, Widget widget,
            Func<StatisticsTracker,string> getTotalStr) {

            // Hidden first so slots without a tracker stay hidden.
            widget.Visible = false;
            if (player >= stats.Length)
                return;
            StatisticsTracker st = stats[player];
            if (st == null)
                return;

            StatisticsData[] sds = st.GetData();
            List<Vector2> data = new List<Vector2>();
            double sum = 0;
            data.Add(new Vector2(0, 0));
            if (sds.Length > 0) {
                for (int i = 0; i < sds.Length - 1; i++) {
                    sum += getData(sds[i], sds);
                    int thisTime = sds[i + 1].StartTime;
                    data.Add(new Vector2((float)thisTime / maxTime, (float)(sum / maxVal)));
                }
                sum += getData(sds[sds.Length - 1], sds);
                data.Add(new Vector2(1, (float)(sum / maxVal)));
            }

            widget.Visible = true;
            ((TextWidget)widget.GetWidget("name")).SetText(st.PlayerName);
            ((TextWidget)widget.GetWidget("value")).SetText(getTotalStr(st));
            ((GraphWidget)widget.GetWidget("graph")).SetData(data.ToArray());
        }

        public override void Back(bool menu) {
            game.CloseMenu(MenuType.STATISTICS);
        }

        public override Action<Widget> GetFunction(string name) {
            if (name == "back") {
                return (wid) => { Back(false); };
            } else if (name != null) {
                // Names of the form "stat <name>" select a stat, passing the second word to
                // ShowStat.
                string[] split = name.Split(' ');
                switch (split[0]) {
                    case "stat":
                        return (wid) => { ShowStat(split[1]); };
                    default:
                        break;
                }
            }

            return null;
        }

        #endregion
    }
}
