using System.Collections.Generic;
using System.Drawing;

namespace DortaZa.Drawing
{
    /// <summary>
    /// Packs rectangles into one bin by keeping every maximal free rectangle and placing each new
    /// rectangle where it leaves the shortest leftover side.
    /// </summary>
    class MaxRectsBinPack
    {
        private List<Rectangle> freeRects;

        public MaxRectsBinPack(int width, int height)
        {
            freeRects = new List<Rectangle>();
            freeRects.Add(new Rectangle(0, 0, width, height));
        }

        /// <summary> Returns where the rectangle was put, or an empty rectangle when it does not
        /// fit. </summary>
        public Rectangle Insert(int width, int height)
        {
            Rectangle best = Rectangle.Empty;
            int bestShort = int.MaxValue, bestLong = int.MaxValue;
            foreach (var free in freeRects)
            {
                if (free.Width < width || free.Height < height)
                    continue;
                int leftW = free.Width - width, leftH = free.Height - height;
                int shortSide = leftW < leftH ? leftW : leftH;
                int longSide = leftW < leftH ? leftH : leftW;
                if (shortSide < bestShort || (shortSide == bestShort && longSide < bestLong))
                {
                    best = new Rectangle(free.X, free.Y, width, height);
                    bestShort = shortSide;
                    bestLong = longSide;
                }
            }
            if (best.Width == 0)
                return best;

            var split = new List<Rectangle>();
            foreach (var free in freeRects)
            {
                if (!free.IntersectsWith(best))
                {
                    split.Add(free);
                    continue;
                }
                // Every free rectangle the new one overlaps is replaced by up to four maximal
                // rectangles around it.
                if (best.Left > free.Left)
                    split.Add(new Rectangle(free.X, free.Y, best.Left - free.Left, free.Height));
                if (best.Right < free.Right)
                    split.Add(new Rectangle(best.Right, free.Y, free.Right - best.Right, free.Height));
                if (best.Top > free.Top)
                    split.Add(new Rectangle(free.X, free.Y, free.Width, best.Top - free.Top));
                if (best.Bottom < free.Bottom)
                    split.Add(new Rectangle(free.X, best.Bottom, free.Width, free.Bottom - best.Bottom));
            }

            // Free rectangles inside another one are redundant.
            freeRects = new List<Rectangle>();
            for (int i = 0; i < split.Count; i++)
            {
                bool contained = false;
                for (int j = 0; j < split.Count && !contained; j++)
                    contained = i != j && split[j].Contains(split[i]) && (split[j] != split[i] || j < i);
                if (!contained)
                    freeRects.Add(split[i]);
            }
            return best;
        }
    }
}
