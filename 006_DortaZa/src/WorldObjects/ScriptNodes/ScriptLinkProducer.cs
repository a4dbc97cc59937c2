/*
 * Builds ScriptLink script nodes, which carry no settings of their own.
 */
namespace DortaZa.WorldObjects.ScriptNodes {
	public class ScriptLinkProducer : BaseScriptProducer {
		public override string Name {
			get { return "ScriptLink"; }
		}

		public ScriptLinkProducer(Sprite sprite, Color color) : base(sprite, color) { }

		public override WorldObject DoProduce() {
			return new ScriptLink(icon, color);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader) {
			// Saved parameters are ignored, so a loaded link equals a freshly produced one.
			return new ScriptLink(icon, color);
		}
	}
}
