/*
 * Creates TogglePhysics script nodes, either with state 0 or from a serialized object whose
 * "state" integer and "doodad" entry configure the node.
 */
using System;

namespace DortaZa.WorldObjects.ScriptNodes
{
	public class TogglePhysicsProducer : BaseScriptProducer
	{
		public override String Name => "TogglePhysics";

		public TogglePhysicsProducer(Sprite sprite, Color color) : base(sprite, color)
		{

		}

		public override WorldObject DoProduce()
		{
			return new TogglePhysics(icon, color, 0);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var obj = param.GetObject();
			var tp = new TogglePhysics(icon, color, obj.Get("state").GetInteger());
			// Fills the node's second parameter in place from the "doodad" entry after casting it
			// to WorldObjectScriptNodeParameter.
			WorldObjectScriptNodeParameter.Deserialize(obj.Get("doodad"), loader, (WorldObjectScriptNodeParameter)tp.Parameters[1]);
			return tp;
		}
	}
}
