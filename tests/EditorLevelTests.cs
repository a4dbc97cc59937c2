/*
 * Checks that a level placed in a world leaf comes back the same through the editor's per-layer
 * save and the game's WorldLoader, that saved snapshots stand for each undo step, and that
 * snapping floors positions to the grid. The constructor writes a throwaway asset folder with one
 * item and one doodad, loads them into a ResourceBank and builds the doodad and item editor
 * layers. Save merges every layer's output into one SObject. Load turns that object into XML text
 * and parses it back into a fresh leaf. Contents reduces a world to an order-independent string
 * that the asserts compare.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using OpenTK;
using TiltedEditor;
using Xunit;

namespace Tests
{
    public class EditorLevelTests : IDisposable
    {
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAYAAADED76LAAAAD0lEQVR4nGP4TwAwjAwFAIS1/wF0QtmAAAAAAElFTkSuQmCC";
        const string SpriteXml = "<sprite><texture>tex.png</texture><frame>0 0 8 8</frame></sprite>";

        /// <summary>
        /// Each test instance gets its own uniquely named folder, so tests that run side by side do
        /// not share assets; the assets directory sits one level below it.
        /// </summary>
        readonly string assets = Path.Combine(Path.GetTempPath(), "edlvl" + Guid.NewGuid().ToString("N"), "assets");
        readonly ResourceBank bank;
        readonly EditorLayer[] layers;

        public EditorLevelTests()
        {
            new PhysicsSystem(null);
            Directory.CreateDirectory(Path.Combine(assets, "items"));
            Directory.CreateDirectory(Path.Combine(assets, "doodads"));
            // The image bytes become tex.png, the texture that both sprite definitions name.
            File.WriteAllBytes(Path.Combine(assets, "tex.png"), Convert.FromBase64String(Png));
            // The coin has a non-static circle collision; the rock below has layer 2 and no
            // collision.
            File.WriteAllText(Path.Combine(assets, "items/coin.xml"), "<item behavior=\"money\">" + SpriteXml + "<collision static=\"false\"><circle offset=\"0 0\" radius=\"4\" /></collision></item>");
            File.WriteAllText(Path.Combine(assets, "doodads/rock.xml"), "<doodad layer=\"2\">" + SpriteXml + "</doodad>");
            bank = new ResourceBank(new EditorWorldItemBehaviorFactory(), new DortaZa.Drawing.ResourceContext(assets));
            bank.LoadBaseResources();
            layers = new EditorLayer[] {
                new DoodadsEditorLayer(new ToolStripMenuItem(), new ToolStripMenuItem(), new TabPage()),
                new ItemsLayer(new ToolStripMenuItem(), new ToolStripMenuItem(), new TabPage()) };
        }

        public void Dispose()
        {
            // Deleting the parent folder recursively removes the whole unique folder, not just
            // assets.
            Directory.Delete(Path.GetDirectoryName(assets), true);
        }

        // What the editor's Save writes and its history keeps: every layer's part of one object.
        SObject Save(WorldNode world)
        {
            var save = new SObject();
            foreach (var layer in layers)
                layer.Save(save, world);
            return save;
        }

        // The level as the game loads it from the saved XML.
        WorldNodeLeaf Load(SObject save)
        {
            var text = new StringWriter();
            // The snapshot is written out and read back as text, so only data that survives the
            // XML form reaches the loader.
            SValue.SaveXML(new SValue(save), text, "", null);
            var level = SValue.FromXMLString(text.ToString()).GetObject();
            var world = new WorldNodeLeaf(null, new Point(0, 0));
            var loader = new WorldLoader(bank);
            loader.BeginLoad(false);
            loader.LoadDoodads(level, world, false, Vector2.Zero);
            loader.LoadItems(level, world, Vector2.Zero);
            loader.FinishLoad();
            // Loaded objects are only queued until this runs, so without it Contents would not see
            // them.
            Refresh(world);
            return world;
        }

        // The form's RefreshWorld: queued additions and removals take effect.
        static void Refresh(WorldNode world)
        {
            world.Update(0);
            world.UpdateFinalize();
        }

        static string Contents(WorldNodeLeaf world)
        {
            // Sorting makes the string independent of the order AllItems yields, for example
            // "doodads/rock.xml@-4,1 items/coin.xml@2,3". An empty world gives "".
            return string.Join(" ", world.AllItems().Select(o => o.Producer.Name + "@" + o.Position.X + "," + o.Position.Y).OrderBy(s => s));
        }

        [Fact]
        public void ALevelTheEditorSavesLoadsBackThroughTheWorldLoader()
        {
            var world = new WorldNodeLeaf(null, new Point(0, 0));
            world.Place(2, 3, bank.GetResource<ItemType>("items/coin.xml").Produce(new Vector2(2, 3)), true);
            world.Place(-4, 1, bank.GetResource<DoodadType>("doodads/rock.xml").Produce(new Vector2(-4, 1)), true);
            Refresh(world);

            Assert.Equal("doodads/rock.xml@-4,1 items/coin.xml@2,3", Contents(Load(Save(world))));
        }

        [Fact]
        public void UndoAndRedoRestoreTheSnapshotOfEachStepAndADeleteLeavesItsSnapshot()
        {
            var world = new WorldNodeLeaf(null, new Point(0, 0));
            var coin = bank.GetResource<ItemType>("items/coin.xml").Produce(new Vector2(1, 1));
            world.Place(1, 1, coin, true);
            Refresh(world);
            // Each snapshot stands for one history step; the later steps should not change it.
            var spawned = Save(world);
            coin.Position = new Vector2(5, 1);
            var moved = Save(world);
            world.Remove(coin);
            // A removal waits for the next UpdateFinalize, so a snapshot taken at once still holds it.
            Assert.Contains("coin", Contents(Load(Save(world))));
            Refresh(world);
            // Once the removal has taken effect, the snapshot no longer holds the coin.
            var deleted = Save(world);

            // Loading the snapshots out of order checks that each one kept its own state.
            Assert.Equal("items/coin.xml@5,1", Contents(Load(moved)));
            Assert.Equal("items/coin.xml@1,1", Contents(Load(spawned)));
            Assert.Equal("", Contents(Load(deleted)));
        }

        [Fact]
        public void PlacingAndMovingSnapDownToTheCellThatHoldsThePosition()
        {
            // SnapToGrid reads the grid from the editor's form and view, which stand here without
            // their windows.
            var form = (TiltedEditorForm)FormatterServices.GetUninitializedObject(typeof(TiltedEditorForm));
            form.gameView = (TiltedEditorViewControl)FormatterServices.GetUninitializedObject(typeof(TiltedEditorViewControl));
            // GetUninitializedObject skips the constructors, so finalizers are suppressed rather
            // than left to run on half-built objects.
            GC.SuppressFinalize(form);
            GC.SuppressFinalize(form.gameView);
            form.gameView.SetGridSize(1);
            form.useGridToolStripMenuItem = new ToolStripMenuItem { Checked = true };
            // SnapToGrid is static and finds the form through Instance.
            TiltedEditorForm.Instance = form;

            // With grid size 1 each value is floored: -0.3 goes to -1 and 2.7 goes to 2, not
            // rounded to 0 and 3.
            Assert.Equal(new Vector2(-1, 2), TiltedEditorViewControl.SnapToGrid(new Vector2(-0.3f, 2.7f)));
            // A position already on a cell corner stays where it is.
            Assert.Equal(new Vector2(-2, -3), TiltedEditorViewControl.SnapToGrid(new Vector2(-2, -3)));
        }
    }
}
