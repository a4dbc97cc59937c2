/*
 * A three-by-three grid of positions plus two tail entries; the value of MAX, 11, equals their
 * count.
 */
namespace ARPGGame
{
    public enum SpeechStyleSpritePos
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Middle,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
        TailTop,
        TailBot,
        MAX
    }
}
