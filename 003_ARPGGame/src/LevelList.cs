/*
 * Tracks the game's levels and the state left in each one. The constructor reads a level catalog
 * of acts that contain levels, and SetStart or SetLevel choose the current level. LoadLevel builds
 * a world from a level file, or from a level file plus a saved state, and SaveLevel captures the
 * world back into an SObject. Saves are kept in memory per level id, so leaving a level through
 * SetLevel stores its state and GetLevelSave can hand it back later. Save and Load move all stored
 * states to and from a single SValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OpenTK;
using DortaZa.WorldObjects;
using DortaZa;
using System.IO;
using DortaZa.WorldObjects.ScriptNodes;
using System.Xml.Linq;
using ARPGGame.ScriptNodes;

namespace ARPGGame
{
    /// <summary>
    /// Immutable catalog record. Act is the zero-based position of its act within the catalog.
    /// </summary>
    public class LevelEntry
    {
        public readonly string Id;
        public readonly string Name;
        public readonly string File;

        public readonly int Act;
        public readonly string ActName;

        public LevelEntry(string id, string name, string file, int act, string actName)
        {
            this.Id = id;
            this.Name = name;
            this.File = file;

            this.Act = act;
            this.ActName = actName;
        }
    }

    public class LevelList
    {
        /// <summary>
        /// In-memory saved state per level id. SetLevel, Save and Load fill it, and ClearSaves
        /// empties it.
        /// </summary>
        Dictionary<string, SObject> savedLevels;

        DortaZa.Drawing.ResourceContext resContext;

        public readonly string StartLevel;

        public int StartPointId { get; private set; }
        public Tuple<Vector2,Vector2> StartPoint { get; set; }

        public LevelEntry CurrentLevel { get; private set; }

        public string LevelID
        {
            get
            {
                if (CurrentLevel == null)
                    return null;
                else
                    return CurrentLevel.Id;
            }
        }

        public Dictionary<string, LevelEntry> Levels { get; private set; }

        /// <summary>
        /// Without xml, Levels and savedLevels stay null, so SetStart, SetLevel, Save and Load need
        /// a catalog. The root's start attribute names the start level. Each direct child of the
        /// root is an act with a name, and each child of an act is a level with res, name and id
        /// attributes. A duplicate id throws from Dictionary.Add, and a missing attribute throws
        /// when Value is read.
        /// </summary>
        public LevelList(DortaZa.Drawing.ResourceContext resContext, string xml = null)
        {
            this.resContext = resContext;

            if (xml != null)
            {
                XElement ele = resContext.LoadXML(xml, new ErrorLogger()).Root;

                Levels = new Dictionary<string, LevelEntry>();
                savedLevels = new Dictionary<string, SObject>();

                this.StartLevel = ele.Attribute("start").Value;
                int actNum = 0;
                foreach (XElement act in ele.Elements())
                {
                    string name = act.Attribute("name").Value;
                    foreach (XElement level in act.Elements())
                    {
                        string file = level.Attribute("res").Value;
                        string lname = level.Attribute("name").Value;
                        string id = level.Attribute("id").Value;

                        Levels.Add(id, new LevelEntry(id, lname, file, actNum, name));
                    }
                    actNum++;
                }
            }
        }

        /// <summary>
        /// Makes current the level whose File matches the normalized resource name. A file not in
        /// the catalog gets an entry with an empty id, name and act name, so its saves are stored
        /// under the empty key. The start point is reset to 0.
        /// </summary>
        public void SetStart(string file)
        {
            file = resContext.ResourceNameFromPath(file);

            this.CurrentLevel = null;

            foreach (KeyValuePair<string, LevelEntry> c in Levels)
            {
                if (c.Value.File == file)
                {
                    this.CurrentLevel = c.Value;
                    break;
                }
            }

            if (this.CurrentLevel == null)
            {
                this.CurrentLevel = new LevelEntry("", "", file, 0, "");
            }
            StartPointId = 0;
        }

        public SValue Save( WorldNode world, MinimapObscurer mapObs)
        {
            SObject saveData = new SObject();

            // The current level is snapshotted first, so the result holds its live state rather
            // than the state stored at the last level change. The other entries are copied as
            // stored.
            savedLevels[CurrentLevel.Id] = SaveLevel(CurrentLevel.File, world, mapObs);

            foreach (KeyValuePair<string,SObject> kv in this.savedLevels)
            {
                saveData.Set(kv.Key, kv.Value);
            }

            return saveData;
        }

        /// <summary>
        /// Adds every level object in data to the stored saves. Dictionary.Add throws if an id is
        /// already present, so existing saves have to be cleared before they are replaced.
        /// </summary>
        public void Load(string lvlId, SValue data)
        {
            SObject a = data.GetObject();
            foreach (KeyValuePair<string, SValue> c in a)
            {
                savedLevels.Add(c.Key, c.Value.GetObject());
            }
        }

        /// <summary>
        /// An unknown id throws KeyNotFoundException. When the level changes, the outgoing level is
        /// saved from world and mapObs first, so this must be called while world still holds that
        /// level. Staying on the same level only updates the start point.
        /// </summary>
        public void SetLevel(string id, int startPointId, WorldNode world, MinimapObscurer mapObs)
        {
            if (CurrentLevel != Levels[id])
            {
                if (CurrentLevel != null)
                    savedLevels[CurrentLevel.Id] = SaveLevel(CurrentLevel.File, world, mapObs);

                CurrentLevel = Levels[id];
            }

            this.StartPointId = startPointId;
        }

        public void ClearSaves()
        {
            savedLevels.Clear();
        }

        /// <summary>
        /// Returns null for a null id or for a level that was never saved.
        /// </summary>
        public SObject GetLevelSave(string levelId)
        {
            SObject ret;
            if (levelId == null || !savedLevels.TryGetValue(levelId, out ret))
                return null;
            else
                return ret;
        }

        /// <summary>
        /// Prefers a binary file named after the level with a .bin suffix and reads it with
        /// SValue.LoadStream; otherwise it parses the level as XML. Disposing the reader also
        /// closes the stream. Throws InvalidDataException when neither source gives a document.
        /// </summary>
        private SObject GetLevelFile(string level)
        {
            ErrorLogger logger = new ErrorLogger();

            Stream lf = resContext.LoadCustom(level + ".bin", logger);

            if (lf != null)
            {
                using (BinaryReader r = new BinaryReader(lf))
                {
                    return SValue.LoadStream(r).GetObject();
                }
            }
            else
            {
                XDocument xmlDoc = resContext.LoadXML(level, logger);
                if (xmlDoc == null || xmlDoc.Root == null)
                    throw new InvalidDataException("Could not load level: " + level);
                return SValue.FromXMLDocument(xmlDoc.Root).GetObject();
            }
        }

        /// <summary>
        /// With a save, the level file supplies only lighting, the tilemap and doodads loaded with
        /// the flag true. Doodads with the flag false, items, actors, lighting, attached effects
        /// and script nodes then come from the save, and prefabs are not loaded. Without a save,
        /// everything, prefabs included, comes from the level file.
        /// </summary>
        public MinimapObscurer LoadLevel(WorldNode world, WorldDrawer worldDrawer, string level = null, SObject save = null)
        {
            if (level == null)
                level = CurrentLevel.File;

            // Can not be created in the constructor, since it needs GameBase.Instance.
            ARPGScriptNodeTypeCollection types = new ARPGScriptNodeTypeCollection(null, GameBase.Instance.resources);

            SObject levelf = GetLevelFile(level);

            WorldLoader loader = new WorldLoader(GameBase.Instance.resources);

            loader.BeginLoad(false);

            worldDrawer.SetLighting(loader.LoadLighting(levelf, world,Vector2.Zero));

            loader.LoadTilemap(levelf, world);

            if (save != null)
            {
                loader.LoadDoodads(levelf, world, true,Vector2.Zero);

                loader.LoadDoodads(save, world, false,Vector2.Zero);
                loader.LoadItems(save, world,Vector2.Zero);
                loader.LoadActors(save, world,Vector2.Zero);
                // The return value is discarded here, unlike the level file's lighting, which goes
                // to the drawer.
                loader.LoadLighting(save, world, Vector2.Zero);
                LoadAttachedEffects(loader, save, world);
                loader.LoadScriptNodes(save, world,Vector2.Zero, types, EnemyHiveMind.Instance.Camera, false);

                loader.FinishLoad();
                // world is climbed to the root, so OptimizeStatics runs on the whole tree and not
                // only on the node passed in. FinishLoad runs before it.
                while (world.Parent != null)
                    world = world.Parent;
                world.OptimizeStatics();

                // If the save's minimap entry is an object, the obscurer is rebuilt from it; any
                // other value starts a new obscurer from the world.
                SValue minimap = save["minimap"];
                if (minimap.Type == SValueType.Object)


                    return new MinimapObscurer(minimap.GetObject());
                else
                    return new MinimapObscurer(world);
            }
            else
            {
                loader.LoadDoodads(levelf, world, false, Vector2.Zero);
                loader.LoadItems(levelf, world, Vector2.Zero);
                loader.LoadActors(levelf, world, Vector2.Zero);
                LoadAttachedEffects(loader, levelf, world);
                loader.LoadScriptNodes(levelf, world, Vector2.Zero, types, EnemyHiveMind.Instance.Camera, false);
                loader.LoadPrefabs(levelf, world,Vector2.Zero, GameBase.Instance.resources, types, false);
                loader.FinishLoad();
                while (world.Parent != null)
                    world = world.Parent;
                world.OptimizeStatics();

                return new MinimapObscurer(world);
            }
        }
        /// <summary>
        /// Captures the whole world with a filter that accepts every object. The level file is
        /// loaded again because SaveDoodads takes it as an input. The keys written here are the
        /// ones LoadLevel and LoadAttachedEffects read back.
        /// </summary>
        public SObject SaveLevel( string levelFile, WorldNode world, MinimapObscurer mapObs)
        {
            WorldSaver saver = new WorldSaver(true);

            SObject saveData = new SObject();
            WorldSaver.SaveFilter filter = (obj) => true;
            SObject levelF = GetLevelFile(levelFile);

            saveData["actors"] = saver.SaveActors(world,  filter);
            saveData["doodads"] = saver.SaveDoodads(world, filter, true, levelF);
            saveData["items"] = saver.SaveItems(world,  filter);
            saveData["scripting"] = saver.SaveScriptNodes(world, filter, EnemyHiveMind.Instance.Camera);
            saveData["lighting"] = saver.SaveLighting(world,  filter);
            saveData["minimap"] = mapObs.SaveData();
            saveData["attached-effects"] = SaveAttachedEffects(world, filter);
            return saveData;
        }

        /// <summary>
        /// Stores every attached effect that has a sprite name, since loading recreates each sprite
        /// from its resource by that name. Parents are referenced by NodeId, and the sprite's
        /// current time is kept as start-time. The array is wrapped in an object under the same
        /// key, which matches the two-level lookup in LoadAttachedEffects.
        /// </summary>
        static SObject SaveAttachedEffects(WorldNode world, WorldSaver.SaveFilter filter)
        {
            List<SValue> nodesData = new List<SValue>();

            world.ExecuteOnAllChildLeafs((leaf) =>
            {
                foreach (WorldObject obj in leaf.AllItems())
                {
                    ObjectAttachedEffect eff = obj as ObjectAttachedEffect;
                    if (eff != null && filter(obj) && eff.SpriteName != null)
                    {
                        SObject sobj = new SObject();
                        sobj["sprite"] = eff.SpriteName;
                        sobj["layer"] = eff.Layer;
                        sobj["looping"] = eff.Looping;
                        sobj["ox"] = eff.Offset.X;
                        sobj["oy"] = eff.Offset.Y;
                        sobj["attached-to"] = eff.AttachedTo.NodeId;
                        sobj["start-time"] = eff.Sprite.Time;
                        nodesData.Add(sobj);
                    }
                }
            });

            SObject saveData = new SObject();
            saveData["attached-effects"] = nodesData.ToArray();
            return saveData;
        }

        public void LoadAttachedEffects(WorldLoader loader, SObject save, WorldNode world)
        {
            SObject obj = save.Get("attached-effects").GetObject();
            // When GetObject gives null, nothing is loaded.
            if (obj == null)
                return;
            SValue[] values = obj.Get("attached-effects").GetArray();
            foreach (SValue val in values)
            {
                SObject data = val.GetObject();
                WorldObject parent = loader.GetObject(data.Get("attached-to").GetInteger(), world);
                // Effects whose parent or sprite cannot be found are skipped.
                if (parent == null)
                    continue;

                Sprite s = loader.ResourceBank.GetResource<Sprite>(data.Get("sprite").GetString());
                if (s == null)
                    continue;
                // A copy of the sprite resource is advanced by the saved start-time. The effect is
                // then placed at its parent's position.
                s = s.Copy();
                s.Update(data.Get("start-time").GetInteger());
                Vector2 offset = new Vector2(data.Get("ox").GetFloat(), data.Get("oy").GetFloat());

                var eff = new ObjectAttachedEffect(parent, offset, data.Get("sprite").GetString(), s, data.Get("looping").GetBoolean(), data.Get("layer").GetInteger());

                world.Place(parent.Position.X, parent.Position.Y, eff, false);
            }
        }
    }
}
