/*
 * Tests resource loading against throwaway asset folders written under the temp directory. One
 * test saves a hand-built level with WorldSaver, turns it into XML text, reads it back and
 * rebuilds it with WorldLoader, then compares the objects by NodeId. The others measure text with
 * a bitmap font and check that folder files override same-named entries in a packed file placed
 * beside the folder. MakeAssets writes the files; LoadBank loads them with a behavior factory
 * whose actors never act and whose items are neutral, and it fails the test if loading logged any
 * error.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using DortaZa;
using DortaZa.BitmapText;
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects.WorldItemBehaviors;
using DortaZa.WorldObjects.WorldObjectProducers;
using OpenTK;
using Xunit;
using Color = DortaZa.Color;

namespace Tests
{
    public class ResourceTests
    {
        // An 8x8 white RGBA image.
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAYAAADED76LAAAAD0lEQVR4nGP4TwAwjAwFAIS1/wF0QtmAAAAAAElFTkSuQmCC";
        /// <summary>
        /// One sprite on tex.png, inserted into every resource type below; the actor's copy gains
        /// the name "idle" by string replacement.
        /// </summary>
        const string SpriteXml = "<sprite><texture>tex.png</texture><frame>0 0 8 8</frame></sprite>";

        /// <summary>
        /// An actor behavior that sets nothing up, and whose Update always returns false.
        /// </summary>
        class StillBehaviour : PassiveActorBehaviour
        {
            public StillBehaviour() : base(10) { }
            public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites) { }
            public override bool Update(int ms, WorldActor worldActor, FarseerPhysics.Dynamics.Body body) { return false; }
        }

        /// <summary>
        /// Every item id gets a neutral item behavior and every actor a StillBehaviour. Projectile
        /// and buff requests get null, and loading a saved actor behavior does nothing, so these
        /// tests never depend on game logic.
        /// </summary>
        class Behaviours : IWorldObjectBehaviorFactory
        {
            public IWorldItemBehavior ProduceItemBehavior(string id, BehaviorData data) { return new WorldItemNeutralBehavior(id, data); }
            public IActorBehaviour ProduceActorBehavior(string id, BehaviorData data) { return new StillBehaviour(); }
            public IProjectileBehavior ProduceProjectileBehavior(string id, BehaviorData data) { return null; }
            public CustomBuffProducer ProduceCustomBuff(uint id, BehaviorData data) { return null; }
            public void LoadActorBehavior(WorldNode world, SObject save, WorldActor actor) { }
        }

        /// <summary>
        /// Takes name and text pairs. Each call gets a new GUID-named folder, so tests never share
        /// files. For names ending in ".png" the text is ignored and the fixed image bytes are
        /// written instead, which is why callers pass null there. Returns the path of the assets
        /// folder, which the pack test extends with ".bin".
        /// </summary>
        static string MakeAssets(params string[] nameAndText)
        {
            string dir = Path.Combine(Path.GetTempPath(), "res" + Guid.NewGuid().ToString("N"), "assets");
            for (int i = 0; i < nameAndText.Length; i += 2)
            {
                string path = Path.Combine(dir, nameAndText[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (path.EndsWith(".png"))
                    File.WriteAllBytes(path, Convert.FromBase64String(Png));
                else
                    File.WriteAllText(path, nameAndText[i + 1]);
            }
            return dir;
        }

        static ResourceBank LoadBank(string assets)
        {
            var bank = new ResourceBank(new Behaviours(), new ResourceContext(assets));
            bank.LoadBaseResources();
            Assert.Empty(bank.GetAllErrors());
            return bank;
        }

        [Fact]
        public void SavedLevelLoadsBackWithTilesObjectsLightsAndScriptLinks()
        {
            new PhysicsSystem(null);
            var bank = LoadBank(MakeAssets(
                "tex.png", null,
                "doodads/rock.xml", "<doodad layer=\"2\">" + SpriteXml + "</doodad>",
                "items/coin.xml", "<item behavior=\"coin\">" + SpriteXml + "<collision static=\"false\"><circle offset=\"0 0\" radius=\"4\" /></collision></item>",
                "actors/bat.xml", "<actor collision=\"4\">" + SpriteXml.Replace("<sprite>", "<sprite name=\"idle\">") + "</actor>",
                "tilesets/floor.xml", "<tileset level=\"3\">" + SpriteXml + "</tileset>"));
            // Script node types need an icon texture; a 1x1 texture made from four zero bytes is
            // enough when nothing is drawn.
            var types = new ScriptNodeTypeCollection(new Texture2D(0, 1, 1, new byte[4], "icons"), bank);
            var cam = new Camera(640, 480, 1f, null);

            var world = new WorldNodeLeaf(null, new Point(0, 0));
            // Layer 3 matches the tileset's level="3", and the tile is tinted with alpha 200 so
            // the round trip can check the tint.
            world.Tilemap(3, false, true)[2][5] = new TilemapTile { Tile = 1, Tint = new Color(200, 200, 200, 200) };
            var rock = bank.GetResource<DoodadType>("doodads/rock.xml").Produce(new Vector2(1, 2));
            var coin = bank.GetResource<ItemType>("items/coin.xml").Produce(new Vector2(3, 4));
            var bat = bank.GetResource<ActorType>("actors/bat.xml").Produce(new Vector2(5, 6));
            var light = new WorldLight(new Light(Vector2.Zero, 4f, Color.Red, Color.Red, Color.Red, 6f, Color.Blue, Color.Blue, Color.Blue)) { Position = new Vector2(7, 8) };
            var counter = (BaseScriptNode)types.GetType("Counter").Produce(new Vector2(-1, -1));
            var hide = (BaseScriptNode)types.GetType("HideObject").Produce(new Vector2(-2, -2));
            ((WorldObjectScriptNodeParameter)hide.Parameters[1]).AddNode(rock);
            counter.Connections.Add(new ScriptNodeConnection(hide, 250));
            foreach (var obj in new WorldObject[] { rock, coin, bat, light, counter, hide })
                world.Place(obj.Position.X, obj.Position.Y, obj, true);
            world.Update(0);
            world.UpdateFinalize();

            // A filter that accepts every object, so each save call writes everything in the
            // world.
            WorldSaver.SaveFilter all = o => true;
            var saver = new WorldSaver(false);
            var level = new SObject();
            level["doodads"] = saver.SaveDoodads(world, all, false, null);
            level["items"] = saver.SaveItems(world, all);
            level["actors"] = saver.SaveActors(world, all);
            level["scripting"] = saver.SaveScriptNodes(world, all, cam);
            var lighting = saver.SaveLighting(world, all);
            // The shadow length is set by hand and asserted after loading, to show the lighting
            // section survives the trip.
            lighting["shadow-length"] = 2f;
            level["lighting"] = lighting;
            // The tile layer in the form the editor's tilemap layer writes it.
            var tiles = new int[400];
            var tints = new int[400];
            // The flat index 5 * 20 + 2 = 102 must land where Tilemap(3)[2][5] reads it back after
            // loading; the asserts on tile 1 and tint 200 check that.
            tiles[5 * 20 + 2] = 1;
            tints[5 * 20 + 2] = 200;
            var dataset = new SObject();
            dataset["tileset"] = "tilesets/floor.xml";
            dataset["data-t"] = tiles;
            dataset["data-a"] = tints;
            var leafData = new SObject();
            leafData["x"] = 0;
            leafData["y"] = 0;
            leafData["datasets"] = new SValue[] { dataset };
            var tilemap = new SObject();
            tilemap["tiledata"] = new SValue[] { leafData };
            level["tilemap"] = tilemap;

            var text = new StringWriter();
            // Writing the level to XML text and parsing it again puts SValue serialization into
            // the round trip too.
            SValue.SaveXML(new SValue(level), text, "", null);
            var read = SValue.FromXMLString(text.ToString()).GetObject();

            var loaded = new WorldNodeLeaf(null, new Point(0, 0));
            var loader = new WorldLoader(bank);
            loader.BeginLoad(false);
            var lights = loader.LoadLighting(read, loaded, Vector2.Zero);
            loader.LoadTilemap(read, loaded);
            loader.LoadDoodads(read, loaded, false, Vector2.Zero);
            loader.LoadItems(read, loaded, Vector2.Zero);
            loader.LoadActors(read, loaded, Vector2.Zero);
            // Script nodes are loaded after the doodads, items and actors they may refer to, and
            // FinishLoad comes before any loaded object is looked at.
            loader.LoadScriptNodes(read, loaded, Vector2.Zero, types, cam, false);
            loader.FinishLoad();

            Assert.Equal(2f, lights.ShadowLength);
            var tile = loaded.Tilemap(3, false)[2][5];
            Assert.Equal(1, tile.Tile);
            Assert.Equal(200, tile.Tint.A);
            // Six objects: rock, coin, bat, light, counter and hide. The tile is not counted among
            // them.
            Assert.Equal(6, loader.GetLoadedObjects().Count);
            // The loaded world holds new objects, so each original is matched to its copy through
            // the NodeId kept by the saver.
            Func<WorldObject, WorldObject> copy = o => loader.GetObject(o.NodeId, null);
            Assert.Equal(new Vector2(1, 2), copy(rock).Position);
            Assert.Equal(2, copy(rock).Layer);
            Assert.Same(coin.Producer, copy(coin).Producer);
            Assert.Equal(new Vector2(5, 6), copy(bat).Position);
            Assert.Equal(6f, copy(light).Light.AddRange);
            var loadedCounter = (BaseScriptNode)copy(counter);
            Assert.Same(copy(hide), loadedCounter.Connections.Single().ScriptNode);
            Assert.Equal(250, loadedCounter.Connections.Single().Delay);
            // The HideObject parameter must point at the loaded rock itself, not at the original
            // or a second copy, and must keep the rock's NodeId.
            var target = ((WorldObjectScriptNodeParameter)((BaseScriptNode)copy(hide)).Parameters[1]).EnumerateStatic().Single();
            Assert.Same(copy(rock), target);
            Assert.Equal(rock.NodeId, target.NodeId);
        }

        [Fact]
        public void FontDescriptionMeasuresTextByAdvanceKerningAndLineHeight()
        {
            var bank = LoadBank(MakeAssets(
                "fonts/small.png", null,
                "fonts/small.xml",
                "<font><common lineHeight=\"10\" base=\"8\" /><pages><page id=\"0\" file=\"small.png\" /></pages><chars>" +
                "<char id=\"65\" x=\"0\" y=\"0\" width=\"5\" height=\"7\" xoffset=\"0\" yoffset=\"1\" xadvance=\"6\" page=\"0\" />" +
                "<char id=\"66\" x=\"5\" y=\"0\" width=\"3\" height=\"7\" xoffset=\"0\" yoffset=\"1\" xadvance=\"6\" page=\"0\" />" +
                "<char id=\"32\" x=\"0\" y=\"0\" width=\"0\" height=\"0\" xoffset=\"0\" yoffset=\"0\" xadvance=\"3\" page=\"0\" />" +
                "</chars><kernings><kerning first=\"65\" second=\"66\" amount=\"-1\" /></kernings></font>"));
            var font = bank.GetResource<BitmapFont>("fonts/small.xml");

            Assert.True(font.ContainsCharacter('A'));
            Assert.False(font.ContainsCharacter('C'));
            // A single character measures by its advance of 6, not by its glyph width of 3.
            Assert.Equal(6, font.GetWidth('B'));
            // The expected 15 is 6 + 3 + 6, the advances of "B B", matching the text after its
            // first character. With the A and its -1 kerning the sum would be 20.
            Assert.Equal(15, font.GetWidth("AB B", 1, -1));
            var line = font.MakeText(int.MaxValue, "AB");
            // 6 for A, -1 for the A-B kerning pair, and 6 for B give 11.
            Assert.Equal(11, line.Width);
            Assert.Equal(font.GetLineHeight(), line.Height);
            // "AB AB" measures 11 + 3 + 11 = 25, which exceeds 15, so the space becomes a line
            // break. Two lines of lineHeight 10 then give the wrapped height of 20.
            Assert.Equal("AB\nAB", font.FixText(15, "AB AB", int.MaxValue));
            var wrapped = font.MakeText(15, "AB AB");
            Assert.Equal(11, wrapped.Width);
            Assert.Equal(20, wrapped.Height);
        }

        [Fact]
        public void AssetFolderFileReplacesTheSameNameInThePack()
        {
            string assets = MakeAssets("a.xml", "<x>folder</x>");
            using (var pack = new BinaryWriter(File.Create(assets + ".bin")))
            {
                // The pack is written as four ASCII header bytes, an int entry count, and then for
                // each entry a length-prefixed name string, an int byte length and the UTF-8
                // bytes.
                pack.Write(Encoding.ASCII.GetBytes("HWRA"));
                pack.Write(2);
                foreach (var entry in new[] { Tuple.Create("a.xml", "<x>pack</x>"), Tuple.Create("b.xml", "<x>only in pack</x>") })
                {
                    var bytes = Encoding.UTF8.GetBytes(entry.Item2);
                    pack.Write(entry.Item1);
                    pack.Write(bytes.Length);
                    pack.Write(bytes);
                }
            }
            var context = new ResourceContext(assets);
            context.LoadBaseResources();
            var errors = new ErrorLogger();

            // a.xml exists in both places and the folder copy wins, while b.xml exists only in the
            // pack and still loads from there.
            Assert.Equal("folder", context.LoadXML("a.xml", errors).Root.Value);
            Assert.Equal("only in pack", context.LoadXML("b.xml", errors).Root.Value);
        }
    }
}
