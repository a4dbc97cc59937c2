/*
 * Plans grid-based paths over a walkability grid that is filled in gradually around the players.
 * The constructor sizes the grid from the world's non-empty leaves. GridStep, called with the
 * elapsed milliseconds, periodically resets cells near players and lets FillGrid query the physics
 * system for a limited number of unfilled cells per call. Requests enter through QueuePathfind and
 * are served by a pair of calls: BeginPathfindStep answers straight-line cases at once and runs
 * the grid search for the rest through an asynchronous delegate call. FinishPathfindStep then
 * waits for it, thins the waypoints and invokes each callback. Search nodes come from a fixed pool
 * that each search resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using DortaZa;
using OpenTK;
using OpenTK.Graphics;
using DortaZa.WorldObjects;

namespace ARPGGame
{
    public class Pathfinder
    {
        public static Pathfinder Instance { get; private set; }

        /// <summary>
        /// Cell size in world units. gPad insets the probe rectangle on each side, so a 0.9-wide
        /// probe plus two 0.05 pads spans exactly one cell.
        /// </summary>
        public const float gSz = 1;

        public const float gPad = gSz * 0.05F;

        public Vector2 origin;

        /// <summary>
        /// Cell values are walkability results from PhysicsSystem.QueryRectWalkability. Zero marks
        /// a cell not yet probed, which FillGrid fills in. The search treats any value up to 1 as
        /// blocked and doubles the step cost into cells holding 3.
        /// </summary>
        public char[,] worldGrid;
        private int Width, Height;


        private WorldNode world;
        private Random rnd;
        private Point[] directions;

        public Pathfinder(WorldNode world)
        {
            Instance = this;
            this.world = world;
            rnd = new Random();

            pathfindQueue = new Queue<Tuple<Vector2, Vector2, Action<Vector2[]>>>();
            toPath        = new List<Tuple<Vector2, Vector2, Action<Vector2[]>>>();
            toOptimize    = new List<Tuple<List<Vector2>, Action<Vector2[]>>>();

            // The first four entries are straight moves and the last four are diagonal. Pathfind
            // relies on index < 4 to choose a cost of 10 or 14.
            directions = new Point[]
            { 
                new Point(0, -1),
                new Point(-1, 0),
                new Point( 1, 0),
                new Point(0,  1),
                new Point(-1, -1),
                new Point( 1, -1),
                new Point(-1,  1),
                new Point( 1,  1)
            };
            pathCache = new PathPt[5000];
            for (int i = 0; i < pathCache.Length; i++)
                pathCache[i] = new PathPt();

            // The bounds start at zero, so the box always contains the world origin even if every
            // leaf lies to one side of it.
            float left = 0, right = 0, top = 0, bot = 0;
            world.ExecuteOnAllChildLeafs((leaf) =>
            {
                if (leaf.IsEmpty)
                    return;

                left = Math.Min(left, leaf.Bounds.Left);
                right = Math.Max(right, leaf.Bounds.Right);
                top = Math.Min(top, leaf.Bounds.Top);
                bot = Math.Max(bot, leaf.Bounds.Bottom);
            });
            // Adding 0.5 rounds to the nearest cell count. For example, left -10 and right 30.4
            // give (40.4 + 0.5) truncated, which is 40 cells.
            Width = (int)((right - left) / gSz + 0.5f);
            Height = (int)((bot - top) / gSz + 0.5f);

            origin = new Vector2(left, top);
            worldGrid = new char[Width, Height];
        }

        /// <summary>
        /// Snaps position to appropriate grid position
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Vector2 SnapToGrid(Vector2 pos)
        {
            // Returns the center of the containing cell. For example, with origin (-10, -5), the
            // position (3.7, 2.2) is in cell (13, 7) and snaps to (3.5, 2.5).
            int gX = (int)((pos.X - origin.X) / gSz);
            int gY = (int)((pos.Y - origin.Y) / gSz);
            return new Vector2((gX * gSz) + origin.X + gSz * 0.5f, (gY * gSz) + origin.Y + gSz * 0.5f);
        }

        private Point FindClosestWalkable(Vector2 pos)
        {
            // The cell under the position is used when its value is above 1. Otherwise the
            // neighbours at distances 1 and 2 are tried along the eight directions; r = 0 only
            // re-checks the same cell. If none of them is walkable, the original cell is returned
            // anyway.
            Point p = new Point((int)((pos.X - origin.X) / gSz), (int)((pos.Y - origin.Y) / gSz));
            if (worldGrid[p.X, p.Y] > 1)
                return p;

            for (int r = 0; r < 3; r++)
            { // search in radius
                foreach (Point q in directions)
                {
                    Point r2 = new Point(p.X + q.X * r, p.Y + q.Y * r);
                    if (r2.X < 0 || r2.X >= Width || r2.Y < 0 || r2.Y >= Height)
                        continue;
                    if (worldGrid[r2.X, r2.Y] > 1)
                        return r2;
                }
            }
            // fallback
            return p;
        }

        /// <summary>
        /// Runs on the asynchronous call started by BeginPathfindStep. It reads toPath and fills
        /// toOptimize, so neither list should be touched until FinishPathfindStep has waited.
        /// </summary>
        private void UpdatePaths()
        {
            foreach (var task in toPath)
                toOptimize.Add(Tuple.Create(Pathfind(task.Item1, task.Item2), task.Item3));
        }

        public void BeginPathfindStep()
        {
            toPath.Clear();
            // calculate to path
            int pathfindTodoCount = Math.Max(10, pathfindQueue.Count / 10);
            for (int i = 0; i < pathfindTodoCount; i++)
            {
                if (pathfindQueue.Count <= 0)
                    break;
                var task = pathfindQueue.Dequeue();
                // When both offset rays reach the target, the callback gets a one-point path right
                // away and no grid search runs.
                if (QueryRayWalkable(task.Item1, task.Item2))
                {
                    task.Item3(new[] { task.Item2 });
                    continue;
                }

                toPath.Add(task);
            }

            UpdatePathfinding cb = new UpdatePathfinding(UpdatePaths);
            // The handle is kept so that FinishPathfindStep can wait on it. Each Begin call must
            // be matched by a Finish call before the next Begin.
            stepping = cb.BeginInvoke(null, null);
        }
        public void FinishPathfindStep()
        {
            stepping.AsyncWaitHandle.WaitOne();
            foreach (var task in toOptimize)
            {
                var list = task.Item1;
                if (list != null)
                {
                    var list2 = new List<Vector2>();
                    // When the ray from the previous point to the next one is walkable, the middle
                    // point is replaced by the next point and the loop skips past it. The loop
                    // starts at index 1, so the first entry, the from position, is not part of the
                    // output.
                    for (int i = 1; i < list.Count - 1; i++)
                    {
                        if (QueryRayWalkable(list[i - 1], list[i + 1]))
                        {
                            list2.Add(list[i + 1]);
                            i++;
                            continue;
                        }
                        list2.Add(list[i]);
                    }
                    task.Item2(list2.ToArray());
                }
                else task.Item2(null);
            }
            toOptimize.Clear();
        }

        private delegate void UpdateGridding();

        private delegate void UpdatePathfinding();
        private IAsyncResult stepping;

        private int counter = 0;
        public void GridStep(int ms)
        {
            // Counts down the elapsed milliseconds, so the grid reset below runs about every 200
            // ms while FillGrid runs on every call.
            counter -= ms;
            if (counter <= 0)
            {
                counter = 200;
                foreach (WorldActor wA in GameBase.Instance.GetPlayers())
                {
                    // The reset window is moved by a random offset of up to ±7.5 units and covers
                    // about 8 by 8 units. Setting the cells to zero makes FillGrid probe them
                    // again.
                    Vector2 pos = wA.Position - origin + new Vector2((float)(rnd.NextDouble() - 0.5) * 15, (float)(rnd.NextDouble() - 0.5) * 15);
                    int left = (int)Math.Max((pos.X - 4) / gSz, 0);
                    int top  = (int)Math.Max((pos.Y - 4) / gSz, 0);
                    int right = (int)Math.Min((pos.X + 4) / gSz, Width);
                    int bot = (int)Math.Min((pos.Y + 4) / gSz, Height);

                    for (int x = left; x < right; x++)
                        for (int y = top; y < bot; y++)
                            worldGrid[x, y] = (char)0;
                }
            }
            FillGrid(24);
        }

        private void FillGrid(int num)
        {
            // Any exception ends this call's filling silently, and cells already written keep
            // their values.
            try
            {
                int n = 0;
                foreach (WorldActor wA in GameBase.Instance.GetPlayers())
                {
                    Vector2 pos = wA.Position - origin;
                    // Probes a window of about 34 by 34 units around each player. The budget n is
                    // shared by all players, so the first player's window fills before the others.
                    int left = (int)Math.Max((pos.X - 17) / gSz, 0);
                    int top = (int)Math.Max((pos.Y - 17) / gSz, 0);
                    int right = (int)Math.Min((pos.X + 17) / gSz, Width);
                    int bot = (int)Math.Min((pos.Y + 17) / gSz, Height);

                    for (int x = left; x < right; x++)
                        for (int y = top; y < bot; y++)
                        {
                            if (worldGrid[x, y] == (char)0)
                            {
                                var rect = new RectangleF(origin.X + x * gSz + gPad, origin.Y + y * gSz + gPad, gSz * 0.9f, gSz * 0.9f);

                                worldGrid[x, y] = PhysicsSystem.QueryRectWalkability(rect);

                                if (++n >= num)
                                    return;
                            }
                        }
                }
            }
            catch (Exception) { }
        }

        private Queue<Tuple<Vector2, Vector2, Action<Vector2[]>>> pathfindQueue;
        private List<Tuple<Vector2, Vector2, Action<Vector2[]>>> toPath;
        private List<Tuple<List<Vector2>, Action<Vector2[]>>> toOptimize;

        public int QueuePathfind(Vector2 from, Vector2 to, Action<Vector2[]> foundFunc)
        {
            pathfindQueue.Enqueue(Tuple.Create(from, to, foundFunc));
            return PathfindLoad();
        }
        /// <summary>
        /// The load is 1 for 0 to 9 queued requests, 2 for 10 to 19, and 3 for 20 or more.
        /// </summary>
        public int PathfindLoad() { return Math.Min(3, pathfindQueue.Count / 10 + 1); }



        private List<Vector2> Pathfind(Vector2 from, Vector2 to)
        {
            // generate result
            List<Vector2> res = new List<Vector2>();
            Point start = FindClosestWalkable(from);
            Point end = FindClosestWalkable(to);

            PriorityQueue<int, PathPt> open = new PriorityQueue<int, PathPt>();
            // A cell is marked closed when it is enqueued rather than when it is expanded. Each
            // cell therefore enters the queue at most once, with the cost of its first discovery.
            bool[,] closed = new bool[Width, Height];
            ClearPathPtCache();
            // CostH holds the Manhattan distance to the end, but the queue is ordered by the
            // accumulated cost alone; the start node has priority 0.
            open.Enqueue(0, PathPt(null, 0, Math.Abs(start.X - end.X) + Math.Abs(start.Y - end.Y), start, -1));

            int num = 0;
            while (true)
            {
                // The search gives up with null after more than 1000 dequeues.
                if (num++ > 1000)
                    return null;

                PathPt q = open.Dequeue();
                // An empty queue makes Dequeue return null, which means no path was found.
                if (q == null)
                    return null;

                // found end
                if (q.Pos == end)
                {
                    // Walking back through parents keeps a cell only where its direction differs
                    // from the cell after it. Starting from -1 keeps the end cell, unless the end
                    // is also the start cell.
                    int dir = -1;
                    PathPt p = q;
                    while (p != null)
                    {
                        if (dir != p.Dir)
                            res.Add(new Vector2(p.Pos.X * gSz + origin.X + gSz * 0.5f, p.Pos.Y * gSz + origin.Y + gSz * 0.5f));
                        dir = p.Dir;
                        p = p.Parent;
                    }
                    break;
                }

                // explore
                for (int i = 0; i < directions.Length; i++)
                {
                    int x = q.Pos.X + directions[i].X;
                    int y = q.Pos.Y + directions[i].Y;
                    if (x < 0 || x >= Width || y < 0 || y >= Height)
                        continue;
                    Point p = new Point(x, y);
                    char cell = worldGrid[x, y];
                    if (cell <= 1 || closed[p.X, p.Y] == true)
                        continue;

                    // For example, a diagonal step into a cell holding 3 costs 14 × 2 = 28, plus
                    // the parent's CostG.
                    int g = (i < 4) ? 10 : 14;
                    if (cell == 3)
                        g *= 2;
                    g += q.CostG;
                    PathPt next = PathPt(q, g, Math.Abs(p.X - end.X) + Math.Abs(p.Y - end.Y), p, i);
                    // A null node means the pool of 5000 nodes is used up, and the search fails.
                    if (next == null)
                        return null;
                    open.Enqueue(g, next); 
                    closed[p.X, p.Y] = true;
                }
            }

            // revert
            res.Add(from);
            res.Reverse();
            res.Add(to);
            return res;
        }

        public bool QueryRayWalkable(Vector2 from, Vector2 to)
        {
            // Two parallel rays, offset 0.2 to each side of the line, must both be walkable. This
            // checks a corridor about 0.4 wide instead of a zero-width line.
            var dif = (from - to).PerpendicularLeft;
            dif.NormalizeFast();
            dif *= 0.2f; // = unit * 12 (radius) * 0.65f (radius to width) * 0.25f (2 times, so to middle) * 0.995f (prevent overlap)

            if (!PhysicsSystem.QueryRayWalkable(from + dif, to + dif))
                return false;
            if (!PhysicsSystem.QueryRayWalkable(from - dif, to - dif))
                return false;
            return true;
        }

        private PathPt[] pathCache;
        private int pathCacheCnt;

        private void ClearPathPtCache() { pathCacheCnt = 0; }
        /// <summary>
        /// Hands out the next pooled node and returns null once all of them are in use. Nodes are
        /// reused by the next search, so no path should keep PathPt references.
        /// </summary>
        private PathPt PathPt(PathPt parent, int costG, int costH, Point pos, int dir)
        {
            if (pathCacheCnt >= pathCache.Length)
                return null;
            var res = pathCache[pathCacheCnt++];
            res.Parent = parent;
            res.CostG = costG;
            res.CostH = costH;
            res.Pos = pos;
            res.Dir = dir;
            return res;
        }
    }
}
