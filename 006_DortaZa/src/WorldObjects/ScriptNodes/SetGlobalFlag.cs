/*
 * Updates a named entry in a static flag table shared by all SetGlobalFlag nodes, running the same
 * update on clients as on the server.
 */
using System.Collections.Generic;
using DortaZa.Networking;

namespace DortaZa.WorldObjects.ScriptNodes {
	/// <summary>
	/// This script node sets the state of a global flag.
	/// </summary>
	public class SetGlobalFlag : BaseScriptNode {
		public SetGlobalFlag(Sprite icon, Color color, string flag, int state) : base(icon, color, true) {
			Parameters = new IScriptNodeParameter[] {
				new StringScriptNodeParameter("Flag", flag),
				new MultiChoiceScriptNodeParameter("State", ToggleElement.states[state], ToggleElement.states, false) };
		}

		public override bool SyncExecution {
			get { return true; }
		}

		public override void OnExecute() {
			bool state;
			// A flag never set counts as false, so Toggle on an unknown flag sets it to true.
			if(!GlobalFlags.TryGetValue((string)Parameters[0].Value, out state)) {
				state = false;
			}
			// A State value matching none of the three cases keeps the current value, which is
			// still written back, creating the entry if missing.
			switch((string)Parameters[1].Value) {
				case "Enable": state = true; break;
				case "Disable": state = false; break;
				case "Toggle": state = !state; break;
			}
			GlobalFlags[(string)Parameters[0].Value] = state;
		}

		public override void OnClientExecute() {
			OnExecute();
		}

		public override SValue SerializeParameters() {
			var obj = new SObject();
			obj.Set("flag", (string)Parameters[0].Value);
			obj.Set("state", ToggleElement.StateFromString((string)Parameters[1].Value, ToggleElement.states));
			return obj;
		}

		public static Dictionary<string, bool> GlobalFlags = new Dictionary<string, bool>();
	}
}
