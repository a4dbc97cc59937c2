/*
 * Edits actor placements as an object layer: picking, dragging, spawning and deleting come from
 * ObjectLayer, while this class ties that logic to the form's actor list box and to WorldActor
 * objects. In the final draw pass it adds range circles, for every actor when the ranges menu item
 * is checked and for the selection always. Saving writes actors under the "actors" key. Loading
 * reads them, refreshes the world and registers each actor in the tree with WorldManagement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TiltedEditor.Layers;
using DortaZa;
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using OpenTK;
using Color = DortaZa.Color;

namespace TiltedEditor
{
	public class CharactersEditorLayer : ObjectLayer
	{
		protected override string ActionObjectName { get { return "character"; } }

		public CharactersEditorLayer(ToolStripMenuItem renderedMenuItem, ToolStripMenuItem activateMenuItem, TabPage tabPage)
			: base(renderedMenuItem, activateMenuItem, tabPage)
		{

		}

		public override ListBox GetObjectListBox()
		{
			return TiltedEditorForm.Instance.actorListBox;
		}
		public override WorldObject SpawnItem()
		{
			// A missing or non-ActorType selection returns null, so ObjectLayer.Update starts no
			// spawn. The actor is made at the origin and placed later.
			var type = TiltedEditorForm.Instance.actorListBox.SelectedItem as ActorType;
			if (type != null)
				return type.Produce(Vector2.Zero);
			return null;
		}
		public override void SelectItemType(IWorldItemProducer obj)
		{
			// When the producer is not among the listed items, the filter text is cleared before
			// the selection is set.
			if (!TiltedEditorForm.Instance.actorListBox.Items.Contains(obj))
				TiltedEditorForm.Instance.filterCharacters.Text = "";
			TiltedEditorForm.Instance.actorListBox.SelectedItem = obj;
		}
		public override bool CheckIsValidItem(WorldObject obj)
		{
			return obj is WorldActor;
		}

		public override IWorldItemProducer GetItemProducer(string name)
		{
			// Searches only the listed items, and the first name match wins.
			foreach (IWorldItemProducer type in TiltedEditorForm.Instance.actorListBox.Items)
			{
				if (type.Name == name)
					return type;
			}
			return null;
		}
		public override IEnumerable GetSelectableObjects()
		{
			// The unfiltered actor collection comes first, so the list box filter does not narrow
			// it. The list box items are used only when that collection is null.
			return (IEnumerable)TiltedEditorForm.Instance.unfilteredActors ?? (IEnumerable)TiltedEditorForm.Instance.actorListBox.Items;
		}

		public override void OnDraw(Camera cam, DortaZa.WorldNode world, MouseEditorState mouseState, DrawState drawState)
		{
			base.OnDraw(cam, world, mouseState, drawState);

			if (drawState != DrawState.PostAll)
				return;

			drawer.Begin(null, BlendMode.Solid);
			if (TiltedEditorForm.Instance.actorRangesToolStripMenuItem.Checked)
			{
				world.ExecuteOnAllChildLeafs(leaf =>
				{
					foreach (var obj in leaf.AllItems())
					{
						DrawRangeMarker(cam, obj, Color.PaleVioletRed);
					}
				});
			}
			foreach (var obj in selectedItems)
			{
				DrawRangeMarker(cam, obj, Color.AliceBlue);
			}
			drawer.End();
		}

		void DrawRangeMarker(Camera cam, WorldObject obj, Color color)
		{
			var actor = obj as WorldActor;
			if (actor == null)
				return;
			var ab = actor.Behavior as EditorActorBehaviour;
			if (ab == null)
				return;

			var range = ab.RangeMarker;
			if (range > 0)
			{
				// Segment count grows with scale but never drops below five. For range 4 at
				// ScaleFact 32 this gives 4*32*0.75 = 96 segments and a line width of 3*max(1,
				// 1.6) = 4.8.
				int count = (int)Math.Max(5, range * cam.ScaleFact * 0.75f);
				drawer.DrawCircle(obj.Position, range, 3 * Math.Max(1, 0.05f * cam.ScaleFact), count, color);
			}
		}
		#region Load/Save
		protected override void DoSave(SObject save, WorldNode world, WorldSaver.SaveFilter filter)
		{
			WorldSaver saver = new WorldSaver(false);
			save["actors"] = saver.SaveActors(world, filter);
		}

		public override void Load(WorldLoader loader, SObject save, WorldNode world)
		{
			loader.LoadActors(save, world, Vector2.Zero);
			TiltedEditorForm.Instance.RefreshWorld();

			// Registration walks up to the root node first, so actors in every leaf of the tree
			// are registered, not only those under the node passed in.
			while (world.Parent != null)
				world = world.Parent;
			world.ExecuteOnAllChildLeafs(leaf =>
			{
				foreach (var obj in leaf.AllItems())
				{
					var actor = obj as WorldActor;
					if (actor != null)
						WorldManagement.Instance.RegisterItem(this, obj);
				}
			});
		}
		#endregion
	}
}
