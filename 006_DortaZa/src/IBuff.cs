using DortaZa.WorldObjects;

namespace DortaZa
{
	/// <summary>
	/// Timed effect a hit leaves on an actor. Update returns false once it has run out; Refresh
	/// is handed a buff with the same EffectId.
	/// </summary>
	public interface IBuff
	{
		uint EffectId { get; }
		Color ColorModifier { get; }
		float SpeedModifier { get; }
		float DamageModifier { get; }
		bool Stunned { get; }

		void Refresh(IBuff buff);
		bool Update(int ms, WorldActor worldActor);
		void Add(WorldActor actor);
		void Remove(WorldActor actor);
		void OnDestroy(WorldActor actor);
	}

	/// <summary>
	/// Part of a custom buff that runs from the buff's start on an actor to its stop.
	/// </summary>
	public interface IBuffEffect
	{
		void Start(WorldActor actor);
		void Update(int ms, WorldActor actor);
		void Stop(WorldActor actor);
	}

	/// <summary>
	/// Makes one IBuffEffect per buff applied; Initialize runs once every resource is loaded.
	/// </summary>
	public interface IBuffEffectProducer
	{
		void Initialize(ResourceBank resBank);
		IBuffEffect Produce(WorldObject owner);
	}
}
