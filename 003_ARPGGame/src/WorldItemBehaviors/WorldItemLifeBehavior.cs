/*
 * Extra-life pickup whose lives count is read from "num" and doubled under the DoubleLives
 * modifier; with InfiniteLives or NoLives it shows an inactive sprite and adds nothing.
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
    public class WorldItemLifeBehavior : WorldItemPickupBehavior
    {
        private Sprite inactive;
        private int num;

        public WorldItemLifeBehavior(BehaviorData param, ResourceBank resBank)
            : base(param, resBank)
        {
            num = param.Get("num").GetInteger();
            inactive = resBank.GetResource<Sprite>(param.Get("inactive").GetString());
        }

        public override void Initialize(WorldItem worldItem)
        {
            if (GameBase.Instance.GameModifiers.InfiniteLives || GameBase.Instance.GameModifiers.NoLives)
            {
                // A copy of the inactive sprite is used and the light is removed, so the item
                // looks spent.
                worldItem.sprite = inactive.Copy();
                worldItem.light = null;
            }
        }

        protected override bool DoPickup(PlayerInfo plr)
        {
            if (!GameBase.Instance.GameModifiers.InfiniteLives && !GameBase.Instance.GameModifiers.NoLives)
            {
                if (GameBase.Instance.GameModifiers.DoubleLives)
                    plr.Lives += num * 2;
                else
                    plr.Lives += num;
            }

            // True in every case, so the item is consumed even when no lives are added.
            return true;
        }
    }
}
