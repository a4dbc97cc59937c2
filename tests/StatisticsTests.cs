/*
 * Checks that StatisticsTracker totals the data points it is given and keeps them through a save
 * and load. Kills add up to 3 + 2 = 5, damage to 5, and distance to 1.5 + 2 = 3.5. Time matches
 * the second point's StartTime of 10000. The expected score is 5 * 10 - 100 = -50. After Load, the
 * second tracker has the same score and both points.
 */
using ARPGGame;
using DortaZa;
using Xunit;

namespace Tests
{
    public class StatisticsTests
    {
        [Fact]
        public void TrackerTotalsItsDataPointsAndKeepsThemThroughSave()
        {
            var remote = new StatisticsTracker(null);
            var first = new StatisticsData { StartTime = 0, EnemiesKilled = 3, DamageTaken = 5, DistanceMoved = 1.5 };
            var second = new StatisticsData { StartTime = 10000, EnemiesKilled = 2, Deaths = 1, DistanceMoved = 2 };
            remote.AddDataPoint(first.Save());
            remote.AddDataPoint(second.Save());

            Assert.Equal(5, remote.TotalEnemiesKilled());
            Assert.Equal(5, remote.TotalDamageTaken());
            Assert.Equal(3.5, remote.TotalDistanceMoved());
            Assert.Equal(10000, remote.Time);
            Assert.Equal(5 * 10 - 100, remote.GetScore());

            var loaded = new StatisticsTracker(null);
            loaded.Load(remote.Save());
            Assert.Equal(remote.GetScore(), loaded.GetScore());
            Assert.Equal(2, loaded.GetData().Length);
        }
    }
}
