/*
 * Holds the search node type used by Pathfinder and a min-priority queue. The queue keeps a FIFO
 * bucket for each priority in a SortedDictionary, so equal priorities come out in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ARPGGame
{
    internal class PathPt : IComparable<PathPt>
    {
        public PathPt Parent;
        public int CostG;
        public int CostH;
        public Point Pos;
        public int Dir;

        /// <summary>
        /// Hashing uses only the grid position.
        /// </summary>
        public override int GetHashCode()
        {
            return Pos.GetHashCode();
        }

        /// <summary>
        /// Compares by accumulated cost alone.
        /// </summary>
        public int CompareTo(PathPt obj)
        {
            return CostG.CompareTo(obj.CostG);
        }

    }

    internal class PriorityQueue<P, V> where V : class
    {
        private SortedDictionary<P, Queue<V>> list = new SortedDictionary<P, Queue<V>>();

        public void Enqueue(P priority, V value)
        {
            Queue<V> q;
            if (!list.TryGetValue(priority, out q))
            {
                q = new Queue<V>();
                list.Add(priority, q);
            }
            q.Enqueue(value);
        }
        public V Dequeue()
        {
            // The sorted dictionary enumerates keys in ascending order, so the first entry is the
            // lowest priority. An empty queue returns null for reference types.
            var enu = list.GetEnumerator();
            if (!enu.MoveNext())
                return default(V);

            var pair = enu.Current;
            var v = pair.Value.Dequeue();
            // A bucket is removed once it is empty, so the first entry always has something to
            // dequeue.
            if (pair.Value.Count == 0) // nothing left of the top priority.
            {
                list.Remove(pair.Key);
            }
            return v;
        }
    }
}
