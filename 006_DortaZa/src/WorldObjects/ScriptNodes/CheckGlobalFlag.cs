/*
 * Defines a script node that branches on a named global flag. On execution it reads the flag from
 * SetGlobalFlag.GlobalFlags, treating a missing flag as false. It then executes every script node
 * in OnTrue or OnFalse. ValidParam admits only script nodes, which makes the casts in OnExecute
 * hold. SerializeParameters writes the flag name and both target lists under fixed keys.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using SDL2;
using System;
using DortaZa.Drawing;
using DortaZa.WorldObjects;

namespace DortaZa.WorldObjects.ScriptNodes
{
	public class CheckGlobalFlag : BaseScriptNode
	{
		public CheckGlobalFlag(Sprite icon, Color color, string flag)
			: base(icon, color, true)
		{
			Parameters = new IScriptNodeParameter[]
			{
				new StringScriptNodeParameter("Flag", flag),
				new WorldObjectScriptNodeParameter("OnTrue", ValidParam, Int32.MaxValue),
				new WorldObjectScriptNodeParameter("OnFalse", ValidParam, Int32.MaxValue)
			};
		}

		private bool ValidParam(WorldObject obj)
		{
			return obj is BaseScriptNode;
		}

		public override bool SyncExecution
		{
			get
			{
				return false;
			}
		}

		public override void OnExecute()
		{
			bool result;
			if (!SetGlobalFlag.GlobalFlags.TryGetValue((string)Parameters[0].Value, out result))
				result = false;

			// Index 1 holds the OnTrue targets and index 2 the OnFalse targets, matching the
			// constructor's order.
			WorldObjectScriptNodeParameter param = (WorldObjectScriptNodeParameter)(result ? Parameters[1] : Parameters[2]);

			foreach (var obj in param.Enumerate())
				((BaseScriptNode)obj).Execute();
		}

		public override SValue SerializeParameters()
		{
			SObject result = new SObject();
			result.Set("flag", (string)Parameters[0].Value);
			result.Set("on-true", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
			result.Set("on-false", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[2]));
			return result;
		}
	}
}
