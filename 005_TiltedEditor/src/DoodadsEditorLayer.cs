/*
 * Editor layer for placing and editing doodads, driven by the form's doodad list box. The selected
 * DoodadType produces new objects, name lookups search the same list, and only WorldDoodad
 * instances count as belonging here. Saving stores a WorldSaver's doodad data under "doodads".
 * Loading rebuilds the doodads through the WorldLoader, then walks the whole tree from its root
 * and registers each doodad with WorldManagement for this layer. SetLayer rewrites the draw layer
 * of the current selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using OpenTK;
using TiltedEditor.Layers;
using DortaZa;
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace TiltedEditor {
    public class DoodadsEditorLayer : ObjectLayer {
        protected override string ActionObjectName {
            get { return "doodad"; }
        }

        public DoodadsEditorLayer(ToolStripMenuItem renderedMenuItem, ToolStripMenuItem activateMenuItem,
                                  TabPage tabPage)
            : base(renderedMenuItem, activateMenuItem, tabPage) {
        }

        public override ListBox GetObjectListBox() {
            return TiltedEditorForm.Instance.doodadListBox;
        }

        /// <summary>
        /// The new doodad is produced at the origin from the selected DoodadType. The as-cast gives
        /// null when nothing is selected or the selection is another type, so the method then
        /// returns null.
        /// </summary>
        public override WorldObject SpawnItem() {
            DoodadType t = TiltedEditorForm.Instance.doodadListBox.SelectedItem as DoodadType;
            if (t != null) {
                return t.Produce(Vector2.Zero);
            }
            return null;
        }

        public override void SelectItemType(IWorldItemProducer obj) {
            if (!TiltedEditorForm.Instance.doodadListBox.Items.Contains(obj)) {
                TiltedEditorForm.Instance.filterDoodads.Text = "";
            }
            TiltedEditorForm.Instance.doodadListBox.SelectedItem = obj;
        }

        public override bool CheckIsValidItem(WorldObject obj) {
            return (obj is WorldDoodad);
        }

        public override IWorldItemProducer GetItemProducer(string name) {
            // Linear scan over the list box entries, so with a filter applied only the visible
            // producers can be found. The first name match wins, and null means no match.
            foreach (IWorldItemProducer type in TiltedEditorForm.Instance.doodadListBox.Items) {
                if (type.Name == name)
                    return type;
            }
            return null;
        }

        public override IEnumerable GetSelectableObjects() {
            // The cast gives both operands of ?? the common type IEnumerable. The unfiltered
            // collection is used whenever the form holds one.
            return (IEnumerable)TiltedEditorForm.Instance.unfilteredDoodads ?? TiltedEditorForm.Instance.doodadListBox.Items;
        }


        protected override void DoSave(SObject save, WorldNode world, WorldSaver.SaveFilter filter) {
            WorldSaver ws = new WorldSaver(false);
            save["doodads"] = ws.SaveDoodads(world, filter, false, null);
        }

        public override void Load(WorldLoader loader, SObject save, WorldNode world) {
            loader.LoadDoodads(save, world, false, Vector2.Zero);
            TiltedEditorForm.Instance.RefreshWorld();
            // Climbs to the root so every leaf of the whole world is scanned, not only the subtree
            // that was passed in.
            while (world.Parent != null) {
                world = world.Parent;
            }
            world.ExecuteOnAllChildLeafs(leaf => {
                foreach (WorldObject obj in leaf.AllItems()) {
                    WorldDoodad doodad = obj as WorldDoodad;
                    if (doodad != null) {
                        WorldManagement.Instance.RegisterItem(this, doodad);
                    }
                }
            });
        }

        public void SetLayer(int l) {
            if (!Active) {
                return;
            }

            if (selectedItems.Count <= 0) {
                return;
            }

            // One history entry is recorded before the change and covers the whole batch, not one
            // entry per doodad.
            TiltedEditorForm.Instance.AddHistory("Changed layer of doodad");
            foreach (var obj in selectedItems) {
                var d = (WorldDoodad) obj;
                d.layer = l;
            }
        }
    }
}
