/*
 * Husk version of the extra-life pickup that only changes its look: under InfiniteLives or NoLives
 * it swaps in a copy of the inactive sprite and removes the light, matching WorldItemLifeBehavior.
 */
using ARPGGame;
using DortaZa;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
    public class WorldItemPickupLifeHuskBehavior : WorldItemPickupHuskBehavior
    {
        private Sprite inactive;

        public WorldItemPickupLifeHuskBehavior(BehaviorData param, ResourceBank resBank)
            : base(param, resBank)
        {
            // Read from the same "inactive" parameter as the non-husk life item.
            inactive = resBank.GetResource<Sprite>(param.Get("inactive").GetString());
        }

        public override void Initialize(WorldItem worldItem)
        {
            if (GameBase.Instance.GameModifiers.InfiniteLives || GameBase.Instance.GameModifiers.NoLives)
            {
                worldItem.sprite = inactive.Copy();
                worldItem.light = null;
            }
        }
    }
}
