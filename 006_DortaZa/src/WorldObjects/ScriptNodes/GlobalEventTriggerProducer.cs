/*
 * Makes GlobalEventTrigger nodes, either with no event chosen or with the event restored from a
 * save. The node subscribes to its event only later, in Initialize.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	public class GlobalEventTriggerProducer : BaseScriptProducer
	{
		public override string Name
		{
			get { return "GlobalEventTrigger"; }
		}

		public GlobalEventTriggerProducer(Sprite sprite, Color color)
			: base(sprite, color)
		{
		}

		public override WorldObject DoProduce()
		{
			return new GlobalEventTrigger(icon, color, "");
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			// Saved data is the event name itself.
			return new GlobalEventTrigger(icon, color, param.GetString());
		}
	}
}
