/*
 * Loads a light once from stored data, then wraps that light in an attached buff effect for each
 * owner.
 */
namespace DortaZa
{
	class LightBuffEffectProducer : IBuffEffectProducer
	{
		SObject data;
		WorldObjects.Light light;

		public LightBuffEffectProducer(SObject data)
		{
			this.data = data;
		}

		public void Initialize(ResourceBank resBank)
		{
			light = WorldObjects.Light.LoadLight(data, resBank);
			// Initialize must run before Produce; the raw data is dropped once loaded.
			data = null;
		}

		public IBuffEffect Produce(WorldObjects.WorldObject owner)
		{
			return new AttachedBuffEffect(new AttachedBuffEffectObject(null, light, Color.White, 21), OpenTK.Vector2.Zero);
		}
	}
}
