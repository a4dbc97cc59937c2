/*
 * Inner node of a spatial tree in which each branch splits its square into a 3x3 grid of nine
 * children, created only when first needed, down to leaf nodes at depth 0. A branch at depth d
 * spans 20 * 3^d units around its center. Placement and lookups descend into the child that
 * contains the point. When the point lies outside, they climb to the parent, creating a new parent
 * above the root if needed, so the tree grows outward as the world expands. Ping and Purge track
 * which branches were seen recently, and the other calls pass recursively to whatever children
 * exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DortaZa.WorldObjects;
using System.Drawing;

namespace DortaZa
{
    public class WorldNodeBranch : WorldNode
    {
        private WorldNode[] children;
        private int depth;

        /// <summary>
        /// Holds 3^depth for the size calculation; depth 2 gives 9 and a side of 180.
        /// </summary>
        private int depthScale;

        /// <summary>
        /// Set by Ping and cleared by Purge once no ping has arrived for longer than maxAge.
        /// </summary>
        private bool active;
        private long lastPing;

        public override int Depth { get { return depth; } }

        public WorldNodeBranch(WorldNodeBranch parent, Point center, int depth, WorldNode centerChild)
        {
            this.Parent = parent;
            this.depth = depth;
            this.lastPing = 0;
            this.active = false;

            this.Center = center;

            // At depth 1 with center (0,0), size is 60 and bounds are (-30,-30,60,60). Size is
            // always a multiple of 20, so size / 2 is exact.
            this.depthScale = (int)Math.Pow(3, depth);
            int size = 20 * depthScale;

            this.Bounds = new System.Drawing.RectangleF(center.X - size / 2, center.Y - size / 2, size, size);

            // When a centerChild is given, the children are built at once so that an existing node
            // becomes the middle cell of this new, larger branch.
            this.children = null;
            if (centerChild != null)
                CreateChildren(centerChild);
        }

        public override void Update(int ms)
        {
            if (this.children == null)
                return;

            foreach (var node in children)
            {
                node.Update(ms);
            }
        }
        public override void UpdateFinalize()
        {
            if (this.children == null)
                return;

            foreach (var node in children)
            {
                node.UpdateFinalize();
            }
        }
        public override void Place(float x, float y, WorldObject obj, bool itemActive)
        {
            if (float.IsNaN(x))
                Console.WriteLine("xx");

            // Placing an object forces the 3x3 children into existence before they are searched.
            if (children == null)
            {
                CreateChildren();
            }

            for (int i = 0; i < 9; i++)
            {
                var child = children[i];
                if (child.Contains(x, y))
                {
                    child.Place(x, y, obj, itemActive);
                    return;
                }
            }

            // No child holds the point, so it lies outside this branch. The call climbs to the
            // parent, creating a root above if needed, and tries again there.
            if (Parent == null)
            {
                CreateParent();
            }
            Parent.Place(x, y, obj, itemActive);
        }

        /// <summary>
        /// Descends by the object's current Position. If no child of this branch contains it, the
        /// search moves up to Parent. At the root with no match, nothing is removed.
        /// </summary>
        public override void Remove(WorldObject obj)
        {
            if (children != null)
            {
                for (int i = 0; i < 9; i++)
                {
                    var child = children[i];
                    if (child.Contains(obj.Position.X, obj.Position.Y))
                    {
                        child.Remove(obj);
                        return;
                    }
                }
            }

            if (Parent != null)
            {
                Parent.Remove(obj);
            }
        }

        /// <summary>
        /// Marks this branch active with the ping time and passes the ping only into children whose
        /// area meets rect. A branch with no children stops here.
        /// </summary>
        public override void Ping(RectangleF rect, long timeNow)
        {
            lastPing = timeNow;
            if (active == false)
                Activate();

            if (children == null)
                return;

            for (int i = 0; i < 9; i++)
            {
                var child = children[i];
                if (child.Intersects(rect))
                    child.Ping(rect, timeNow);
            }
        }

        /// <summary>
        /// Deactivates the branch when its last ping is older than maxAge: timeNow 5000, lastPing
        /// 1000 and maxAge 3000 deactivate it. Unlike Ping, this visits every existing child.
        /// </summary>
        public override void Purge(long timeNow, long maxAge)
        {
            if (active == true && (timeNow - lastPing) > maxAge)
            {
                Deactivate();
            }

            if (children == null)
                return;

            for (int i = 0; i < 9; i++)
            {
                var child = children[i];
                child.Purge(timeNow, maxAge);
            }
        }
        protected override void Activate()
        {
            this.active = true;
        }
        protected override void Deactivate()
        {
            this.active = false;
        }

        /// <summary>
        /// With createNew, the root grows upward until it contains rect, a branch that misses rect
        /// passes the query to its parent, and missing children are created so that leaves exist
        /// for the whole area. Without createNew, only children that already exist and intersect
        /// rect are visited.
        /// </summary>
        public override void GetNodesWithin(List<WorldNodeLeaf> nodes, RectangleF rect, bool createNew = false)
        {
            if (createNew == true)
            {
                if (this.Parent == null && Bounds.Contains(rect) == false)
                {
                    CreateParent();
                    Parent.GetNodesWithin(nodes, rect, createNew);
                    return;
                }

                if (Bounds.IntersectsWith(rect) == false)
                {
                    if (Parent == null)
                    {
                        CreateParent();
                    }
                    Parent.GetNodesWithin(nodes, rect, createNew);
                    return;
                }

                if (children == null)
                {
                    CreateChildren();
                }
            }
            else if (children == null)
                return;

            for (int i = 0; i < 9; i++)
            {
                if (children[i].Bounds.IntersectsWith(rect))
                    children[i].GetNodesWithin(nodes, rect, createNew);
            }
        }

        /// <summary>
        /// Climbs while this branch is too shallow or does not contain the point, and returns
        /// itself at exactly depth d. Otherwise it descends, creating children on the way. It
        /// returns null only when no child reports containing the point.
        /// </summary>
        public override WorldNode GetContainerAtDepth(float x, float y, int d)
        {
            if (depth < d || Bounds.Contains(x, y) == false)
            {
                if (Parent == null)
                {
                    CreateParent();
                }
                return Parent.GetContainerAtDepth(x, y, d);
            }
            else if (depth == d)
            {
                return this;
            }
            else
            {
                if (children == null)
                {
                    CreateChildren();
                }
                foreach (var child in children)
                {
                    if (child.Contains(x, y))
                    {
                        return child.GetContainerAtDepth(x, y, d);
                    }
                }
                return null;
            }
        }

        public override void ExecuteOnAllChildLeafs(Action<WorldNodeLeaf> action)
        {
            if (children == null)
                return;
            foreach (var child in children)
            {
                child.ExecuteOnAllChildLeafs(action);
            }
        }

        public override WorldObject FindObject(int id)
        {
            if (children == null)
                return null;
            foreach (var child in children)
            {
                var result = child.FindObject(id);
                if (result != null)
                    return result;
            }
            return null;
        }

        public override void OptimizeStatics()
        {
            if (children == null)
                return;
            foreach (var child in children)
            {
                child.OptimizeStatics();
            }
        }

        public override void Dispose()
        {
            if (children == null)
                return;
            foreach (var child in children)
            {
                child.Dispose();
            }
            // With the array dropped, a later Place, or a lookup that creates nodes, builds fresh
            // empty children.
            this.children = null;
        }

        /// <summary>
        /// Row-major 3x3 offsets; index 4 is (0,0), the center cell.
        /// </summary>
        private static readonly Point[] deltas = new Point[9]{
            new Point(-1,-1), new Point(0,-1), new Point(1,-1),
            new Point(-1,0), new Point(0,0), new Point(1,0),
            new Point(-1,1), new Point(0,1), new Point(1,1)
        };
        /// <summary>
        /// Each child's center is offset by one third of this branch's side, 20 * 3^(depth-1): at
        /// depth 2 and center (0,0), children sit at -60, 0 and 60 on each axis. Children are
        /// leaves when depth is 1 and branches one level shallower otherwise. A supplied
        /// centerChild fills index 4 as it is. Calling again once children exist does nothing.
        /// </summary>
        private void CreateChildren(WorldNode centerChild = null)
        {
            if (children != null)
                return;

            children = new WorldNode[9];
            for (int i = 0; i < 9; i++)
            {
                Point delta = deltas[i];
                int size = 20 * (int)Math.Pow(3, depth - 1);
                WorldNode child;
                Point cp; 
                if (i != 4 || centerChild == null)
                {
                var   X = Center.X + delta.X * size;
                var  Y = Center.Y + delta.Y * size;
                cp = new Point(X,Y);
                }
                else{
                cp = Center;
                }

                if (i == 4 && centerChild != null)
                {
                    child = centerChild;
                    cp = Center;
                }
                else if (depth - 1 == 0)
                {
                    child = new WorldNodeLeaf(this, cp);
                }
                else
                {
                    child = new WorldNodeBranch(this, cp, depth - 1, null);
                }

                children[i] = child;
            }
        }
    }
}
