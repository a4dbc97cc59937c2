namespace DortaZa.WorldObjects.ScriptNodes
{
	/// <summary>
	/// A node the editor can preview with its Play and Stop buttons.
	/// </summary>
	public interface IPlayableScriptNode
	{
		void Play(WorldNode node, bool looping);
		void Stop(WorldNode node);
	}
}
