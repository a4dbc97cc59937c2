/*
 * Holds a leaf of the world tree, a 20-unit square around Center, with its objects and tile
 * layers. Objects are queued in itemsToAdd and itemsToRemove so Update can walk the live list
 * safely. UpdateFinalize then applies both queues. Positions outside Bounds are forwarded to
 * Parent for placing, removing and lookups. Ping and Purge switch the leaf's active state by last
 * render time, and Activate and Deactivate pass that state to the live objects.
 */
using SDL2;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using OpenTK;

namespace DortaZa
{
	public class WorldNodeLeaf : WorldNode
	{
		private List<WorldObject> items;
		private List<WorldObject> staticItems;
		private List<WorldObject> itemsToAdd;
		private List<WorldObject> itemsToRemove;
		private Dictionary<int, TilemapTile[][]> Tilemaps;
		private Dictionary<int, short[][]> BorderDict;
		/// <summary>
		/// Only items, statics, pending additions and tile layers count; pending removals and
		/// borders do not.
		/// </summary>
		public bool IsEmpty { get { return items.Count == 0 && staticItems.Count == 0 && itemsToAdd.Count == 0 && Tilemaps.Count == 0; } }
		private bool active;
		// The time, in milliseconds, that this node was last rendered (with its active flag set to true)
		private long lastPing;

		public override int Depth { get { return 0; } }

		public IEnumerable<WorldObject> AllItems()
		{
			foreach (var obj in items)
				yield return obj;
			foreach (var obj in staticItems)
				yield return obj;
		}

		public WorldNodeLeaf(WorldNodeBranch parent, Point center)
		{
			Parent = parent;
			lastPing = 0;
			active = false;
			Center = center;
			Bounds = new RectangleF(center.X - 10, center.Y - 10, 20, 20);
			items = new List<WorldObject>();
			staticItems = new List<WorldObject>();
			itemsToAdd = new List<WorldObject>();
			itemsToRemove = new List<WorldObject>();
			Tilemaps = new Dictionary<int, TilemapTile[][]>();
			BorderDict = new Dictionary<int, short[][]>();
			if (Parent == null)
				CreateParent();
		}

		/// <summary>
		/// Each pair maps an old layer id to a new one, and layers not named as a source are
		/// dropped. For example, [(1,2),(2,1)] swaps layers 1 and 2.
		/// </summary>
		public void SwitchTilemapLayers(List<Tuple<int, int>> sw)
		{
			// Recreate the dictionary with the switched layer ids
			var a = new Dictionary<int, TilemapTile[][]>();

			TilemapTile[][] TmapData;

			foreach (var p in sw)
			{
				if (Tilemaps.TryGetValue(p.Item1, out TmapData))
					a[p.Item2] = TmapData;
			}

			Tilemaps = a;
		}

		/// <summary>
		/// A new layer is 20 rows of 20 tiles. An isometric layer is 10 rows of 40 tiles. Every
		/// tile starts as tile 0 with a fully transparent white tint.
		/// </summary>
		public TilemapTile[][] Tilemap(int id, bool isoTileset, bool createIfNew = false)
		{
			if (Tilemaps.ContainsKey(id))
				return Tilemaps[id];

			if (!createIfNew)
				return null;

			// There's no tilemap data for the requested tilemap and we've been asked to create a new one
			var color = new Color(255, 255, 255, 0);
			var TMapSizeMul = isoTileset ? 2 : 1;

			var temp = new TilemapTile[20 / TMapSizeMul][];
			for (int i = 0; i < 20 / TMapSizeMul; i++)
			{
				temp[i] = new TilemapTile[20 * TMapSizeMul];
				for (int j = 0; j < (20 * TMapSizeMul); j++)
				{
					temp[i][j].Tile = 0;
					temp[i][j].Tint = color;
				}
			}
			Tilemaps.Add(id, temp);
			return temp;
		}

		public short[][] Borders(int id)
		{
			short[][] query;

			if (BorderDict.TryGetValue(id, out query))
				return query;

			return null;
		}

		public void SetBorders(int id, short[][] borders)
		{
			BorderDict[id] = borders;
		}

		/// <summary>
		/// Static objects are moved out of the pending list into staticItems. itemsToRemove serves
		/// as a scratch list because itemsToAdd cannot change while it is enumerated. Each static
		/// gets one zero-time update here, since Update only walks the items list.
		/// </summary>
		public override void OptimizeStatics()
		{
			if (itemsToRemove.Count > 0 || items.Count > 0)
				throw new InvalidOperationException("OptimizeStatics can only be run on a newly loaded world");

			if (itemsToAdd.Count > 0)
			{
				// Move static objects from itemsToAdd into staticItems
				foreach (var obj in itemsToAdd)
					if (obj.IsStatic())
						itemsToRemove.Add(obj);

				foreach (var obj in itemsToRemove)
				{
					itemsToAdd.Remove(obj);
					staticItems.Add(obj);
				}

				itemsToRemove.Clear();

				// Update all static items once
				foreach (var co in staticItems)
				{
					co.Update(0, this);
				}
			}
		}

		/// <summary>
		/// Destroyed or departing objects are only queued. They leave the list in UpdateFinalize
		/// because items is being enumerated here.
		/// </summary>
		public override void Update(int ms)
		{
			foreach (var co in items)
			{
				if (co.Update(ms, this))
				{
					co.Destroyed(this);
					co.Dispose();
					itemsToRemove.Add(co);
				}
				else
				{
					// Check if the object needs to migrate to another part of the world tree
					var pos = co.Position;
					if (!Bounds.Contains(pos.X, pos.Y))
					{
						// The object is handed up with this leaf's active flag so the receiving
						// leaf can match its activation.
						Parent.Place(pos.X, pos.Y, co, this.active);
						itemsToRemove.Add(co);
					}
				}
			}
		}

