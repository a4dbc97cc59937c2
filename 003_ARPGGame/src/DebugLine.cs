/*
 * Plain data record pairing two 2D endpoints with a colour and an integer TTL.
 */
using OpenTK;

class DebugLine
{
    public Vector2 Point1;
    public Vector2 Point2;
    public DortaZa.Color Color;
    public int TTL;

    public DebugLine(Vector2 pt1, Vector2 pt2, DortaZa.Color c, int ttl)
    {
        Point1 = pt1;
        Point2 = pt2;

        Color = c;
        TTL = ttl;
    }
}
