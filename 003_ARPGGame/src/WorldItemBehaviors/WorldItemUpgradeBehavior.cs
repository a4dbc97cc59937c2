/*
 * Upgrade pickup that hands its raw "upgrades" array to the player and is always consumed.
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
    public class WorldItemUpgradeBehavior : WorldItemPickupBehavior
    {
        private SValue[] upgrades;

        public WorldItemUpgradeBehavior(BehaviorData param, ResourceBank resBank)
            : base(param, resBank)
        {
            // Kept as unparsed SValue entries and passed unchanged to GiveUpgradePowerups on each
            // pickup.
            upgrades = param.Get("upgrades").GetArray();
        }

        protected override bool DoPickup(PlayerInfo plr)
        {
            plr.GiveUpgradePowerups(upgrades);

            return true;
        }
    }
}
