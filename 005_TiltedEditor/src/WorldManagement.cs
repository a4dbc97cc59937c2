/*
 * AddItem puts a world object into the view control's world at the object's own position, then
 * passes it with its editor layer to RegisterItem.
 */
using System.Collections.Generic;
using DortaZa;
using DortaZa.WorldObjects;

namespace TiltedEditor
{
	public class WorldManagement
	{
		/// <summary>
		/// Shared static slot, which this constructor does not assign.
		/// </summary>
		public static WorldManagement Instance;

		private TiltedEditorViewControl gameView;

		public WorldManagement(TiltedEditorViewControl gameView)
		{
			this.gameView = gameView;
			this.Clear();
		}

		public void Clear()
		{

		}

		public void AddItem(EditorLayer layer, WorldObject obj)
		{
			gameView.world.Place(obj.Position.X, obj.Position.Y, obj, false);
			this.RegisterItem(layer, obj);
		}

		public void RegisterItem(EditorLayer layer, WorldObject obj)
		{
		}

		public void SelectItems(List<WorldObject> selectedItems)
		{
		}
	}
}
