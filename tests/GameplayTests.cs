/*
 * Exercises mod loading, save round trips, save-name cleanup, console commands and the escape
 * menu. Each test builds a fresh GameBase through MakeGame. The console and saver types are
 * created by reflection from the game assembly. MakeConsole reads GameBase.Instance, so every
 * console test calls MakeGame before it. Each test instance gets its own temporary directory,
 * created in the constructor and deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ARPGGame;
using ARPGGame.Menus;
using ARPGGame.WorldItemBehaviors;
using DortaZa;
using DortaZa.Drawing;
using Xunit;

namespace Tests
{
    public class GameplayTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" form adds 32 hex digits with no hyphens, so concurrent test instances
        /// get separate folders.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "gameplay-" + Guid.NewGuid().ToString("N"));

        public GameplayTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes the mod folders and info.xml files that tests
            // write inside.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The Players property is set only when at least one name is given. Every PlayerInfo
        /// shares one SharedPlayerInfo and is passed its list index in two argument slots.
        /// </summary>
        static GameBase MakeGame(params string[] names)
        {
            var game = new GameBase(1280, 720);
            game.GameModifiers = new GameModifiers();
            // Resources resolve against an assets folder one level above the test binaries' base
            // directory.
            game.resources = new ResourceBank(null, new ResourceContext(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "assets")));
            var shared = new SharedPlayerInfo();
            var list = new List<PlayerInfo>();
            for (int i = 0; i < names.Length; i++)
                list.Add(new PlayerInfo(names[i], shared, PlayerClass.RANGER, i, new PlayerTweakData(null), 0, i, false));
            if (list.Count > 0)
                game.Players = new GamePlayers(list);
            return game;
        }

        static object MakeConsole()
        {
            // Passing true lets Activator use a non-public constructor.
            object console = Activator.CreateInstance(typeof(GameBase).Assembly.GetType("ARPGGame.InGameConsole"), true);
            console.GetType().GetMethod("Initialize").Invoke(console, new object[] { null, GameBase.Instance.resources });
            return console;
        }

        static void Run(object console, string command)
        {
            console.GetType().GetMethod("ConsumeCommand").Invoke(console, new object[] { command });
        }

        static bool Var(object console, string name)
        {
            return (bool)console.GetType().GetMethod("GetVar").Invoke(console, new object[] { name });
        }

        [Fact]
        public void AModGivenAtStartBecomesTheDefaultAndUnknownIdsFallBackToIt()
        {
            MakeGame();
            string mod = Path.Combine(dir, "tower");
            Directory.CreateDirectory(mod);
            File.WriteAllText(Path.Combine(mod, "info.xml"), "<dictionary><string name=\"name\">Tower</string></dictionary>");
            var mods = new ModificationList();

            mods.Load(mod);
            // The asserts below require that an unknown id leaves CurrentMod on the default mod
            // rather than failing.
            mods.SetModification("no-such-mod");

            Assert.Equal("tower", mods.DefaultMod.ID);
            Assert.Same(mods.DefaultMod, mods.CurrentMod);
            // The built-in "assets" entry must still be listed next to the loaded mod.
            Assert.Contains(mods.GetModifications(), m => m.ID == "assets");
        }

        [Fact]
        public void PlayersComeBackFromTheSaveFileForm()
        {
            GameBase game = MakeGame("Ann", "Bo");
            game.Players[1].Money = 120;
            game.Players[1].Lives = 4;
            game.Players[0].AddKey(2);
            game.Players[0].GiveUpgradePowerups(new SValue[] { "max-mana", 30 });
            game.Players[0].Mana = 120;
            var svGame = new SObject();
            svGame.Set("players", game.Players.Save());

            // This writes a binary round trip into memory. Position goes back to 0 so the reader
            // starts at the first byte.
            var file = new MemoryStream();
            SValue.SaveStream(svGame, new BinaryWriter(file));
            file.Position = 0;
            GamePlayers loaded = GamePlayers.Load(SValue.LoadStream(new BinaryReader(file)).GetObject().Get("players"), 0, true);

            Assert.Equal("Bo", loaded[1].Name);
            Assert.Equal(PlayerClass.RANGER, loaded[1].Class);
            Assert.Equal(120, loaded[1].Money);
            Assert.Equal(4, loaded[1].Lives);
            Assert.Equal(1, loaded[0].GetKey(2));
            Assert.Equal(120, loaded[0].Mana);
            Assert.True(loaded[1].IsLocalPlayer);
        }

        [Fact]
        public void SaveNamesBecomeSafeFileNames()
        {
            GameBase game = MakeGame("Ann");
            // The slash in "act 1/floor 2" must become an underscore, giving "act 1_floor 2".
            object saver = Activator.CreateInstance(typeof(GameBase).Assembly.GetType("ARPGGame.GameSaver"), game, "act 1/floor 2", 0);

            Assert.Equal("act 1_floor 2", saver.GetType().GetProperty("SaveName").GetValue(saver));
        }

        [Fact]
        public void ConsoleAliasesAndSlashesReachTheVariables()
        {
            MakeGame("Ann");
            object console = MakeConsole();

            // The leading slash and the uppercase alias must still reach drawfps. "godmode 0" must
            // then clear what "iddqd" set.
            Run(console, "/FPS");
            Run(console, "iddqd");
            Run(console, "godmode 0");

            Assert.True(Var(console, "drawfps"));
            Assert.False(Var(console, "godmode"));
        }

        [Fact]
        public void ConsoleGiveCommandsChangeThePlayers()
        {
            GameBase game = MakeGame("Ann", "Bo");
            object console = MakeConsole();
            int lives = game.Players[0].Lives;

            // Per the asserts, the money lands on Players[1], while the key and life land on
            // Players[0]. The non-numeric "givemoney lots" must leave the 30 unchanged.
            Run(console, "givemoney 30");
            Run(console, "givekey 1");
            Run(console, "givelife");
            Run(console, "givemoney lots");

            Assert.Equal(30, game.Players[1].Money);
            Assert.Equal(1, game.Players[0].GetKey(1));
            Assert.Equal(lives + 1, game.Players[0].Lives);
        }

        [Fact]
        public void TheEscapeMenuOffersTheLobbyOnlyToTheHost()
        {
            GameBase game = MakeGame("Ann");
            var factory = new BehaviorFactory();
            // The bank is rebuilt with a factory, and the factory is pointed back at the bank, so
            // each refers to the other.
            game.resources = new ResourceBank(factory, game.resources.Context);
            game.resources.LoadBaseResources();
            factory.ResourceBank = game.resources;
            GameMenu.MenuScale = 4;

            var menu = new EscapeMenu(game, game.resources);

            // In this single-player game, the client widget shows and the host widget stays
            // hidden.
            Assert.True(menu.Document.GetWidget("client").Visible);
            Assert.False(menu.Document.GetWidget("host").Visible);
            Assert.NotNull(menu.GetFunction("quit"));
        }
    }
}
