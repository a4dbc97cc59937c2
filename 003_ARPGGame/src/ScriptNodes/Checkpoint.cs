/*
 * Running this node sets the game's spawn position to the node's position, calls
 * WorldItemCheckpointBehavior.SetCheckpoint(-1), and may save the game; its one Save flag is
 * serialized as a bare boolean.
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.Networking;
using ARPGGame.WorldItemBehaviors;

namespace ARPGGame.ScriptNodes
{
	public class Checkpoint : BaseScriptNode
	{
		public Checkpoint(Sprite icon, Color color, bool save) : base(icon, color, true)
		{
			this.Parameters = new IScriptNodeParameter[] { new BooleanScriptNodeParameter("Save", save) };
		}
		
		public override bool SyncExecution
		{
			get { return true; }
		}
		
		public override void OnExecute()
		{
			GameBase.Instance.spawnPos = Position;
			WorldItemCheckpointBehavior.SetCheckpoint(-1);
			// Clients still update their spawn position but never save here, and a save also needs
			// the Save flag to be true.
			if (!Network.IsClient && (bool)Parameters[0].Value)
				GameBase.Instance.SaveGame(false);
		}
		
		public override SValue SerializeParameters()
		{
			return (bool)Parameters[0].Value;
		}
	}
}
