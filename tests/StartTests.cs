/*
 * Tests start-up behaviour of the main game class without ever running its constructor. The first
 * test checks that the username falls back to the game's own name when Steam reports no user. The
 * second checks that options saved by OptionsMenu.SaveOptions are written to config.xml and that
 * the non-public LoadControl reads the control bindings back. Each test runs with a fresh
 * temporary folder's bin subfolder as the current directory, and Dispose restores the old
 * directory and deletes the folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using ARPGGame;
using ARPGGame.Menus;
using DortaZa;
using Xunit;

namespace Tests
{
    public class StartTests : IDisposable
    {
        readonly string oldDir = Directory.GetCurrentDirectory();
        readonly string dir = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));

        // The game class opens its window in its constructor, so it is made without running it.
        static readonly Type GameType = typeof(GamePlayers).Assembly.GetType("ARPGGame.ARPGGame");

        /// <summary>
        /// GetUninitializedObject skips every constructor, so all fields start at their defaults.
        /// Only the static Instance and the Username field are then filled in by reflection.
        /// </summary>
        static object NewGame(string username)
        {
            object game = FormatterServices.GetUninitializedObject(GameType);
            GameType.GetField("Instance").SetValue(null, game);
            GameType.GetField("Username").SetValue(game, username);
            return game;
        }

        public StartTests()
        {
            // Working from a bin subfolder puts the "../config.xml" read below inside the
            // temporary folder, so Dispose removes it.
            Directory.CreateDirectory(Path.Combine(dir, "bin"));
            Directory.SetCurrentDirectory(Path.Combine(dir, "bin"));
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void WithoutASteamUserTheGamesUsernameIsTheName()
        {
            NewGame("carol");
            // Clearing the user variable before Initialize makes Steam report a null username,
            // which is the case where GamePlayers.UserName must return the game's Username.
            Environment.SetEnvironmentVariable("STEAM_STANDIN_USER", null);
            SteamManager.Initialize(null);
            Assert.Null(SteamManager.Steam.Username);
            Assert.Equal("carol", GamePlayers.UserName);
        }

        [Fact]
        public void SavedOptionsReadBackAtTheNextStart()
        {
            object game = NewGame("carol");
            var keyboard = new PlayerKeyboardControlBinding();
            keyboard.SetBinding(ControllerAction.Potion, Keys.G);
            // Four bindings are supplied, a keyboard for the first player and null bindings for
            // the other three. The Player1 and Player2 elements read back later come from this
            // array.
            GameType.GetField("ControlBindings").SetValue(game, new IPlayerControlBinding[] {
                keyboard, new PlayerNullControlBinding(), new PlayerNullControlBinding(), new PlayerNullControlBinding() });
            GameType.GetProperty("Width").SetValue(game, 1024);
            GameType.GetProperty("Height").SetValue(game, 768);
            // Builds a GameBase whose drawer has a ShadowQuality of 1, the value the saved
            // Graphics section is expected to contain.
            new GameBase(1024, 768).WorldDrawer = new WorldDrawer(new RenderSettings { ShadowQuality = 1 }, new MenuDrawer());

            OptionsMenu.SaveOptions();

            XElement options = XDocument.Load("../config.xml").Root;
            Assert.Equal("1024", options.Element("Graphics").Element("Resolution").Element("Width").Value);
            Assert.Equal("1", options.Element("Graphics").Element("ShadowQuality").Value);
            Assert.Equal("carol", options.Element("Game").Element("Username").Value);
            // LoadControl is a private instance method. It is invoked on the uninitialised game
            // with one Controls element at a time, and returns the binding that element describes.
            MethodInfo loadControl = GameType.GetMethod("LoadControl", BindingFlags.NonPublic | BindingFlags.Instance);
            var player1 = (PlayerKeyboardControlBinding)loadControl.Invoke(game, new object[] { options.Element("Controls").Element("Player1") });
            Assert.Equal(Keys.G, player1.ActionToKey(ControllerAction.Potion));
            // A null binding must survive the save and come back as a PlayerNullControlBinding
            // rather than a keyboard one.
            Assert.IsType<PlayerNullControlBinding>(loadControl.Invoke(game, new object[] { options.Element("Controls").Element("Player2") }));
        }
    }
}
