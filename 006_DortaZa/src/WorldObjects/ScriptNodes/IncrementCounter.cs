/*
 * Defines a script node that adds one to CounterNum on each Counter object targeted by its only
 * parameter when executed. ValidParam admits only Counter objects, for static targets and when
 * filtering dynamic collections, so the cast in OnExecute holds. The target list is serialized
 * under the "counter" key.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using SDL2;
using System;
using DortaZa.Drawing;
using DortaZa.WorldObjects;

namespace DortaZa.WorldObjects.ScriptNodes
{
	public class IncrementCounter : BaseScriptNode
	{
		public IncrementCounter(Sprite icon, Color color)
			: base(icon, color, true)
		{
			Parameters = new IScriptNodeParameter[] {
				new WorldObjectScriptNodeParameter("Counter", ValidParam, Int32.MaxValue)
			};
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
			foreach (var obj in ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate())
				((Counter)obj).CounterNum++;
		}

		private bool ValidParam(WorldObject obj)
		{
			return obj is Counter;
		}

		public override SValue SerializeParameters()
		{
			SObject result = new SObject();
			result.Set("counter", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
			return result;
		}
	}
}
