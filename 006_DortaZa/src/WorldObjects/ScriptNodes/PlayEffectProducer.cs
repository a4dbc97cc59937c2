/*
 * Makes PlayEffect nodes and gives each the ResourceBank it holds, so the node can list and look
 * up sprites. A fresh node has no sprite chosen and layer 20, and a saved one reads its effect and
 * layer keys.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	public class PlayEffectProducer : BaseScriptProducer
	{
		private ResourceBank res;

		public override string Name
		{
			get { return "PlayEffect"; }
		}

		public PlayEffectProducer(Sprite sprite, Color color, ResourceBank res)
			: base(sprite, color)
		{
			this.res = res;
		}

		public override WorldObject DoProduce()
		{
			return new PlayEffect(icon, color, res, "", 20);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var obj = param.GetObject();
			return new PlayEffect(icon, color, res, obj.Get("effect").GetString(), obj.Get("layer").GetInteger());
		}
	}
}
