/*
 * Money pickup that adds to the money held through the game's Players collection; the picking
 * player is not used.
 */
using ARPGGame;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
    public class WorldItemMoneyBehavior : WorldItemPickupBehavior
    {
        private readonly int amount;

        public WorldItemMoneyBehavior(BehaviorData param, ResourceBank resBank)
            : base(param, resBank)
        {
            amount = param.Get("amount").GetInteger();
        }

        protected override bool DoPickup(PlayerInfo plr)
        {
            // The multiplier scales the amount, but at least 1 is added: amount 10 times 0.05
            // truncates to 0, so 1 is added.
            GameBase.Instance.Players.ChangeMoney((int money) => money +
                System.Math.Max(1, (int)(amount * EnemyHiveMind.Instance.MoneyMultiplier)));

            return true;
        }
    }
}
