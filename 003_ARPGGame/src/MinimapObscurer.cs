/*
 * Records which level cells have been seen, in a flat row-major grid starting at (x, y) that
 * covers the union of all leaf bounds. Each Update reveals a disc of radius RevealRadius around
 * every player actor that is present. IsVisible reads the grid, and ShowAll marks every cell.
 * SaveData and the SObject constructor round-trip the grid, packing 32 cells into each int.
 */
using System;
using System.Drawing;
using OpenTK;
using DortaZa;

namespace ARPGGame
{
    /// <summary>
    /// Which tiles of the level the players have seen, one cell per world unit over the level's
    /// leaves. The minimap draws only seen tiles.
    /// </summary>
    public class MinimapObscurer
    {
        const int RevealRadius = 10;

        int x, y, width, height;
        bool[] seen;

        public MinimapObscurer(WorldNode world)
        {
            // The first leaf replaces the empty rectangle instead of being unioned with it, so the
            // point (0, 0) is not pulled into the bounds.
            RectangleF bounds = RectangleF.Empty;
            world.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
            {
                bounds = bounds.IsEmpty ? leaf.Bounds : RectangleF.Union(bounds, leaf.Bounds);
            });
            // The origin is floored and the far edge ceiled, so partly covered units still get a
            // cell. For example, X 2.5 to Right 7.2 gives x = 2 and width 8 - 2 = 6.
            x = (int)Math.Floor(bounds.X);
            y = (int)Math.Floor(bounds.Y);
            width = (int)Math.Ceiling(bounds.Right) - x;
            height = (int)Math.Ceiling(bounds.Bottom) - y;
            seen = new bool[width * height];
        }

        public MinimapObscurer(SObject data)
        {
            x = data.Get("x").GetInteger();
            y = data.Get("y").GetInteger();
            width = data.Get("w").GetInteger();
            height = data.Get("h").GetInteger();
            seen = new bool[width * height];
            int[] bits = data.Get("data").GetIntegerArray();
            // Cell i is bit i % 32 of int i / 32, so cell 37 is bit 5 of bits[1].
            for (int i = 0; i < seen.Length; i++)
                seen[i] = (bits[i / 32] & (1 << (i % 32))) != 0;
        }

        public SObject SaveData()
        {
            // The count rounds up, so 33 cells need 2 ints.
            int[] bits = new int[(seen.Length + 31) / 32];
            for (int i = 0; i < seen.Length; i++)
                if (seen[i])
                    bits[i / 32] |= 1 << (i % 32);

            SObject data = new SObject();
            data.Set("x", x);
            data.Set("y", y);
            data.Set("w", width);
            data.Set("h", height);
            data.Set("data", bits);
            return data;
        }

        /// <summary>
        /// Whether the tile at world cell (tx, ty) has been seen; cells outside the level never are.
        /// </summary>
        public bool IsVisible(int tx, int ty)
        {
            tx -= x;
            ty -= y;
            if (tx < 0 || ty < 0 || tx >= width || ty >= height)
                return false;
            return seen[ty * width + tx];
        }

        public void ShowAll()
        {
            for (int i = 0; i < seen.Length; i++)
                seen[i] = true;
        }

        public void Update(int ms)
        {
            // With no player list there is nothing to reveal.
            if (GameBase.Instance.Players == null)
                return;

            foreach (PlayerInfo plr in GameBase.Instance.Players)
            {
                if (plr.Actor != null)
                    Reveal(plr.Actor.Position);
            }
        }

        void Reveal(Vector2 pos)
        {
            // Converts the position to grid coordinates. The loop limits clamp to the grid, so an
            // actor outside the level reveals only the in-grid part of its disc.
            int cx = (int)Math.Floor(pos.X) - x;
            int cy = (int)Math.Floor(pos.Y) - y;
            for (int ty = Math.Max(0, cy - RevealRadius); ty <= Math.Min(height - 1, cy + RevealRadius); ty++)
            {
                for (int tx = Math.Max(0, cx - RevealRadius); tx <= Math.Min(width - 1, cx + RevealRadius); tx++)
                {
                    // Compares squared distance. With radius 10, offset (6, 8) gives 100 and is
                    // revealed, while (7, 8) gives 113 and is not.
                    if ((tx - cx) * (tx - cx) + (ty - cy) * (ty - cy) <= RevealRadius * RevealRadius)
                        seen[ty * width + tx] = true;
                }
            }
        }
    }
}