		public override void UpdateFinalize()
		{
			foreach (var co in itemsToRemove)
			{
				// Removal tries the live list first, then statics, then still-pending additions.
				if (!items.Remove(co))
					if (!staticItems.Remove(co))
						itemsToAdd.Remove(co);
			}
			itemsToRemove.Clear();

			for (int i = 0; i < itemsToAdd.Count; i++)
			{
				var node = itemsToAdd[i];
				items.Add(node);
				// Newly added items get a zero-time update; any that report destruction are
				// taken out of the live list at once.
				if (node.Update(0, this))
				{
					node.Destroyed(this);
					node.Dispose();
					items.Remove(node);
				}

			}
			itemsToAdd.Clear();
		}

		public override void Place(float x, float y, WorldObject obj, bool itemActive = false)
		{
			if (Bounds.Contains(x, y))
			{
				// Queue the object up to be placed during next UpdateFinalize()
				itemsToAdd.Add(obj);
				// Activation is synced to this leaf. An object coming from an active leaf into an
				// inactive one is deactivated, and the reverse is activated.
				if (itemActive && !active)
					obj.Deactivate();
				else if (!itemActive && active)
					obj.Activate();
			}
			else
			{
				// Forward the query to the next parent
				Parent.Place(x, y, obj, itemActive);
			}
		}

		public override void Remove(WorldObject obj)
		{
			// The object's current position decides which leaf handles removal. The itemsToRemove
			// check keeps Destroyed and Dispose from running twice for the same object.
			if (Bounds.Contains(obj.Position.X, obj.Position.Y))
			{
				if (items.Contains(obj) || staticItems.Contains(obj) || itemsToAdd.Contains(obj))
				{
					if (!itemsToRemove.Contains(obj))
					{
						obj.Destroyed(this);
						obj.Dispose();
						itemsToRemove.Add(obj);
					}
				}
			}
			else
				Parent.Remove(obj);
		}

		/// <summary>
		/// Unlike Place, no bounds check is made, so the caller must pick the right leaf.
		/// </summary>
		public void AddItem(WorldObject obj)
		{
			// Queue the object up to be placed during next UpdateFinalize()
			itemsToAdd.Add(obj);
			if (active)
				obj.Activate();
		}

		/// <summary>
		/// Generated objects skip the queue and become live at once. When the leaf is active, every
		/// live object is activated again.
		/// </summary>
		public void WorldGenerated(IEnumerable<WorldObject> items)
		{
			foreach (var itm in items)
				this.items.Add(itm);

			if (active)
				foreach (var itm in this.items)
					itm.Activate();
		}

		/// <summary>
		/// The rectangle is not used. Any ping records the time and wakes an inactive leaf.
		/// </summary>
		public override void Ping(RectangleF rect, long timeNow)
		{
			lastPing = timeNow;
			if (!active)
				Activate();
		}

		public override void Purge(long timeNow, long maxAge)
		{
			// For example, with lastPing 1000, timeNow 7000 and maxAge 5000, the age is 6000 >
			// 5000, so the leaf deactivates.
			if (active && timeNow - lastPing > maxAge)
				Deactivate();
		}

		protected override void Activate()
		{
			active = true;
			foreach (var obj in items)
				obj.Activate();
		}

		protected override void Deactivate()
		{
			active = false;
			foreach (var obj in items)
				obj.Deactivate();
		}

		/// <summary>
		/// A leaf that does not intersect the rectangle forwards the query to its parent, always
		/// with createNew false.
		/// </summary>
		public override void GetNodesWithin(List<WorldNodeLeaf> nodes, RectangleF rect, bool createNew = false)
		{
			if (Bounds.IntersectsWith(rect))
			{
				nodes.Add(this);
			}
			else
			{
				Parent.GetNodesWithin(nodes, rect, false);
			}
		}

		public override WorldNode GetContainerAtDepth(float x, float y, int d)
		{
			// A leaf is depth 0, so any higher depth or a point outside Bounds is resolved by the
			// parent.
			if (d > 0 || !Bounds.Contains(x, y))
				return Parent.GetContainerAtDepth(x, y, d);

			return this;
		}

		public override void ExecuteOnAllChildLeafs(Action<WorldNodeLeaf> action)
		{
			action(this);
		}

		/// <summary>
		/// Objects queued for removal are searched last, so an object may still be found before
		/// UpdateFinalize runs.
		/// </summary>
		public override WorldObject FindObject(int id)
		{
			foreach (var o in items)
				if (o.HasId(id))
					return o;

			foreach (var o in staticItems)
				if (o.HasId(id))
					return o;

			foreach (var o in itemsToAdd)
				if (o.HasId(id))
					return o;

			foreach (var o in itemsToRemove)
				if (o.HasId(id))
					return o;

			return null;
		}

		public override void Dispose()
		{
			foreach (var o in items)
				o.Dispose();
			foreach (var o in itemsToAdd)
				o.Dispose();
			foreach (var o in itemsToRemove)
				o.Dispose();

			Tilemaps.Clear();
			items.Clear();
			itemsToAdd.Clear();
			itemsToRemove.Clear();
		}
	}
}
