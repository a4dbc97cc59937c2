using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ARPGGame;
using ARPGGame.Behaviors;
using ARPGGame.WorldItemBehaviors;
using DortaZa;
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using OpenTK;
using Xunit;

namespace Tests
{
    public class BossTests
    {
        // The bank and a campaign level as ClearLevel loads them, with the player spawned at its start.
        static GameBase PlayLevel(string id)
        {
            var game = new GameBase(1280, 720);
            game.GameModifiers = new GameModifiers();
            game.menus = new MenuList(game);
            // The player stands still: no input reaches it.
            game.FreezeControls = true;
            var factory = new BehaviorFactory();
            game.resources = new ResourceBank(factory, new ResourceContext(new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "assets")).FullName));
            factory.ResourceBank = game.resources;
            game.resources.AddCustomResourceLoader(new GibStyleLoader(game.resources));
            game.resources.AddCustomResourceLoader(new SpeechStyleLoader(game.resources));
            var plr = new PlayerInfo("Ann", new SharedPlayerInfo(), PlayerClass.KNIGHT, 0, new PlayerTweakData(null), 0, 0, true);
            game.Players = new GamePlayers(new List<PlayerInfo> { plr });
            plr.Initialize();
            plr.Rejuvenate();
            new EventSystem("LevelLoaded");
            game.physics = new PhysicsSystem(null);
            new EnemyHiveMind(new Camera(1280, 720, 64f, null));
            game.resources.LoadBaseResources();
            typeof(GameBase).Assembly.GetType("ARPGGame.LanguageManager").GetMethod("LoadLanguage").Invoke(null, new object[] {
                SValue.FromXMLString(game.resources.Context.LoadXML("language/english.xml", new ErrorLogger()).ToString()).GetObject() });
            game.lvlList = new LevelList(game.resources.Context, "levels.xml");
            game.lvlList.SetLevel(id, 0, null, null);
            game.world = new WorldNodeLeaf(null, new Point(0, 0));
            game.mapObs = game.lvlList.LoadLevel(game.world, new WorldDrawer(new RenderSettings(), null));
            EnemyHiveMind.Instance.BaseWorld = game.world;
            while (game.world.Parent != null)
                game.world = game.world.Parent;
            Activator.CreateInstance(typeof(GameBase).Assembly.GetType("ARPGGame.ParticleSystem"), game.world);
            new Pathfinder(game.world);
            game.world.Ping(new RectangleF(float.MinValue / 2, float.MinValue / 2, float.MaxValue, float.MaxValue), 0);
            game.world.Update(0);
            game.world.UpdateFinalize();
            plr.LoadingLevel = false;
            game.SpawnPlayer(plr, game.lvlList.StartPoint.Item1);
            return game;
        }

        // Frames of 20 ms in Update's order, until the time is up or the condition holds.
        static void Run(GameBase game, int ms, Func<bool> until = null)
        {
            for (int t = 0; t < ms && (until == null || !until()); t += 20)
            {
                EventSystem.Instance.Update(20);
                game.world.Ping(new RectangleF(float.MinValue / 2, float.MinValue / 2, float.MaxValue, float.MaxValue), DateTime.Now.Ticks);
                Pathfinder.Instance.GridStep(20);
                game.physics.BeginStep(20);
                game.physics.FinishStep();
                game.world.Update(20);
                game.world.UpdateFinalize();
            }
        }

        static List<WorldObject> Objects(GameBase game)
        {
            var all = new List<WorldObject>();
            game.world.ExecuteOnAllChildLeafs(leaf => all.AddRange(leaf.AllItems()));
            return all;
        }

        static List<WorldActor> Actors(GameBase game, string name)
        {
            return Objects(game).OfType<WorldActor>().Where(a => a.Producer != null && a.Producer.Name.Contains(name)).ToList();
        }

        static List<string> Achievements()
        {
            var fired = new List<string>();
            for (int i = 1; i <= 4; i++)
            {
                string name = "killed_boss_" + i;
                EventSystem.Instance.Subscibe(name, () => fired.Add(name));
            }
            return fired;
        }

        // Kills every boss and gives the heralds a second to speak and go.
        static void KillBosses(GameBase game, List<WorldActor> bosses)
        {
            foreach (WorldActor boss in bosses)
            {
                Assert.False(boss.Hit(game.Players[0].Actor, 10));
                Assert.True(((BaseEnemyBehavior)boss.Behavior).Health < 1f);
                Assert.True(boss.Hit(game.Players[0].Actor, 100000));
            }
            Run(game, 1000, () => bosses.All(b => b.IsDisposed));
            Run(game, 1000);
            Assert.All(bosses, b => Assert.True(b.IsDisposed));
            Assert.Empty(Actors(game, "herald_"));
        }

        [Theory]
        [InlineData("level_2", "boss_maggot", false, "killed_boss_1")]
        [InlineData("level_4", "boss_worm", true, null)]
        [InlineData("level_5", "boss_knight", false, "killed_boss_2")]
        [InlineData("level_6", "boss_lich", false, "killed_boss_3")]
        [InlineData("level_7", "boss_dragon", false, "killed_boss_4")]
        public void ABossWakesWhenAPlayerComesNearFightsDiesAndIsHeralded(string level, string boss, bool awakeAtOnce, string achievement)
        {
            GameBase game = PlayLevel(level);
            var fired = Achievements();
            var bosses = Actors(game, boss);
            var starts = bosses.Select(b => b.Position).ToList();
            // Projectiles fly, or a boss swings or has moved.
            Func<bool> fighting = () => Objects(game).OfType<WorldProjectile>().Any()
                || bosses.Where((b, i) => b.Attacking || (b.Position - starts[i]).Length > 0.5f).Any();

            Run(game, 3000);
            Assert.Equal(awakeAtOnce, fighting());

            game.Players[0].Actor.Position = starts[0] + new Vector2(-3f, 0f);
            Run(game, 8000, fighting);
            Assert.True(fighting());
            Assert.Empty(Actors(game, "herald_wake"));

            KillBosses(game, bosses);
            Assert.Equal(achievement == null ? new string[0] : new[] { achievement }, fired);
        }

        [Fact]
        public void TheKnightsLevelAnnouncesWhenItFallsToHalfHealth()
        {
            GameBase game = PlayLevel("level_5");
            var half = Objects(game).OfType<GlobalEventTrigger>().Single(t => t.SerializeParameters().GetString() == "Boss 50%");
            var knight = (BaseEnemyBehavior)Actors(game, "boss_knight")[0].Behavior;

            while (knight.Health > 0.5f)
            {
                Assert.Equal(1, half.TriggerTimes);
                knight.Actor.Hit(game.Players[0].Actor, 5);
                Run(game, 20);
            }
            Assert.Equal(0, half.TriggerTimes);
        }
    }
}
