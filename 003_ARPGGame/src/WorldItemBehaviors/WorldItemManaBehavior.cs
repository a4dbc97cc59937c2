/*
 * Mana pickup that adds the configured mana to a player whose mana is not full and shows the
 * amount above them.
 */
using ARPGGame;
using OpenTK;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldItemBehaviors;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
    public class WorldItemManaBehavior : WorldItemPickupBehavior
    {
        private readonly int mana;

        public WorldItemManaBehavior(BehaviorData param, ResourceBank resBank)
            : base(param, resBank)
        {
            mana = param.Get("mana").GetInteger();
        }

        protected override bool DoPickup(PlayerInfo plr)
        {
            // False keeps the item in place when mana is already full.
            if (plr.FullMana) 
                return false;

            plr.Mana += mana;

            // The text sits 0.9 units above the player, as in the health pickup.
            Vector2 textPos = plr.Actor.Position + new Vector2(0f, -0.9f);
            WorldDrawer.AddHitText(textPos, mana.ToString(), HitTextType.PlayerGainedMana);

            return true;
        }
    }
}
