/*
 * Builds LevelExit script nodes, either blank with an empty level name and start id 0 or restored
 * from a saved object's "level" string and "start id" integer.
 */
using System.Text;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
	public class LevelExitProducer : BaseScriptProducer
	{
		public override string Name { get { return "LevelExit"; } }

		public LevelExitProducer(Sprite sprite, Color color) : base(sprite, color) { }

		public override WorldObject DoProduce()
		{
			return new LevelExit(icon, color, "", 0);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var obj = param.GetObject();

			// The key "start id" contains a space and must match the saved data exactly.
			return new LevelExit(icon, color, obj.Get("level").GetString(), obj.Get("start id").GetInteger());
		}
	}
}
