/*
 * Base for producers of script-node world objects. Subclasses build the object in DoProduce or
 * DoProduceWithParams. Produce and ProduceWithParams then place it at the given position and
 * record this producer on it. Subclasses keep the sprite and colour for the nodes they create.
 */
using OpenTK;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace DortaZa.WorldObjects.ScriptNodes
{
	public abstract class BaseScriptProducer : IWorldItemProducer
	{
		public BaseScriptProducer(Sprite sprite, Color color)
		{
			icon = sprite;
			this.color = color;
		}

		protected Sprite icon;
		protected Color color;

		public Sprite MinimapSprite
		{
			get { return null; }
		}

		public abstract string Name
		{
			get;
		}

		public abstract WorldObject DoProduce();

		public abstract WorldObject DoProduceWithParams(SValue param, WorldLoader loader);

		public WorldObject Produce(Vector2 pos)
		{
			var res = DoProduce();
			res.Position = pos;
			res.Producer = this;
			return res;
		}

		public WorldObject ProduceWithParams(Vector2 pos, SValue param, WorldLoader loader)
		{
			var res = DoProduceWithParams(param, loader);
			res.Position = pos;
			res.Producer = this;
			return res;
		}

		public override string ToString()
		{
			return Name;
		}
	}

}
