/*
 * Base for the editor's layers, each bound to a tab page and two menu items. The constructor wires
 * one menu item to toggle whether the layer draws, and the other to bring its tab forward.
 * Selected and Deselected flip the Active flag that subclasses check before acting on input.
 * Drawing and renderable collection pass through the Rendered check, and most editing hooks
 * default to doing nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace TiltedEditor
{
	public abstract class EditorLayer
	{
		public TabPage TabPage { get; private set; }

		private ToolStripMenuItem activateMenuItem;
		private bool rendered;
		public bool Rendered
		{
			get
			{
				return rendered;
			}
		}

		/// <summary>
		/// Set only by Selected and Deselected. Subclasses read it to ignore input while another
		/// layer is current.
		/// </summary>
		protected bool Active;

		public EditorLayer(ToolStripMenuItem renderedMenuItem, ToolStripMenuItem activateMenuItem, TabPage tabPage)
		{
			TabPage = tabPage;
			rendered = true;
			renderedMenuItem.Checked = true;
			renderedMenuItem.Click += (s, e) =>
			{
				rendered = !rendered;
				renderedMenuItem.Checked = rendered;
			};
			this.activateMenuItem = activateMenuItem;
			activateMenuItem.Click += (s, e) =>
			{
				TiltedEditorForm.Instance.layerTabControl.SelectedTab = tabPage;
			};

			// Every layer starts deselected. Because this is a virtual call, an override runs
			// before the subclass constructor body has set its own fields.
			Deselected();
		}

		#region Init/Selection
		public abstract void Initialize();
		public virtual void Selected()
		{
			activateMenuItem.Checked = true;
			TiltedEditorForm.Instance.layerTabControl.SelectedTab = TabPage;
			Active = true;
		}
		public virtual void Deselected()
		{
			activateMenuItem.Checked = false;
			Active = false;
		}
		#endregion

		#region Draw/Update
		public List<WorldObject> GetRenderables(Camera cam, WorldNode world)
		{
			// Callers get null, not an empty list, while the layer is hidden.
			if (Rendered)
				return OnGetRenderables(cam, world);
			return null;
		}
		public void Draw(Camera cam, WorldNode world, MouseEditorState mouseState, DrawState drawState)
		{
			if (Rendered)
				OnDraw(cam, world, mouseState, drawState);
		}
		public abstract List<WorldObject> OnGetRenderables(Camera cam, WorldNode world);
		public abstract void OnDraw(Camera cam, WorldNode world, MouseEditorState mouseState, DrawState drawState);
		public abstract void Update(int ms, Camera cam, MouseEditorState mouseState, WorldNode world);

		#endregion

		public abstract void Save(SObject save, WorldNode world);
		public abstract void Load(WorldLoader loader, SObject save, WorldNode world);

		public virtual void Delete(WorldNode world)
		{ }
		public virtual void Nudge(float x, float y)
		{ }
		public virtual void Resize(int w, int h)
		{ }
		public virtual void ShowAll(WorldNode world)
		{ }
		public virtual void HideSelected()
		{ }

		public abstract void Clear();
		public virtual IEnumerable GetSelectableObjects()
		{
			return null;
		}
		public virtual IList<WorldObject> GetSelectedObjects()
		{
			return null;
		}
		public virtual void SelectObject(object obj)
		{
		}
		public virtual void SelectObjects(IEnumerable<WorldObject> objs)
		{
		}

		public virtual void Copy(SObject save, WorldNode world)
		{
		}
		public virtual ListBox GetObjectListBox()
		{
			return null;
		}
		public object GetSelectedObject()
		{
			// Null when the layer has no list box or nothing is selected.
			var box = GetObjectListBox();
			if (box == null)
				return null;
			return box.SelectedItem;
		}
		public void ItemStep(int d)
		{
			var box = GetObjectListBox();
			if (box == null)
				return;
			int selectedIndex = box.SelectedIndex + d;
			// Clamps to the list. With 5 items, index 3 and d = 4 give 7, which is clamped to 4.
			// With an empty list the result is -1, which leaves nothing selected.
			selectedIndex = Math.Min(Math.Max(0, selectedIndex), box.Items.Count - 1);
			box.SelectedIndex = selectedIndex;
		}

		public virtual void ScrollWheel(float wheelDelta)
		{ }
	}
}
