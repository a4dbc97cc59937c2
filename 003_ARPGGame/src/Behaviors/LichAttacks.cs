/*
 * Enumerates four attack kinds: NOVA, SEEKER, SUMMON and HEALING.
 */
using DortaZa;

namespace ARPGGame.Behaviors
{
    enum LichAttacks
    {
        NOVA, SEEKER, SUMMON, HEALING
    }
}
