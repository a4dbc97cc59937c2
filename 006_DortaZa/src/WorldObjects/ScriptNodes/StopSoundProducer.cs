/*
 * Builds StopSound script nodes. A loaded node is made blank first, and its sound parameter is
 * then filled from the saved "sound" entry.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	public class StopSoundProducer : BaseScriptProducer
	{
		public override string Name
		{
			get { return "StopSound"; }
		}

		public StopSoundProducer(Sprite sprite, Color color)
			: base(sprite, color)
		{
		}

		public override WorldObject DoProduce()
		{
			return new StopSound(icon, color);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var node = new StopSound(icon, color);
			// Deserialize writes into the node's first parameter in place, so the node must exist
			// before this call, and the cast assumes that parameter is a
			// WorldObjectScriptNodeParameter.
			WorldObjectScriptNodeParameter.Deserialize(param.GetObject().Get("sound"), loader, (WorldObjectScriptNodeParameter)node.Parameters[0]);
			return node;
		}
	}
}
