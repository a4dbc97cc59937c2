namespace DortaZa.WorldObjects
{
    /// <summary>
    /// Side an actor fights on; projectiles and buffs leave actors of their own category alone.
    /// </summary>
    public enum ActorCategory
    {
        None, Player, Enemy, NPC, Neutral, Actor
    }
}
