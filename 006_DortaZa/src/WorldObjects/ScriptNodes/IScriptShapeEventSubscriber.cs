namespace DortaZa.WorldObjects.ScriptNodes
{
	/// <summary>
	/// Told by a ScriptShape about the actors that pass its filter.
	/// </summary>
	public interface IScriptShapeEventSubscriber
	{
		void OnEnter(WorldActor actor);
		void OnLeave(WorldActor actor);
		void OnUpdate(int ms, WorldActor actor);
	}
}
