/*
 * Loads a stored prefab document into a world, either for play or as an editable group. Both paths
 * load doodads, items and actors into a temporary leaf node, settle the node tree with a zero-time
 * update, then place each loaded object into the target world. The game path also loads script
 * nodes and shifts object IDs by a base so repeated copies get distinct IDs. The editor path ties
 * every object to a Prefab, whose position setter moves its members together.
 */
using System;
using System.Collections.Generic;
using DortaZa.WorldObjects;
using System.IO;
using OpenTK;
using DortaZa.WorldObjects.WorldObjectProducers;
using System.Drawing;
using DortaZa.WorldObjects.ScriptNodes;

namespace DortaZa
{
	/// <summary>
	/// Prefab is a bundle of world objects that can act as one object.
	/// </summary>
	public class Prefab : WorldObject
	{
		/// <summary>
		/// One fixed 2x2 rectangle serves as both size and bounds for every prefab marker.
		/// </summary>
		private static readonly RectangleF size = new RectangleF(1, 1, 2, 2);
		/// <summary>
		/// Shared by all prefabs; the first constructor call builds it from a transparent texture.
		/// </summary>
		private static Sprite sprite = null;

		private Vector2 pos;
		private List<WorldObject> objects;

		public override RectangleF Size { get { return Prefab.size; } }
		public override RectangleF Bounds { get { return Prefab.size; } }
		public override Sprite Sprite { get { return Prefab.sprite; } }
		public override Color SpriteColor { get { return Color.Black; } }
		public override ShadowShape[] Shadows { get { return null; } }
		public override FarseerPhysics.Dynamics.Body PhysicsBody { get { return null; } }
		public override Light Light { get { return null; } }
		public override int Layer { get { return int.MaxValue; } }

		public override void Activate()
		{
		}
		public override void Deactivate()
		{
		}
		public override void Dispose()
		{
		}

		public override bool Update(int ms, WorldNodeLeaf worldNode)
		{
			return false;
		}

		public override Vector2 Position
		{
			get
			{
				return pos;
			}
			set
			{
				// Members move by the same offset as the prefab, keeping their layout; moving from
				// (1,1) to (4,3) shifts each member by (3,2).
				Vector2 diff = value - pos;
				foreach (var item in objects)
				{
					item.Position += diff;
				}
				pos = value;
			}
		}

		public IEnumerable<WorldObject> Objects { get { return this.objects; } }

		internal Prefab(ResourceBank res)
			: base()
		{
			objects = new List<WorldObject>();

			if (sprite == null)
			{
				sprite = new Sprite(
				res.Context.TransparentTexture(),
				new SpriteFrames(
					new Tuple<int, Point, Rectangle>(100, new Point(0, 0), new Rectangle(0, 0, 2, 2))), 1f, false, null);
			}
		}

		public void AddObject(WorldObject item)
		{
			objects.Add(item);
		}
	}

    public class PrefabProducer : IWorldItemProducer
    {
        private string name;
        private SObject doc;
        
		// Constructor for prefab producing

        public PrefabProducer(string name, SObject doc)
        {
            this.name = name;
            this.doc = doc;
        }

        public int ProduceInGame(Vector2 pos, ResourceBank res, WorldNode world, ScriptNodeTypeCollection scriptCollection, int baseId = -1)
        {
            // Objects load into this throwaway leaf first so they can be settled before being
            // placed into the real world.
            WorldNode dummyNode = new WorldNodeLeaf(null, new Point(0,0));

            var loader = new WorldLoader(res);

            loader.BeginLoad(true);

            loader.LoadDoodads(doc, dummyNode, false, pos);
            loader.LoadItems(doc, dummyNode, pos);
            loader.LoadActors(doc, dummyNode, pos);
            loader.LoadScriptNodes(doc, dummyNode, pos, scriptCollection, EnemyHiveMind.Instance.Camera, true);

            loader.FinishLoad();

            // Loading may attach the leaf under parent nodes; climbing to the root lets the update
            // and the leaf walk reach everything created.
            while (dummyNode.Parent != null)
                dummyNode = dummyNode.Parent;

            dummyNode.Update(0);
            dummyNode.UpdateFinalize();
            
            // -1 means no base was given, so the current node count becomes the offset; it is
            // returned so callers know which base was used.
            if (baseId == -1)
				baseId = WorldObject.NodeCount;

			dummyNode.ExecuteOnAllChildLeafs(leaf =>
                {
                    foreach (var item in leaf.AllItems())
                    {
						world.Place(item.Position.X, item.Position.Y, item, true);

						if (item.HasId())
                            item.NodeId += baseId;

						// Script nodes are initialized against the real world only after being
						// placed in it.
						if (item is BaseScriptNode)
							(item as BaseScriptNode).Initialize(world);
                    }
                });
            
			return baseId;
        }

		public Prefab ProduceInEditor(Vector2 pos, ResourceBank res, WorldNode world)
		{
			WorldNode dummyNode = new WorldNodeLeaf(null, new Point(0, 0));

			var prefab = new Prefab(res);
			// Set before any member is added, so this moves nothing; the loader already offsets
			// members by pos.
			prefab.Position = pos;

			var loader = new WorldLoader(res);

			loader.BeginLoad(true);

			loader.LoadDoodads(doc, dummyNode, false, pos);
			loader.LoadItems(doc, dummyNode, pos);
			loader.LoadActors(doc, dummyNode, pos);

			loader.FinishLoad();

			while (dummyNode.Parent != null)
				dummyNode = dummyNode.Parent;

			dummyNode.Update(0);
			dummyNode.UpdateFinalize();

			dummyNode.ExecuteOnAllChildLeafs(leaf =>
			{
				foreach (var item in leaf.AllItems())
				{
					world.Place(item.Position.X, item.Position.Y, item, true);

					item.Prefab = prefab;
					prefab.AddObject(item);

					if (item is BaseScriptNode)
						(item as BaseScriptNode).Initialize(world);
				}
			});

			prefab.Producer = this;

			return prefab;
		}

        public override string ToString()
        {
            if (DoodadType.ShortNames)
                return Path.GetFileNameWithoutExtension(Name);
            else
                return Name;
        }

        public string Name
        {
            get { return this.name; }
        }

        public Sprite MinimapSprite
        {
            get { return null; }
        }

        /// <summary>
        /// Only the two Produce variants above create prefabs; this form throws.
        /// </summary>
        public WorldObject Produce(Vector2 pos)
        {
            throw new NotSupportedException();
        }
    }
}
