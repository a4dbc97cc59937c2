/*
 * Converts the objects in a world tree into SObject save data, with one method per object kind:
 * doodads, items, actors, prefabs, script nodes and lights. Each method walks every leaf through
 * ExecuteOnAllChildLeafs, skips objects whose Prefab is set and objects the caller's filter
 * rejects, and returns an SObject for its kind. The ingameSave flag, fixed at construction,
 * chooses between a level save and an in-game save; in-game saves add runtime state such as hidden
 * flags, health, doodad state, script node game saves, parallax layers and delayed script
 * executions. SaveDoodads can also write a reduced save measured against an earlier base save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.WorldObjects.ScriptNodes;

namespace DortaZa
{
    /// <summary> Routine that allows Tilted to save a world. This includes stuff
    /// like lights and objects. </summary>
    public class WorldSaver
    {
        /// <summary> Filter function type for world saves. </summary>
        /// <param name="obj"> The object to be tested. </param>
        /// <returns> Whether the object should be saved. </returns>
        public delegate bool SaveFilter(WorldObject obj);

        /// <summary>
        /// Set once in the constructor and read by every Save method to decide whether runtime
        /// state is written alongside, or instead of, the level's authored data.
        /// </summary>
        private bool ingameSave;

        /// <summary> Creates a new WorldSaver. We can decide whether this is a
        /// save of the level itself or an ingame save. </summary>
        public WorldSaver(bool ingameSave)
        {
            this.ingameSave = ingameSave;
        }

        /// <summary> Saves all doodads within a world. </summary>
        public SObject SaveDoodads(WorldNode world, SaveFilter filter, bool minimalSave, SObject baseSave)
        {
            // We have to go though all scriptnodes and store the NodeIDs of objects
            // that are selected by scriptnodes. This way we can force a need-sync
            // on a NodeID. This is necessary because script nodes can run custom
            // scripts and reference objects via NodeID, but when the world is loaded
            // on the client, the client doesn't know which objects to load and sync.

            // Find all required sync NodeIDs
            HashSet<int> needsSync = new HashSet<int>();
            // First pass: gathers the NodeIds of every object that some script node parameter
            // selects, so the second pass can flag those doodads as need-sync and keep them in
            // minimal saves.
            world.ExecuteOnAllChildLeafs((leaf) =>
            {
                foreach (WorldObject obj in leaf.AllItems())
                {
                    // Objects with a Prefab set are skipped here and in every other save method,
                    // so they never get their own entry.
                    if (obj.Prefab != null)
                        continue;

                    var scriptObj = obj as WorldObjects.ScriptNodes.BaseScriptNode;
                    if (scriptObj != null && scriptObj.Parameters != null)
                    {
                        foreach (var param in scriptObj.Parameters)
                        {
                            var selector = param as WorldObjects.ScriptNodes.WorldObjectScriptNodeParameter;
                            if (selector != null)
                            {
                                // Only statically selected objects are gathered; objects a
                                // selector would pick dynamically at runtime are not added to
                                // needsSync.
                                foreach (var checkObj in selector.EnumerateStatic())
                                {
                                    needsSync.Add(checkObj.NodeId);
                                }
                            }
                        }
                    }
                }
            });

            // Stays null unless minimalSave is true; the skip test below evaluates minimalSave
            // first, so a null set is never read. When minimalSave is true, baseSave must be
            // non-null, because it is dereferenced directly.
            HashSet<int> isInBase = null;
            if (minimalSave)
            {
                isInBase = new HashSet<int>();
                // baseSave is read in the same shape this method returns: an outer "doodads"
                // object holding an inner "doodads" array of entries.
                var baseDoodads = baseSave.Get("doodads").GetObject();
                if (baseDoodads != null)
                {
                    var arr = baseDoodads.Get("doodads").GetArray();
                    foreach (var elem in arr)
                    {
                        // Base entries without an "id" are ignored, so any doodad matching them
                        // counts as absent from the base and is written.
                        var id = elem.GetObject().Get("id");
                        if (!id.IsNull())
                            isInBase.Add(id.GetInteger());
                    }
                }
            }

            // Collect doodad data
            List<SValue> doodadsData = new List<SValue>();
            world.ExecuteOnAllChildLeafs((leaf) =>
            {
                foreach (WorldObject obj in leaf.AllItems())
                {
                    if (obj.Prefab != null)
                        continue;

                    WorldDoodad doodad = obj as WorldDoodad;
                    if (doodad != null && filter(obj))
                    {
                        // In a minimal save, the next test leaves a doodad out only when all four
                        // conditions hold: its type has no NeedsSync, no script node selects it,
                        // its id is in the base save, and it is not hidden. For example, a visible
                        // plain doodad with id 5 found in the base is dropped, while the same
                        // doodad once hidden is written.
                        DoodadType dType = (DoodadType)doodad.Producer;

                        // Don't save this doodad if it's not "lost", eg. spawned through a 
                        // script node and not present in the original world.                        
                        if (minimalSave && !dType.NeedsSync && !needsSync.Contains(doodad.NodeId) 
                            && isInBase.Contains(doodad.NodeId) && !doodad.Hidden)
                            continue;

                        SObject data = new SObject();
                        data["id"] = doodad.NodeId;
                        data["type"] = dType.Name;
                        data["pos"] = doodad.Position;

                        // The layer is written only when it differs from the type's DefaultLayer.
                        if (doodad.Layer != dType.DefaultLayer)
                            data["layer"] = doodad.Layer;
                        // Current state, physics flag and a hidden marker are runtime data, so
                        // they are written only for in-game saves; "hidden" appears only when
                        // true.
                        if (ingameSave)
                        {
                            data["state"] = doodad.CurrentState;
                            data["physics"] = doodad.PhysicsEnabled;
                            if (doodad.Hidden)
                                data["hidden"] = true;
                        }
                        // The need-sync flag is written only in full saves and never in minimal
                        // ones.
                        if (!minimalSave)
                        {
                            data["need-sync"] = needsSync.Contains(doodad.NodeId);
                        }
                        doodadsData.Add(data);
                    }
                }
            });

            SObject save = new SObject();
            save["doodads"] = doodadsData.ToArray();
            return save;
        }

        /// <summary> Saves all items within a world. </summary>
        public SObject SaveItems(WorldNode world, SaveFilter filter)
        {
            // Items are grouped by producer name. Each entry is a positional array, [NodeId,
            // Position], with a third element true only for an item that is hidden in an in-game
            // save.
            Dictionary<string, List<SValue>> items = new Dictionary<string, List<SValue>>();

            world.ExecuteOnAllChildLeafs((leaf) =>
            {
                foreach (WorldObject obj in leaf.AllItems())
                {
                    if (obj.Prefab != null)
                        continue;

                    WorldItem item = obj as WorldItem;
                    if (item != null && filter(obj))
                    {
                        SValue[] item_save;
                        if (ingameSave && item.Hidden)
                            item_save = new SValue[] { item.NodeId, item.Position, true };
                        else
                            item_save = new SValue[] { item.NodeId, item.Position };

                        List<SValue> typeList;
                        // The first item of a given type creates that type's list; later items of
                        // the same type append to it.
                        if (!items.TryGetValue(item.Producer.Name, out typeList))
                        {
                            typeList = new List<SValue>();
                            items.Add(item.Producer.Name, typeList);
                        }
                        typeList.Add(item_save);
                    }
                }
            });

            SObject data = new SObject();
            foreach (var pair in items)
            {
                // Each type name becomes a key whose value is the array of that type's entries.
                data.Set(pair.Key, pair.Value.ToArray());
            }

            return data;
        }

        /// <summary> Saves all actors within a world. </summary>
        public SObject SaveActors(WorldNode world, SaveFilter filter)
        {
            // Actors are grouped by producer name, as items are. The length of each entry array
            // tells which fields it holds: 2, 3, 5 or 6.
            Dictionary<string, List<SValue>> actors = new Dictionary<string, List<SValue>>();

            world.ExecuteOnAllChildLeafs((leaf) =>
            {
                foreach (WorldObject obj in leaf.AllItems())
                {
                    if (obj.Prefab != null)
                        continue;

                    WorldActor actor = obj as WorldActor;
                    // Actors without a producer or with ActorCategory.None are never saved.
                    if (actor != null && filter(obj) && actor.Producer != null
                        && actor.Category != ActorCategory.None)
                    {
                        SValue[] actor_save;
                        // When the behavior returns its own save data, the full six-element form
                        // is written whether or not this is an in-game save.
                        SObject behavior_save = actor.Behavior.Save();
                        if (behavior_save != null)
                        {
                            actor_save = new SValue[] { actor.NodeId, actor.Position, actor.Hidden,
                                actor.Behavior.Health, actor.Behavior.Immortal, behavior_save };
                        }
                        else
                        {
                            // Damaged (health below 1.0) or immortal actors keep health and
                            // immortality in in-game saves, with Hidden as the third element.
                            if (ingameSave && (actor.Behavior.Health < 1.0f || actor.Behavior.Immortal))
                            {
                                actor_save = new SValue[] { actor.NodeId, actor.Position, actor.Hidden,
                                    actor.Behavior.Health, actor.Behavior.Immortal };
                            }
                            else if (ingameSave && actor.Hidden)
                            {
                                // A healthy, mortal, hidden actor in an in-game save becomes [id,
                                // pos, true].
                                actor_save = new SValue[] { actor.NodeId, actor.Position, true };
                            }
                            else
                            {
                                // In all other cases, including every level save without behavior
                                // data, only id and position are kept.
                                actor_save = new SValue[] { actor.NodeId, actor.Position };                  
                            }
                        }

                        List<SValue> typeList;
                        if (!actors.TryGetValue(actor.Producer.Name, out typeList))
                        {
                            typeList = new List<SValue>();
                            actors.Add(actor.Producer.Name, typeList);
                        }
                        typeList.Add(actor_save);
                    }
                }
            });

            SObject data = new SObject();
            foreach (var pair in actors)
            {
                data.Set(pair.Key, pair.Value.ToArray());
            }

            return data;
        }

        /// <summary> Saves all prefabs within a world. </summary>
        public SObject SavePrefabs(WorldNode world, SaveFilter filter)
        {
            Dictionary<string, List<SValue>> prefabs = new Dictionary<string, List<SValue>>();

            world.ExecuteOnAllChildLeafs((leaf) =>
            {
                foreach (WorldObject obj in leaf.AllItems())
                {
                    if (obj.Prefab != null)
                        continue;

                    Prefab prefab = obj as Prefab;
                    if (prefab != null && filter(obj))
                    {
                        // A prefab is stored only as its position, listed under its producer's
                        // name.
                        SValue prefab_save = prefab.Position;

                        List<SValue> typeList;
                        if (!prefabs.TryGetValue(prefab.Producer.Name, out typeList))
                        {
                            typeList = new List<SValue>();
                            prefabs.Add(prefab.Producer.Name, typeList);
                        }
                        typeList.Add(prefab_save);
                    }
                }
            });

            SObject data = new SObject();
            foreach (var pair in prefabs)
            {
                data.Set(pair.Key, pair.Value.ToArray());
            }

            return data;
        }

        /// <summary> Saves all ScriptNodes within a world. </summary>
        public SObject SaveScriptNodes(WorldNode world, SaveFilter filter, Camera cam)
        {
            List<SValue> parallaxLayers = new List<SValue>();

            // Asking for layers from Int32.MinValue to Int32.MaxValue covers every layer index.
            // The layers are serialized here but written to the save only when ingameSave is set.
            var layers = cam.GetParallaxLayers(Int32.MinValue, Int32.MaxValue);
            if (layers != null)
            {
                foreach (var layer in layers)
                {
                    parallaxLayers.Add(WorldObjects.ScriptNodes.ParallaxLayer.Serialize(layer));
                }
            }

            List<SValue> nodesData = new List<SValue>();
            world.ExecuteOnAllChildLeafs((leaf) =>
            {
                foreach (WorldObject obj in leaf.AllItems())
                {
                    if (obj.Prefab != null)
                        continue;

                    var scriptNode = obj as WorldObjects.ScriptNodes.BaseScriptNode;
                    if (scriptNode != null && filter(obj))
                    {
                        SObject data = new SObject();
                        // The id written here is the same NodeId that other nodes list under
                        // "connections", which lets the links be matched on load.
                        data["id"] = scriptNode.NodeId;
                        data["type"] = scriptNode.Producer.Name;
                        data["enabled"] = scriptNode.Enabled;
                        data["trigger-times"] = scriptNode.TriggerTimes;
                        
                        data["pos"] = scriptNode.Position;

                        // SerializeParameters may return null; the "parameters" key is then left
                        // out entirely.
                        SValue param = scriptNode.SerializeParameters();
                        if (param != null)
                            data["parameters"] = param;
                        // Per-node runtime state from GetGameSave goes into in-game saves only.
                        if (ingameSave)
                            data["game-save"] = scriptNode.GetGameSave();

                        // Connections are written as two parallel arrays of equal length: index i
                        // pairs a target node's NodeId with its delay. Nodes with no connections
                        // get neither key.
                        if (scriptNode.Connections != null && scriptNode.Connections.Count > 0)
                        {
                            var connections = new List<int>();
                            var delays = new List<int>();
                            foreach (var c in scriptNode.Connections)
                            {
                                connections.Add(c.ScriptNode.NodeId);
                                delays.Add(c.Delay);
                            }
                            data["connections"] = connections.ToArray();
                            data["connection-delays"] = delays.ToArray();
                        }

                        nodesData.Add(data);
                    }
                }
            });

            SObject save = new SObject();
            save["nodes"] = nodesData.ToArray();

            // Parallax layers and pending delayed script executions exist only at runtime, so
            // level saves omit both keys.
            if (ingameSave)
            {
                save["parallax-layers"] = parallaxLayers.ToArray();
                save["delayed-execution"] = EventSystem.Instance.SaveDelayedScriptExecution();
            }

            return save;
        }

        /// <summary> Saves all lights within a world. </summary>
        public SObject SaveLighting(WorldNode world, SaveFilter filter)
        {
            List<SValue> itemsData = new List<SValue>();
            world.ExecuteOnAllChildLeafs((leaf) =>
            {
                foreach (WorldObject obj in leaf.AllItems())
                {
                    if (obj.Prefab != null)
                        continue;

                    WorldLight lightObj = obj as WorldLight;
                    if (lightObj != null && filter(obj))
                    {
                        // In-game saves record only hidden lights, as id plus hidden; visible
                        // lights add nothing. Level saves write each light's position, colors and
                        // ranges.
                        if (ingameSave)
                        {
                            if (lightObj.Hidden)
                            {
                                SObject data = new SObject();
                                data["id"] = lightObj.NodeId;
                                data["hidden"] = true;
                                itemsData.Add(data);
                            }
                        }
                        else
                        {
                            SObject data = new SObject();
                            data["id"] = lightObj.NodeId;

                            data["pos"] = lightObj.Position;
                            // Each light color is a Vector3 that is converted to a Color and then
                            // to an RGBA integer array by SerializeColor.
                            data["mulColor1"] = SerializeColor(lightObj.Light.MulColor1);
                            data["mulColor2"] = SerializeColor(lightObj.Light.MulColor2);
                            data["mulColor3"] = SerializeColor(lightObj.Light.MulColor3);
                            data["mulRange"] = (float)lightObj.Light.MulRange;
                            data["addColor1"] = SerializeColor(lightObj.Light.AddColor1);
                            data["addColor2"] = SerializeColor(lightObj.Light.AddColor2);
                            data["addColor3"] = SerializeColor(lightObj.Light.AddColor3);
                            data["addRange"] = (float)lightObj.Light.AddRange;
                            itemsData.Add(data);
                        }
                    }
                }
            });

            SObject save = new SObject();
            save["lights"] = itemsData.ToArray();
            return save;
        }

        /// <summary> Turns a Vector3 color into an SValue Color. </summary>
        public static SValue SerializeColor(Vector3 c)
        {
            // Converts through ColorFromVector3, so the Vector3 overload yields the same
            // four-integer form as the Color overload.
            return SerializeColor(ColorFromVector3(c));
        }

        /// <summary> Turns a Color into an SValue Color. </summary>
        public static SValue SerializeColor(Color c)
        {
            // Components are stored as integers in R, G, B, A order.
            return new int[] { c.R, c.G, c.B, c.A };
        }

        /// <summary> World saver internally uses a Vector3 for colors, this will turn
        /// a Tilted Color struct into that Vector3. </summary>
        public static Vector3 Vector3FromColor(Color color)
        {
            // Each channel is divided by 255 and alpha is dropped; for example R=255, G=128, B=0
            // gives (1, about 0.502, 0).
            return new Vector3(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f);
        }

        /// <summary> World saver internally uses a Vector3 for colors, this will turn
        /// that Vector3 into a Tilted Color struct. </summary>
        public static Color ColorFromVector3(Vector3 color)
        {
            return new Color(color);
        }
    }
}
