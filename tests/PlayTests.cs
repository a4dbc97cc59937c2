/*
 * Runs the game's own systems without a window to test level loading, respawning, health, damage
 * statistics, money, keys, shop prices and difficulty scaling. MakeGame builds a bare game with
 * one player and a resource bank rooted at the assets folder next to the test binaries. LoadLevel
 * adds the event system, physics, hive mind, pathfinder and particle system, then loads a campaign
 * level, and PlayLevel spawns the player into it. Run moves the world on in fixed 20 ms frames.
 * Later code reaches several systems through their static Instance right after a bare constructor
 * call, so the order of construction in LoadLevel matters and every test shares that global state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ARPGGame;
using ARPGGame.Behaviors;
using ARPGGame.ScriptNodes;
using ARPGGame.WorldItemBehaviors;
using DortaZa;
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using OpenTK;
using Xunit;

namespace Tests
{
    public class PlayTests
    {
        /// <summary>
        /// Builds only what a PlayerInfo needs: a 1280x720 game, default modifiers, a resource bank
        /// and one player at index 0. The bank and the behavior factory refer to each other, so the
        /// factory gets its bank only after the bank exists. The local flag is passed to the player
        /// unchanged, and the money test passes false.
        /// </summary>
        internal static GameBase MakeGame(PlayerClass pc, bool local = true)
        {
            var game = new GameBase(1280, 720);
            game.GameModifiers = new GameModifiers();
            var factory = new BehaviorFactory();
            // A full path, as the game gives it: resources are named by their path relative to this one.
            game.resources = new ResourceBank(factory, new ResourceContext(new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "assets")).FullName));
            factory.ResourceBank = game.resources;
            game.resources.AddCustomResourceLoader(new GibStyleLoader(game.resources));
            var player = new PlayerInfo("Ann", new SharedPlayerInfo(), pc, 0, new PlayerTweakData(null), 0, 0, local);
            game.Players = new GamePlayers(new List<PlayerInfo> { player });
            player.Initialize();
            game.menus = new MenuList(game);
            return game;
        }

        // The bank as InitializeResources fills it, and a campaign level (the first one unless named) as ClearLevel loads it.
        internal static GameBase LoadLevel(PlayerClass pc, string id = null)
        {
            GameBase game = MakeGame(pc);
            // Nothing keeps this reference, because Run later reaches the event system through
            // EventSystem.Instance.
            new EventSystem("LevelLoaded");
            game.physics = new PhysicsSystem(null);
            // The hive mind is likewise reached later through EnemyHiveMind.Instance; its camera
            // has the same 1280x720 size as the game.
            new EnemyHiveMind(new Camera(1280, 720, 64f, null));
            // A fixed seed of 7 makes enemy choices repeat from run to run, so counts and
            // positions asserted after running stay stable.
            EnemyHiveMind.Random = new System.Random(7);
            game.resources.AddCustomResourceLoader(new SpeechStyleLoader(game.resources));
            game.resources.LoadBaseResources();
            game.lvlList = new LevelList(game.resources.Context, "levels.xml");
            // A null id falls back to the list's StartLevel, which the first test expects to be
            // "level_1".
            game.lvlList.SetLevel(id ?? game.lvlList.StartLevel, 0, null, null);
            game.world = new WorldNodeLeaf(null, new Point(0, 0));
            game.mapObs = game.lvlList.LoadLevel(game.world, new WorldDrawer(new RenderSettings(), null));
            game.spawnPos = game.lvlList.StartPoint.Item1;
            EnemyHiveMind.Instance.BaseWorld = game.world;
            // As Update does first: the level spreads over several leaves under one root.
            while (game.world.Parent != null)
                game.world = game.world.Parent;
            new Pathfinder(game.world);
            // The particle system is created by reflection from its type name, with the root world
            // as its only constructor argument.
            Activator.CreateInstance(typeof(GameBase).Assembly.GetType("ARPGGame.ParticleSystem"), game.world);
            // CheckFinishedLoading wakes the whole world and runs it once before the players spawn.
            WakeAndRunOnce(game);
            return game;
        }

        static void WakeAndRunOnce(GameBase game)
        {
            // The rectangle starts at half of float.MinValue and is float.MaxValue wide, so it
            // spans about -1.7e38 to +1.7e38 and covers every finite position. A width of twice
            // MaxValue would overflow to infinity, and starting at MinValue would end the
            // rectangle at 0.
            game.world.Ping(new RectangleF(float.MinValue / 2, float.MinValue / 2, float.MaxValue, float.MaxValue), 0);
            game.world.Update(0);
            game.world.UpdateFinalize();
        }

        // A level as a test plays it: the player at its start, taking no input, with the console and the language loaded.
        internal static GameBase PlayLevel(string id, PlayerClass pc)
        {
            GameBase game = LoadLevel(pc, id);
            game.FreezeControls = true;
            // Player damage asks the console whether god mode is on.
            Type console = typeof(GameBase).Assembly.GetType("ARPGGame.InGameConsole");
            // Passing true to Activator.CreateInstance allows a non-public constructor; the new
            // console is stored in the type's static Instance field.
            console.GetField("Instance").SetValue(null, Activator.CreateInstance(console, true));
            console.GetMethod("Initialize").Invoke(console.GetField("Instance").GetValue(null), new object[] { null, game.resources });
            // The language XML is loaded as a document, turned back into text and parsed as an
            // SValue, and its root object is handed to LoadLanguage.
            typeof(GameBase).Assembly.GetType("ARPGGame.LanguageManager").GetMethod("LoadLanguage").Invoke(null, new object[] {
                SValue.FromXMLString(game.resources.Context.LoadXML("language/english.xml", new ErrorLogger()).ToString()).GetObject() });
            PlayerInfo plr = game.Players[0];
            // The loading flag is cleared and the player is restored to full state before
            // spawning, as the checkpoint and damage tests also do.
            plr.LoadingLevel = false;
            plr.Rejuvenate();
            game.SpawnPlayer(plr, game.spawnPos);
            // A second wake runs the newly spawned player actor once, as the first wake did for
            // the level.
            WakeAndRunOnce(game);
            return game;
        }

        // The steps of GameBase.Update and Draw that move the world on, in 20 ms frames, until the time is up or the
        // condition holds.
        internal static void Run(GameBase game, int ms, Action eachFrame = null, Func<bool> until = null)
        {
            // The time drops by 20 each frame, so ms = 50 gives three frames (at 50, 30 and 10).
            // The condition is tested before every frame, including the first, so a condition that
            // already holds runs nothing.
            for (; ms > 0 && (until == null || !until()); ms -= 20)
            {
                EventSystem.Instance.Update(20);
                game.world.Ping(new RectangleF(float.MinValue / 2, float.MinValue / 2, float.MaxValue, float.MaxValue), DateTime.Now.Ticks);
                Pathfinder.Instance.GridStep(20);
                game.physics.BeginStep(20);
                game.physics.FinishStep();
                game.world.Update(20);
                game.world.UpdateFinalize();
                Pathfinder.Instance.BeginPathfindStep();
                Pathfinder.Instance.FinishPathfindStep();
                // The per-frame callback runs after every system has stepped, so it sees the world
                // as this frame left it.
                eachFrame?.Invoke();
            }
        }

        /// <summary>
        /// Gathers items from every leaf under the given node, so passing the root covers the whole
        /// level. The result is a new list, a snapshot that does not follow later changes.
        /// </summary>
        internal static List<WorldObject> Objects(WorldNode world)
        {
            var all = new List<WorldObject>();
            world.ExecuteOnAllChildLeafs(leaf => all.AddRange(leaf.AllItems()));
            return all;
        }

        [Fact]
        public void TheFirstCampaignLevelLoadsWithItsStartItemsAndEnemiesWhoseBodiesAreOn()
        {
            GameBase game = LoadLevel(PlayerClass.KNIGHT);

            // Enemies are told apart from other actors only by their behavior deriving from
            // BaseEnemyBehavior.
            var enemies = Objects(game.world).OfType<WorldActor>().Where(a => a.Behavior is BaseEnemyBehavior).ToList();
            Assert.Equal("level_1", game.lvlList.LevelID);
            Assert.Equal(new Vector2(-7, 0), game.spawnPos);
            Assert.Equal(10, enemies.Count);
            // The bodies are expected to be enabled because LoadLevel has already woken the world
            // and run it once.
            Assert.All(enemies, e => Assert.True(e.PhysicsBody.Enabled));
            Assert.Equal(20, Objects(game.world).OfType<WorldItem>().Count());
        }

        [Fact]
        public void APlayerWhoDiesAfterACheckpointRespawnsThere()
        {
            GameBase game = LoadLevel(PlayerClass.WARLOCK);
            PlayerInfo plr = game.Players[0];
            plr.Lives = 3;
            plr.LoadingLevel = false;
            game.SpawnPlayer(plr, game.GetSpawnPos(plr));

            // The level is expected to hold exactly one checkpoint; Single throws if there are
            // none or several.
            Objects(game.world).OfType<Checkpoint>().Single().Execute();
            plr.ChangeHealth(-plr.Health);
            game.PlayerDeath(plr.PeerID, 500);
            // PlayerDeath is called first with 500 and then with 0, and the asserts describe the
            // state after the second call: alive at the checkpoint with one life used.
            game.PlayerDeath(plr.PeerID, 0);

            Assert.False(plr.Dead);
            Assert.Equal(2, plr.Lives);
            Assert.Equal(new Vector2(12, 3), plr.Actor.Position);
        }

        [Fact]
        public void PlayerHealthStaysBetweenNoneAndTheClassMaximumAndNoneIsDeath()
        {
            PlayerInfo knight = MakeGame(PlayerClass.KNIGHT).Players[0];

            knight.ChangeHealth(500);
            // Adding 500 stops at the knight's maximum of 120. Taking 119 leaves 1, so the knight
            // is still alive, and taking 50 more stops at 0 rather than -49 and marks the knight
            // dead.
            Assert.Equal(120, knight.Health);
            knight.ChangeHealth(-119);
            Assert.False(knight.Dead);
            knight.ChangeHealth(-50);
            Assert.Equal(0, knight.Health);
            Assert.True(knight.Dead);
        }

        [Fact]
        public void APlayersHitsOnEnemiesCountAsDamageDone()
        {
            GameBase game = LoadLevel(PlayerClass.WARLOCK);
            PlayerInfo plr = game.Players[0];
            plr.LoadingLevel = false;
            game.SpawnPlayer(plr, game.GetSpawnPos(plr));
            var enemies = Objects(game.world).OfType<WorldActor>().Where(a => a.Behavior is BaseEnemyBehavior).ToList();

            enemies[0].Hit(plr.Actor, 3, null, true);
            // This hit has no source actor, so its 5 points are not credited to anyone and the
            // total stays 3.
            enemies[1].Hit(null, 5, null, true);

            Assert.Equal(3, plr.Statistics.TotalDamageDone());
        }

        /// <summary>
        /// A subclass that exposes the protected DoPickup and builds its data in code, with an
        /// amount plus pickup sound and particle references. It reads GameBase.Instance.resources,
        /// so a game must already exist, as the money test makes one first.
        /// </summary>
        class Money : WorldItemMoneyBehavior
        {
            public Money(int amount) : base(new BehaviorData("money", Data(amount), new Dictionary<string, SObject>()), GameBase.Instance.resources) { }

            static SObject Data(int amount)
            {
                var data = new SObject();
                data.Set("amount", amount);
                data.Set("pickup-snd", "sound/items.xml:money");
                data.Set("pickup-particle", "effects/particles.xml:pickup");
                return data;
            }

            public bool Take(PlayerInfo plr) { return DoPickup(plr); }
        }

        [Fact]
        public void MoneyPickedUpIsScaledByTheDifficultyButIsNeverLessThanOne()
        {
            PlayerInfo plr = MakeGame(PlayerClass.RANGER, false).Players[0];
            // With a multiplier of 0.8, 10 becomes 8 and 1 becomes 0.8, which is raised to the
            // floor of one, so the total is 9.
            new EnemyHiveMind(null).MoneyMultiplier = 0.8f;

            Assert.True(new Money(10).Take(plr));
            new Money(1).Take(plr);

            Assert.Equal(9, plr.Money);
        }

        [Fact]
        public void AKeyOpensOnlyDoorsOfItsOwnTypeAndIsUsedUp()
        {
            PlayerInfo plr = MakeGame(PlayerClass.THIEF).Players[0];

            // Keys are identified by an integer type, and only type 0 is added here.
            plr.AddKey(0);

            Assert.False(plr.HasKey(1));
            Assert.False(plr.ConsumeKey(1));
            Assert.True(plr.ConsumeKey(0));
            Assert.False(plr.HasKey(0));
        }

        [Fact]
        public void CollectablesLowerShopPricesByHalfAPercentEach()
        {
            PlayerInfo plr = MakeGame(PlayerClass.WIZARD).Players[0];
            // PriceMultiplier is private and static, so it is found by reflection with the
            // matching binding flags.
            var price = typeof(ARPGGame.Menus.ShopMenu).GetMethod("PriceMultiplier", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

            plr.Collectables = 100;

            // The expected 121 matches 0.995 raised to the 100th power, about 0.606, times 200 =
            // 121.2, truncated by the int cast. A flat 50% cut would give 100.
            Assert.Equal(121, (int)(200 * (float)price.Invoke(null, new object[] { plr })));
        }

        [Fact]
        public void HardDifficultyMakesEnemiesTougherAndAddedPlayersScaleHealth()
        {
            GameBase game = MakeGame(PlayerClass.PRIEST);
            // Configure writes into EnemyHiveMind.Instance, so a hive mind must exist before it
            // runs.
            new EnemyHiveMind(null);
            XDocument general = game.resources.Context.LoadXML("tweak/general.xml", new ErrorLogger());

            DifficultyTweakData.Configure(general, Difficulty.HARD);
            Assert.Equal(1.5f, EnemyHiveMind.Instance.EnemyHealthAll);
            Assert.Equal(1.5f, EnemyHiveMind.Instance.EnemyDamageMultiplier);
            Assert.Equal(1f, EnemyHiveMind.Instance.EnemyHealthMultiplier);

            // Adding a second player and configuring again changes the per-player health
            // multiplier from 1 to 1.5. The figures come from tweak/general.xml.
            game.Players = new GamePlayers(new List<PlayerInfo> { game.Players[0], new PlayerInfo("Bo", new SharedPlayerInfo(), PlayerClass.KNIGHT, 0, new PlayerTweakData(null), 1, 1, true) });
            DifficultyTweakData.Configure(general, Difficulty.EASY);
            Assert.Equal(0.75f, EnemyHiveMind.Instance.EnemyHealthAll);
            Assert.Equal(1.5f, EnemyHiveMind.Instance.EnemyHealthMultiplier, 2);
        }
    }
}
