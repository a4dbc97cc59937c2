using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using ARPGGame;
using ARPGGame.Behaviors;
using ARPGGame.Behaviors.Players;
using ARPGGame.ScriptNodes;
using ARPGGame.WorldItemBehaviors;
using DortaZa;
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using OpenTK;
using Xunit;

namespace Tests
{
    public class CompositeEnemyTests
    {
        // The third level as the game starts it from its file ("l levels/level_3.xml"), with a warlock in it (a knight
        // would block blows from the front).
        static GameBase PlayThirdLevel()
        {
            var game = new GameBase(1280, 720);
            game.GameModifiers = new GameModifiers();
            game.FreezeControls = true;
            var factory = new BehaviorFactory();
            game.resources = new ResourceBank(factory, new ResourceContext(new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "assets")).FullName));
            factory.ResourceBank = game.resources;
            game.resources.AddCustomResourceLoader(new GibStyleLoader(game.resources));
            game.resources.AddCustomResourceLoader(new SpeechStyleLoader(game.resources));
            var player = new PlayerInfo("Ann", new SharedPlayerInfo(), PlayerClass.WARLOCK, 0, new PlayerTweakData(null), 0, 0, true);
            game.Players = new GamePlayers(new List<PlayerInfo> { player });
            player.Initialize();
            new EventSystem("LevelLoaded");
            game.physics = new PhysicsSystem(null);
            new EnemyHiveMind(new Camera(1280, 720, 64f, null));
            EnemyHiveMind.Random = new System.Random(7);
            game.resources.LoadBaseResources();
            // Player damage asks the console whether god mode is on.
            Type console = typeof(GameBase).Assembly.GetType("ARPGGame.InGameConsole");
            console.GetField("Instance").SetValue(null, Activator.CreateInstance(console, true));
            console.GetMethod("Initialize").Invoke(console.GetField("Instance").GetValue(null), new object[] { null, game.resources });
            game.lvlList = new LevelList(game.resources.Context, "levels.xml");
            game.lvlList.SetStart("levels/level_3.xml");
            game.world = new WorldNodeLeaf(null, new Point(0, 0));
            game.mapObs = game.lvlList.LoadLevel(game.world, new WorldDrawer(new RenderSettings(), null));
            game.spawnPos = game.lvlList.StartPoint.Item1;
            EnemyHiveMind.Instance.BaseWorld = game.world;
            while (game.world.Parent != null)
                game.world = game.world.Parent;
            new Pathfinder(game.world);
            Activator.CreateInstance(typeof(GameBase).Assembly.GetType("ARPGGame.ParticleSystem"), game.world);
            player.LoadingLevel = false;
            player.Rejuvenate();
            game.SpawnPlayer(player, game.spawnPos);
            game.world.Ping(new RectangleF(float.MinValue / 2, float.MinValue / 2, float.MaxValue, float.MaxValue), 0);
            game.world.Update(0);
            game.world.UpdateFinalize();
            return game;
        }

        // The steps of GameBase.Update and Draw that move the world on, in 20 ms frames.
        static void Run(GameBase game, int ms, Action eachFrame = null)
        {
            for (; ms > 0; ms -= 20)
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
                eachFrame?.Invoke();
            }
        }

        static List<WorldObject> Objects(GameBase game)
        {
            var all = new List<WorldObject>();
            game.world.ExecuteOnAllChildLeafs(leaf => all.AddRange(leaf.AllItems()));
            return all;
        }

        static WorldActor Enemy(GameBase game, string name)
        {
            return Objects(game).OfType<WorldActor>().Single(a => a.Producer.Name == "actors/enemies/" + name + ".xml");
        }

        static IEnumerable<WorldProjectile> Shots(GameBase game, WorldActor owner, int damage)
        {
            return Objects(game).OfType<WorldProjectile>().Where(p => p.Owner == owner && p.Damage == damage);
        }

        static IEnumerable<WorldActor> Bats(GameBase game)
        {
            return Objects(game).OfType<WorldActor>().Where(a => a.Producer.Name == "actors/enemies/bat.xml");
        }

        static bool Suffers(GameBase game, string buff)
        {
            var buffs = (List<IBuff>)typeof(PlayerActorBehavior).GetField("_activeHitEffects", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.Players[0].Actor.Behavior);
            return buffs.Any(b => b.EffectId == game.resources.GetResource<CustomBuffProducer>(buff).Id);
        }

        // The player's spawn guard (1 s) runs out at the start before they step up to the enemy.
        static WorldActor Meet(GameBase game, string name, float x, float y)
        {
            Run(game, 1000);
            game.Players[0].Actor.Position = new Vector2(x, y);
            return Enemy(game, name);
        }

        [Fact]
        public void TheThirdLevelPlacesEachCompositeEnemyAndTwoBombsWithLiveBodies()
        {
            GameBase game = PlayThirdLevel();

            var enemies = Objects(game).OfType<WorldActor>().Where(a => a.Behavior is BaseEnemyBehavior).ToList();
            Assert.Equal(new Vector2(-8, 5), game.spawnPos);
            Assert.Equal(new[] { "brute", "imp", "sentry", "totem", "warlock" }, enemies.Where(e => e.Behavior.GetType().Name == "CompositeActorBehavior")
                .Select(e => e.Producer.Name.Substring("actors/enemies/composite_".Length).Replace(".xml", "")).OrderBy(n => n));
            Assert.Equal(2, enemies.Count(e => e.Behavior.GetType().Name == "BombActorBehavior"));
            Assert.Equal(7, enemies.Count);
            Assert.All(enemies, e => Assert.True(e.PhysicsBody.Enabled));
            Assert.Equal(4, Objects(game).OfType<PathNode>().Count(n => n.Enabled));
            Assert.Equal("level_4", Objects(game).OfType<LevelExitArea>().Single().Parameters[0].Value);
        }

        [Fact]
        public void TheSentryShootsAFanBlinksAwayFromACloseTargetAndSpews()
        {
            GameBase game = PlayThirdLevel();
            WorldActor sentry = Meet(game, "composite_sentry", 8.5f, -6.5f);
            Vector2 home = sentry.Position;
            int fan = 0;
            var spray = new HashSet<WorldProjectile>();

            Run(game, 6000, () => { fan = Math.Max(fan, Shots(game, sentry, 6).Count()); spray.UnionWith(Shots(game, sentry, 4)); });

            Assert.Equal(3, fan);
            Assert.True(spray.Count > 1);
            Assert.Equal(3f, (sentry.Position - home).Length, 1);
        }

        [Fact]
        public void TheWarlockHealsNovasTeleportsToAPathNodeSummonsTwiceAndStrikesBack()
        {
            GameBase game = PlayThirdLevel();
            PlayerInfo plr = game.Players[0];
            WorldActor warlock = Meet(game, "composite_warlock", -1f, -5f);
            for (int i = 0; i < 10; i++)
                warlock.Hit(plr.Actor, 2);
            float hurt = warlock.Behavior.Health;
            int nova = 0;
            var nodes = Objects(game).OfType<PathNode>().Select(n => n.Position).ToList();

            Assert.True(plr.Health < plr.MaxHealth);
            Assert.True(Suffers(game, "buffs/slow.xml"));
            Run(game, 2600);
            Assert.Equal(hurt + 0.2f, warlock.Behavior.Health, 3);
            Run(game, 4000, () => nova = Math.Max(nova, Shots(game, warlock, 6).Count()));
            Assert.Equal(8, nova);
            Assert.Contains(warlock.Position, nodes);
            Assert.Equal(2, Bats(game).Count());
            Run(game, 12000, plr.Rejuvenate);
            Assert.Equal(4, Bats(game).Count());
        }

        [Fact]
        public void TheTotemRaisesTheAlarmOnceSlowsMarksTheGroundWhirlsAndShrugsOffBlows()
        {
            GameBase game = PlayThirdLevel();
            PlayerInfo plr = game.Players[0];
            WorldActor totem = Meet(game, "composite_totem", -6.5f, -4.5f);
            bool marked = false, fixedInPlace = false;
            var seekers = new HashSet<WorldProjectile>();

            Run(game, 600);
            Assert.InRange((Bats(game).Single().Position - new Vector2(-4, -9)).Length, 0f, 0.5f);
            Run(game, 1500);
            Assert.True(Suffers(game, "buffs/slow.xml"));
            Run(game, 3500, () =>
            {
                plr.Rejuvenate();
                marked |= Objects(game).OfType<WorldEffect>().Any(e => (e.Position - plr.Actor.Position).Length < 0.3f);
                fixedInPlace |= totem.PhysicsBody.IsStatic;
                seekers.UnionWith(Shots(game, totem, 5));
            });
            Assert.True(marked);
            Assert.True(fixedInPlace);
            Assert.True(seekers.Count > 1);
            Assert.Single(Bats(game));

            totem.Hit(plr.Actor, 10);
            Assert.Equal(1f - 6f / 80f, totem.Behavior.Health, 3);
        }

        [Fact]
        public void TheBruteHitsAndWhirlsAndTheImpHitsThenBlowsItselfUp()
        {
            GameBase game = PlayThirdLevel();
            PlayerInfo plr = game.Players[0];
            WorldActor brute = Meet(game, "composite_brute", 5.5f, 3.5f);
            var blows = new List<int>();
            int health = plr.Health;
            Action taken = () => { if (plr.Health != health) blows.Add(health - plr.Health); health = plr.Health; };

            Run(game, 5000, taken);
            Assert.Contains(8, blows);
            Assert.Contains(3, blows);
            brute.Hit(plr.Actor, 1000);
            Run(game, 20);

            WorldActor imp = Enemy(game, "composite_imp");
            plr.Actor.Position = imp.Position + new Vector2(0f, 1.5f);
            blows.Clear();
            Run(game, 3000, taken);
            Assert.Contains(4, blows);
            Assert.Contains(blows, b => b >= 15);
            Assert.DoesNotContain(imp, Objects(game));
        }

        [Fact]
        public void ABombBurstsBesideAPlayerWhoStaysCloseAndSetsThemAlight()
        {
            GameBase game = PlayThirdLevel();
            PlayerInfo plr = game.Players[0];
            Run(game, 1000);
            WorldActor bomb = Objects(game).OfType<WorldActor>().Single(a => a.Producer.Name == "actors/enemies/bomb.xml" && a.Position.X > 0);
            plr.Actor.Position = bomb.Position + new Vector2(0f, 2f);

            Run(game, 2000);
            Assert.Contains(bomb, Objects(game));
            plr.Actor.Position = bomb.Position + new Vector2(0f, 1f);
            Run(game, 1000);
            Assert.DoesNotContain(bomb, Objects(game));
            Assert.True(Suffers(game, "buffs/burn.xml"));
        }

        [Fact]
        public void EveryCompositeEnemyAndBombTakesDamageDropsWhatItCarriesAndDies()
        {
            GameBase game = PlayThirdLevel();
            PlayerInfo plr = game.Players[0];
            var enemies = Objects(game).OfType<WorldActor>().Where(a => a.Behavior is BaseEnemyBehavior).ToList();
            int items = Objects(game).OfType<WorldItem>().Count();

            foreach (var e in enemies)
            {
                e.Hit(plr.Actor, 8);
                Assert.InRange(e.Behavior.Health, 0.01f, 0.99f);
            }
            Run(game, 20);
            // Only the imp has its drop due: a coin for every 5 points of damage.
            Assert.Equal(items + 1, Objects(game).OfType<WorldItem>().Count());
            foreach (var e in enemies)
                e.Hit(plr.Actor, 1000);
            Run(game, 20);
            Assert.Empty(enemies.Intersect(Objects(game)));
        }
    }
}
