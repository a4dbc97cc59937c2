/*
 * Shows the end-of-game screen: header and message texts, each scoring player's portrait, name and
 * score, then a staged bonus sequence. The constructor turns the received statistics into
 * PlayerSlot entries and loads the layout. Update first counts down the castle delay and then
 * swaps in the broken castle sprite. Only after that does it animate scores, applying the
 * difficulty bonus at 1500 ms and the modifier bonus at 3000 ms. PlayerSlot entries need LoadGUI
 * to have assigned their score widgets before Update runs.
 */
using System;
using System.Collections.Generic;
using DortaZa;
using DortaZa.Networking;
using ARPGGame.GUI;
using ARPGGame.Networking;

namespace ARPGGame.Menus {
    public class EndMenu : GameMenu {
        private StatisticsTracker[] stats;
        private string header, message;

        private Sprite brokenCastle;
        private int castleDelay;

        private PlayerSlot[] players;
        private int stateTimer = 0;

        public EndMenu(GameBase gameBase, ResourceBank resBank, string head, string msg, SValue stats) : base(gameBase) {
            this.header = head;
            this.message = msg;
            this.stats = SystemHandler.ExtractData(stats);
            List<PlayerSlot> slots = new List<PlayerSlot>();
            // Null trackers are skipped, so players is compacted and its order, not the tracker
            // index, decides which player-N widget each entry fills.
            foreach (StatisticsTracker stat in this.stats)
                if (stat != null)
                    slots.Add(new PlayerSlot(stat.PlayerInfo, stat.GetScore()));
            this.players = slots.ToArray();
            LoadGUI(new GUI.GUILoader(resBank, this), resBank);
        }


        public override void LoadGUI(GUI.GUILoader loader, ResourceBank resBank) {
            this.Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/end.xml", new ErrorLogger()), game.Width / MenuScale, game.Height / MenuScale);

            ((GUI.TextWidget)this.Document.GetWidget("head")).SetText(LanguageManager.Get(this.header));
            ((GUI.TextWidget)this.Document.GetWidget("msg")).SetText(LanguageManager.Get(this.message));

            this.brokenCastle = resBank.GetResource<Sprite>("menus/end.xml:castle-broken");
            // Update subtracts elapsed milliseconds from this Length value, so the score sequence
            // waits until it is used up.
            this.castleDelay = this.Document.GetWidget("castle").Sprite.Length;

            // Player widgets are numbered from 1, so the first entry fills "player-1"; player
            // widgets without an entry keep the visibility the layout gives them.
            int i = 1;
            foreach (PlayerSlot slot in this.players) {
                Sprite portrait = GameHUD.GetPortraitSprite(slot.PlayerInfo);
                GUI.Widget pw = this.Document.GetWidget("player-" + i);
                ((GUI.SpriteWidget)pw.GetWidget("portrait")).SetSprite(portrait);
                pw.Visible = true;
                ((GUI.TextWidget)pw.GetWidget("name")).SetText(slot.PlayerInfo.Name);
                slot.ScoreWidget = (GUI.TextWidget)pw.GetWidget("score");
                i++;
            }
        }
        public override void Update(int ms, bool updateControls) {
            base.Update(ms, updateControls);
            if (this.castleDelay > 0) {
                this.castleDelay -= ms;
                if (this.castleDelay <= 0)
                    ((GUI.SpriteWidget)this.Document.GetWidget("castle")).SetSprite(this.brokenCastle);
            } else {
                foreach (PlayerSlot slot in players)
                    slot.Update(ms);

                // stateTimer becomes -1 after the last stage, which stops the staged bonuses for
                // good.
                if (stateTimer > -1) {
                    int prev = stateTimer;
                    stateTimer += ms;

                    // Comparing prev with the new value fires each stage once, when its threshold
                    // is crossed, even if a single large ms step jumps past it; a step crossing
                    // both 1500 and 3000 applies both bonuses in that same call, in order.
                    if (prev < 1500 && stateTimer >= 1500) {
                        float diff = GetDiffMul();
                        // The multiplier is shown as a percentage change: HARD's 1.25 becomes 25
                        // and EASY's 0.75 becomes -25.
                        int bonus = (int) ((diff - 1f)*100);
                        var diffT = (GUI.TextWidget)this.Document.GetWidget("diff");
                        diffT.SetText(LanguageManager.Get("e.diffbonus", "bonus", bonus.ToString()));
                        diffT.Visible = true;

                        foreach (PlayerSlot slot in players)
                            slot.MultiplyCash(diff);
                    }

                    if (prev < 3000 && stateTimer >= 3000) {
                        float mods = game.GameModifiers.GetScoreMultiplier();
                        int bonus = (int)((mods - 1f) * 100);
                        var modsT = (GUI.TextWidget)this.Document.GetWidget("mods");
                        modsT.SetText(LanguageManager.Get("e.modsbonus", "bonus", bonus.ToString()));
                        modsT.Visible = true;

                        foreach (PlayerSlot slot in players)
                            slot.MultiplyCash(mods);

                        stateTimer = -1;
                    }
                }
            }
        }
        private float GetDiffMul() {
            switch (game.Difficulty) {
                case Difficulty.EASY: return 0.75f;
                case Difficulty.MEDIUM: return 1f;
                case Difficulty.HARD: return 1.25f;
                default: return 0;
            }
        }
        public override void Back(bool menu) { }

        public override Action<GUI.Widget> GetFunction(string name) {
            switch (name) {
                case "stats":
                    // The statistics menu receives the full tracker array, including any null
                    // entries skipped for the slots.
                    return (w) => game.SetMenu(MenuType.STATISTICS, this.stats);
                case "quit":
                    return (w) => game.ResetGame(true);
            }
            return null;
        }

        private class PlayerSlot {
            public readonly PlayerInfo PlayerInfo;
            public GUI.TextWidget ScoreWidget;

            private long scoreOrig, scoreTarget;
            private float scoreT;

            public PlayerSlot(PlayerInfo nfo, long score) {
                this.PlayerInfo = nfo;

                scoreOrig = 0;
                scoreTarget = score;
                scoreT = 0;
            }

            public void Update(int ms) {
                // Once scoreT reaches 1 the target is shown as is; until then the text climbs
                // linearly over one second, e.g. from 100 to 125 a 500 ms step gives scoreT 0.5
                // and shows 112.
                long score = scoreTarget;
                if (scoreT < 1) {
                    scoreT = Math.Min(1, scoreT + ms / 1000f);
                    score = scoreOrig + (long) ((scoreTarget - scoreOrig)*scoreT);
                }
                ScoreWidget.SetText(score.ToString());
            }

            public void MultiplyCash(float mul) {
                // Restarting from the current target makes each bonus animate up from the previous
                // total; a call during an animation jumps the start to the old target.
                scoreT = 0;
                scoreOrig = scoreTarget;
                scoreTarget = (int) (scoreOrig * mul);
            }
        }
    }
}
