/*
 * A locked door that opens with a key of its type. When a player with the key collides, OpenDoor
 * consumes one key and collects every door of the same type in the base world into a static list.
 * TouchDoors then spreads outward from the touched door through door rectangles that overlap after
 * slight inflation, broadcasting the removal and destroying each door reached. The consumed flag
 * stops a door from opening twice. Actors that are not players are blocked.
 */
using System.Collections.Generic;
using System.Drawing;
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
    class WorldItemDoorBehavior : IWorldItemBehavior
    {
        /// <summary>
        /// Set in TouchDoors when the door is destroyed. Afterwards OnCollision and OpenDoor do
        /// nothing.
        /// </summary>
        bool consumed;
        /// <summary>
        /// Key type; a key opens only doors with the same type, and the flood fill only spreads
        /// between them.
        /// </summary>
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

        public WorldItemDoorBehavior(BehaviorData p, ResourceBank resBank)
        {
            consumed = false;
            type = p.Get("type").GetInteger();
            openDoorSnd = resBank.GetResource<Sound>(p.Get("open-snd").GetString());
            noKeySnd = resBank.GetResource<Sound>(p.Get("no-key-snd").GetString());
        }

        public void Initialize(WorldItem worldItem)
        {
        }

        public bool OnCollision(WorldActor actor, WorldItem worldItem)
        {
            if (consumed)
                return false;

            var playerBehavior = actor.Behavior as PlayerActorBehavior;
            if(playerBehavior == null)
            {
                // Non-player actors get true, the same result as a player without a key.
                return true;
            }

            if (playerBehavior.PlayerInfo.HasKey(type))
            {
                openDoorSnd.Play3D(actor.Position, false, -1);
                
                OpenDoor(worldItem, playerBehavior.PlayerInfo);

                // Returns false once the door opens; the missing-key branch below returns true.
                return false;
            }
            else
            {
                noKeySnd.Play3D(actor.Position, false, -1);
                return true;
            }
        }

        public void OpenDoor(WorldItem item, PlayerInfo plr)
        {
            if (consumed)
                return;
            // The key is consumed here. If ConsumeKey fails, no door opens.
            if (!plr.ConsumeKey(type))
                return;
            // The list is rebuilt on every call and holds all same-type doors, including the one
            // touched, as unvisited entries.
            doorList = new List<DoorPair>();
            EnemyHiveMind.Instance.BaseWorld.ExecuteOnAllChildLeafs(leaf =>
                {
                    foreach (WorldObject obj in leaf.AllItems())
                    {
                        if (obj is WorldItem)
                        {
                            WorldItem doorItem = (WorldItem)obj;
                            WorldItemDoorBehavior door = doorItem.Behavior as WorldItemDoorBehavior;
                            if (door != null && door.type == type)
                            {
                                doorList.Add(new DoorPair(false, doorItem));
                            }
                        }
                    }
                });
            TouchDoors(doorList, new DoorPair(true, item));
            
        }
        /// <summary>
        /// Shared by all doors and only filled during OpenDoor.
        /// </summary>
        static List<DoorPair> doorList;
        /// <summary>
        /// Depth-first flood fill. Each visited door is marked Touched before the loop, so no entry
        /// is recursed into twice.
        /// </summary>
        static void TouchDoors(List<DoorPair> doorList, DoorPair doorEntry)
        {
            Network.SendToAll("RemoveItem", doorEntry.Door.NodeId);
            doorEntry.Touched = true;
            WorldItemDoorBehavior d = (WorldItemDoorBehavior)doorEntry.Door.Behavior;
            if (!d.consumed)
            {
                d.consumed = true;
                doorEntry.Door.Destroy();
            }
            // Bounds run from Position minus Size.X/Y, with width and height taken from Size.
            RectangleF doorRect = new RectangleF(doorEntry.Door.Position.X - doorEntry.Door.Size.X,
                                doorEntry.Door.Position.Y - doorEntry.Door.Size.Y,
                                doorEntry.Door.Size.Width, doorEntry.Door.Size.Height);
            float sizeChange = 0.125f;
            // Inflating by 0.125 on each side lets doors that merely touch count as connected. For
            // example, a door at (5, 5) of size 1 by 1 spans (4, 4) to (5, 5) and becomes (3.875,
            // 3.875) to (5.125, 5.125).
            doorRect.Inflate(sizeChange, sizeChange);
            
            foreach (DoorPair door in doorList)
            {
                if (!door.Touched)
                {
                    RectangleF curDoorRect = new RectangleF(door.Door.Position.X - door.Door.Size.X,
                        door.Door.Position.Y - door.Door.Size.Y,
                        door.Door.Size.Width, door.Door.Size.Height);
                    if (doorRect.IntersectsWith(curDoorRect))
                    {
                        TouchDoors(doorList, door);
                    }
                }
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
    /// <summary>
    /// A door in the flood fill, paired with a flag that records whether it has been visited.
    /// </summary>
    class DoorPair
    {
        public bool Touched;
        public WorldItem Door;

        public DoorPair(bool touched, WorldItem door)
        {
            Touched = touched;
            Door = door;
        }
    }
}
