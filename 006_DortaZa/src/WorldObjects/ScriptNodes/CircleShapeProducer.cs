/*
 * Makes CircleShape sensor nodes. A fresh one has diameter 1 and filter 15, while a saved one
 * reads its diameter and takes the filter from types only when that entry holds an integer.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	public class CircleShapeProducer : BaseScriptProducer
	{
		public override string Name
		{
			get { return "CircleShape"; }
		}

		public CircleShapeProducer(Sprite sprite, Color color)
			: base(sprite, color)
		{
		}

		public override WorldObject DoProduce()
		{
			return new CircleShape(icon, color, 1, 15);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			SObject obj = param.GetObject();
			SValue types = obj.Get("types");
			// Like RectangleShape, a missing "types" tracks every kind of actor.
			return new CircleShape(icon, color, obj.Get("diameter").GetFloat(), types.Type == SValueType.Integer ? types.GetInteger() : 15);
		}
	}
}
