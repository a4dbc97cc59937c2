/*
 * On execution, the Run one flag picks the mode: one uniform pick among listed nodes that are
 * triggerable, or a coin flip for each listed node. All instances draw from one shared generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DortaZa.WorldObjects.ScriptNodes {
	/// <summary>
	/// A random script node. It can either pick a single random script node to execute,
	/// or execute others randomly.
	/// </summary>
	public class Random : BaseScriptNode {
		/// <summary>
		/// Being static, results of one node also depend on how many draws other Random nodes have
		/// made.
		/// </summary>
		private static readonly System.Random rnd = new System.Random();

		public Random(Sprite icon, Color color, bool runOne) : base(icon, color, true) {
			Parameters = new IScriptNodeParameter[] {
				new WorldObjectScriptNodeParameter("Nodes", ValidParam, int.MaxValue),
				new BooleanScriptNodeParameter("Run one", runOne)};
		}
		
		public override bool SyncExecution {
			get { return false; }
		}

		public override void OnExecute() {
			if((bool)Parameters[1].Value) {
				List<BaseScriptNode> nodes = new List<BaseScriptNode>();
				foreach(var wo in ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate()) {
					var scriptNode = wo as BaseScriptNode;
					// Candidates are limited to script nodes whose IsTriggerable is true; with
					// none, nothing runs. With 4 candidates, Next(4) returns 0 to 3, each equally
					// likely.
					if(scriptNode!=null && scriptNode.IsTriggerable()) {
						nodes.Add(scriptNode);
					}
				}
				if(nodes.Count > 0) {
					nodes[rnd.Next(nodes.Count)].Execute();
				}
			} else {
				foreach(var scriptNode in ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate()) {
					// Next(2) is 0 or 1, so each node runs with probability one half,
					// independently; the triggerable check is not applied in this mode.
					if(rnd.Next(2)==0) {
						((BaseScriptNode)scriptNode).Execute();
					}
				}
			}
		}

		private bool ValidParam(WorldObject obj) {
			return obj is BaseScriptNode;
		}

		public override SValue SerializeParameters() {
			var obj = new SObject();
			obj.Set("nodes", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
			obj.Set("run-one", (bool)Parameters[1].Value);
			return obj;
		}
	}
}
