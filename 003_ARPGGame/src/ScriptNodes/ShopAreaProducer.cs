/*
 * Builds ShopArea script nodes, either blank with empty categories or restored from a saved
 * object's "cats" string and serialized "shape".
 */
using System.Text;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
	public class ShopAreaProducer : BaseScriptProducer
	{
		public override string Name { get { return "ShopArea"; } }

		public ShopAreaProducer(Sprite sprite, Color color) : base(sprite, color) { }

		public override WorldObject DoProduce()
		{
			return new ShopArea(icon, color, "");
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var obj = param.GetObject();

			var node = new ShopArea(icon, color, obj.Get("cats").GetString());
			// The shape is read into the node's second parameter after construction, so that entry
			// must be a WorldObjectScriptNodeParameter.
			WorldObjectScriptNodeParameter.Deserialize(obj.Get("shape"), loader, (WorldObjectScriptNodeParameter)node.Parameters[1]);

			return node;
		}
	}
}
