/*
 * Drives the title screen: it loads the main GUI document, keeps five widget groups of which one
 * is shown at a time, and maps button names from the document to actions. The constructor sets a
 * default difficulty and class and then calls LoadGUI, which caches the groups. Those fields must
 * be set before HideAllGroups, Back or any returned action runs. Campaign choices cycle through
 * their values and are redrawn by RefreshCampaignScreen, while other buttons hand control to other
 * menus through game.SetMenu.
 */
using System;
using ARPGGame.GUI;
using DortaZa;
using DortaZa.Audio;
using DortaZa.Drawing;
using static DortaZa.SteamManager;

namespace ARPGGame.Menus {
    public class MainMenu : GameMenu {
        private Widget mainGrp, multiplayerGrp, campaignGrp, connectGrp, creditsGrp;
        private Difficulty cDiff;
        private PlayerClass cClass;
        
        public MainMenu(GameBase gameBase, ResourceBank resBank) : base(gameBase) {
            cDiff = Difficulty.MEDIUM;
            cClass = PlayerClass.KNIGHT;
            LoadGUI(new GUILoader(resBank, this), resBank);
        }

        public override void LoadGUI(GUILoader loader, ResourceBank resBank) {
            // The document is laid out at the game's size divided by MenuScale, so widget
            // coordinates are in scaled menu units.
            Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/main.xml", new ErrorLogger()), game.Width / MenuScale, game.Height / MenuScale);
            mainGrp = Document.GetWidget("main");
            multiplayerGrp = Document.GetWidget("multiplayer");
            campaignGrp = Document.GetWidget("campaign");
            connectGrp = Document.GetWidget("connect");
            creditsGrp = Document.GetWidget("credits");
            game.WorldDrawer.ShowMinimap = false;

            // Resets visibility so that only the main group shows after loading.
            HideAllGroups();
            mainGrp.Visible = true;

            ((TextWidget) Document.GetWidget("version")).SetText(ResourceContext.Version);
            // Runs once here so the campaign group already shows the default difficulty and class
            // before it is first opened.
            RefreshCampaignScreen();

            Music music = resBank.GetResource<Music>("sound/music.xml:main");
            if (music != null)
                music.Play(true);

            // With no Steam username available, the workshop entry is hidden.
            if (Steam.Username == null)
                Document.GetWidget("workshop-button").Visible = false;
        }

        private void HideAllGroups() {
            mainGrp.Visible = false;
            multiplayerGrp.Visible = false;
            campaignGrp.Visible = false;
            connectGrp.Visible = false;
            creditsGrp.Visible = false;
        }

        private void RefreshCampaignScreen() {
            // Enum names are lowercased to build lookup keys: MEDIUM gives "diff-medium", which is
            // used for both the text and the sprite.
            string diffName = LanguageManager.Get("diff-" + cDiff.ToString().ToLower());
            Sprite diffSprite = game.resources.GetResource<Sprite>("menus/menus.xml:diff-" + cDiff.ToString().ToLower());
            Widget diff = campaignGrp.GetWidget("difficulty");
            ((SpriteWidget) diff.Children[0]).SetSprite(diffSprite);
            ((TextWidget) diff.Children[1]).SetText(diffName);

            string className = LanguageManager.Get("class-" + cClass.ToString().ToLower());
            // Scale is set on the result of Copy() rather than on the sprite returned by
            // GetResource; the player file for the class is looked up with index 0 and its
            // southeast sprite.
            Sprite classSprite = game.resources.GetResource<Sprite>(PlayerInfo.GetPlayerFile(cClass, 0) + ":southeast").Copy();
            classSprite.Scale = 1f;
            Widget cls = campaignGrp.GetWidget("class");
            ((SpriteWidget) cls.Children[0]).SetSprite(classSprite);
            ((TextWidget) cls.Children[1]).SetText(className);
        }

