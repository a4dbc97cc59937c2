/*
 * Checks how an enemy behavior takes damage and reports death and boss events. Spawn creates a
 * PhysicsSystem and an EnemyHiveMind, then an Enemy whose settings hold hp and, for a boss, a boss
 * flag. It wraps the enemy in a WorldActor with a circle of radius 0.25, so the enemy has the
 * Actor and PhysicsBody that Update is called with. Enemy does nothing in DoUpdate, so only the
 * base class logic runs.
 */
using System.Collections.Generic;
using ARPGGame.Behaviors;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using OpenTK;
using Xunit;

namespace Tests
{
    public class EnemyTests
    {
        private class Enemy : BaseEnemyBehavior
        {
            public Enemy(BehaviorData obj) : base(obj, null) { }

            protected override bool DoUpdate(int ms) { return false; }
        }

        private static Enemy Spawn(int hp, bool boss = false)
        {
            new PhysicsSystem(null);
            new EnemyHiveMind(null);
            var data = new SObject();
            data.Set("hp", hp);
            if (boss)
                data.Set("boss", true);
            var enemy = new Enemy(new BehaviorData("test", data, new Dictionary<string, SObject>()));
            var model = new CollisionModel(true, false, false, 0f, 1f);
            model.AddCircle(Vector2.Zero, 0.25f);
            new WorldActor(null, model, enemy, null);
            return enemy;
        }

        [Fact]
        public void DamageTakesAShareOfMaxHealthAndNonLethalHitsLeaveOnePoint()
        {
            var enemy = Spawn(10);

            // Health is a fraction of max hp: 10 - 4 leaves 6 of 10, read as 0.6.
            Assert.False(enemy.Damaged(null, 4, null, true));
            Assert.Equal(0.6f, enemy.Health, 3);

            // With false as the last argument the hit cannot kill: 100 damage leaves 1 of 10 hp
            // (0.1), and the enemy stays alive.
            Assert.False(enemy.Damaged(null, 100, null, false));
            Assert.Equal(0.1f, enemy.Health, 3);
            Assert.False(enemy.IsDead);
        }

        [Fact]
        public void TheKillingHitIsReportedOnceAndTheEnemyIsRemoved()
        {
            var enemy = Spawn(10);

            Assert.True(enemy.Damaged(null, 10, null, true));
            Assert.True(enemy.IsDead);
            // A second hit on a dead enemy returns false, so the kill is reported only once.
            Assert.False(enemy.Damaged(null, 10, null, true));
            // Update returning true here is taken as the dead enemy being removed.
            Assert.True(enemy.Update(16, enemy.Actor, enemy.Actor.PhysicsBody));
        }
    
        [Fact]
        public void ABossFiresEachHealthShareEventOnceInOrderAndThenItsDeath()
        {
            PlayTests.MakeGame(ARPGGame.PlayerClass.KNIGHT);
            // Each of the four event names appends itself to fired when it is raised.
            var events = new EventSystem("Boss 75%", "Boss 50%", "Boss 25%", "Boss Died");
            var fired = new List<string>();
            foreach (var name in events.GameEvents)
                events.Subscribe(name, () => fired.Add(name));
            var boss = Spawn(100, true);
            boss.HibernateAI = true;

            boss.Damaged(null, 30, null, true);
            boss.Update(16, boss.Actor, boss.Actor.PhysicsBody);
            // A second Update at the same health must not raise the 75% event again.
            boss.Update(16, boss.Actor, boss.Actor.PhysicsBody);
            Assert.Equal(new[] { "Boss 75%" }, fired);

            // 70 more damage takes the boss from 70 to 0 hp, passing the 50% and 25% marks at
            // once. Those events fire in order, before the death event.
            boss.Damaged(null, 70, null, true);
            Assert.True(boss.Update(16, boss.Actor, boss.Actor.PhysicsBody));
            Assert.Equal(new[] { "Boss 75%", "Boss 50%", "Boss 25%", "Boss Died" }, fired);
        }
    }
}
