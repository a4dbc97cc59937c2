using System;
using System.Collections.Generic;
using OpenTK;
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.WorldObjects.ScriptNodes;

namespace DortaZa
{
    /// <summary> The map-wide lighting values a level stores beside its lights. </summary>
    public class Lighting
    {
        public Color ShadowColor { get; set; }
        public Color AmbientColor { get; set; }
        public Color AddColor { get; set; }
        public float ShadowLength { get; set; }
    }

    /// <summary>
    /// Reads back what WorldSaver writes. Every Load call between BeginLoad and FinishLoad
    /// shares one table of the ids in the data, so script-node parameters, links and saved
    /// references are resolved in FinishLoad, once every part is loaded.
    /// </summary>
    public class WorldLoader
    {
        public ResourceBank ResourceBank { get; private set; }

        private bool prefab;
        private WorldNode world;
        private Dictionary<int, WorldObject> objects;
        private List<WorldObject> loaded;
        private HashSet<int> existingIds;
        private List<Tuple<WorldObjectScriptNodeParameter, int, int>> objectParams;
        private List<Tuple<BaseScriptNode, SObject, bool>> scriptNodes;
        private List<Tuple<WorldActor, SObject>> behaviors;

        public WorldLoader(ResourceBank resBank)
        {
            ResourceBank = resBank;
        }

        /// <summary>
        /// A prefab load keeps the ids of its data as they are, for the prefab to shift them.
        /// Otherwise an id already taken in the world is replaced by a new one.
        /// </summary>
        public void BeginLoad(bool prefab)
        {
            this.prefab = prefab;
            world = null;
            objects = new Dictionary<int, WorldObject>();
            loaded = new List<WorldObject>();
            existingIds = null;
            objectParams = new List<Tuple<WorldObjectScriptNodeParameter, int, int>>();
            scriptNodes = new List<Tuple<BaseScriptNode, SObject, bool>>();
            behaviors = new List<Tuple<WorldActor, SObject>>();
        }

        public void FinishLoad()
        {
            foreach (var p in objectParams)
            {
                var obj = GetObject(p.Item2, world);
                if (p.Item3 < 0)
                {
                    p.Item1.AddNode(obj);
                    continue;
                }
                var owner = obj as BaseScriptNode;
                if (owner != null && owner.WorldObjectCollections != null)
                    foreach (var coll in owner.WorldObjectCollections)
                        if (coll.ID == p.Item3)
                            p.Item1.AddNode(coll);
            }

            foreach (var n in scriptNodes)
            {
                var ids = n.Item2.Get("connections").GetIntegerArray();
                var delays = n.Item2.Get("connection-delays").GetIntegerArray();
                if (ids == null || n.Item1.Connections == null)
                    continue;
                for (int i = 0; i < ids.Length; i++)
                {
                    var target = GetObject(ids[i], world) as BaseScriptNode;
                    if (target != null)
                        n.Item1.Connections.Add(new ScriptNodeConnection(target, delays[i]));
                }
            }

            // Saved behaviors may refer to script nodes, such as the path of a moving enemy.
            foreach (var b in behaviors)
                ResourceBank.GetObjectBehaviorFactory().LoadActorBehavior(world, b.Item2, b.Item1);

            // Initialize resets the state a game save restores, so it runs first.
            foreach (var n in scriptNodes)
            {
                if (!n.Item3)
                    n.Item1.Initialize(world);
                var gameSave = n.Item2.Get("game-save");
                if (!gameSave.IsNull())
                    n.Item1.LoadGameSave(gameSave, world);
            }

            objectParams.Clear();
            scriptNodes.Clear();
            behaviors.Clear();
        }

        public List<WorldObject> GetLoadedObjects()
        {
            return loaded;
        }

        /// <summary> Finds an object by the id it has in the loaded data, or else by its id in
        /// the world. </summary>
        public WorldObject GetObject(int id, WorldNode world)
        {
            WorldObject obj;
            if (objects.TryGetValue(id, out obj))
                return obj;
            return world == null ? null : Root(world).FindObject(id);
        }

        /// <summary> A collection of -1 names the object itself, otherwise the collection with
        /// that ID on the object. </summary>
        public void AddScriptNodeObjectParam(WorldObjectScriptNodeParameter param, int id, int collection)
        {
            objectParams.Add(Tuple.Create(param, id, collection));
        }

