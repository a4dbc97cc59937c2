/*
 * Checks that each player class can buy, in order, the shared upgrades that switch on its skill
 * flags, and that a thief's two knife attacks kill a tick standing one unit ahead of her. Both
 * tests start from the game that PlayTests.MakeGame builds. The knife test then sets up physics,
 * enemy AI, Steam, language, achievements and base resources by hand. After that it spawns the
 * player into an empty world leaf and runs one frame before placing the tick.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ARPGGame;
using ARPGGame.Behaviors;
using ARPGGame.Menus;
using ARPGGame.WorldItemBehaviors;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using OpenTK;
using Xunit;

namespace Tests
{
    public class SkillUpgradeTests
    {
        /// <summary>
        /// Creates an EventSystem for the "LevelLoaded" event before the game is built, then
        /// returns the game's first player, passing the class and local flag straight to
        /// PlayTests.MakeGame.
        /// </summary>
        static PlayerInfo MakePlayer(PlayerClass pc, bool local)
        {
            new EventSystem("LevelLoaded");
            return PlayTests.MakeGame(pc, local).Players[0];
        }

        /// <summary>
        /// Each row lists the flags that must start false and end true, and the upgrade IDs bought
        /// in the order given. For example, the ranger buys ranger-spread and then ranger-growth,
        /// and must end with growth switched on.
        /// </summary>
        [Theory]
        [InlineData(PlayerClass.RANGER, "growth", "ranger-spread ranger-growth")]
        [InlineData(PlayerClass.WARLOCK, "lifesteal", "warlock-lifesteal")]
        [InlineData(PlayerClass.WIZARD, "combust", "wizard-fireball wizard-combust")]
        [InlineData(PlayerClass.THIEF, "smoke chain", "thief-smoke thief-chain")]
        [InlineData(PlayerClass.PRIEST, "aura", "priest-area priest-aura")]
        public void TheShopSellsTheUpgradeThatTurnsOnEachSkill(PlayerClass pc, string flags, string ids)
        {
            PlayerInfo plr = MakePlayer(pc, false);
            // A balance of 1000 has to cover every upgrade in a row; the final check only asks
            // that some of it was spent.
            plr.Money = 1000;
            string[] cats = { "combat", "misc" };

            Assert.All(flags.Split(' '), f => Assert.False(plr.TweakData.GetBoolean(f)));
            foreach (string id in ids.Split(' '))
            {
                // Availability is checked just before each purchase, so a later ID only has to
                // appear once the earlier ones in the row are bought.
                Assert.Contains(plr.TweakData.GetAvailableUpgrades(cats), u => u.ID == id);
                ShopMenu.BuySharedUpgrade(plr, id);
            }

            Assert.All(flags.Split(' '), f => Assert.True(plr.TweakData.GetBoolean(f)));
            Assert.True(plr.Money < 1000);
        }

        [Fact]
        public void TheThiefsKnifeKillsATickInFrontOfHer()
        {
            PlayerInfo plr = MakePlayer(PlayerClass.THIEF, true);
            GameBase game = GameBase.Instance;
            new PhysicsSystem(null);
            new EnemyHiveMind(null);
            SteamManager.Initialize(null);
            // LanguageManager.LoadLanguage is found by name and invoked as a static method, with
            // the parsed object from language/english.xml as its only argument.
            typeof(GameBase).Assembly.GetType("ARPGGame.LanguageManager").GetMethod("LoadLanguage").Invoke(null, new object[] { SValue.FromXMLString(game.resources.Context.LoadXML("language/english.xml", new ErrorLogger()).ToString()).GetObject() });
            // Passing true lets Activator use a non-public constructor of AchievementManager.
            Activator.CreateInstance(typeof(GameBase).Assembly.GetType("ARPGGame.AchievementManager"), true);
            game.resources.AddCustomResourceLoader(new SpeechStyleLoader(game.resources));
            game.resources.LoadBaseResources();
            game.FreezeControls = true;
            game.world = new WorldNodeLeaf(null, new Point(0, 0));
            EnemyHiveMind.Instance.BaseWorld = game.world;
            game.lvlList = new LevelList(game.resources.Context, "levels.xml");
            // The start point is (2, 2) heading (1, 0), so the tick placed at (3, 2) is exactly
            // one unit along her heading.
            game.lvlList.StartPoint = Tuple.Create(new Vector2(2, 2), new Vector2(1, 0));
            plr.ChangeHealth(plr.MaxHealth);
            game.SpawnPlayer(plr, new Vector2(2, 2));
            // One frame turns her to the start point's heading before the tick comes.
            game.world.Ping(new RectangleF(0, 0, 5, 5), 0);
            game.world.Update(0);
            game.world.UpdateFinalize();
            var tick = (WorldActor)game.resources.GetResource<ActorType>("actors/enemies/tick.xml").Produce(new Vector2(3, 2));
            game.world.Place(3, 2, tick);

            // The tick must be dead after these two attacks; the test does not check whether one
            // attack alone would have killed it.
            plr.Actor.Attack();
            plr.Actor.Attack();

            Assert.True(((BaseEnemyBehavior)tick.Behavior).IsDead);
        }
    }
}
