/*
 * Enumerates eleven kinds of hit text: player events and enemy events such as damage, healing,
 * mana and money changes.
 */
#region Using Statements

using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics;

using DortaZa;
#endregion

namespace ARPGGame
{
    public enum HitTextType
    {
        PlayerDamaged,
        PlayerHealed,
        PlayerGainedMana,
        EnemyDamaged,
        EnemyCriticallyDamaged,
        EnemyHealed,
        PlayerNoMana,
        PlayerPickup,
        PlayerNoMoney,
        PlayerCostMoney,
        PlayerStealMoney,
    }
}
