/*
 * Builds HideObject script nodes, either a default node with state 0 or one restored from saved
 * data that holds an integer "state" and an "element" entry.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	public class HideObjectProducer : BaseScriptProducer
	{
		public override string Name
		{ get { return "HideObject"; } }

		public HideObjectProducer(Sprite sprite, Color color) : base(sprite, color)
		{
		}

		public override WorldObject DoProduce()
		{
			return new HideObject(icon, color, 0);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var state = param.GetObject().Get("state").GetInteger();
			var hideobject = new HideObject(icon, color, state);

			// The saved element is read into the second entry of the new node's Parameters, so the
			// node must exist before this call.
			WorldObjectScriptNodeParameter.Deserialize(param.GetObject().Get("element"), loader,
				(WorldObjectScriptNodeParameter)hideobject.Parameters[1]);

			return hideobject;
		}
	}
}
