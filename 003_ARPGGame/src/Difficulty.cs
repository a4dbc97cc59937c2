/*
 * Three difficulty levels: EASY, MEDIUM and HARD.
 */
namespace ARPGGame
{
    public enum Difficulty
    {
        EASY, MEDIUM, HARD
    }
}
