namespace DortaZa.WorldObjects.ScriptNodes
{
	/// <summary>
	/// A link to the node run Delay milliseconds after the owning node.
	/// </summary>
	public class ScriptNodeConnection
	{
		public BaseScriptNode ScriptNode;
		public int Delay;

		public ScriptNodeConnection(BaseScriptNode scriptNode, int delay)
		{
			ScriptNode = scriptNode;
			Delay = delay;
		}

		public override string ToString()
		{
			return ScriptNode.Producer.Name + " #" + ScriptNode.NodeId + " (" + Delay + " ms)";
		}
	}
}
