using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using ARPGGame;
using ARPGGame.WorldItemBehaviors;
using DortaZa;
using DortaZa.Drawing;
using DortaZa.WorldObjects.WorldObjectProducers;
using Xunit;

namespace Tests
{
    public class PlayTests
    {
        static GameBase MakeGame(PlayerClass pc, bool local = true)
        {
            var game = new GameBase(1280, 720);
            game.GameModifiers = new GameModifiers();
            var factory = new BehaviorFactory();
            game.resources = new ResourceBank(factory, new ResourceContext(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "assets")));
            factory.ResourceBank = game.resources;
            game.resources.AddCustomResourceLoader(new GibStyleLoader(game.resources));
            var player = new PlayerInfo("Ann", new SharedPlayerInfo(), pc, 0, new PlayerTweakData(null), 0, 0, local);
            game.Players = new GamePlayers(new List<PlayerInfo> { player });
            player.Initialize();
            return game;
        }

        [Fact]
        public void PlayerHealthStaysBetweenNoneAndTheClassMaximumAndNoneIsDeath()
        {
            PlayerInfo knight = MakeGame(PlayerClass.KNIGHT).Players[0];

            knight.ChangeHealth(500);
            Assert.Equal(120, knight.Health);
            knight.ChangeHealth(-119);
            Assert.False(knight.Dead);
            knight.ChangeHealth(-50);
            Assert.Equal(0, knight.Health);
            Assert.True(knight.Dead);
        }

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
            new EnemyHiveMind(null).MoneyMultiplier = 0.8f;

            Assert.True(new Money(10).Take(plr));
            new Money(1).Take(plr);

            Assert.Equal(9, plr.Money);
        }

        [Fact]
        public void AKeyOpensOnlyDoorsOfItsOwnTypeAndIsUsedUp()
        {
            PlayerInfo plr = MakeGame(PlayerClass.THIEF).Players[0];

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
            var price = typeof(ARPGGame.Menus.ShopMenu).GetMethod("PriceMultiplier", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

            plr.Collectables = 100;

            Assert.Equal(121, (int)(200 * (float)price.Invoke(null, new object[] { plr })));
        }

        [Fact]
        public void HardDifficultyMakesEnemiesTougherAndAddedPlayersScaleHealth()
        {
            GameBase game = MakeGame(PlayerClass.PRIEST);
            new EnemyHiveMind(null);
            XDocument general = game.resources.Context.LoadXML("tweak/general.xml", new ErrorLogger());

            DifficultyTweakData.Configure(general, Difficulty.HARD);
            Assert.Equal(1.5f, EnemyHiveMind.Instance.EnemyHealthAll);
            Assert.Equal(1.5f, EnemyHiveMind.Instance.EnemyDamageMultiplier);
            Assert.Equal(1f, EnemyHiveMind.Instance.EnemyHealthMultiplier);

            game.Players = new GamePlayers(new List<PlayerInfo> { game.Players[0], new PlayerInfo("Bo", new SharedPlayerInfo(), PlayerClass.KNIGHT, 0, new PlayerTweakData(null), 1, 1, true) });
            DifficultyTweakData.Configure(general, Difficulty.EASY);
            Assert.Equal(0.75f, EnemyHiveMind.Instance.EnemyHealthAll);
            Assert.Equal(1.5f, EnemyHiveMind.Instance.EnemyHealthMultiplier, 2);
        }
    }
}
