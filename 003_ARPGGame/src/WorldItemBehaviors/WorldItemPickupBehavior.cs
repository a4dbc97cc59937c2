/*
 * Base for pickup items: a collision from an actor with a PlayerActorBehavior leads to TryPickup,
 * which asks the subclass's DoPickup whether the item is taken. On success it broadcasts
 * ItemPickedUp, records the pickup in the player's statistics and runs NetPickup, which destroys
 * the item and plays the sound, particles, text and gibs. The taken flag, set in NetPickup, makes
 * later TryPickup calls do nothing. Food items are removed through OnUpdate when the NoHpPickups
 * or OneHealth modifier is on.
 */
using System;
using ARPGGame;
using ARPGGame.Behaviors.Players;
using OpenTK;
using DortaZa;
using DortaZa.Audio;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldItemBehaviors;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
    public abstract class WorldItemPickupBehavior : IWorldItemBehavior
    {
        private Sound pickupSnd;

        private Sprite pickupSprite;
        private string pickupText;
        protected bool taken;
        private GibStyle gib;
        private int layer;

        protected abstract bool DoPickup(PlayerInfo plr);

        public virtual int Layer
        {
            get { return layer; }
        }

        public bool IsWalkable { get { return true; } }
        public bool CollisionResponse { get { return true; } }

        protected WorldItemPickupBehavior(BehaviorData p, ResourceBank resBank)
        {
            pickupText = p.Get("pickup-text").GetString();

            pickupSnd = resBank.GetResource<Sound>(p.Get("pickup-snd").GetString());
            pickupSprite = resBank.GetResource<Sprite>(p.Get("pickup-particle").GetString());

            taken = false;

            SValue gibV = p.Get("gib");
            // Gibs are optional: only a string value is looked up, so otherwise gib stays null and
            // none spawn.
            if (gibV.Type == SValueType.String)
            {
                gib = resBank.GetResource<GibStyle>(gibV.GetString());
            }

            SValue layerV = p.Get("layer");
            // The layer defaults to 20 when the parameter is absent.
            layer = (layerV.Type == SValueType.Null) ? 20 : layerV.GetInteger();
        }

        public virtual void Initialize(WorldItem worldItem)
        {
        }

        public bool OnCollision(WorldActor actor, WorldItem worldItem)
        {
            PlayerActorBehavior plr = actor.Behavior as PlayerActorBehavior;
            if (plr != null)
            {
                TryPickup(worldItem, plr.PlayerInfo);
            }

            // Always false, whether or not the pickup happened.
            return false;
        }

        public virtual void TryPickup(WorldItem item, PlayerInfo plr)
        {
            if (taken)
                return;

            if (DoPickup(plr))
            {
                Network.SendToAll("ItemPickedUp", item.NodeId);

                plr.Statistics.TakenPickup();

                // NetPickup runs the effects without DoPickup, statistics or a broadcast, so it
                // can also be called on its own.
                NetPickup(item);
            }
        }

        public void NetPickup(WorldItem item)
        {
            taken = true;
            
            item.Destroy();
            pickupSnd.Play3D(item.Position, false);

            ParticleSystem.Instance.SpawnParticleSpawner(item.Position, 0.33f, pickupSprite, new Vector2(0f, -1f), 0f, 0.125f, 250, 40, 25, null);

            // Every player with an actor sees the localized text, not only the one who picked the
            // item up.
            if (!string.IsNullOrEmpty(pickupText) && GameBase.Instance.Players != null)
            {
                foreach (PlayerInfo player in GameBase.Instance.Players)
                {
                    if (player.Actor != null)
                        WorldDrawer.AddHitText(player.Actor.Position + new Vector2(0f, -0.5f), LanguageManager.Get(pickupText), HitTextType.PlayerPickup);
                }
            }

            if (gib != null)
            {
                WorldGib.SpawnGibs(item.Position, gib, 1f);
            }
        }

        public void OnSeparation(WorldActor actor, WorldItem worldItem)
        {
        }

        public bool OnHit(WorldObject attacker, WorldItem worldItem, int dmg)
        {
            return true;
        }

        public void OnDestroy(WorldNodeLeaf worldNode, WorldItem worldItem)
        {
        }

        public bool OnUpdate(int ms, WorldNodeLeaf worldNode, WorldItem worldItem)
        {
            // && binds tighter than ||, so this is true only for food items under either modifier;
            // those items are removed for all peers.
            if (GameBase.Instance.GameModifiers.NoHpPickups && this is WorldItemFoodBehavior ||
                GameBase.Instance.GameModifiers.OneHealth && this is WorldItemFoodBehavior)
            {
                Network.SendToAll("RemoveItem", worldItem.NodeId);
                return true;
            }

            return false;
        }

        public bool IsStatic()
        {
            // Same condition as OnUpdate: such food items report themselves as not static.
            if (GameBase.Instance.GameModifiers.NoHpPickups && this is WorldItemFoodBehavior ||
                GameBase.Instance.GameModifiers.OneHealth && this is WorldItemFoodBehavior)
                return false;

            return true;
        }
    }
}
