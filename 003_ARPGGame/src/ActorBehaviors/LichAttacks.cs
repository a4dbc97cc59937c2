/*
 * Names four lich attack kinds with fixed integer values from zero to three.
 */
namespace ARPGGame.ActorBehaviors
{
    enum LichAttacks
    {
        NOVA = 0,
        SEEKER = 1,
        SUMMON = 2,
        HEALING = 3
    }
}
