/*
 * Builds CheckGlobalFlag script nodes: DoProduce gives one with an empty flag name, while
 * DoProduceWithParams takes the flag name from the saved "flag" string and hands "on-true" and
 * "on-false" to WorldObjectScriptNodeParameter.Deserialize, along with the loader, for the node's
 * second and third parameters.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	public class CheckGlobalFlagProducer : BaseScriptProducer
	{
		public override string Name
		{
			get
			{
				return "CheckGlobalFlag";
			}
		}

		public CheckGlobalFlagProducer(Sprite sprite, Color color)
			: base(sprite, color)
		{
		}

		public override WorldObject DoProduce()
		{
			return new CheckGlobalFlag(icon, color, "");
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var obj = param.GetObject();
			var node = new CheckGlobalFlag(icon, color, obj.Get("flag").GetString());
			// Slots 1 and 2 are assumed to hold the branch parameters, and the cast throws if
			// either holds another parameter type.
			var onTrueParam = (WorldObjectScriptNodeParameter)node.Parameters[1];
			WorldObjectScriptNodeParameter.Deserialize(obj.Get("on-true"), loader, onTrueParam);
			var onFalseParam = (WorldObjectScriptNodeParameter)node.Parameters[2];
			WorldObjectScriptNodeParameter.Deserialize(obj.Get("on-false"), loader, onFalseParam);

			return node;
		}

	}
}
