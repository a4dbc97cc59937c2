/*
 * Makes AreaTrigger nodes. A fresh node waits for Enter, while a saved one gets its event and
 * shapes back from the event and shape keys that AreaTrigger.SerializeParameters writes.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	public class AreaTriggerProducer : BaseScriptProducer
	{
		public override string Name
		{
			get { return "AreaTrigger"; }
		}

		public AreaTriggerProducer(Sprite sprite, Color color)
			: base(sprite, color)
		{
		}

		public override WorldObject DoProduce()
		{
			return new AreaTrigger(icon, color, "Enter");
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var obj = param.GetObject();
			var node = new AreaTrigger(icon, color, obj.Get("event").GetString());
			WorldObjectScriptNodeParameter.Deserialize(obj.Get("shape"), loader, (WorldObjectScriptNodeParameter)node.Parameters[1]);
			return node;
		}
	}
}
