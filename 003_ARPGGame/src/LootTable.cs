/*
 * Builds weighted drop tables from SValue data and rolls them to spawn items into the world. The
 * constructor accepts a bare array, read as a single table. It also accepts an object with an
 * optional "x y" origin offset, an optional spread radius and a loot array of tables. Each table
 * is a flat list of weight and resource-name pairs rolled against a pool of 1000, and the
 * unclaimed part of the pool means no drop. SpawnLoot rolls every table once, places at most one
 * item per table and broadcasts each spawn to all peers.
 */
using OpenTK;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using DortaZa;
using DortaZa.Drawing;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame
{
    internal class LootTable
    {
        public LootTable(SValue data, ResourceBank resBank)
        {
            this.entries = new List<Tuple<int, List<Tuple<int, IWorldItemProducer>>>>();

            if (data.Type == SValueType.Array)
            {
                this.entries.Add(this.LoadTableEntry(data.GetArray(), resBank));
            }
            else if (data.Type == SValueType.Object)
            {
                SObject obj = data.GetObject();

                SValue originValue = obj.Get("origin");
                if (originValue.Type == SValueType.String)
                {
                    // Origin must be two space-separated floats, parsed with the invariant culture
                    // so a decimal point is read the same on every locale.
                    var parts = originValue.GetString().Split(' ');
                    this.origin = new Vector2(
                        float.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture),
                        float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
                }

                SValue spreadValue = obj.Get("spread");
                if (spreadValue.Type == SValueType.Float)
                {
                    this.spread = spreadValue.GetFloat();
                }
                
                SValue[] entries = obj.Get("loot").GetArray();
                foreach (SValue entry in entries)
                {
                    this.entries.Add(this.LoadTableEntry(entry.GetArray(), resBank));
                }
            }
        }

        private Tuple<int, List<Tuple<int, IWorldItemProducer>>> LoadTableEntry(SValue[] data, ResourceBank resBank)
        {
            // Weights are out of a fixed pool. An item removed by a game modifier shrinks the pool
            // by its weight, so the no-drop share stays the same size. Example: pool 1000 with
            // food 100 and sword 50 under NoHpPickups gives pool 900, and the sword chance becomes
            // 50/900.
            int total = 1000;
            var entry = new List<Tuple<int, IWorldItemProducer>>();
            for (int i = 0; i < data.Length; i += 2)
            {
                // data[i] is the weight and data[i + 1] the resource name, so the array must have
                // an even length.
                var producer = resBank.GetResource<IWorldItemProducer>(data[i + 1].GetString());
                if (producer is ItemType itemType)
                {
                    var behaviorId = itemType.BehaviorId;
                    if (behaviorId != null)
                    {
                        if ((GameBase.Instance.GameModifiers.NoHpPickups && behaviorId == "food") ||
                            (GameBase.Instance.GameModifiers.OneHealth && behaviorId == "food") ||
                            (GameBase.Instance.GameModifiers.InfiniteLives && behaviorId == "life") ||
                            (GameBase.Instance.GameModifiers.NoLives && behaviorId == "life"))
                        {
                            total -= data[i].GetInteger();
                            continue;
                        }
                    }
                }
                entry.Add(Tuple.Create(data[i].GetInteger(), producer));
            }
            // Entries are sorted heaviest first. Each item's chance is still its weight over the
            // pool, as long as the weights sum to at most the pool.
            entry.Sort(delegate (Tuple<int, IWorldItemProducer> firstPair, Tuple<int, IWorldItemProducer> secondPair)
            {
                return -firstPair.Item1.CompareTo(secondPair.Item1);
            });
            return Tuple.Create(total, entry);
        }

        public void SpawnLoot(WorldNode worldNode, Vector2 pos)
        {
            pos += origin;
            Random random = EnemyHiveMind.Random;
            foreach (var entry in this.entries)
            {
                // Subtract weights in order until the roll goes negative. Example: weights 600 and
                // 300 with roll 700 give 100 then -200, so the second item drops; a roll of 950
                // drops nothing.
                var roll = random.Next(entry.Item1);
                foreach (var item in entry.Item2)
                {
                    roll -= item.Item1;
                    if (roll < 0)
                    {
                        var p = pos;
                        if (this.spread > 0)
                        {
                            // A random angle and a radius uniform in [0, spread) offset the drop
                            // around the origin-shifted position.
                            double a = random.NextDouble() * Math.PI * 2;
                            float r = (float)(random.NextDouble() * this.spread);
                            p.X += (float)Math.Cos(a) * r;
                            p.Y += (float)Math.Sin(a) * r;
                        }
                        WorldObject worldObject = item.Item2.Produce(p);
                        worldNode.Place(p.X, p.Y, worldObject, false);
                        // Peers are told the resource by its path hash, plus the NodeId the object
                        // has after Place, along with the final position.
                        Network.SendToAll("SpawnItem", ResourceBank.PathHash(item.Item2.Name), worldObject.NodeId, p);
                        break;
                    }
                }
            }
        }

        private Vector2 origin = Vector2.Zero;
        private float spread = 0;
        private List<Tuple<int, List<Tuple<int, IWorldItemProducer>>>> entries;
    }
}
