/*
 * Editor layer for world items, built the same way as the doodad layer. The form's item list box
 * supplies the ItemType used to produce new objects and the producers found by name, and only
 * WorldItem instances are accepted. Saving stores the WorldSaver's item data under "items".
 * Loading rebuilds the items through the WorldLoader, refreshes the form's world view, then
 * registers every WorldItem found anywhere in the tree with WorldManagement for this layer.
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
    public class ItemsLayer : ObjectLayer {
        protected override string ActionObjectName {
            get { return "item"; }
        }

        public ItemsLayer(ToolStripMenuItem renderedMenuItem, ToolStripMenuItem activateMenuItem, TabPage tabPage)
            : base(renderedMenuItem, activateMenuItem, tabPage) {
        }

        public override ListBox GetObjectListBox() {
            return TiltedEditorForm.Instance.itemListBox;
        }

        /// <summary>
        /// Returns null when no ItemType is selected; otherwise the new item is produced at
        /// Vector2.Zero.
        /// </summary>
        public override WorldObject SpawnItem() {
            ItemType t = TiltedEditorForm.Instance.itemListBox.SelectedItem as ItemType;
            if (t != null) {
                return t.Produce(Vector2.Zero);
            }
            return null;
        }

        public override void SelectItemType(IWorldItemProducer obj) {
            // The filter text is emptied first when the producer isn't among the listed entries;
            // the selection is assigned afterwards in either case.
            if (!TiltedEditorForm.Instance.itemListBox.Items.Contains(obj)) {
                TiltedEditorForm.Instance.filterItems.Text = "";
            }
            TiltedEditorForm.Instance.itemListBox.SelectedItem = obj;
        }

        public override bool CheckIsValidItem(WorldObject obj) {
            return (obj is WorldItem);
        }

        public override IWorldItemProducer GetItemProducer(string name) {
            foreach (IWorldItemProducer type in TiltedEditorForm.Instance.itemListBox.Items) {
                if (type.Name == name)
                    return type;
            }
            return null;
        }

        public override IEnumerable GetSelectableObjects() {
            // Falls back to the list box entries only when the form holds no unfiltered
            // collection.
            return (IEnumerable)TiltedEditorForm.Instance.unfilteredItems ?? TiltedEditorForm.Instance.itemListBox.Items;
        }

        protected override void DoSave(SObject save, WorldNode world, WorldSaver.SaveFilter filter) {
            WorldSaver ws = new WorldSaver(false);
            save["items"] = ws.SaveItems(world, filter);
        }

        public override void Load(WorldLoader loader, SObject save, WorldNode world) {
            loader.LoadItems(save, world, Vector2.Zero);
            TiltedEditorForm.Instance.RefreshWorld();
            // Walking up to the root means items in every leaf get registered, including ones
            // outside the node passed in.
            while (world.Parent != null) {
                world = world.Parent;
            }
            world.ExecuteOnAllChildLeafs(leaf => {
                foreach (WorldObject obj in leaf.AllItems()) {
                    WorldItem item = obj as WorldItem;
                    if (item != null) {
                        WorldManagement.Instance.RegisterItem(this, item);
                    }
                }
            });
        }
    }
}
