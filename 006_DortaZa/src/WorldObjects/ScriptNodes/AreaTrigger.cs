/*
 * Script node that runs its connections when an actor passes through one of its chosen ScriptShape
 * nodes. Initialize subscribes the node to every shape in its Shape parameter. Each shape then
 * calls OnEnter and OnLeave, which execute the node only when the Event parameter names that
 * direction. The node does nothing itself on execution and is not synced, so only its connected
 * nodes carry any effect.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	/// <summary>
	/// Runs when an actor enters or leaves one of the chosen shapes, as its Event parameter says.
	/// </summary>
	public class AreaTrigger : BaseScriptNode, IScriptShapeEventSubscriber
	{
		private static readonly string[] events = { "Enter", "Leave" };

		public AreaTrigger(Sprite icon, Color color, string evnt)
			: base(icon, color)
		{
			// Event and Shape are read back by index 0 and 1, so this order must stay.
			Parameters = new IScriptNodeParameter[]
			{
				new MultiChoiceScriptNodeParameter("Event", evnt, events, false),
				new WorldObjectScriptNodeParameter("Shape", ValidParam, int.MaxValue)
			};
		}

		private static bool ValidParam(WorldObject obj)
		{
			return obj is ScriptShape;
		}

		public override void Initialize(WorldNode world)
		{
			foreach (var obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
				((ScriptShape)obj).Subscribe(this);
		}

		public void OnEnter(WorldActor actor)
		{
			if ((string)Parameters[0].Value == "Enter")
				Execute();
		}

		public void OnLeave(WorldActor actor)
		{
			if ((string)Parameters[0].Value == "Leave")
				Execute();
		}

		public void OnUpdate(int ms, WorldActor actor)
		{
		}

		public override bool SyncExecution
		{
			get { return false; }
		}

		public override void OnExecute()
		{
		}

		public override SValue SerializeParameters()
		{
			SObject obj = new SObject();
			obj.Set("event", (string)Parameters[0].Value);
			obj.Set("shape", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
			return obj;
		}
	}
}
