/*
 * Script node that compares a linked Variable's value with a constant and then executes every node
 * linked under either On True or On False.
 */
using OpenTK;
using System.Linq;

namespace DortaZa.WorldObjects.ScriptNodes
{
	public class CheckVariable : BaseScriptNode
	{
		/// <summary>
		/// Order matters: a name's index is the code used by OnExecute's switch and written as
		/// cmp-func, and the constructor's cmpFunc indexes this array.
		/// </summary>
		private static readonly string[] compares = new string[] { "Equal", "Greater", "Less", "GreaterOrEqual", "LessOrEqual", "NotEqual", "Divisible" };
		public CheckVariable(Sprite icon, Color color, int cmpFunc, int cmpVal) : base (icon, color, true)
		{
			// Parameter order is fixed because OnExecute and SerializeParameters read by index:
			// variable (one link), compare function, compare value, On True nodes, On False nodes.
			Parameters = new IScriptNodeParameter[] {
				new WorldObjectScriptNodeParameter("Variable", ValidVariable, 1),
				new MultiChoiceScriptNodeParameter("Compare function", compares[cmpFunc], compares, false),
				new IntegerScriptNodeParameter("Compare value", cmpVal, int.MinValue, int.MaxValue),
				new WorldObjectScriptNodeParameter("On True", ValidParam, int.MaxValue),
				new WorldObjectScriptNodeParameter("On False", ValidParam, int.MaxValue) };
		}

		private bool ValidParam(WorldObject obj)
		{
			return obj is BaseScriptNode;
		}

		private bool ValidVariable(WorldObject obj)
		{
			return obj is Variable;
		}

		public override bool SyncExecution { get { return false; } }

		public override void OnExecute()
		{
			int cf = ToggleElement.StateFromString((string)Parameters[1].Value, compares);
			int c = (int)Parameters[2].Value;
			bool s = false;

			var v = (Variable)((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate().First();
			switch (cf)
			{
				case 0: s = v.Value == c; break;
				case 1: s = v.Value > c; break;
				case 2: s = v.Value < c; break;
				case 3: s = v.Value >= c; break;
				case 4: s = v.Value <= c; break;
				case 5: s = !(v.Value == c); break;
				// Divisible with a compare value of 0 leaves the result false, which avoids
				// dividing by zero. For example, a value of 9 with 3 takes On True, and with 0
				// takes On False.
				case 6: if (c != 0) s = (v.Value % c) == 0; break;
			}
			var paramIndex = s ? 3 : 4;
			foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[paramIndex]).Enumerate())
				((BaseScriptNode)obj).Execute();
		}

		public override SValue SerializeParameters()
		{
			var res = new SObject();
			res.Set("vars", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
			// Written as the index into compares, not as the name.
			res.Set("cmp-func", ToggleElement.StateFromString((string)Parameters[1].Value, compares));
			res.Set("cmp-val", (int)Parameters[2].Value);
			res.Set("on-true", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[3]));
			res.Set("on-false", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[4]));
			return res;
		}
	}
}
