/*
 * Health pickup: restores the configured hp to a player who is not at full health, shows the
 * amount above the player and broadcasts it to all peers.
 */
using ARPGGame;
using ARPGGame.WorldItemBehaviors;
using OpenTK;
using DortaZa;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldItemBehaviors;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
    public class WorldItemFoodBehavior : WorldItemPickupBehavior
    {
        private readonly int hp;

        public WorldItemFoodBehavior(BehaviorData param, ResourceBank resBank)
            : base(param, resBank)
        {
            hp = param.Get("hp").GetInteger();
        }

        protected override bool DoPickup(PlayerInfo plr)
        {
            // Returning false leaves the item in place for a player who needs it.
            if (plr.FullHealth) 
                return false;

            plr.ChangeHealth(hp);

            Vector2 textPos = plr.Actor.Position + new Vector2(0f, -0.9f);
            // Invariant culture keeps the number's format fixed.
            WorldDrawer.AddHitText(textPos, hp.ToString(System.Globalization.CultureInfo.InvariantCulture), 
                HitTextType.PlayerHealed);

            Network.SendToAll("ShowPlayerHealed", plr.PeerID, hp);

            return true;
        }
    }
}
