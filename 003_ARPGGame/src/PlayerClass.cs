/*
 * Six player classes; NUM_CLASSES has value 6, the number of members before it.
 */
#region Using Statements
#endregion

namespace ARPGGame
{
    public enum PlayerClass
    {
        KNIGHT, WIZARD, RANGER, WARLOCK, THIEF, PRIEST, NUM_CLASSES
    }
}
