/*
 * Builds RespawnPlayers script nodes, which take no settings beyond the icon and color.
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
	public class RespawnPlayersProducer : BaseScriptProducer
	{
		public override string Name { get { return "RespawnPlayers"; } }

		public RespawnPlayersProducer(Sprite sprite, Color color) : base(sprite, color) { }

		public override WorldObject DoProduce()
		{
			return new RespawnPlayers(icon, color);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			// The saved parameters are ignored, so a loaded node is the same as a blank one from
			// DoProduce.
			return new RespawnPlayers(icon, color);
		}
	}
}
