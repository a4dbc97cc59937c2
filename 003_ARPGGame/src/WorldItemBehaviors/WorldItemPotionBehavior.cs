/*
 * Potion pickup that stores one potion type on a player who holds none.
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
    public class WorldItemPotionBehavior : WorldItemPickupBehavior
    {
        private readonly PotionType type;

        public WorldItemPotionBehavior(BehaviorData param, ResourceBank resBank) 
            : base(param, resBank)
        {
            // Unknown type strings map to PotionType.None.
            switch (param.Get("type").GetString())
            {
                case "immortality":
                    type = PotionType.Immortality;
                    break;

                case "rejuv":
                    type = PotionType.Rejuvenation;
                    break;

                case "damage":
                    type = PotionType.Damage;
                    break;

                default:
                    type = PotionType.None;
                    break;
            }
        }

        protected override bool DoPickup(PlayerInfo plr)
        {
            // A player can hold only one potion, so the item is refused while one is held.
            if (plr.Potion != PotionType.None)
                return false;

            // A None-type item still succeeds, so it is consumed and leaves the player without a
            // potion.
            plr.Potion = type;

            return true;
        }
    }
}
