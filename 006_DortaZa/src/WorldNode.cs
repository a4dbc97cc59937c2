/*
 * Defines the base of a spatial tree that holds world objects: leaves and branches share bounds, a
 * center and a depth, and each subclass supplies placement, lookup, update and expiry. The shared
 * helpers answer rectangle tests and collect the nodes around this one through lookups at a given
 * depth. They also grow the tree upward by wrapping a node in a new parent, and pick the objects
 * whose rectangles overlap a query rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using DortaZa.WorldObjects;

namespace DortaZa
{
    public abstract class WorldNode : IDisposable
    {
        public const int nodeSide = 20;

        public WorldNodeBranch Parent { get; protected set; }
        public abstract int Depth { get; }
        public RectangleF Bounds { get; protected set; }
        public Point Center { get; protected set; }

        public abstract void Update(int ms);
        public abstract void UpdateFinalize();

        public abstract void Place(float x, float y, WorldObject obj, bool itemActive = false);

        public abstract void Ping(RectangleF rect, long timeNow);
        public abstract void Purge(long timeNow, long maxAge);

        protected abstract void Activate();
        protected abstract void Deactivate();

        public bool Contains(float x, float y)
        {
            return Bounds.Contains(x, y);
        }

        /// <summary>
        /// True only when rect lies entirely inside Bounds.
        /// </summary>
        public bool ContainsAny(RectangleF rect)
        {
            return Bounds.Contains(rect);
        }

        public bool Intersects(RectangleF rect)
        {
            return Bounds.IntersectsWith(rect);
        }

        public abstract void GetNodesWithin(List<WorldNodeLeaf> nodes, RectangleF rect, bool createNew = false);

        /// <summary>
        /// The new branch is one level deeper, centred on this node, and takes this node as its
        /// child; it has no parent of its own yet.
        /// </summary>
        protected WorldNodeBranch CreateParent()
        {
            var parent = new WorldNodeBranch(null, Center, Depth + 1, this);
            Parent = parent;
            return parent;
        }

        public abstract WorldNode GetContainerAtDepth(float x, float y, int d = 0);

        /// <summary>
        /// Returns 13 lookups at this node's depth: the 3×3 block spaced one node width apart,
        /// which includes this node's own position, plus the four positions two widths away along
        /// the axes.
        /// </summary>
        public IEnumerable<WorldNode> GetNeighboring()
        {
            var ret = new List<WorldNode>();
            var margin = Bounds.Width;
            ret.Add(GetContainerAtDepth(this.Center.X - margin, this.Center.Y - margin, Depth));
            ret.Add(GetContainerAtDepth(this.Center.X, this.Center.Y - margin, Depth));
            ret.Add(GetContainerAtDepth(this.Center.X + margin, this.Center.Y - margin, Depth));
            ret.Add(GetContainerAtDepth(this.Center.X - margin, this.Center.Y, Depth));
            ret.Add(GetContainerAtDepth(this.Center.X, this.Center.Y, Depth));
            ret.Add(GetContainerAtDepth(this.Center.X + margin, this.Center.Y, Depth));
            ret.Add(GetContainerAtDepth(this.Center.X - margin, this.Center.Y + margin, Depth));
            ret.Add(GetContainerAtDepth(this.Center.X, this.Center.Y + margin, Depth));
            ret.Add(GetContainerAtDepth(this.Center.X + margin, this.Center.Y + margin, Depth));
            ret.Add(GetContainerAtDepth(this.Center.X, this.Center.Y - margin * 2, Depth));
            ret.Add(GetContainerAtDepth(this.Center.X, this.Center.Y + margin * 2, Depth));
            ret.Add(GetContainerAtDepth(this.Center.X - margin * 2, this.Center.Y, Depth));
            ret.Add(GetContainerAtDepth(this.Center.X + margin * 2, this.Center.Y, Depth));
            return ret;
        }

        public WorldNode GetContainer(float x, float y)
        {
            return GetContainerAtDepth(x, y, 0);
        }

        public void PickObject(List<WorldObject> items, RectangleF rectangle)
        {
            List<WorldNodeLeaf> nodes = new List<WorldNodeLeaf>();
            // The leaf search widens the rectangle by 10 on each side, 20 in all (nodeSide), with
            // coordinates truncated to whole numbers, so leaves just outside the query are
            // searched too. The objects found are then tested against the exact rectangle.
            GetNodesWithin(nodes, new RectangleF((int)(rectangle.X - 10), (int)(rectangle.Y - 10),
                (int)rectangle.Width + nodeSide, (int)rectangle.Height + nodeSide));

            foreach (var node in nodes)
            {
                foreach (var obj in node.AllItems())
                {
                    // Each object's rectangle is its position moved back by Size's X and Y, with
                    // Size's width and height.
                    RectangleF rect = new RectangleF(obj.Position.X - obj.Size.X,
                        obj.Position.Y - obj.Size.Y, obj.Size.Width, obj.Size.Height);
                    if (rect.IntersectsWith(rectangle))
                    {
                        items.Add(obj);
                    }
                }
            }
        }

        public abstract void Remove(WorldObject obj);

        public abstract void ExecuteOnAllChildLeafs(Action<WorldNodeLeaf> action);

        public abstract void Dispose();

        public abstract WorldObject FindObject(int id);

        public abstract void OptimizeStatics();
    }
}
