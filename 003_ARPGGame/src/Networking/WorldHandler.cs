/*
 * Applies world-related network messages to the local world held in
 * EnemyHiveMind.Instance.BaseWorld, and every handler returns at once while that world is null.
 * Most handlers look up a world object by id and check its type with "as". On a missing object or
 * wrong type they write both the object and the cast result to the console and stop; otherwise
 * they call the matching client-side method. Pickup and door handlers fall back to the first
 * player when the sender cannot be resolved. SyncActors corrects positions and targets of enemies
 * in one pass over the world tree.
 */
using ARPGGame.Behaviors;
using ARPGGame.WorldItemBehaviors;
using OpenTK;
using System;
using System.Collections.Generic;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.Networking
{
    /// <summary>
    /// Holds no state; every handler reads the world and players through the EnemyHiveMind and
    /// GameBase singletons.
    /// </summary>
    static class WorldHandler
    {
        /// <summary>
        /// Executes a scriptnode.
        /// </summary>
        /// <param name="peerId"></param>
        /// <param name="id"></param>
        public static void ExecuteScriptNode(int peerId, int id)
        {
            // A message that arrives while no world is loaded is dropped.
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(id);
            BaseScriptNode node = obj as BaseScriptNode;
            // When obj is null, node is null too. Logging both tells apart an unknown id (both
            // null) from an object of the wrong type (only node null).
            if (obj == null || node == null)
            {
                Console.WriteLine("Couldn't execute script node " + id + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (node == null ? "null" : node.ToString()));
                return;
            }
            node.OnClientExecute();
        }

        /// <summary>
        /// Executes a scriptnode.
        /// </summary>
        /// <param name="peerId"></param>
        /// <param name="id"></param>
        public static void ExecuteSpawnObjectScriptNode(int peerId, int id, int objectId)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(id);
            SpawnObject node = obj as SpawnObject;
            if (obj == null || node == null)
            {
                Console.WriteLine("Couldn't execute script node " + id + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (node == null ? "null" : node.ToString()));
                return;
            }
            // The same as ExecuteScriptNode, but the node must be a SpawnObject, and the extra
            // objectId from the message is handed to it.
            node.OnClientExecute(objectId);
        }

        /// <summary>
        /// Enables/disables a scriptnode.
        /// </summary>
        /// <param name="peerId"></param>
        /// <param name="id"></param>
        /// <param name="enabled"></param>
        public static void EnableScriptNode(int peerId, int id, bool enabled)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(id);
            BaseScriptNode node = obj as BaseScriptNode;
            if (obj == null || node == null)
            {
                Console.WriteLine("Couldn't enable script node " + id + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (node == null ? "null" : node.ToString()));
                return;
            }
            // Only the Enabled flag changes; the node is not executed here.
            node.Enabled = enabled;
        }

        public static void DoodadHit(int peerId, int id)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(id);
            WorldDoodad doodad = obj as WorldDoodad;
            if (obj == null || doodad == null)
            {
                Console.WriteLine("(DoodadHit) Couldn't find doodad " + id + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (doodad == null ? "null" : doodad.ToString()));
                return;
            }
            // The message carries only the doodad id, so nothing else from it is passed to Hit.
            doodad.Hit(null, 0, null, true);
        }

        /// <summary>
        /// Removes an item.
        /// </summary>
        /// <param name="peerId"></param>
        /// <param name="id"></param>
        public static void RemoveItem(int peerId, int id)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(id);
            WorldItem item = obj as WorldItem;
            if (obj == null || item == null)
            {
                Console.WriteLine("(RemoveItem) Couldn't find item " + id + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (item == null ? "null" : item.ToString()));
                return;
            }
            // The item is destroyed directly, with no check of its behavior.
            item.Destroy();
        }

        /// <summary>
        /// Lets a player take a synced pickup.
        /// </summary>
        /// <param name="peerId"></param>
        /// <param name="id"></param>
        public static void SyncedPickupTaken(int peerId, int id)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(id);
            WorldItem node = obj as WorldItem;
            if (obj == null || node == null)
            {
                Console.WriteLine("(SyncedPickupTaken) Couldn't find item " + id + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (node == null ? "null" : node.ToString()));
                return;
            }
            // A second check separates "object exists but is not a pickup" from an unknown id, and
            // logs the behavior that was found instead.
            WorldItemPickupBehavior beh = node.Behavior as WorldItemPickupBehavior;
            if (beh == null)
            {
                Console.WriteLine("(SyncedPickupTaken) Item is not a pickup " + id + ": " + node + ", " + (node.Behavior == null ? "null" : node.Behavior.ToString()));
                return;
            }
            PlayerInfo plr = PlayerHandler.GetPlayer(peerId);
            // An unknown sender falls back to Players[0], so this requires a non-null, non-empty
            // player list.
            if (plr == null)
                plr = GameBase.Instance.Players[0];
            // The pickup is tried for the resolved player, with the item passed in.
            beh.TryPickup(node, plr);
        }

        public static void ItemPickedUp(int peerId, int id)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(id);
            WorldItem node = obj as WorldItem;
            if (obj == null || node == null)
            {
                Console.WriteLine("(ItemPickedUp) Couldn't find item " + id + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (node == null ? "null" : node.ToString()));
                return;
            }
            WorldItemPickupBehavior beh = node.Behavior as WorldItemPickupBehavior;
            if (beh == null)
            {
                Console.WriteLine("(ItemPickedUp) Item is not a pickup " + id + ": " + node + ", " + (node.Behavior == null ? "null" : node.Behavior.ToString()));
                return;
            }
            // Unlike SyncedPickupTaken, no player is resolved; NetPickup receives only the item.
            beh.NetPickup(node);
        }

        /// <summary>
        /// Spawns an item.
        /// </summary>
        /// <param name="peerId"></param>
        public static void SpawnItem(int peerId, uint itemHash, int itemId, Vector2 pos)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            // The producer is found by the item hash among the loaded resources, and the object is
            // produced at the given position.
            IWorldItemProducer prod = GameBase.Instance.resources.GetResource<IWorldItemProducer>(itemHash);
            WorldObject obj = prod.Produce(pos);
            // The sender's itemId is assigned before Place, so the object already carries that id
            // when it enters the world.
            obj.NodeId = itemId;
            EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, obj, false);
        }

        public static void OpenDoor(int peerId, int id)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(id);
            WorldItem node = obj as WorldItem;
            if (obj == null || node == null)
            {
                Console.WriteLine("(OpenDoor) Couldn't find item " + id + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (node == null ? "null" : node.ToString()));
                return;
            }
            WorldItemDoorBehavior beh = node.Behavior as WorldItemDoorBehavior;
            if (beh == null)
            {
                Console.WriteLine("(OpenDoor) Item is not a door" + id + ": " + node + ", " + (node.Behavior == null ? "null" : node.Behavior.ToString()));
                return;
            }
            // Like SyncedPickupTaken, an unresolved sender falls back to Players[0], which must
            // exist.
            PlayerInfo plr = PlayerHandler.GetPlayer(peerId);
            if (plr == null)
                plr = GameBase.Instance.Players[0];
            beh.OpenDoor(node, plr);
        }
        public static void SetCheckpoint(int peerId, int id)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            // The id goes straight to WorldItemCheckpointBehavior without looking the object up in
            // the world.
            WorldItemCheckpointBehavior.SetCheckpoint(id);
        }

        /// <summary>
        /// Syncs the actors.
        /// </summary>
        /// <param name="peerId"></param>
        /// <param name="ids"></param>
        /// <param name="poss"></param>
        public static void SyncActors(int peerId, object[] ids, object[] poss, object[] target)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            // ids, poss and target are parallel arrays of boxed values, where entry i describes
            // one enemy.
            if (ids == null || poss == null || target == null)
                return;
            Dictionary<int, Tuple<Vector2, WorldActor>> dict = new Dictionary<int, Tuple<Vector2, WorldActor>>();
            // Extra entries in a longer array are ignored: with 5 ids, 4 positions and 5 targets,
            // only 4 entries are read.
            int count = Math.Min(ids.Length, Math.Min(poss.Length, target.Length));
            for (int i = 0; i < count; i++)
            {
                // Entries whose boxed types do not match are skipped. A repeated id overwrites the
                // earlier entry, so the last one wins.
                if (!(ids[i] is int) || !(poss[i] is Vector2) || !(target[i] is int))
                    continue;
                // The target index goes through PlayerHandler.GetActor, so an invalid index or a
                // dead player gives a null target.
                dict[(int)ids[i]] = Tuple.Create<Vector2, WorldActor>((Vector2)poss[i], PlayerHandler.GetActor((int)target[i]));
            }
            // Visits every leaf of the world tree and checks every item in it, so actors are found
            // wherever they sit.
            EnemyHiveMind.Instance.BaseWorld.ExecuteOnAllChildLeafs((leaf) =>
            {
                foreach (WorldObject obj in leaf.AllItems())
                {
                    WorldActor actor = obj as WorldActor;
                    if (actor != null && !actor.IsDisposed)
                    {
                        Behaviors.BaseEnemyBehavior beh = actor.Behavior as Behaviors.BaseEnemyBehavior;
                        Tuple<Vector2, WorldActor> val;
                        // Only live actors with a BaseEnemyBehavior whose NodeId appears in the
                        // message are updated.
                        if (beh != null && dict.TryGetValue(actor.NodeId, out val))
                        {
                            // Snaps only when the squared distance exceeds 1.5625 (1.25 units). A
                            // local position 1.0 away is kept, while one 2.0 away is replaced.
                            if ((actor.Position - val.Item1).LengthSquared > (1.25f * 1.25f))
                            {
                                actor.Position = val.Item1;
                            }
                            // The target is set whether or not the position was snapped, and it
                            // may be null.
                            beh.SetTarget(val.Item2);
                        }
                    }
                }
            });
        }
    }
}
