/*
 * Game-over screen that fades a black background in over 1.5 seconds, then reveals the game-over
 * widget and offers actions to view statistics or quit. The trackers given to the constructor are
 * only passed on to the statistics menu.
 */
using System;
using System.Linq;
using ARPGGame.GUI;
using DortaZa;
using OpenTK;

namespace ARPGGame.Menus {
    public class GameOverMenu : GameMenu {
        private StatisticsTracker[] stats;

        private BGSpriteWidget bg;
        private int fade;

        public GameOverMenu(GameBase gameBase, ResourceBank resBank,
            StatisticsTracker[] stats)
            : base(gameBase, resBank) {

            this.stats = stats;
            fade = 0;
        }

        public override void LoadGUI(GUILoader loader, ResourceBank resBank) {
            // Adds the background sprite producer only if the loader does not already hold one.
            if (!loader.HasProducer(typeof(BGSpriteWidgetProducer)))
                loader.AddWidgetProducer(new BGSpriteWidgetProducer());

            Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/game-over.xml",
                new ErrorLogger()), game.Width/MenuScale, game.Height/MenuScale);
            // Hidden until the fade in Update completes.
            Document.GetWidget("game-over").Visible = false;
            bg = (BGSpriteWidget)Document.GetWidget("bg");
            bg.SetDimensions(game.Width + MenuScale,
                Document.Height + MenuScale);
            bg.SetColor(new Color(0,0,0,0));
        }

        public override void Update(int ms, bool updateControls) {
            base.Update(ms, updateControls);

            const int fadeTime = 1500;
            // Alpha grows linearly: after 750 ms it is 255*750/1500 = 127, and it stays at 255
            // from 1500 ms on.
            fade = Math.Min(fadeTime, fade + ms);
            bg.SetColor(new Color(0,0,0,(byte)(255*fade/fadeTime)));
            Document.GetWidget("game-over").Visible = (fade >= fadeTime);
        }

        /// <summary>
        /// Back and menu keys do nothing, so the screen is left only through its actions.
        /// </summary>
        public override void Back(bool menu) {
        }

        public override Action<Widget> GetFunction(string name) {
            switch (name) {
                case "stats":
                    return (wid) => {
                        game.SetMenu(MenuType.STATISTICS, stats);
                    };
                case "quit":
                    return (wid) => {
                        game.ResetGame(true);
                    };
                default:
                    return null;
            }
        }

    }
}
