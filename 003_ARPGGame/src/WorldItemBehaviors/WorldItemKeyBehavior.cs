/*
 * Key pickup that gives the player the configured key type and never refuses.
 */
using ARPGGame;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
    public class WorldItemKeyBehavior : WorldItemPickupBehavior
    {
        private readonly int type;

        public WorldItemKeyBehavior(BehaviorData param, ResourceBank resBank) 
            : base(param, resBank)
        {
            // The key type comes from the item's integer "type" parameter.
            type = param.Get("type").GetInteger();
        }

        protected override bool DoPickup(PlayerInfo plr)
        {
            plr.AddKey(type);

            return true;
        }
    }
}
