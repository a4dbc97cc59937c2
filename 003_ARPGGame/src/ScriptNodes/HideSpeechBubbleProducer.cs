/*
 * Builds HideSpeechBubble script nodes from the producer's icon and colour. When loading, the
 * saved object's "objects" entry is read through the loader into the node's first parameter. That
 * parameter is cast to WorldObjectScriptNodeParameter.
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
	public class HideSpeechBubbleProducer : BaseScriptProducer
	{
		public override string Name { get { return "HideSpeechBubble"; } }

		public HideSpeechBubbleProducer(Sprite sprite, Color color) : base(sprite, color) { }

		public override WorldObject DoProduce()
		{
			return new HideSpeechBubble(icon, color);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var node = new HideSpeechBubble(icon, color);
			WorldObjectScriptNodeParameter.Deserialize(param.GetObject().Get("objects"), loader, (WorldObjectScriptNodeParameter)node.Parameters[0]);
			return node;
		}
	}
}
