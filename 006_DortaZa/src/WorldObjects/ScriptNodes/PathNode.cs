/*
 * Script nodes that form routes. Each PathNode points at its next nodes and sets a random spread
 * around itself. FetchPath walks the chain from a parameter, taking the first enabled PathNode at
 * each step, and stops at the first node it meets twice, recording where the loop rejoins.
 * PathNodePath then hands out points one at a time, each offset at random within that node's
 * spread, and can be copied, saved as node ids and loaded again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DortaZa.Drawing;
using DortaZa.Networking;
using OpenTK;
using System.Drawing;

namespace DortaZa.WorldObjects.ScriptNodes
{
    public class PathNode : BaseScriptNode
    {
        bool enabledLastFrame;

        public PathNode(Sprite icon, Color color, float spread)
            : base(icon, color, false)
        {
            Parameters = new IScriptNodeParameter[]
            {
                new WorldObjectScriptNodeParameter("Next path node", ValidParam),
                new FloatScriptNodeParameter("Spread", spread, 0, 1000)
            };
            this.enabledLastFrame = true;
        }

        /// <summary>
        /// Next-node targets must be other path nodes, never this one.
        /// </summary>
        bool ValidParam(WorldObject obj)
        {
            return obj is PathNode && obj != this;
        }

        /// <summary>
        /// On anything but a client, a change of Enabled is sent to all peers once and then
        /// remembered, so it isn't sent again every frame.
        /// </summary>
        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if (Enabled != enabledLastFrame && !Network.IsClient)
            {
                Network.SendToAll("EnableScriptNode", NodeId, Enabled);
                enabledLastFrame = Enabled;
            }
            return base.Update(ms, worldNode);
        }

        public override bool SyncExecution => false;

        public override void OnExecute()
        {
        }

        public override SValue SerializeParameters()
        {
            SObject data = new SObject();
            data.Set("next", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
            data.Set("spread", (float)Parameters[1].Value);
            return data;
        }

        /// <summary>
        /// The first enabled path node among the parameter's targets, or null when there is none.
        /// </summary>
        static PathNode NextNode(WorldObjectScriptNodeParameter val)
        {
            foreach (var obj in val.Enumerate())
            {
                if (obj is PathNode node && node.Enabled)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// A→B→C→B gives nodes [A, B, C] with loop index 1, so the points come as A, B, C, B, C and
        /// so on. A chain that ends in null gives a path with no loop.
        /// </summary>
        public static PathNodePath FetchPath(Object node)
        {
            List<PathNode> items = new List<PathNode>();
            var curr = NextNode((WorldObjectScriptNodeParameter)node);
            while (curr != null)
            {
                items.Add(curr);
                curr = NextNode((WorldObjectScriptNodeParameter)curr.Parameters[0]);
                int loopIdx = items.IndexOf(curr);
                if (loopIdx != -1)
                {
                    return new PathNodePath(items, loopIdx);
                }
            }
            return new PathNodePath(items);
        }
    }

    public class PathNodePath
    {
        IList<PathNode> pathNodes;
        /// <summary>
        /// loopIndex is -1 for a path that doesn't repeat; currNode is the index of the next node
        /// to hand out.
        /// </summary>
        int loopIndex, currNode;

        public PathNodePath(IList<PathNode> nodes) : this(nodes, -1)
        {
        }

        public PathNodePath(IList<PathNode> nodes, int loopIndex)
        {
            this.pathNodes = nodes;
            this.loopIndex = loopIndex;
            this.currNode = 0;
        }

        public Vector2? Dequeue()
        {
            // A cursor of -1 means a non-looping path is finished. An empty node list has
            // nothing to return.
            if (currNode == -1 || pathNodes.Count == 0) { return null; }

            var node = pathNodes[currNode++];
            // After the last node the cursor jumps to loopIndex, which is -1 when the path ends.
            if (currNode >= pathNodes.Count)
            {
                currNode = loopIndex;
            }

            float spread = (float)node.Parameters[1].Value;
            // Each axis gets an offset in [-spread, spread): NextDouble in [0, 1) is centred on
            // zero and doubled.
            Vector2 addition = new Vector2(
                ((float)EnemyHiveMind.Random.NextDouble() - 0.5f) * 2 * spread,
                ((float)EnemyHiveMind.Random.NextDouble() - 0.5f) * 2 * spread
            );
            return node.Position + addition;
        }

        public PathNodePath Copy()
        {
            return new PathNodePath(pathNodes, loopIndex)
            {
                currNode = currNode
            };
        }

        public SValue Save()
        {
            SValue[] items = new SValue[pathNodes.Count];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = (SValue)pathNodes[i].NodeId;
            }
            SObject obj = new SObject();
            obj.Set("nodes", items);
            obj.Set("curr-node", (SValue)currNode);
            obj.Set("loop-index", (SValue)loopIndex);
            return obj;
        }

        /// <summary>
        /// Returns null for a save that isn't an object, or when none of the saved ids belong to a
        /// path node. Ids that don't resolve are dropped.
        /// </summary>
        public static PathNodePath Load(WorldNode world, SValue save)
        {
            if (save.Type != SValueType.Object) { return null; }
            var obj = save.GetObject();
            List<PathNode> pathNodes = new List<PathNode>();
            var items = obj.Get("nodes").GetArray();
            foreach (var item in items)
            {
                if (world.FindObject(item.GetInteger()) is PathNode node)
                {
                    pathNodes.Add(node);
                }
            }
            if (pathNodes.Count == 0) { return null; }
            return new PathNodePath(pathNodes, obj.Get("loop-index").GetInteger())
            {
                currNode = obj.Get("curr-node").GetInteger()
            };
        }
    }
}
