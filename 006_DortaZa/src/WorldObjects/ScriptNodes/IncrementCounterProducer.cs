/*
 * Builds IncrementCounter script nodes, either with the node's default parameters or from a saved
 * object whose "counter" entry is handed, with the loader, to
 * WorldObjectScriptNodeParameter.Deserialize for the node's first parameter.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	public class IncrementCounterProducer : BaseScriptProducer
	{
		public override string Name
		{
			get
			{
				return "IncrementCounter";
			}
		}

		public IncrementCounterProducer(Sprite sprite, Color color)
			: base(sprite, color)
		{
		}

		public override WorldObject DoProduce()
		{
			return new IncrementCounter(icon, color);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var obj = param.GetObject();
			var node = new IncrementCounter(icon, color);
			// Slot 0 is assumed to be the counter parameter, and the cast throws if it holds
			// another type.
			var counterParam = (WorldObjectScriptNodeParameter)node.Parameters[0];
			WorldObjectScriptNodeParameter.Deserialize(obj.Get("counter"), loader, counterParam);

			return node;
		}

	}
}
