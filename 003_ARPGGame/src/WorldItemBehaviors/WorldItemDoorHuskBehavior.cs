/*
 * The client-side counterpart of a locked door. When a player with the matching key collides, it
 * sends OpenDoor with the item's node id to the host and keeps blocking. Without the key it plays
 * the no-key sound. The open sound plays only from OnDestroy.
 */
using ARPGGame.Behaviors.Players;
using DortaZa.Audio;
using OpenTK;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.WorldObjects.WorldItemBehaviors;
using DortaZa.Networking;


namespace ARPGGame.WorldItemBehaviors
{
    class WorldItemDoorHuskBehavior : IWorldItemBehavior
    {
        int type;
        Sound openDoorSnd;
        Sound noKeySnd;

        public int Layer
        {
            get { return 20; }
        }

        public bool IsWalkable
        {
            get { return false; }
        }

        public bool CollisionResponse
        {
            get { return true; }
        }

        public WorldItemDoorHuskBehavior(BehaviorData p, ResourceBank resBank)
        {
            type = p.Get("type").GetInteger();
            openDoorSnd = resBank.GetResource<Sound>(p.Get("open-snd").GetString());
            noKeySnd = resBank.GetResource<Sound>(p.Get("no-key-snd").GetString());
        }

        public void Initialize(WorldItem worldItem)
        {
        }

        public bool OnCollision(WorldActor actor, WorldItem worldItem)
        {
            // Actors that are not players are blocked.
            var playerBehavior = actor.Behavior as PlayerActorBehavior;
            if(playerBehavior == null)
            {
                return true;
            }

            if (playerBehavior.PlayerInfo.HasKey(type))
            {
                // The key is neither consumed nor opened here; the request goes to the host and
                // the door stays solid until removed.
                Network.SendToHost("OpenDoor", worldItem.NodeId);
                return true;
            }
            else
            {
                noKeySnd.Play3D(actor.Position, false, -1);
                return true;
            }
        }

        public void OnSeparation(WorldActor actor, WorldItem worldItem)
        {

        }

        public bool OnHit(DortaZa.WorldObjects.WorldObject attacker, WorldItem worldItem, int dmg)
        {
            return false;
        }

        public void OnDestroy(WorldNodeLeaf worldNode, WorldItem worldItem)
        {
            // Plays when the item is destroyed, so the sound matches the door's removal.
            openDoorSnd.Play3D(worldItem.Position, false, -1);
        }

        public bool OnUpdate(int ms, WorldNodeLeaf worldNode, WorldItem worldItem)
        {
            return false;
        }

        public bool IsStatic()
        {
            return true;
        }
    }
}
