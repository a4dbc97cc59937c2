/*
 * Builds Variable script nodes, either with variable number 0 or from saved data.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	public class VariableProducer : BaseScriptProducer
	{
		public override string Name
		{ get { return "Variable"; } }

		public VariableProducer(Sprite sprite, Color color) : base(sprite, color)
		{
		}

		public override WorldObject DoProduce()
		{
			return new Variable(icon, color, 0);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			// Unlike HideObject, the saved value here is a bare integer rather than an object with
			// named fields.
			var variableNum = param.GetInteger();
			return new Variable(icon, color, variableNum);
		}
	}
}
