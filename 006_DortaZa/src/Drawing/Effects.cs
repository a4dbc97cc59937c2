/*
 * Draws tiled parallax backgrounds for a camera and works out, for each tilemap cell, which border
 * code to use from which of its neighbours are occupied. DrawHelper repeats each layer's sprite
 * over a grid that covers the camera view with one spare tile on each side. BorderDrawHelper
 * builds a border map for a whole leaf the first time it is asked for and stores it on the leaf
 * for that tileset level, so later requests reuse it. While it builds a map, it holds the tileset,
 * leaf and tilemap in its fields so the neighbour lookups can reach them, and it clears them
 * afterwards. Cells at a leaf's edge read their neighbours from the adjacent leaf.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DortaZa;
using DortaZa.WorldObjects;

namespace DortaZa.Drawing
{
    public static class DrawHelper
    {
        /// <summary>
        /// Draws every parallax layer the camera returns for the layer range, and draws nothing
        /// when that list is null. Each layer is repeated on a grid of sprite-sized cells, so the
        /// view is covered whatever the scroll offset is.
        /// </summary>
        public static void DrawParallaxLayers(Drawer drawer, Camera cam, int minLayer, int maxLayer)
        {
            List<WorldObjects.ScriptNodes.ParallaxLayer> layers = cam.GetParallaxLayers(minLayer, maxLayer);
            if (layers == null) { return; }

            foreach (var layer in layers)
            {
                Sprite sprite = layer.Sprite;
                // White RGB with the alpha taken from the layer: an Alpha of 0.5 gives 127,
                // because the cast truncates 127.5.
                Color color = Color.FromArgb((Byte)(255 * layer.Alpha), 255, 255, 255);
                float width = sprite.Frame.Width * sprite.Scale;
                float height = sprite.Frame.Height * sprite.Scale;
                OpenTK.Vector2 start = layer.GetOffset(new OpenTK.Vector2(cam.X, cam.Y));
                // The origin as a fraction of the frame size: an origin of (32, 16) in a 64×32
                // frame gives (0.5, 0.5).
                OpenTK.Vector2 origin = new OpenTK.Vector2((float)sprite.Origin.X / sprite.Frame.Width, (float)sprite.Origin.Y / sprite.Frame.Height);
                // Moves the tiling by the origin fraction of the view space the sprite leaves
                // free. With origin 0.5, a view 100 wide and a sprite 40 wide, start.X grows by
                // 30, which centres one tile horizontally.
                start.X += (cam.W - width) * origin.X;
                start.Y += (cam.H - height) * origin.Y;
                // The remainder keeps the offset within one sprite size of zero, on either side,
                // so the fixed loop range below still covers the view.
                start.X %= width;
                start.Y %= height;

                // The grid runs from one sprite size before the view to one after it, so tiles
                // shifted by up to a sprite size still cover both edges. With cam.X 0, W 100 and
                // width 40, columns start at -40, 0, 40, 80 and 120.
                float endX = cam.X + cam.W + width;
                float endY = cam.Y + cam.H + height;
                for (float x = cam.X - width; x <= endX; x += width)
                {
                    for (float y = cam.Y - height; y <= endY; y += height)
                    {
                        drawer.DrawSprite(
                            sprite.Texture,
                            new RectangleF(x + start.X, y + start.Y, width, height),
                            sprite.Frame,
                            color
                        );
                    }
                }
            }
        }
    }

    public struct BorderDrawHelper
    {
        /// <summary>
        /// These fields are set only while GetBorders builds a map, and Get reads them for every
        /// neighbour test.
        /// </summary>
        private Tileset tileset;
        private WorldNode node;
        private TilemapTile[][] tiles;

        public void Configure(Tileset tileset, WorldNode node, TilemapTile[][] tiles)
        {
            this.tileset = tileset;
            this.node = node;
            this.tiles = tiles;
        }

        /// <summary>
        /// The leaf's border map for the tileset's level, indexed [column][row]. Borders are cached
        /// per leaf and level; a leaf without one gets it built here.
        /// </summary>
        public short[][] GetBorders(Tileset tileset, WorldNodeLeaf leaf, TilemapTile[][] tilemap)
        {
            short[][] borderMap = leaf.Borders(tileset.Level);
            if (borderMap != null)
                return borderMap;

            // Isometric maps use half as many columns and twice as many rows, 10 columns of 40
            // rows instead of 20 by 20.
            int multHeight = tileset.Isometric ? 2 : 1;
            Configure(tileset, leaf, tilemap);
            borderMap = new short[20 / multHeight][];
            for (int j = 0; j < 20 / multHeight; j++)
            {
                borderMap[j] = new short[20 * multHeight];
                for (int n = 0; n < 20 * multHeight; n++)
                    borderMap[j][n] = GetTileBorder(j, n);
            }
            // The map is stored on the leaf before the fields are reset, so later calls for this
            // leaf and level return at the first check.
            leaf.SetBorders(tileset.Level, borderMap);

            Configure(null, null, null);
            return borderMap;
        }

        /// <summary>
        /// True when the neighbour in direction dir holds a tile; any other direction tests the
        /// cell itself.
        /// </summary>
        private bool GetT(int x, int y, TilesetBorder dir)
        {
            var idx = dir switch
            {
                TilesetBorder.North => new Point(x, y - 1),
                TilesetBorder.South => new Point(x, y + 1),
                TilesetBorder.West => new Point(x - 1, y),
                TilesetBorder.East => new Point(x + 1, y),
                TilesetBorder.NorthEast => new Point(x + 1, y - 1),
                TilesetBorder.NorthWest => new Point(x - 1, y - 1),
                TilesetBorder.SouthEast => new Point(x + 1, y + 1),
                TilesetBorder.SouthWest => new Point(x - 1, y + 1),
                _ => new Point(x, y),
            };
            return Get(idx.X, idx.Y);
        }

        /// <summary>
        /// Neighbour test for staggered isometric rows, where north and south are two rows away and
        /// the diagonals are one row away, in a column that depends on whether the row is even. For
        /// (3,4), an even row, NorthEast is (4,3) and NorthWest is (3,3); for (3,5), an odd row,
        /// NorthEast is (3,4) and NorthWest is (2,4).
        /// </summary>
        private bool GetIsoT(int x, int y, TilesetBorder dir)
        {
            var idx = dir switch
            {
                TilesetBorder.North => new Point(x, y - 2),
                TilesetBorder.South => new Point(x, y + 2),
                TilesetBorder.West => new Point(x - 1, y),
                TilesetBorder.East => new Point(x + 1, y),
                TilesetBorder.NorthEast => y % 2 == 0 ? new Point(x + 1, y - 1) : new Point(x, y - 1),
                TilesetBorder.NorthWest => y % 2 == 0 ? new Point(x, y - 1) : new Point(x - 1, y - 1),
                TilesetBorder.SouthEast => y % 2 == 0 ? new Point(x + 1, y + 1) : new Point(x, y + 1),
                TilesetBorder.SouthWest => y % 2 == 0 ? new Point(x, y + 1) : new Point(x - 1, y + 1),
                _ => new Point(x, y),
            };
            return Get(idx.X, idx.Y);
        }

        /// <summary>
        /// True when the cell holds a tile number above zero. An index outside the leaf is turned
        /// into a world position measured from this leaf's top-left corner, that position's
        /// container is taken as a leaf, and the index wraps into it. A missing tilemap or null
        /// tiles count as empty.
        /// </summary>
        private bool Get(int x, int y)
        {
            int div = tileset.Isometric ? 2 : 1;
            if (x >= 20 / div || y >= 20 * div || x < 0 || y < 0)
            {
                var worldPos = node.GetContainer(node.Bounds.Left + (float)x * div,
                    node.Bounds.Top + (float)y / div);
                var leaf = (WorldNodeLeaf)worldPos;
                var tilemap = leaf.Tilemap(tileset.Level, tileset.Isometric, false);
                if (tilemap == null) { return false; }
                // Adding the side length before the modulo turns -1 into 19 instead of leaving -1,
                // since C# % keeps the sign of the dividend.
                x = (x + 20 / div) % (20 / div);
                y = (y + 20 * div) % (20 * div);
                return tilemap[x][y].Tile > 0;
            }
            if (tiles == null) { return false; }
            return tiles[x][y].Tile > 0;
        }

        /// <summary>
        /// Tests the neighbours in a fixed priority order and returns the first code that matches,
        /// or -1 when none match. The cell's own tile is never consulted.
        /// </summary>
        public short GetTileBorder(int x, int y)
        {
            // Isometric order: pairs of diagonals first (codes 8 to 11), then single diagonals (4
            // to 7), then north, south, west and east (1, 0, 3, 2).
            if (tileset.Isometric)
            {
                if (GetIsoT(x, y, TilesetBorder.SouthWest) && GetIsoT(x, y, TilesetBorder.SouthEast))
                {
                    return 8;
                }
                if (GetIsoT(x, y, TilesetBorder.SouthWest) && GetIsoT(x, y, TilesetBorder.NorthWest))
                {
                    return 11;
                }
                if (GetIsoT(x, y, TilesetBorder.SouthEast) && GetIsoT(x, y, TilesetBorder.NorthEast))
                {
                    return 10;
                }
                if (GetIsoT(x, y, TilesetBorder.NorthWest) && GetIsoT(x, y, TilesetBorder.NorthEast))
                {
                    return 9;
                }
                if (GetIsoT(x, y, TilesetBorder.SouthEast))
                {
                    return 5;
                }
                if (GetIsoT(x, y, TilesetBorder.SouthWest))
                {
                    return 4;
                }
                if (GetIsoT(x, y, TilesetBorder.NorthEast))
                {
                    return 7;
                }
                if (GetIsoT(x, y, TilesetBorder.NorthWest))
                {
                    return 6;
                }
                if (GetIsoT(x, y, TilesetBorder.North))
                {
                    return 1;
                }
                if (GetIsoT(x, y, TilesetBorder.South))
                {
                    return 0;
                }
                if (GetIsoT(x, y, TilesetBorder.West))
                {
                    return 3;
                }
                if (GetIsoT(x, y, TilesetBorder.East))
                {
                    return 2;
                }
            }
            else
            {
                // Square order: pairs of sides first, so West plus North gives 8 even when other
                // sides are filled too. Then single sides (North 1, South 0, West 3, East 2), then
                // single diagonals; a cell whose only neighbour is NorthWest gives 6.
                if (GetT(x, y, TilesetBorder.West) && GetT(x, y, TilesetBorder.North))
                {
                    return 8;
                }
                if (GetT(x, y, TilesetBorder.East) && GetT(x, y, TilesetBorder.North))
                {
                    return 11;
                }
                if (GetT(x, y, TilesetBorder.South) && GetT(x, y, TilesetBorder.West))
                {
                    return 10;
                }
                if (GetT(x, y, TilesetBorder.South) && GetT(x, y, TilesetBorder.East))
                {
                    return 9;
                }
                if (GetT(x, y, TilesetBorder.North))
                {
                    return 1;
                }
                if (GetT(x, y, TilesetBorder.South))
                {
                    return 0;
                }
                if (GetT(x, y, TilesetBorder.West))
                {
                    return 3;
                }
                if (GetT(x, y, TilesetBorder.East))
                {
                    return 2;
                }
                if (GetT(x, y, TilesetBorder.SouthEast))
                {
                    return 5;
                }
                if (GetT(x, y, TilesetBorder.SouthWest))
                {
                    return 4;
                }
                if (GetT(x, y, TilesetBorder.NorthEast))
                {
                    return 7;
                }
                if (GetT(x, y, TilesetBorder.NorthWest))
                {
                    return 6;
                }
                return -1;
            }
            return -1;
        }
    }

}