        /// <summary>
        /// Going back from the connect screen returns to the multiplayer group; from any other
        /// group it returns to the main group.
        /// </summary>
        public override void Back(bool menu) {
            if (connectGrp.Visible) {
                HideAllGroups();
                multiplayerGrp.Visible = true;
            }
            else {
                HideAllGroups();
                mainGrp.Visible = true;
            }
        }

        /// <summary>
        /// Static, so the version query starts at most once per process, shared across every
        /// MainMenu instance.
        /// </summary>
        private static bool versionChecked;

        private void CheckVersion() {
            if (versionChecked) return;
            versionChecked = true;
            MasterServerCommunicator.CheckVersion(GotVersion);
        }

        /// <summary>
        /// Callback for the master server query; the message menu opens only when the reported
        /// version is greater than ResourceContext.NetVersion.
        /// </summary>
        private void GotVersion(int version) {
            if (ResourceContext.NetVersion < version)
                game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("msg.t-nversion"), LanguageManager.Get("msg.m-nversion"));
        }

        /// <summary>
        /// Maps a button name from the GUI document to its click action and returns null for any
        /// name not listed.
        /// </summary>
        public override Action<Widget> GetFunction(String name) {
            switch (name) {
                case "main":
                    return w => {
                        HideAllGroups();
                        mainGrp.Visible = true;
                    };
                case "multiplayer":
                    return w => {
                        CheckVersion();
                        HideAllGroups();
                        multiplayerGrp.Visible = true;
                    };
                case "local":
                    // A local lobby gets one slot per entry in PlayerControls, while custom passes
                    // 1 and host passes 4.
                    return w => game.SetMenu(MenuType.LOBBY, true, true, game.Controls.PlayerControls.Length);
                case "custom":
                    return w => game.SetMenu(MenuType.LOBBY, true, true, 1);
                case "campaign":
                    return w => {
                        HideAllGroups();
                        campaignGrp.Visible = true;
                    };
                case "credits":
                    return w => {
                        HideAllGroups();
                        creditsGrp.Visible = true;
                    };
                case "difficulty":
                    return w => {
                        // Advances by one and wraps after three values, so the third difficulty
                        // goes back to value 0.
                        cDiff = (Difficulty) (((int) cDiff + 1) % 3);
                        RefreshCampaignScreen();
                    };
                case "class":
                    return w => {
                        // Wraps the same way over NUM_CLASSES entries, so NUM_CLASSES itself is
                        // never selected.
                        cClass = (PlayerClass) (((int) cClass + 1) % (int) PlayerClass.NUM_CLASSES);
                        RefreshCampaignScreen();
                    };
                case "start":
                    return w => game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.d-title"), LanguageManager.Get("err.d-error"));
                case "load":
                    return w => {
                        CheckVersion();
                        game.SetMenu(MenuType.LOAD);
                    };
                case "host":
                    return w => game.SetMenu(MenuType.LOBBY, true, false, 4);
                case "slist":
                    return w => game.SetMenu(MenuType.SERVER_LIST);
                case "connect":
                    return w => {
                        ((InputWidget) connectGrp.GetWidget("hostname")).SetText(LobbyMenu.JoinHostIP);
                        HideAllGroups();
                        connectGrp.Visible = true;
                    };
                case "join":
                    return w => {
                        // The typed hostname is passed to SetJoinHost with 0 as its second
                        // argument before a non-hosting lobby with 4 slots opens.
                        LobbyMenu.SetJoinHost(((InputWidget) connectGrp.GetWidget("hostname")).GetText(), 0);
                        game.SetMenu(MenuType.LOBBY, false, false, 4);
                    };
                case "workshop":
                    return w => Steam.ShowOverlayToURL("http://steamcommunity.com/workshop/browse/?appid=239070");
                case "options":
                    return w => game.SetMenu(MenuType.OPTIONS);
                case "quit":
                    return w => Environment.Exit(0);
            }
            return null;
        }
    }
}
