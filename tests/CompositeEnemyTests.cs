/*
 * Plays level 3 as a warlock through the PlayTests helpers, checks its layout, then stands the
 * player beside each composite enemy or bomb, runs the game for set times and watches what
 * follows: projectiles told apart by owner and damage, changes in the player's health, hit effects
 * on the player, bats and enemy positions. Callbacks passed to Run gather what is seen, either the
 * most projectiles alive at once or the set of distinct ones, since shots come and go between
 * checks. Enemy health is a fraction of full, so damage is checked as parts of 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ARPGGame;
using ARPGGame.Behaviors;
using ARPGGame.Behaviors.Players;
using ARPGGame.ScriptNodes;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using OpenTK;
using Xunit;
using static Tests.PlayTests;

namespace Tests
{
    public class CompositeEnemyTests
    {
        // A warlock plays it (a knight would block blows from the front).
        static GameBase PlayThirdLevel()
        {
            return PlayLevel("level_3", PlayerClass.WARLOCK);
        }

        static WorldActor Enemy(GameBase game, string name)
        {
            // Single throws when the level has none or several of that enemy, so this also checks
            // the enemy is unique.
            return Objects(game.world).OfType<WorldActor>().Single(a => a.Producer.Name == "actors/enemies/" + name + ".xml");
        }

        static IEnumerable<WorldProjectile> Shots(GameBase game, WorldActor owner, int damage)
        {
            // Damage tells one attack from another, such as 6 for the sentry's fan and 4 for its
            // spray.
            return Objects(game.world).OfType<WorldProjectile>().Where(p => p.Owner == owner && p.Damage == damage);
        }

        static IEnumerable<WorldActor> Bats(GameBase game)
        {
            return Objects(game.world).OfType<WorldActor>().Where(a => a.Producer.Name == "actors/enemies/bat.xml");
        }

        static bool Suffers(GameBase game, string buff)
        {
            // Reads the player behavior's private _activeHitEffects list by reflection; if the
            // field is renamed, GetField returns null and this throws. A buff is found by the Id
            // of its CustomBuffProducer resource.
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

            var enemies = Objects(game.world).OfType<WorldActor>().Where(a => a.Behavior is BaseEnemyBehavior).ToList();
            Assert.Equal(new Vector2(-8, 5), game.spawnPos);
            // Names lose the "actors/enemies/composite_" prefix and ".xml", so
            // "actors/enemies/composite_imp.xml" gives "imp", and are sorted before the compare.
            Assert.Equal(new[] { "brute", "imp", "sentry", "totem", "warlock" }, enemies.Where(e => e.Behavior.GetType().Name == "CompositeActorBehavior")
                .Select(e => e.Producer.Name.Substring("actors/enemies/composite_".Length).Replace(".xml", "")).OrderBy(n => n));
            Assert.Equal(2, enemies.Count(e => e.Behavior.GetType().Name == "BombActorBehavior"));
            Assert.Equal(7, enemies.Count);
            Assert.All(enemies, e => Assert.True(e.PhysicsBody.Enabled));
            Assert.Equal(4, Objects(game.world).OfType<PathNode>().Count(n => n.Enabled));
            Assert.Equal("level_4", Objects(game.world).OfType<LevelExitArea>().Single().Parameters[0].Value);
        }

        [Fact]
        public void TheSentryShootsAFanBlinksAwayFromACloseTargetAndSpews()
        {
            GameBase game = PlayThirdLevel();
            WorldActor sentry = Meet(game, "composite_sentry", 8.5f, -6.5f);
            Vector2 home = sentry.Position;
            int fan = 0;
            var spray = new HashSet<WorldProjectile>();

            // fan keeps the most six-damage shots alive at one time, while spray collects every
            // distinct four-damage shot over the six seconds.
            Run(game, 6000, () => { fan = Math.Max(fan, Shots(game, sentry, 6).Count()); spray.UnionWith(Shots(game, sentry, 4)); });

            Assert.Equal(3, fan);
            Assert.True(spray.Count > 1);
            // Blinking away must leave the sentry 3 units from home, to one decimal place.
            Assert.Equal(3f, (sentry.Position - home).Length, 1);
        }

        [Fact]
        public void TheWarlockHealsNovasTeleportsToAPathNodeSummonsTwiceAndStrikesBack()
        {
            GameBase game = PlayThirdLevel();
            PlayerInfo plr = game.Players[0];
            WorldActor warlock = Meet(game, "composite_warlock", -1f, -5f);
            // Ten hits of 2; the checks on the player's health and slow follow with no Run
            // between.
            for (int i = 0; i < 10; i++)
                warlock.Hit(plr.Actor, 2);
            float hurt = warlock.Behavior.Health;
            int nova = 0;
            var nodes = Objects(game.world).OfType<PathNode>().Select(n => n.Position).ToList();

            Assert.True(plr.Health < plr.MaxHealth);
            Assert.True(Suffers(game, "buffs/slow.xml"));
            Run(game, 2600);
            // Within 2.6 seconds the warlock must heal 0.2 of its full health, checked to three
            // decimals.
            Assert.Equal(hurt + 0.2f, warlock.Behavior.Health, 3);
            Run(game, 4000, () => nova = Math.Max(nova, Shots(game, warlock, 6).Count()));
            Assert.Equal(8, nova);
            // Contains uses equality, so the warlock must stand exactly on one node's position.
            Assert.Contains(warlock.Position, nodes);
            Assert.Equal(2, Bats(game).Count());
            // Rejuvenate is passed as the callback so the player lasts the twelve seconds; bats
            // must go from 2 to 4 with the second summon.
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
            // After 0.6 seconds one bat, the alarm, is within half a unit of (-4, -9);
            // Assert.Single further down shows no second one came.
            Assert.InRange((Bats(game).Single().Position - new Vector2(-4, -9)).Length, 0f, 0.5f);
            Run(game, 1500);
            Assert.True(Suffers(game, "buffs/slow.xml"));
            Run(game, 3500, () =>
            {
                plr.Rejuvenate();
                // Any effect within 0.3 units of the player counts as a ground mark, and
                // fixedInPlace is set if the totem's body was static at any step.
                marked |= Objects(game.world).OfType<WorldEffect>().Any(e => (e.Position - plr.Actor.Position).Length < 0.3f);
                fixedInPlace |= totem.PhysicsBody.IsStatic;
                seekers.UnionWith(Shots(game, totem, 5));
            });
            Assert.True(marked);
            Assert.True(fixedInPlace);
            Assert.True(seekers.Count > 1);
            Assert.Single(Bats(game));

            totem.Hit(plr.Actor, 10);
            // Expected 0.925: the 10-point blow counted as 6 against 80 health, so the totem
            // shrugs off 4.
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
            // Records each change in the player's health as old minus new, so damage is positive;
            // health carries over from one Run to the next.
            Action taken = () => { if (plr.Health != health) blows.Add(health - plr.Health); health = plr.Health; };

            Run(game, 5000, taken);
            Assert.Contains(8, blows);
            Assert.Contains(3, blows);
            brute.Hit(plr.Actor, 1000);
            Run(game, 20);

            WorldActor imp = Enemy(game, "composite_imp");
            // Blows are cleared so only the imp's count: a hit of 4 and a blast of 15 or more,
            // after which the imp is gone.
            plr.Actor.Position = imp.Position + new Vector2(0f, 1.5f);
            blows.Clear();
            Run(game, 3000, taken);
            Assert.Contains(4, blows);
            Assert.Contains(blows, b => b >= 15);
            Assert.DoesNotContain(imp, Objects(game.world));
        }

        [Fact]
        public void ABombBurstsBesideAPlayerWhoStaysCloseAndSetsThemAlight()
        {
            GameBase game = PlayThirdLevel();
            PlayerInfo plr = game.Players[0];
            Run(game, 1000);
            WorldActor bomb = Objects(game.world).OfType<WorldActor>().Single(a => a.Producer.Name == "actors/enemies/bomb.xml" && a.Position.X > 0);
            plr.Actor.Position = bomb.Position + new Vector2(0f, 2f);

            // At two units the bomb waits; at one unit it must burst within a second.
            Run(game, 2000);
            Assert.Contains(bomb, Objects(game.world));
            int health = plr.Health;
            plr.Actor.Position = bomb.Position + new Vector2(0f, 1f);
            Run(game, 1000);
            Assert.DoesNotContain(bomb, Objects(game.world));
            Assert.True(Suffers(game, "buffs/burn.xml"));
            // A blast one unit away does most of the bomb's damage.
            Assert.InRange(health - plr.Health, 30, 50);
        }

        [Fact]
        public void EveryCompositeEnemyAndBombTakesDamageDropsWhatItCarriesAndDies()
        {
            GameBase game = PlayThirdLevel();
            PlayerInfo plr = game.Players[0];
            var enemies = Objects(game.world).OfType<WorldActor>().Where(a => a.Behavior is BaseEnemyBehavior).ToList();
            int items = Objects(game.world).OfType<WorldItem>().Count();

            foreach (var e in enemies)
            {
                e.Hit(plr.Actor, 8);
                // Every enemy survives a hit of 8 but loses some health.
                Assert.InRange(e.Behavior.Health, 0.01f, 0.99f);
            }
            Run(game, 20);
            // Only the imp has its drop due: a coin for every 5 points of damage.
            Assert.Equal(items + 1, Objects(game.world).OfType<WorldItem>().Count());
            foreach (var e in enemies)
                e.Hit(plr.Actor, 1000);
            Run(game, 20);
            // Each 1000-point hit kills, and after one 20 ms step none of these enemies remains in
            // the world.
            Assert.Empty(enemies.Intersect(Objects(game.world)));
        }
    }
}
