/*
 * Script node that stops every PlaySound node selected in its single "Sound" parameter. Execution
 * is synchronous, and the client runs the same stop as the server.
 */
using DortaZa.WorldObjects.ScriptNodes;


namespace DortaZa.WorldObjects.ScriptNodes {
	public class StopSound : BaseScriptNode {
		public StopSound(Sprite icon, Color color)
			: base(icon, color, true) {
			Parameters = new IScriptNodeParameter[] {
				new WorldObjectScriptNodeParameter("Sound", ValidParam, int.MaxValue)
			};
		}

		/// <summary>
		/// Restricts the parameter to PlaySound objects, which lets OnExecute cast each selection
		/// without checking.
		/// </summary>
		private bool ValidParam(WorldObject obj) {
			return obj is PlaySound;
		}

		public override bool SyncExecution { get { return true; } }

		public override void OnExecute() {
			foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate()) {
				((PlaySound)obj).Stop();
			}
		}

		public override void OnClientExecute() {
			OnExecute();
		}

		public override SValue SerializeParameters() {
			SObject obj = new SObject();
			// Stores the selection under the key "sound".
			obj.Set("sound", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
			return obj;
		}
	}
}