        public void LoadTilemap(SObject save, WorldNode world)
        {
            var tilemap = save.Get("tilemap").GetObject();
            if (tilemap == null || tilemap.Get("tiledata").GetArray() == null)
                return;
            foreach (var leafValue in tilemap.Get("tiledata").GetArray())
            {
                var leafData = leafValue.GetObject();
                var leaf = (WorldNodeLeaf)world.GetContainer(leafData.Get("x").GetInteger(), leafData.Get("y").GetInteger());
                foreach (var setValue in leafData.Get("datasets").GetArray())
                {
                    var data = setValue.GetObject();
                    var tileset = ResourceBank.GetResource<Tileset>(data.Get("tileset").GetString());
                    if (tileset == null)
                    {
                        ResourceContext.Log("World load: unknown tileset " + data.Get("tileset").GetString());
                        continue;
                    }
                    int[] tiles = data.Get("data-t").GetIntegerArray();
                    int[] tints = data.Get("data-a").GetIntegerArray();
                    var map = leaf.Tilemap(tileset.Level, tileset.Isometric, true);
                    int multHeight = tileset.Isometric ? 2 : 1;
                    for (int row = 0; row < 20 / multHeight; ++row)
                    {
                        for (int col = 0; col < 20 * multHeight; ++col)
                        {
                            // The same index as the editor's tilemap save.
                            int i = col * 20 / multHeight + row;
                            map[row][col].Tile = (short)tiles[i];
                            map[row][col].Tint = new Color(tints[i], tints[i], tints[i], tints[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With staticOnly, doodads whose type needs sync or that are marked need-sync are left
        /// out, as a game save carries those.
        /// </summary>
        public void LoadDoodads(SObject save, WorldNode world, bool staticOnly, Vector2 offset)
        {
            var doodads = save.Get("doodads").GetObject();
            if (doodads == null || doodads.Get("doodads").GetArray() == null)
                return;
            world = Root(world);
            foreach (var value in doodads.Get("doodads").GetArray())
            {
                var data = value.GetObject();
                var type = ResourceBank.GetResource<DoodadType>(data.Get("type").GetString());
                if (type == null)
                {
                    ResourceContext.Log("World load: unknown doodad " + data.Get("type").GetString());
                    continue;
                }
                if (staticOnly && (type.NeedsSync || data.Get("need-sync").GetBoolean()))
                    continue;

                var doodad = (WorldDoodad)type.Produce(data.Get("pos").GetVector2() + offset);
                if (!data.Get("layer").IsNull())
                    doodad.layer = data.Get("layer").GetInteger();
                if (data.Get("state").GetString() != null)
                    doodad.ChangeState(data.Get("state").GetString(), true);
                if (!data.Get("physics").IsNull())
                    doodad.PhysicsEnabled = data.Get("physics").GetBoolean();
                doodad.Hidden = data.Get("hidden").GetBoolean();
                Place(doodad, data.Get("id"), world);
            }
        }

        /// <summary> Entries are [id, pos] or [id, pos, hidden], grouped under their type. </summary>
        public void LoadItems(SObject save, WorldNode world, Vector2 offset)
        {
            var items = save.Get("items").GetObject();
            if (items == null)
                return;
            world = Root(world);
            foreach (var pair in items)
            {
                var type = ResourceBank.GetResource<ItemType>(pair.Key);
                if (type == null)
                {
                    ResourceContext.Log("World load: unknown item " + pair.Key);
                    continue;
                }
                foreach (var entry in pair.Value.GetArray())
                {
                    var a = entry.GetArray();
                    var item = type.Produce(a[1].GetVector2() + offset);
                    if (a.Length > 2)
                        item.Hidden = a[2].GetBoolean();
                    Place(item, a[0], world);
                }
            }
        }

        /// <summary>
        /// Entries are [id, pos], [id, pos, hidden], [id, pos, hidden, health, immortal] or that
        /// with the behavior's own save last, grouped under their type.
        /// </summary>
        public void LoadActors(SObject save, WorldNode world, Vector2 offset)
        {
            var actors = save.Get("actors").GetObject();
            if (actors == null)
                return;
            world = Root(world);
            foreach (var pair in actors)
            {
                var type = ResourceBank.GetResource<ActorType>(pair.Key);
                if (type == null)
                {
                    ResourceContext.Log("World load: unknown actor " + pair.Key);
                    continue;
                }
                foreach (var entry in pair.Value.GetArray())
                {
                    var a = entry.GetArray();
                    var actor = (WorldActor)type.Produce(a[1].GetVector2() + offset);
                    if (a.Length > 2)
                        actor.Hidden = a[2].GetBoolean();
                    var behavior = actor.Behavior as PassiveActorBehaviour;
                    if (a.Length > 4 && behavior != null)
                    {
                        behavior.Health = a[3].GetFloat();
                        behavior.Immortal = a[4].GetBoolean();
                    }
                    if (a.Length > 5)
                        behaviors.Add(Tuple.Create(actor, a[5].GetObject()));
                    Place(actor, a[0], world);
                }
            }
        }

        /// <summary>
        /// Places the level's lights and returns its lighting values, or null when the save has
        /// no lighting. An entry without a position only hides a light loaded before it.
        /// </summary>
        public Lighting LoadLighting(SObject save, WorldNode world, Vector2 offset)
        {
            var lighting = save.Get("lighting").GetObject();
            if (lighting == null)
                return null;
            world = Root(world);

            var lights = lighting.Get("lights").GetArray();
            if (lights != null)
            {
                foreach (var value in lights)
                {
                    var data = value.GetObject();
                    if (data.Get("pos").IsNull())
                    {
                        var old = GetObject(data.Get("id").GetInteger(), world);
                        if (old != null)
                            old.Hidden = data.Get("hidden").GetBoolean();
                        continue;
                    }
                    var light = new Light(Vector2.Zero,
                        data.Get("mulRange").GetFloat(), LoadColor(data.Get("mulColor1")), LoadColor(data.Get("mulColor2")), LoadColor(data.Get("mulColor3")),
                        data.Get("addRange").GetFloat(), LoadColor(data.Get("addColor1")), LoadColor(data.Get("addColor2")), LoadColor(data.Get("addColor3")));
                    var obj = new WorldLight(light);
                    obj.Position = data.Get("pos").GetVector2() + offset;
                    obj.Hidden = data.Get("hidden").GetBoolean();
                    Place(obj, data.Get("id"), world);
                }
            }

            var result = new Lighting();
            result.ShadowColor = LoadColor(lighting.Get("shadow-color"));
            result.AmbientColor = LoadColor(lighting.Get("ambient-color"));
            result.AddColor = LoadColor(lighting.Get("add-color"));
            result.ShadowLength = WorldDoodad.ShadowLength;
            if (!lighting.Get("shadow-length").IsNull())
            {
                // Doodads take their shadow bounds from this, so it is set before they load.
                result.ShadowLength = lighting.Get("shadow-length").GetFloat();
                WorldDoodad.ShadowLength = result.ShadowLength;
            }
            return result;
        }

        /// <summary>
        /// Produces the prefabs of the save, each a list of positions under its type: in the
        /// editor as one Prefab object each, in the game as their own objects.
        /// </summary>
        public void LoadPrefabs(SObject save, WorldNode world, Vector2 offset, ResourceBank res, ScriptNodeTypeCollection types, bool editor)
        {
            var prefabs = save.Get("prefabs").GetObject();
            if (prefabs == null)
                return;
            world = Root(world);
            foreach (var pair in prefabs)
            {
                var producer = res.GetResource<PrefabProducer>(pair.Key);
                if (producer == null)
                {
                    ResourceContext.Log("World load: unknown prefab " + pair.Key);
                    continue;
                }
                foreach (var value in pair.Value.GetArray())
                {
                    var pos = value.GetVector2() + offset;
                    if (editor)
                    {
                        var prefab = producer.ProduceInEditor(pos, res, world);
                        loaded.Add(prefab);
                        world.Place(pos.X, pos.Y, prefab, true);
                    }
                    else
                        producer.ProduceInGame(pos, res, world, types);
                }
            }
        }

        /// <summary>
        /// Loads the script nodes, and in a game save the parallax layers and pending delayed
        /// executions. Nodes of a prefab are not initialized here, as the prefab does it once they
        /// are placed.
        /// </summary>
        public void LoadScriptNodes(SObject save, WorldNode world, Vector2 offset, ScriptNodeTypeCollection types, Camera cam, bool prefab)
        {
            var scripting = save.Get("scripting").GetObject();
            if (scripting == null)
                return;
            world = Root(world);
            this.world = world;

            var nodes = scripting.Get("nodes").GetArray();
            if (nodes != null)
            {
                foreach (var value in nodes)
                {
                    var data = value.GetObject();
                    var producer = types.GetType(data.Get("type").GetString());
                    var node = (BaseScriptNode)producer.ProduceWithParams(data.Get("pos").GetVector2() + offset, data.Get("parameters"), this);
                    node.Enabled = data.Get("enabled").GetBoolean();
                    node.TriggerTimes = data.Get("trigger-times").GetInteger();
                    Place(node, data.Get("id"), world);
                    scriptNodes.Add(Tuple.Create(node, data, prefab));
                }
            }

            var layers = scripting.Get("parallax-layers").GetArray();
            if (layers != null)
                foreach (var layer in layers)
                    cam.AddParallaxLayer(ParallaxLayer.Deserialize(ResourceBank, layer));

            var delayed = scripting.Get("delayed-execution");
            if (!delayed.IsNull())
                EventSystem.Instance.LoadDelayedScriptExecution(delayed, objects);
        }

        private static Color LoadColor(SValue value)
        {
            var c = value.GetIntegerArray();
            if (c == null)
                return Color.White;
            return new Color(c[0], c[1], c[2], c[3]);
        }

        private static WorldNode Root(WorldNode world)
        {
            while (world.Parent != null)
                world = world.Parent;
            return world;
        }

        /// <summary>
        /// A second entry for an id, as a game save's doodad after the level's, replaces the
        /// first one.
        /// </summary>
        private void Place(WorldObject obj, SValue id, WorldNode world)
        {
            this.world = world;
            if (existingIds == null)
            {
                existingIds = new HashSet<int>();
                world.ExecuteOnAllChildLeafs(leaf =>
                {
                    foreach (var o in leaf.AllItems())
                        if (o.HasId())
                            existingIds.Add(o.NodeId);
                });
            }

            if (!id.IsNull())
            {
                int savedId = id.GetInteger();
                WorldObject old;
                if (objects.TryGetValue(savedId, out old))
                {
                    world.Remove(old);
                    loaded.Remove(old);
                }
                obj.NodeId = !prefab && old == null && existingIds.Contains(savedId) ? -1 : savedId;
                objects[savedId] = obj;
            }
            loaded.Add(obj);
            world.Place(obj.Position.X, obj.Position.Y, obj, false);
        }
    }
}
