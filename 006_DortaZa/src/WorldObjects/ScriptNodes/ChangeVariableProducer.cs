/*
 * Builds ChangeVariable script nodes: a zero-filled node when placed fresh, or one rebuilt from
 * the saved mod, round and value integers.
 */
namespace DortaZa.WorldObjects.ScriptNodes {
	public class ChangeVariableProducer : BaseScriptProducer {
		public override string Name {
			get { return "ChangeVariable"; }
		}

		public ChangeVariableProducer(Sprite sprite, Color color) : base(sprite, color) { }

		public override WorldObject DoProduce() {
			return new ChangeVariable(icon, color, 0, 0, 0);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader) {
			SObject obj = param.GetObject();
			ChangeVariable n = new ChangeVariable(icon, color, obj.Get("mod").GetInteger(), obj.Get("round").GetInteger(), obj.Get("value").GetInteger());
			// The "vars" entry fills the node's first parameter in place, and the cast requires
			// the constructor to have put a script-node parameter there.
			WorldObjectScriptNodeParameter.Deserialize(obj.Get("vars"), loader, (WorldObjectScriptNodeParameter)n.Parameters[0]);
			return n;
		}
	}
}
