/*
 * Makes Counter nodes. A fresh one starts with count 1, and a saved one reads count and then
 * refills Parameters[1] from the saved execute entry with the loader's help.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	public class CounterProducer : BaseScriptProducer
	{
		public override string Name
		{
			get { return "Counter"; }
		}

		public CounterProducer(Sprite sprite, Color color)
			: base(sprite, color)
		{
		}

		public override WorldObject DoProduce()
		{
			return new Counter(icon, color, 1);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var obj = param.GetObject();
			var node = new Counter(icon, color, obj.Get("count").GetInteger());
			// Index 1 must hold the WorldObjectScriptNodeParameter that Counter builds, or this
			// cast throws.
			WorldObjectScriptNodeParameter.Deserialize(obj.Get("execute"), loader, (WorldObjectScriptNodeParameter)node.Parameters[1]);
			return node;
		}
	}
}
