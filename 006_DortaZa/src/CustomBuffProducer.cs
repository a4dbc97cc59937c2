using DortaZa.ResourceLoading;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace DortaZa
{
	/// <summary>
	/// Buff type loaded from a "buff" resource; each Produce makes a CustomBuff that lasts
	/// Duration milliseconds.
	/// </summary>
	public class CustomBuffProducer : IInitializableResource
	{
		public uint Id { get; private set; }
		public int Duration { get; private set; }
		public Color Color { get; private set; }
		public float SpeedMul { get; private set; }
		public float DamageMul { get; private set; }
		public bool Stun { get; private set; }
		public bool Snare { get; private set; }
		public int Damage { get; private set; }
		public int DamageFreq { get; private set; }
		public bool CanKill { get; private set; }
		public int ManaDamage { get; private set; }
		public int ManaFreq { get; private set; }
		public IBuffEffectProducer[] Effects { get; private set; }

		public CustomBuffProducer(uint id, BehaviorData data)
		{
			Id = id;
			Duration = data.Get("duration").GetInteger();

			var color = data.Get("color");
			Color = color.IsNull() ? Color.White : ResourceBank.ParseColor(color.GetString());

			// Unset multipliers leave speed and damage as they are.
			var value = data.Get("speed-mul");
			SpeedMul = value.IsNull() ? 1f : value.GetFloat();
			value = data.Get("damage-mul");
			DamageMul = value.IsNull() ? 1f : value.GetFloat();

			Stun = data.Get("stun").GetBoolean();
			Snare = data.Get("snare").GetBoolean();

			// Negative damage heals, negative mana damage gives mana.
			Damage = data.Get("damage").GetInteger();
			DamageFreq = data.Get("damage-freq").GetInteger();
			CanKill = data.Get("can-kill").GetBoolean();
			ManaDamage = data.Get("mana-damage").GetInteger();
			ManaFreq = data.Get("mana-freq").GetInteger();

			var light = data.Get("light");
			if (light.Type == SValueType.Object)
				Effects = new IBuffEffectProducer[] { new LightBuffEffectProducer(light.GetObject()) };
		}

		public void InitializeResource(ResourceBank resBank)
		{
			if (Effects != null)
				foreach (var effect in Effects)
					effect.Initialize(resBank);
		}

		/// <summary>
		/// A husk buff shows the same effects but deals no damage or mana ticks.
		/// </summary>
		public IBuff Produce(WorldObject owner, bool husk = false)
		{
			return new CustomBuff(Duration, this, owner, husk);
		}
	}
}
