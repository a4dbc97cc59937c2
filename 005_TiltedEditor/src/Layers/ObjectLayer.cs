/*
 * Provides shared mouse-driven editing for layers whose items are world objects: click, Ctrl-click
 * and drag-box selection, moving with grid snapping, right-drag spawning, hiding, nudging,
 * deleting and saving. Subclasses decide which objects belong to them through CheckIsValidItem,
 * what to spawn, and how to save through DoSave. Update runs each frame while Active and carries
 * state across frames in pressPos and the selecting, moving and spawning flags. The left press
 * decides between selecting and moving, and the release ends both. OnDraw renders the selection
 * and the drag box from the same state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DortaZa;
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects.WorldObjectProducers;
using OpenTK;
using Color = DortaZa.Color;

namespace TiltedEditor.Layers
{
	public abstract class ObjectLayer : EditorLayer
	{
		#region Members

		protected List<WorldObject> selectedItems;
		/// <summary>
		/// Holds each selected item's position at the start of the current drag. Moves are computed
		/// from these, so snapping never accumulates. Cleared on release and on nudge.
		/// </summary>
		Dictionary<WorldObject, Vector2> selectedItemsRealPos;
		/// <summary>
		/// True while a left drag is a box selection rather than a move.
		/// </summary>
		protected bool selecting;
		protected bool lmbConsumed;
		protected Vector2 pressPos;

		protected Drawer drawer;

		protected bool moving;
		/// <summary>
		/// Set by a right press that produced an item and cleared on right release. Right-drag
		/// repositions an item only while it is set.
		/// </summary>
		bool spawning;

		public abstract override IEnumerable GetSelectableObjects();
		protected abstract string ActionObjectName { get; }

		#endregion

		#region Virtuals

		public abstract WorldObject SpawnItem();
		public abstract void SelectItemType(IWorldItemProducer obj);
		public abstract bool CheckIsValidItem(WorldObject obj);
		public abstract IWorldItemProducer GetItemProducer(string name);
		protected abstract void DoSave(SObject save, WorldNode world, WorldSaver.SaveFilter filter);

		#endregion

		#region Main

		protected ObjectLayer(ToolStripMenuItem renderedMenuItem, ToolStripMenuItem activateMenuItem, TabPage tabPage)
			: base(renderedMenuItem, activateMenuItem, tabPage)
		{
			selectedItems = new List<WorldObject>();
			selectedItemsRealPos = new Dictionary<WorldObject, Vector2>();
			moving = false;
		}

		public override void Initialize()
		{
			drawer = new Drawer();
		}

		public override void Selected()
		{
			base.Selected();
		}
		public override void Deselected()
		{
			base.Deselected();
			// The null check is needed because the base constructor calls Deselected before this
			// class's constructor has created the list.
			if (selectedItems != null)
				ClearSelectedItems();
			moving = false;
			selecting = false;
		}
		public override void Clear()
		{
			if (selectedItems != null)
				ClearSelectedItems();
			moving = false;
			selecting = false;
		}
		public override List<WorldObject> OnGetRenderables(Camera cam, WorldNode world)
		{
			List<WorldNodeLeaf> leafs = new List<WorldNodeLeaf>();
			// Collects leaves in the camera rectangle grown by 20 units on each side, so items
			// near the edges are still included.
			world.GetNodesWithin(leafs, new RectangleF(cam.X - 20, cam.Y - 20, cam.W + 40, cam.H + 40), false);
			List<WorldObject> res = new List<WorldObject>();
			foreach (var leaf in leafs)
			{
				foreach (var obj in leaf.AllItems())
				{
					if (IsValidItem(obj))
						res.Add(obj);
				}
			}

			return res;
		}

		#endregion

		#region Draw/Update

		public override void OnDraw(Camera cam, WorldNode world, MouseEditorState mouseState, DrawState drawState)
		{
			if (drawState != DrawState.PostAll)
				return;

			drawer.Begin(null, BlendMode.AlphaBlend);
			foreach (var item in selectedItems)
			{
				var sprite = item.Sprite;
				// Position minus the Size offset is the sprite's top-left corner. The outline
				// below uses the same corner.
				Vector2 pos = new Vector2(item.Position.X - item.Size.X, item.Position.Y - item.Size.Y);
				var w = sprite.Frame.Width * sprite.Scale;
				var h = sprite.Frame.Height * sprite.Scale;

				drawer.DrawSprite(sprite.Texture, new RectangleF(pos.X, pos.Y, w, h), sprite.Frame, Color.Gray);
			}
			drawer.End();

			drawer.Begin(null, BlendMode.Solid);
			foreach (var item in selectedItems)
				drawer.DrawRectangle(new Vector2(item.Position.X - item.Size.X, item.Position.Y - item.Size.Y), item.Sprite.Frame.Width * item.Sprite.Scale, item.Sprite.Frame.Height * item.Sprite.Scale, 1, Color.LimeGreen);
			foreach (var item in selectedItems)
			{
				// Draws a red cross 0.25 units wide at each selected item's Position.
				drawer.DrawLine(new Vector2(item.Position.X - 0.125f, item.Position.Y), new Vector2(item.Position.X + 0.125f, item.Position.Y), 1, Color.Red);
				drawer.DrawLine(new Vector2(item.Position.X, item.Position.Y - 0.125f), new Vector2(item.Position.X, item.Position.Y + 0.125f), 1, Color.Red);
			}
			drawer.End();

			drawer.Begin(null, BlendMode.Solid);
			{
				// The drag box shows only while the left button is held on the active layer and no
				// move is in progress.
				if (mouseState.LeftDown && Active && !moving)
				{
					float tx = Math.Min(pressPos.X, mouseState.WorldPos.X);
					float ty = Math.Min(pressPos.Y, mouseState.WorldPos.Y);
					float tw = Math.Max(pressPos.X, mouseState.WorldPos.X) - tx;
					float th = Math.Max(pressPos.Y, mouseState.WorldPos.Y) - ty;
					drawer.DrawRectangle(new OpenTK.Vector2(tx, ty), tw, th, 2f, Color.LimeGreen);
				}
			}
			drawer.End();
		}

		protected bool ItemClicked(Vector2 mousePos, WorldObject obj)
		{
			if (obj.Hidden == true)
				return false;
			// Maps the point into the item's box as fractions from 0 to 1. Example: Position
			// (10,10), Size X 1, Y 2, width 2, height 4, mouse (10.5,9) gives offset
			// (0.5,-1)+(1,2) = (1.5,1), then (0.75,0.25), a hit.
			var off = mousePos - obj.Position;
			off += new Vector2(obj.Size.X, obj.Size.Y);
			off.X = off.X / obj.Size.Width;
			off.Y = off.Y / obj.Size.Height;
			if (off.X < 0 || off.X > 1 || off.Y < 0 || off.Y > 1)
				return false;

			if (obj is BaseScriptNode)
				return true;
			if (TiltedEditorForm.Instance.KeyFilter.IsKeyPressed(Keys.Q))
				return true;
			return true;
		}

		protected void ClearSelectedItems()
		{
			selectedItems.Clear();
			selectedItemsRealPos.Clear();
		}

		public override void SelectObjects(IEnumerable<WorldObject> objs)
		{
			ClearSelectedItems();
			foreach (var obj in objs)
			{
				// Objects whose Prefab is set are never selected. Invalid or hidden ones are
				// dropped.
				if (IsValidItem(obj) && obj.Prefab == null)
					selectedItems.Add(obj);
			}
		}

		public override void SelectObject(object obj)
		{
			SelectItemType((IWorldItemProducer)obj);
		}

		public override IList<WorldObject> GetSelectedObjects()
		{
			return selectedItems;
		}

		public bool IsValidItem(WorldObject obj)
		{
			// Hidden objects never count as the layer's items, even when the subclass accepts
			// their type.
			return obj.Hidden == false && CheckIsValidItem(obj);
		}

		public override void Update(int ms, Camera cam, MouseEditorState mouseState, WorldNode world)
		{
			if (!Active)
				return;

			// Release is handled before the early returns below, so it ends a drag and logs a move
			// even while Ctrl+Alt is held.
			if (mouseState.LeftRelease)
			{
				if (moving)
					TiltedEditorForm.Instance.AddHistory("Moved " + ActionObjectName);
				moving = false;
				selecting = false;
				lmbConsumed = false;
				selectedItemsRealPos.Clear();
			}
			// With Ctrl and Alt held together, all other mouse input is ignored this frame.
			if (TiltedEditorForm.Instance.KeyFilter.IsAltPressed() && TiltedEditorForm.Instance.KeyFilter.IsCtrlPressed())
				return;
			if (lmbConsumed)
				return;
			if (mouseState.RightPress)
			{
				var item = SpawnItem();
				// A spawned item starts at the origin. The right-drag block below moves it to the
				// snapped cursor every frame.
				spawning = item != null;
				if (item != null)
				{
					ClearSelectedItems();
					selectedItems.Add(item);
					WorldManagement.Instance.AddItem(this, item);
					WorldManagement.Instance.SelectItems(selectedItems);
				}
			}
			if (mouseState.RightDown && spawning && selectedItems.Count == 1)
			{
				var pos = TiltedEditorViewControl.SnapToGrid(mouseState.WorldPos);
				selectedItems[0].Position = pos;
			}
			if (mouseState.RightRelease && spawning)
			{
				TiltedEditorForm.Instance.AddHistory("Spawned " + ActionObjectName);
				spawning = false;
			}

			if (mouseState.LeftPress)
			{
				pressPos = mouseState.WorldPos;
				selecting = true;
				// Without Ctrl, pressing on an already selected item turns the press into a move
				// of the whole selection.
				if (!TiltedEditorForm.Instance.KeyFilter.IsCtrlPressed())
					foreach (var item in selectedItems)
					{
						if (ItemClicked(mouseState.WorldPos, item))
							selecting = false;
					}
				if (selecting)
				{
					var prevSelection = new List<WorldObject>();
					// With Ctrl the old selection is kept, and the hit below is toggled in or out
					// of it.
					if (TiltedEditorForm.Instance.KeyFilter.IsCtrlPressed())
						prevSelection.AddRange(selectedItems);
					ClearSelectedItems();
					List<WorldObject> objs = new List<WorldObject>();
					world.PickObject(objs, new RectangleF(pressPos.X, pressPos.Y, 0, 0));

					// Sorts topmost first: a higher Layer comes first, and on an equal Layer the
					// larger Y comes first.
					objs.Sort((a, b) =>
					{
						if (a.Layer == b.Layer)
						{
							return b.Position.Y.CompareTo(a.Position.Y);
						}
						return b.Layer.CompareTo(a.Layer);
					});

					foreach (var all in objs)
					{
						if (IsValidItem(all) && all.Prefab == null && ItemClicked(pressPos, all))
						{
							if (prevSelection.Contains(all))
								prevSelection.Remove(all);
							else
								prevSelection.Add(all);
							// A hit ends box selection, so dragging from here moves the picked
							// item.
							selecting = false;
							break;
						}
					}

					selectedItems.AddRange(prevSelection);
					WorldManagement.Instance.SelectItems(selectedItems);
					if (selectedItems.Count > 0 && TiltedEditorForm.Instance.KeyFilter.IsAltPressed())
					{
						SelectItemType(selectedItems[0].Producer);
					}
				}
			}
			if (mouseState.LeftDown)
			{
				if (selecting)
				{
					float x = Math.Min(pressPos.X, mouseState.WorldPos.X);
					float y = Math.Min(pressPos.Y, mouseState.WorldPos.Y);
					float w = Math.Max(pressPos.X, mouseState.WorldPos.X) - x;
					float h = Math.Max(pressPos.Y, mouseState.WorldPos.Y) - y;
					// A drag under 0.1 units counts as a click, and only the first valid object
					// with the largest Y is selected. A larger drag selects every valid object in
					// the box. Both replace the selection each frame, which drops Ctrl-kept items.
					if ((pressPos - mouseState.WorldPos).Length < 0.1f)
					{
						List<WorldObject> objs = new List<WorldObject>();
						world.PickObject(objs, new RectangleF(x, y, w, h));
						objs.Sort((a, b) =>
						{
							return b.Position.Y.CompareTo(a.Position.Y);
						});
						ClearSelectedItems();
						foreach (var o in objs)
						{
							if (!IsValidItem(o) || o.Prefab != null)
								continue;
							selectedItems.Add(o);
							break;
						}
						WorldManagement.Instance.SelectItems(selectedItems);
					}
					else
					{
						var objs = new List<WorldObject>();
						world.PickObject(objs, new RectangleF(x, y, w, h));
						ClearSelectedItems();
						foreach (var o in objs)
						{
							if (IsValidItem(o) && o.Prefab == null)
								selectedItems.Add(o);
						}
						WorldManagement.Instance.SelectItems(selectedItems);
					}
				}
				else if (!lmbConsumed)
				{
					// This is the offset from the press point to the cursor. Moves under 0.01
					// units are ignored, so a plain click does not count as a move.
					Vector2 mov = pressPos - mouseState.WorldPos;
					if (mov.Length > 0.01f)
					{
						if (selectedItems.Count == 1)
						{
							var item = selectedItems[0];
							Vector2 startPos;
							if (!selectedItemsRealPos.TryGetValue(item, out startPos))
							{
								startPos = item.Position;
								selectedItemsRealPos[item] = startPos;
							}
							// A single item snaps its absolute position. For example, start (3,4),
							// press (1,1) and cursor (2.3,1) give mov (-1.3,0) and a target of
							// (4.3,4) before snapping.
							item.Position = TiltedEditorViewControl.SnapToGrid(startPos - mov);
						}
						else
						{
							// With several items the offset is snapped instead, so their spacing
							// is kept.
							mov = TiltedEditorViewControl.SnapToGrid(mov);
							foreach (var item in selectedItems)
							{
								Vector2 startPos;
								if (!selectedItemsRealPos.TryGetValue(item, out startPos))
								{
									startPos = item.Position;
									selectedItemsRealPos[item] = startPos;
								}
								item.Position = startPos - mov;
							}
						}

						moving = true;
					}
				}
			}
		}
		public override void ShowAll(WorldNode world)
		{
			world.ExecuteOnAllChildLeafs(leaf =>
			{
				foreach (var item in leaf.AllItems())
				{
					// Uses CheckIsValidItem because IsValidItem would reject every hidden item,
					// which are the ones this reveals.
					if (CheckIsValidItem(item))
						item.Hidden = false;
				}
			});
		}
		public override void HideSelected()
		{
			if (!Active)
				return;

			foreach (var item in selectedItems)
				item.Hidden = true;

			ClearSelectedItems();
		}

		#endregion

		#region Editing

		public override void Delete(WorldNode world)
		{
			if (!Active)
				return;
			if (selectedItems.Count <= 0)
				return;

			foreach (var item in selectedItems)
				world.Remove(item);

			ClearSelectedItems();
			// Removals wait for the next UpdateFinalize; the history snapshot must not hold them.
			TiltedEditorForm.Instance.RefreshWorld();
			TiltedEditorForm.Instance.AddHistory("Deleted " + ActionObjectName);
		}
		public override void Nudge(float x, float y)
		{
			if (!Active)
				return;
			if (selectedItems.Count <= 0)
				return;

			// Drops the stored drag start positions, so a later drag starts from the nudged place.
			selectedItemsRealPos.Clear();

			Vector2 offset = new Vector2(x, y);
			foreach (var item in selectedItems)
			{
				item.Position += offset;
			}

			TiltedEditorForm.Instance.AddHistory("Nudged " + ActionObjectName);
		}

		#endregion

		#region Load/Save
		public override void Save(SObject save, WorldNode world)
		{
			// Save passes a filter accepting every item, and Copy passes one accepting only the
			// selection. Both go through the subclass's DoSave.
			DoSave(save, world, (item) =>
			{
				return true;
			});
		}

		public override void Copy(SObject save, WorldNode world)
		{
			if (!Active)
				return;
			DoSave(save, world, (item) =>
			{
				return selectedItems.Contains(item);
			});
		}

		#endregion
	}
}
