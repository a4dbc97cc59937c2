/*
 * Makes Random script nodes; Random here is the script node type, as its constructor arguments
 * show. A fresh node has run-one set, and a saved one reads run-one and refills Parameters[0] from
 * the nodes entry through the loader.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	public class RandomProducer : BaseScriptProducer
	{
		public override string Name
		{
			get { return "Random"; }
		}

		public RandomProducer(Sprite sprite, Color color)
			: base(sprite, color)
		{
		}

		public override WorldObject DoProduce()
		{
			return new Random(icon, color, true);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var obj = param.GetObject();
			var node = new Random(icon, color, obj.Get("run-one").GetBoolean());
			WorldObjectScriptNodeParameter.Deserialize(obj.Get("nodes"), loader, (WorldObjectScriptNodeParameter)node.Parameters[0]);
			return node;
		}
	}
}
