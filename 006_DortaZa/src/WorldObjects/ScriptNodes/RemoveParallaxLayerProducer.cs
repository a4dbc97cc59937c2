/*
 * Makes RemoveParallaxLayer nodes. A fresh one targets layer 100 with a fade-out of 1000, and a
 * saved one reads the layer and fade-out keys that RemoveParallaxLayer.SerializeParameters writes.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	public class RemoveParallaxLayerProducer : BaseScriptProducer
	{
		public override string Name
		{
			get { return "RemoveParallaxLayer"; }
		}

		public RemoveParallaxLayerProducer(Sprite sprite, Color color)
			: base(sprite, color)
		{
		}

		public override WorldObject DoProduce()
		{
			// Matches the layer and fade time a new AddParallaxLayer starts with.
			return new RemoveParallaxLayer(icon, color, 100, 1000);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var obj = param.GetObject();
			return new RemoveParallaxLayer(icon, color, obj.Get("layer").GetInteger(), obj.Get("fade-out").GetInteger());
		}
	}
}
