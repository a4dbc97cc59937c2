namespace DortaZa
{
    /// <summary>
    /// One cell of a tile layer: the tile number in its tileset, counting from 1 (0 is empty),
    /// and the tint it is drawn with.
    /// </summary>
    public struct TilemapTile
    {
        public short Tile;
        public Color Tint;
    }

    /// <summary> The neighbour of a tile that a border is looked up for. </summary>
    public enum TilesetBorder
    {
        North,
        South,
        West,
        East,
        NorthEast,
        NorthWest,
        SouthEast,
        SouthWest
    }
}
