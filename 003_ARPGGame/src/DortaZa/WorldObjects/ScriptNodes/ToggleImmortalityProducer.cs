/*
 * Builds ToggleImmortality script nodes, either blank with state 0 or restored from a saved
 * object's integer "state" and serialized "element".
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace DortaZa.WorldObjects.ScriptNodes
{
	public class ToggleImmortalityProducer : BaseScriptProducer
	{
		public override string Name { get { return "ToggleImmortality"; } }

		public ToggleImmortalityProducer(Sprite sprite, Color color) : base(sprite, color) { }

		public override WorldObject DoProduce()
		{
			return new ToggleImmortality(icon, color, 0);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var obj = param.GetObject();

			var node = new ToggleImmortality(icon, color, obj.Get("state").GetInteger());
			// The element is not a constructor argument; it is read into the node's second
			// parameter after construction, so that entry must be a
			// WorldObjectScriptNodeParameter.
			WorldObjectScriptNodeParameter.Deserialize(obj.Get("element"), loader, (WorldObjectScriptNodeParameter)node.Parameters[1]);

			return node;
		}
	}
}
