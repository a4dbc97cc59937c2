/*
 * Declares an empty internal class with no fields or methods.
 */
namespace DortaZa.Drawing
{
    class MaxRectsBinPack
    {
    }
}
