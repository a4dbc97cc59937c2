using System.Linq;

namespace DortaZa.WorldObjects.ScriptNodes
{
	/// <summary>
	/// Removes every chosen object from the world.
	/// </summary>
	public class DestroyObject : BaseScriptNode
	{
		private WorldNode worldNode;

		public DestroyObject(Sprite icon, Color color)
			: base(icon, color, true)
		{
			Parameters = new IScriptNodeParameter[]
			{
				new WorldObjectScriptNodeParameter("Object", ValidParam, int.MaxValue)
			};
		}

		private bool ValidParam(WorldObject obj)
		{
			return !(obj is BaseScriptNode);
		}

		public override void Initialize(WorldNode world)
		{
			worldNode = world;
		}

		public override bool SyncExecution
		{
			get { return true; }
		}

		public override void OnExecute()
		{
			// Objects are removed from the root, which finds the leaf that holds each of them.
			while (worldNode.Parent != null)
				worldNode = worldNode.Parent;

			foreach (var obj in ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate().ToList())
				worldNode.Remove(obj);
		}

		public override void OnClientExecute()
		{
			OnExecute();
		}

		public override SValue SerializeParameters()
		{
			SObject obj = new SObject();
			obj.Set("object", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
			return obj;
		}
	}
}
