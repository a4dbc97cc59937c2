/*
 * Builds Checkpoint script nodes from the producer's icon and colour: a new node gets its flag set
 * to true, and a node loaded from saved data gets the boolean that was stored.
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
	public class CheckpointProducer : BaseScriptProducer
	{
		public override string Name { get { return "Checkpoint"; } }

		public CheckpointProducer(Sprite sprite, Color color) : base(sprite, color) { }

		public override WorldObject DoProduce()
		{
			return new Checkpoint(icon, color, true);
		}

		/// <summary>
		/// Saved data is the Save flag itself.
		/// </summary>
		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			return new Checkpoint(icon, color, param.GetBoolean());
		}
	}
}
