/*
 * A script node that counts executions down from a configured count and, once the count reaches
 * zero or below, executes every linked script node on that call and on each later call.
 */
namespace DortaZa.WorldObjects.ScriptNodes {
	public class Counter : BaseScriptNode {
		public int CounterNum;

		public Counter(Sprite icon, Color color, int count) : base(icon, color, true) {
			Parameters = new IScriptNodeParameter[] {
				new IntegerScriptNodeParameter("Count", count, 0, int.MaxValue),
				new WorldObjectScriptNodeParameter("To execute", ValidParam, int.MaxValue)};
		}

		public override void Initialize(WorldNode world) {
			// The remaining count starts from the Count parameter; DoSave and DoLoad carry the
			// decremented value instead.
			CounterNum = (int)Parameters[0].Value;
		}

		public override bool SyncExecution {
			get { return false; }
		}

		public override void OnExecute() {
			// With Count 3, the third call brings CounterNum to 0 and fires; a Count of 0 fires on
			// the first call.
			CounterNum--;
			if(CounterNum <= 0) {
				foreach(var obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate()) {
					((BaseScriptNode)obj).Execute();
				}
			}
		}

		private bool ValidParam(WorldObject obj) {
			return obj is BaseScriptNode;
		}

		public override SValue SerializeParameters() {
			var obj = new SObject();
			obj.Set("count", (int)Parameters[0].Value);
			obj.Set("execute", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
			return obj;
		}

		public override void DoSave(SObject save) {
			save["count"] = CounterNum;
		}

		public override void DoLoad(SObject save, WorldNode world) {
			CounterNum = save["count"].GetInteger();
		}
	}
}
