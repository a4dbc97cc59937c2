/*
 * Script node that stops each speech bubble listed in its one world-object parameter, runs the
 * same logic on server and client, and serializes the selection under the key "objects".
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
	public class HideSpeechBubble : BaseScriptNode
	{
		public HideSpeechBubble(Sprite icon, Color color) : base(icon, color, true)
		{
			this.Parameters = new IScriptNodeParameter[] {
				new WorldObjectScriptNodeParameter("Bubble", ValidParam, int.MaxValue) };
		}
		
		bool ValidParam(WorldObject obj)
		{
			return obj is SpeechBubble;
		}
		
		public override bool SyncExecution
		{
			get { return true; }
		}
		
		public override void OnExecute()
		{
			// The cast relies on ValidParam, which accepts only SpeechBubble objects for this
			// parameter, so every enumerated object is expected to be a SpeechBubble.
			foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate())
				((SpeechBubble)obj).Stop();
		}
		
		public override void OnClientExecute()
		{
			OnExecute();
		}
		
		public override SValue SerializeParameters()
		{
			SObject obj = new SObject();
			obj.Set("objects", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
			return obj;
		}
	}
}
