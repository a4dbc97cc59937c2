namespace ARPGGame.Behaviors.Players
{
    /// <summary>
    /// The eight facings, in the order the actors' direction sprites are stored.
    /// </summary>
    public enum Direction
    {
        West, Northwest, North, Northeast, East, Southeast, South, Southwest
    }
}
