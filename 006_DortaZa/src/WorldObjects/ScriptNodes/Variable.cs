/*
 * Script node holding a runtime integer, reset from its initial value parameter and carried
 * through save data.
 */
using System;
using System.Drawing;

namespace DortaZa.WorldObjects.ScriptNodes
{
	public class Variable : BaseScriptNode
	{
		public int Value;

		public Variable(Sprite icon, Color color, int startVal):
			base(icon, color, false)
		{
			Parameters = new IScriptNodeParameter[]{
				new IntegerScriptNodeParameter("Initial value", startVal, Int32.MinValue, Int32.MaxValue)
			};
		}

		public override void Initialize(WorldNode world)
		{
			// Each Initialize puts Value back to the parameter; a saved game restores the live
			// value through DoLoad.
			Value = (int)Parameters[0].Value;
		}

		public override bool SyncExecution
		{
			get { return false; }
		}

		public override void OnExecute() {}

		public override SValue SerializeParameters()
		{
			// Only the initial value is written, not the runtime Value.
			return (int)Parameters[0].Value;
		}

		public override void DoSave(SObject save)
		{
			save["value"] = Value;
		}

		public override void DoLoad(SObject save, WorldNode world)
		{
			Value = save["value"].GetInteger();
		}
	}
}
