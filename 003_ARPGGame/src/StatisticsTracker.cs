/*
 * Keeps per-player counters for damage, kills, pickups, movement, breakables, mana and deaths,
 * split into time slices. The event methods add to the open slice, and Update advances the clock.
 * For a local player, Update closes a slice every 10 seconds, stores it and broadcasts it.
 * AddDataPoint appends slices that arrive from elsewhere. Totals and the score sum over the slices
 * from GetData, and Save and Load store and restore the whole history and clock as SValue objects.
 */
using System.Collections.Generic;
using System.Linq;
using DortaZa;
using DortaZa.Networking;

namespace ARPGGame
{
    /// <summary>
    /// What a player did during one stretch of the game, starting at StartTime.
    /// </summary>
    public class StatisticsData
    {
        public int StartTime;
        public double DamageDone;
        public double DamageTaken;
        public double EnemiesKilled;
        public double PickupsTaken;
        public double DistanceMoved;
        public double BreakablesDestroyed;
        public double ManaUsed;
        public double Deaths;

        public double GetScoreDelta(StatisticsData[] data)
        {
            // Example: 3 kills, 2 pickups, 1 breakable, 40 damage and 1 death give 30 + 10 + 2 +
            // 40 - 100 = -18, so a slice can score below zero.
            return EnemiesKilled * 10 + PickupsTaken * 5 + BreakablesDestroyed * 2 + DamageDone - Deaths * 100;
        }

        public SValue Save()
        {
            SObject o = new SObject();
            o.Set("start", StartTime);
            // The double counters are stored as floats, so Load returns them at float precision.
            o.Set("dmg-done", (float)DamageDone);
            o.Set("dmg-taken", (float)DamageTaken);
            o.Set("kills", (float)EnemiesKilled);
            o.Set("pickups", (float)PickupsTaken);
            o.Set("distance", (float)DistanceMoved);
            o.Set("breakables", (float)BreakablesDestroyed);
            o.Set("mana", (float)ManaUsed);
            o.Set("deaths", (float)Deaths);
            return new SValue(o);
        }

        public static StatisticsData Load(SValue data)
        {
            // Reads back the nine keys that Save writes, with no check for missing entries, so the
            // value must have the object shape that Save produces.
            SObject o = data.GetObject();
            return new StatisticsData
            {
                StartTime = o.Get("start").GetInteger(),
                DamageDone = o.Get("dmg-done").GetFloat(),
                DamageTaken = o.Get("dmg-taken").GetFloat(),
                EnemiesKilled = o.Get("kills").GetFloat(),
                PickupsTaken = o.Get("pickups").GetFloat(),
                DistanceMoved = o.Get("distance").GetFloat(),
                BreakablesDestroyed = o.Get("breakables").GetFloat(),
                ManaUsed = o.Get("mana").GetFloat(),
                Deaths = o.Get("deaths").GetFloat()
            };
        }
    }

    /// <summary>
    /// Records a player's statistics in stretches of DataPointLength ms. A local player's closed
    /// stretches are sent to the other peers, which add them to their copy of the tracker.
    /// </summary>
    public class StatisticsTracker
    {
        /// <summary>
        /// Slice length in milliseconds, 10 seconds.
        /// </summary>
        const int DataPointLength = 10000;

        List<StatisticsData> data = new List<StatisticsData>();
        /// <summary>
        /// The open slice. It is not in data until Update closes it, so GetData appends it for a
        /// local player.
        /// </summary>
        StatisticsData current = new StatisticsData();

        public PlayerInfo PlayerInfo { get; private set; }
        /// <summary>
        /// Milliseconds counted by Update. AddDataPoint also moves it forward to the newest slice
        /// start it receives.
        /// </summary>
        public int Time { get; private set; }

        public string PlayerName
        {
            get { return PlayerInfo != null ? PlayerInfo.Name : ""; }
        }

        public StatisticsTracker(PlayerInfo player)
        {
            PlayerInfo = player;
        }

        bool Local
        {
            get { return PlayerInfo != null && PlayerInfo.IsLocalPlayer; }
        }

        public void Update(int ms)
        {
            Time += ms;
            // Only a local player closes slices. Example: with StartTime 0 and a 16 ms step that
            // takes Time to 10016, the slice closes and the next one starts at 10016. Slice starts
            // therefore drift by the overshoot and do not stay on multiples of 10000.
            if (Local && Time - current.StartTime >= DataPointLength)
            {
                data.Add(current);
                // The closed slice goes to all peers under "StatisticsDataPoint", in the shape
                // that StatisticsData.Load and AddDataPoint read.
                Network.SendToAll("StatisticsDataPoint", current.Save());
                current = new StatisticsData { StartTime = Time };
            }
        }

        public void AddDataPoint(SValue point)
        {
            StatisticsData sd = StatisticsData.Load(point);
            data.Add(sd);
            // Time never moves backwards, so a slice that starts earlier than the current clock
            // leaves it unchanged.
            if (sd.StartTime > Time)
                Time = sd.StartTime;
        }

        public void KilledEnemy() { current.EnemiesKilled++; }
        public void DealtDamage(int dmg) { current.DamageDone += dmg; }
        public void TookDamage(int dmg) { current.DamageTaken += dmg; }
        public void Died() { current.Deaths++; }
        public void Moved(float distance) { current.DistanceMoved += distance; }
        public void TakenPickup() { current.PickupsTaken++; }
        public void DestroyedBreakable() { current.BreakablesDestroyed++; }
        public void UsedMana(int mana) { current.ManaUsed += mana; }

        public StatisticsData[] GetData()
        {
            // For a local player the still-open slice is included, so totals and the score count
            // events since the last closed slice.
            if (Local)
                return data.Concat(new[] { current }).ToArray();
            return data.ToArray();
        }

        public double TotalDamageDone() { return GetData().Sum(d => d.DamageDone); }
        public double TotalDamageTaken() { return GetData().Sum(d => d.DamageTaken); }
        public double TotalEnemiesKilled() { return GetData().Sum(d => d.EnemiesKilled); }
        public double TotalPickupsTaken() { return GetData().Sum(d => d.PickupsTaken); }
        public double TotalDistanceMoved() { return GetData().Sum(d => d.DistanceMoved); }
        public double TotalBreakablesDestroyed() { return GetData().Sum(d => d.BreakablesDestroyed); }
        public double TotalManaUsed() { return GetData().Sum(d => d.ManaUsed); }
        public double TotalDeaths() { return GetData().Sum(d => d.Deaths); }

        public int GetScore()
        {
            StatisticsData[] sds = GetData();
            // The per-slice deltas are summed as doubles and the total is truncated to int.
            return (int)sds.Sum(d => d.GetScoreDelta(sds));
        }

        public SValue Save()
        {
            SObject o = new SObject();
            o.Set("time", Time);
            // For a local player the open slice is saved too. After Load it sits among the closed
            // slices in data.
            o.Set("data", new SValue(GetData().Select(d => d.Save()).ToArray()));
            return new SValue(o);
        }

        public void Load(SValue saved)
        {
            // Null input or a non-object value leaves the tracker unchanged.
            if (saved == null || saved.Type != SValueType.Object)
                return;
            SObject o = saved.GetObject();
            data = o.Get("data").GetArray().Select(StatisticsData.Load).ToList();
            Time = o.Get("time").GetInteger();
            // A new open slice starts at the restored time, so the next 10-second slice is
            // measured from there.
            current = new StatisticsData { StartTime = Time };
        }
    }
}
