/*
 * Plays each boss level as a knight through the PlayTests helpers and checks that a boss stays
 * idle until a player stands near it, then fights, survives a small hit, dies to a huge one and
 * leaves no herald, firing only its own killed-boss event. A second test hits the level 5 knight
 * in small steps and checks when the half-health trigger is spent. Achievements must subscribe
 * before the game runs so its list collects every event fired afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ARPGGame;
using ARPGGame.Behaviors;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using OpenTK;
using Xunit;
using static Tests.PlayTests;

namespace Tests
{
    public class BossTests
    {
        /// <summary>
        /// Matches a substring of the producer name, so "herald_" catches every herald kind; actors
        /// with no producer are skipped.
        /// </summary>
        static List<WorldActor> Actors(GameBase game, string name)
        {
            return Objects(game.world).OfType<WorldActor>().Where(a => a.Producer != null && a.Producer.Name.Contains(name)).ToList();
        }

        static List<string> Achievements()
        {
            var fired = new List<string>();
            for (int i = 1; i <= 4; i++)
            {
                string name = "killed_boss_" + i;
                EventSystem.Instance.Subscribe(name, () => fired.Add(name));
            }
            return fired;
        }

        // Kills every boss and gives the heralds a second to speak and go.
        static void KillBosses(GameBase game, List<WorldActor> bosses)
        {
            foreach (WorldActor boss in bosses)
            {
                // A hit of 10 must not kill, as Hit returns false, yet must lower health below the
                // full value 1; the 100000 hit must kill.
                Assert.False(boss.Hit(game.Players[0].Actor, 10));
                Assert.True(((BaseEnemyBehavior)boss.Behavior).Health < 1f);
                Assert.True(boss.Hit(game.Players[0].Actor, 100000));
            }
            Run(game, 1000, until: () => bosses.All(b => b.IsDisposed));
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
            GameBase game = PlayLevel(level, PlayerClass.KNIGHT);
            var fired = Achievements();
            var bosses = Actors(game, boss);
            // The fighting check indexes starts by each boss's place in bosses, which holds
            // because both lists keep the same order; moving more than 0.5 units counts as awake.
            var starts = bosses.Select(b => b.Position).ToList();
            // Projectiles fly, or a boss swings or has moved.
            Func<bool> fighting = () => Objects(game.world).OfType<WorldProjectile>().Any()
                || bosses.Where((b, i) => b.Attacking || (b.Position - starts[i]).Length > 0.5f).Any();

            Run(game, 3000);
            Assert.Equal(awakeAtOnce, fighting());

            game.Players[0].Actor.Position = starts[0] + new Vector2(-3f, 0f);
            Run(game, 8000, until: fighting);
            Assert.True(fighting());
            Assert.Empty(Actors(game, "herald_wake"));

            KillBosses(game, bosses);
            // The exact list check means this boss's event fired once and no other killed_boss
            // event fired.
            Assert.Equal(achievement == null ? new string[0] : new[] { achievement }, fired);
        }

        [Fact]
        public void TheKnightsLevelAnnouncesWhenItFallsToHalfHealth()
        {
            GameBase game = PlayLevel("level_5", PlayerClass.KNIGHT);
            var half = Objects(game.world).OfType<GlobalEventTrigger>().Single(t => t.SerializeParameters().GetString() == "Boss 50%");
            var knight = (BaseEnemyBehavior)Actors(game, "boss_knight")[0].Behavior;

            // TriggerTimes must stay 1 while the knight is above half health and be 0 once it is
            // at or below half, so the single use is spent right at that point; each round hits
            // for 5 and runs 20 ms.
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
