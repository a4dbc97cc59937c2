/*
 * Script node that shows, hides or toggles the visibility of the chosen world objects when
 * executed, the same way on server and client.
 */
using System;
using System.Drawing;

namespace DortaZa.WorldObjects.ScriptNodes
{
	public class HideObject : BaseScriptNode
	{
		/// <summary>
		/// The order matters: the constructor picks the state by index and SerializeParameters maps
		/// the chosen string back through this array.
		/// </summary>
		public static readonly string[] states = {"Show", "Hide", "Toggle"};

		public HideObject(Sprite icon, Color color, int state)
			: base(icon, color, true)
		{
			Parameters = new IScriptNodeParameter[]
				{
					new MultiChoiceScriptNodeParameter("State", states[state], states, false),
					new WorldObjectScriptNodeParameter("Object", ValidParam, Int32.MaxValue),
				};
		}

		private bool ValidParam(WorldObject obj)
		{
			// Other script nodes cannot be picked as targets.
			return !(obj is BaseScriptNode);
		}

		public override bool SyncExecution
		{
			get { return true; }
		}

		public override void OnExecute()
		{
			switch ((string)Parameters[0].Value)
			{
				case ("Show"):
					foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
					{
						obj.Hidden = false;
					}
					break;

				case ("Hide"):
					foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
					{
						obj.Hidden = true;
					}
					break;

				case ("Toggle"):
					foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
					{
						// Each object flips on its own, so a mix of shown and hidden objects stays
						// mixed.
						obj.Hidden = !obj.Hidden;
					}
					break;

				default:
					break;
			}
		}

		public override void OnClientExecute()
		{
			OnExecute();
		}

		public override SValue SerializeParameters()
		{
			SObject param = new SObject();
			param.Set("state", ToggleElement.StateFromString((string)Parameters[0].Value, states));
			param.Set("element", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
			return param;
		}
	}
}
