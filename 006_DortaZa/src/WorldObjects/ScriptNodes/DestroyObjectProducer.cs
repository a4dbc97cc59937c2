/*
 * Makes DestroyObject nodes, either bare or restored from a save. In a restored node, the object
 * key written by DestroyObject.SerializeParameters is read back into the node's Object parameter
 * through the loader.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	public class DestroyObjectProducer : BaseScriptProducer
	{
		public override string Name
		{
			get { return "DestroyObject"; }
		}

		public DestroyObjectProducer(Sprite sprite, Color color)
			: base(sprite, color)
		{
		}

		public override WorldObject DoProduce()
		{
			return new DestroyObject(icon, color);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var node = new DestroyObject(icon, color);
			WorldObjectScriptNodeParameter.Deserialize(param.GetObject().Get("object"), loader, (WorldObjectScriptNodeParameter)node.Parameters[0]);
			return node;
		}
	}
}
