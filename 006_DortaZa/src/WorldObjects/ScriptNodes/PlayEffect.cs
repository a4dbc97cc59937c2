/*
 * Script node that spawns a one-off WorldEffect from a named sprite. Initialize looks the sprite
 * up in the ResourceBank and keeps the world. Each execution places a copy of the sprite at the
 * node's position on the chosen layer, on the host and again on clients through OnClientExecute.
 * Play and Stop let a preview show the same effect without Initialize, and a looping preview is
 * kept alive for 60000 ms.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	/// <summary>
	/// Plays a sprite once as an effect at this node's position.
	/// </summary>
	public class PlayEffect : BaseScriptNode, IPlayableScriptNode
	{
		private ResourceBank res;
		private Sprite effectSpr;
		private WorldNode worldNode;
		private WorldEffect playing;

		public PlayEffect(Sprite icon, Color color, ResourceBank res, string effect, int layer)
			: base(icon, color, true)
		{
			this.res = res;
			Parameters = new IScriptNodeParameter[]
			{
				new MultiChoiceScriptNodeParameter("Sprite", effect, res.GetAllResourceNames<Sprite>(), false),
				new IntegerScriptNodeParameter("Layer", layer, -100, 1000)
			};
		}

		public override void Initialize(WorldNode world)
		{
			worldNode = world;
			effectSpr = res.GetResource<Sprite>((string)Parameters[0].Value);
		}

		public override bool SyncExecution
		{
			get { return true; }
		}

		public override void OnExecute()
		{
			// When the lookup in Initialize found no sprite, execution does nothing.
			if (effectSpr == null) return;

			worldNode.Place(Position.X, Position.Y, new WorldEffect(Position, effectSpr.Copy(), (int)Parameters[1].Value), false);
		}

		public override void OnClientExecute()
		{
			OnExecute();
		}

		public override SValue SerializeParameters()
		{
			SObject obj = new SObject();
			obj.Set("effect", (string)Parameters[0].Value);
			obj.Set("layer", (int)Parameters[1].Value);
			return obj;
		}

		public void Play(WorldNode node, bool looping)
		{
			Sprite effect = res.GetResource<Sprite>((string)Parameters[0].Value);
			if (effect != null)
			{
				playing = new WorldEffect(Position, effect.Copy(), (int)Parameters[1].Value);
				node.Place(Position.X, Position.Y, playing, false);

				if (looping)
					playing.SetPlaytime(60000);
			}
		}

		public void Stop(WorldNode node)
		{
			if (playing != null)
				playing.Stop();
			// playing is cleared even when nothing was playing, so Stop can be called twice in a
			// row.
			playing = null;
		}
	}
}
