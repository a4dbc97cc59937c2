/*
 * Builds SetGlobalFlag script nodes. DoProduce gives a blank node with an empty flag name and
 * state 0. DoProduceWithParams reads the flag name from the saved "flag" entry and the integer
 * state from the "state" entry.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	public class SetGlobalFlagProducer : BaseScriptProducer
	{
		public override string Name
		{
			get { return "SetGlobalFlag"; }
		}

		public SetGlobalFlagProducer(Sprite sprite, Color color)
			: base(sprite, color)
		{
		}

		public override WorldObject DoProduce()
		{
			return new SetGlobalFlag(icon, color, "", 0);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var obj = param.GetObject();
			return new SetGlobalFlag(icon, color, obj.Get("flag").GetString(), obj.Get("state").GetInteger());
		}
	}
}
