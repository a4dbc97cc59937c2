/*
 * Builds RectangleShape script nodes, giving a fresh node a 1 by 1 size with types 15, or reading
 * width and height from saved data.
 */
namespace DortaZa.WorldObjects.ScriptNodes {
	public class RectangleShapeProducer : BaseScriptProducer {
		public override string Name {
			get { return "RectangleShape"; }
		}

		public RectangleShapeProducer(Sprite sprite, Color color) : base(sprite, color) { }

		public override WorldObject DoProduce() {
			return new RectangleShape(icon, color, 1, 1, 15);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader) {
			SObject obj = param.GetObject();
			SValue types = obj.Get("types");
			// A save without an integer "types" entry falls back to 15, the same value a fresh
			// node gets.
			return new RectangleShape(icon, color, obj.Get("w").GetFloat(), obj.Get("h").GetFloat(), types.Type == SValueType.Integer ? types.GetInteger() : 15);
		}
	}
}
