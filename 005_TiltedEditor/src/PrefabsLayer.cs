/*
 * Edits prefab instances with the ObjectLayer mouse logic, bound to the form's prefab list box and
 * to Prefab objects. Spawning builds a prefab in editor mode from the game view's resource bank
 * and world. Deleting also removes the objects a prefab holds. Saving and loading use the
 * "prefabs" key.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TiltedEditor.Layers;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using OpenTK;

namespace TiltedEditor
{
	public class PrefabsLayer : ObjectLayer
	{
		protected override string ActionObjectName { get { return "prefab"; } }

		public PrefabsLayer(ToolStripMenuItem renderedMenuItem, ToolStripMenuItem activateMenuItem, TabPage tabPage)
			: base(renderedMenuItem, activateMenuItem, tabPage)
		{ }

		public override ListBox GetObjectListBox()
		{
			return TiltedEditorForm.Instance.prefabListBox;
		}
		public override WorldObject SpawnItem()
		{
			var bank = TiltedEditorForm.Instance.gameView.ResourceBank;
			var world = TiltedEditorForm.Instance.gameView.world;
			// A selection that is not a PrefabProducer gives null, which cancels the spawn in
			// ObjectLayer.Update.
			var prefab = TiltedEditorForm.Instance.prefabListBox.SelectedItem as PrefabProducer;
			if (prefab != null)
				return prefab.ProduceInEditor(Vector2.Zero, bank, world);
			return null;
		}
		public override void SelectItemType(IWorldItemProducer obj)
		{
			// When the producer is hidden from the current list, the filter text is cleared before
			// selecting it.
			if (!TiltedEditorForm.Instance.prefabListBox.Items.Contains(obj))
				TiltedEditorForm.Instance.filterPrefabs.Text = "";
			TiltedEditorForm.Instance.prefabListBox.SelectedItem = obj;
		}

		public override bool CheckIsValidItem(WorldObject obj)
		{
			return obj is Prefab;
		}

		public override IWorldItemProducer GetItemProducer(string name)
		{
			foreach (IWorldItemProducer type in TiltedEditorForm.Instance.prefabListBox.Items)
			{
				if (type.Name == name)
					return type;
			}
			return null;
		}
		public override IEnumerable GetSelectableObjects()
		{
			// Unfiltered prefabs take precedence over the list box items, which the filter may
			// have narrowed.
			return (IEnumerable)TiltedEditorForm.Instance.unfilteredPrefabs ?? (IEnumerable)TiltedEditorForm.Instance.prefabListBox.Items;
		}

		#region Editing

		public override void Delete(WorldNode world)
		{
			if (!Active)
				return;
			if (selectedItems.Count <= 0)
				return;
			// Each prefab is removed together with every object in its Objects collection, so no
			// child remains in the world.
			foreach (var item in selectedItems)
			{
				world.Remove(item);
				var prefab = item as Prefab;
				if (prefab != null)
				{
					foreach (var sub in prefab.Objects)
						world.Remove(sub);
				}
			}

			ClearSelectedItems();
			// Removals wait for the next UpdateFinalize; the history snapshot must not hold them.
			TiltedEditorForm.Instance.RefreshWorld();
			TiltedEditorForm.Instance.AddHistory("Deleted " + ActionObjectName);
		}
		#endregion

		#region Load/Save
		protected override void DoSave(SObject save, WorldNode world, WorldSaver.SaveFilter filter)
		{
			WorldSaver saver = new WorldSaver(false);
			save["prefabs"] = saver.SavePrefabs(world, filter);
		}

		public override void Load(WorldLoader loader, SObject save, WorldNode world)
		{
			var bank = TiltedEditorForm.Instance.gameView.ResourceBank;
			// Loading only reads the prefabs and refreshes the world, and nothing is registered
			// with WorldManagement here.
			loader.LoadPrefabs(save, world, Vector2.Zero, bank, null, true);
			TiltedEditorForm.Instance.RefreshWorld();
		}
		#endregion
	}
}
