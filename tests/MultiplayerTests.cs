/*
 * Covers player handling for local and networked play. MakeGame builds a GameBase with modifiers
 * and a resource bank over the assets folder, and MakePlayers lays out players as the lobby does.
 * The network test hosts on a fixed port while MultiplayerTestClient joins from a second
 * application domain, which keeps its own static Network state. Both sides start Network from the
 * same Settings and handler types. Dispose shuts down the host network and unloads the client
 * domain if one was made.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using ARPGGame;
using DortaZa;
using DortaZa.Drawing;
using DortaZa.Networking;
using SDL2;
using Xunit;

namespace Tests
{
    /// <summary>A joining game in its own application domain, so that it has its own Network.</summary>
    public class MultiplayerTestClient : MarshalByRefObject
    {
        /// <summary>
        /// Set by the join callback and read across the domain boundary by the host test.
        /// </summary>
        public bool Joined;

        public void Join(int port)
        {
            // Network is started in this domain with the same settings and handlers as the host.
            Network.Initialize(MultiplayerTests.Settings, MultiplayerTests.Handlers);
            Network.JoinGame("test", "127.0.0.1", port, () => Joined = true, (peer, reason) => { });
        }

        public void Update() { Network.Update(); }

        public void Send(string name, object[] args) { Network.SendToAll(name, args); }

        public void ShutDown() { Network.ShutDown(); }
    }

    public class MultiplayerTests : IDisposable
    {
        public static readonly XDocument Settings = XDocument.Parse("<network><connect-timeout>3000</connect-timeout></network>");
        /// <summary>
        /// The handler types are looked up by name in the game assembly; a name that is not found
        /// leaves null in the array.
        /// </summary>
        public static readonly Type[] Handlers = Array.ConvertAll(new[] { "SystemHandler", "WorldHandler", "PlayerHandler", "UnitHandler" },
            name => typeof(GameBase).Assembly.GetType("ARPGGame.Networking." + name));

        AppDomain domain;

        static GameBase MakeGame()
        {
            var game = new GameBase(1280, 720);
            game.GameModifiers = new GameModifiers();
            game.resources = new ResourceBank(null, new ResourceContext(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "assets")));
            return game;
        }

        /// <summary>Players as the lobby makes them: local co-op gives each slot its own controls.</summary>
        static GamePlayers MakePlayers(int count, bool local, int myPeerId)
        {
            var shared = new SharedPlayerInfo();
            var list = new List<PlayerInfo>();
            for (int i = 0; i < count; i++)
                list.Add(new PlayerInfo("Player " + (i + 1), shared, PlayerClass.KNIGHT, i, new PlayerTweakData(null), local ? i : 0, i, local || myPeerId == i));
            return new GamePlayers(list);
        }

        static IPlayerControls KeyboardControls(PlayerKeyboardControlBinding binding, KeyboardState keyboard)
        {
            Type type = typeof(GameBase).Assembly.GetType("ARPGGame.PlayerKeyboardControls");
            // The keyboard controls type is created by reflection with a binding and the shared
            // keyboard state.
            return (IPlayerControls)Activator.CreateInstance(type, binding, keyboard);
        }

        public void Dispose()
        {
            Network.ShutDown(true);
            if (domain != null)
                AppDomain.Unload(domain);
        }

        [Fact]
        public void LocalPlayersEachMoveByTheControlsOfTheirOwnSlot()
        {
            GameBase game = MakeGame();
            var keyboard = new KeyboardState();
            var second = new PlayerKeyboardControlBinding();
            // Only the second binding maps Up to I; the first keeps its defaults.
            second.SetBinding(ControllerAction.Up, Keys.I);
            game.Controls = new GameControls();
            game.Controls.PlayerControls = new[] { KeyboardControls(new PlayerKeyboardControlBinding(), keyboard), KeyboardControls(second, keyboard) };
            game.Players = MakePlayers(2, true, 0);

            keyboard[(SDL.SDL_Scancode)Keys.I] = true;
            foreach (IPlayerControls controls in game.Controls.PlayerControls)
                controls.Update(16);

            Assert.Equal(0f, game.Players[0].Controls.Direction.Y);
            // Up gives a Y direction of -1.
            Assert.Equal(-1f, game.Players[1].Controls.Direction.Y);
        }

        [Fact]
        public void AJoinedPlayersMessageIsAppliedToThatPlayerOnTheHost()
        {
            GameBase game = MakeGame();
            game.Players = MakePlayers(2, false, 0);
            Network.Initialize(Settings, Handlers);
            Network.HostGame("test", 39511, (peer, reason) => { });
            domain = AppDomain.CreateDomain("joining", null, AppDomain.CurrentDomain.SetupInformation);
            var client = (MultiplayerTestClient)domain.CreateInstanceAndUnwrap(typeof(MultiplayerTestClient).Assembly.FullName, typeof(MultiplayerTestClient).FullName);
            client.Join(39511);

            var time = Stopwatch.StartNew();
            bool sent = false;
            // Loops until player 1 has money or five seconds pass.
            while (game.Players[1].Money == 0 && time.ElapsedMilliseconds < 5000)
            {
                if (client.Joined && !sent)
                {
                    // The message is sent once, as soon as the client reports it has joined.
                    client.Send("ChangeMoney", new object[] { 25 });
                    sent = true;
                }
                Network.Update();
                // The client is pumped only until its message is sent, while the host keeps
                // updating to receive it.
                if (!sent)
                    client.Update();
                Thread.Sleep(5);
            }
            client.ShutDown();

            Assert.Equal(25, game.Players[1].Money);
            // The money lands on slot 1, the joined client's player, and player 0 is untouched.
            Assert.Equal(0, game.Players[0].Money);
        }

        [Fact]
        public void ALeavingPlayerKeepsTheSlotAndRejoinsByName()
        {
            MakeGame();
            GamePlayers players = MakePlayers(2, false, 0);

            // Slot 1 drops out, but its PlayerInfo is kept and marked as disconnected.
            PlayerInfo left = players.PlayerDisconnected(1);

            Assert.True(left.Disconnected);
            // The slot is held for its old player, so a new name can neither take it nor drop in.
            Assert.Null(players.MakeNewPlayer(1, "Other"));
            Assert.Null(players.GetDropinPlayer(1, "Other"));
            // Rejoining under the old name returns the same PlayerInfo.
            Assert.Same(left, players.GetDropinPlayer(1, "Player 2"));
        }
    }
}
