namespace DortaZa.WorldObjects.ScriptNodes
{
	/// <summary>
	/// Runs whenever the event system fires the named game event. Names other than the listed
	/// GameEvents can be typed in, such as upgrade ids.
	/// </summary>
	public class GlobalEventTrigger : BaseScriptNode
	{
		private string subscribedEvent;
		private int callbackId;

		public GlobalEventTrigger(Sprite icon, Color color, string evnt)
			: base(icon, color)
		{
			Parameters = new IScriptNodeParameter[]
			{
				new MultiChoiceScriptNodeParameter("Event", evnt, EventSystem.Instance.GameEvents, true)
			};
		}

		public override void Initialize(WorldNode world)
		{
			subscribedEvent = (string)Parameters[0].Value;
			callbackId = EventSystem.Instance.Subscribe(subscribedEvent, Execute);
		}

		protected override void OnDestroy(WorldNodeLeaf worldNode)
		{
			if (subscribedEvent != null)
				EventSystem.Instance.Unsubscribe(subscribedEvent, callbackId);
			base.OnDestroy(worldNode);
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
			return (string)Parameters[0].Value;
		}
	}
}
