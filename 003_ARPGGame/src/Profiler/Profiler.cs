/*
 * DataPoint forms a tree of timed intervals: each node keeps begin and end ticks and its children,
 * and Close returns the parent so a walk can step back up. Profiler's frame hooks and push/pop
 * methods have empty bodies, and ProfileScope returns null. Only the time conversions compute
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace ARPGGame.Profiler
{
    public class DataPoint
    {
        public DataPoint Parent;
        public List<DataPoint> Children;
        public string Name;
        public long Begin;
        public long End;

        /// <summary>
        /// Meaningful only after Close has set End.
        /// </summary>
        public long Length
        {
            get { return End - Begin; }
        }

        public DataPoint(DataPoint parent, string name, long time)
        {
            Parent = parent;
            Name = name;
            Begin = time;
        }

        public void AddChild(DataPoint dp)
        {
            if (Children == null)
                Children = new List<DataPoint>();
            Children.Add(dp);
        }

        public DataPoint Close(long time)
        {
            End = time;
            return Parent;
        }
    }

    static class Profiler
    {
        public static IDisposable ProfileScope(string name)
        {
            return null;
        }

        /// <summary>
        /// Nanoseconds per tick use integer division. At a frequency of 10,000,000, a tick is 100
        /// ns, so 50,000 ticks give 5 ms.
        /// </summary>
        public static double TimeInMilliseconds(long time)
        {
            long ticksPerSecond = Stopwatch.Frequency;
            long nanoSecondsPerTick = 1000000000L / ticksPerSecond;
            return time * nanoSecondsPerTick / (double) 1000000;
        }

        public static string TimeToString(long time)
        {
            return TimeInMilliseconds(time).ToString(System.Globalization.CultureInfo.InvariantCulture) + " ms";
        }

        public static void Initialize()
        {
        }

        public static void BeginPausedFrame()
        {
        }

        public static void BeginFrame()
        {
        }

        internal static void PushDataPoint(string name)
        {
        }

        internal static void PopDataPoint()
        {
        }
    }

    /// <summary>
    /// Pairs a push on construction with a pop on Dispose, for use in a using block.
    /// </summary>
    struct Scope : IDisposable
    {
        internal Scope(string name)
        {
            Profiler.PushDataPoint(name);
        }

        public void Dispose()
        {
            Profiler.PopDataPoint();
        }
    }
}
