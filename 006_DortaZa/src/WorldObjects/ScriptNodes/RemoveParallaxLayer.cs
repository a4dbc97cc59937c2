/*
 * Script node that asks the camera of EnemyHiveMind.Instance to remove the parallax layer whose
 * number is in Layer, passing the Fade-out value along. SyncExecution is true, so clients repeat
 * the removal on their own camera through OnClientExecute.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	/// <summary>
	/// Removes the parallax layer on the chosen layer number, as added by AddParallaxLayer.
	/// </summary>
	public class RemoveParallaxLayer : BaseScriptNode
	{
		public RemoveParallaxLayer(Sprite icon, Color color, int layer, int fadeOut)
			: base(icon, color, true)
		{
			Parameters = new IScriptNodeParameter[]
			{
				new IntegerScriptNodeParameter("Layer", layer, -1000, 10000),
				new IntegerScriptNodeParameter("Fade-out time", fadeOut, 0, 1000*1000)
			};
		}

		public override bool SyncExecution
		{
			get { return true; }
		}

		public override void OnExecute()
		{
			EnemyHiveMind.Instance.Camera.RemoveParallaxLayer((int)Parameters[0].Value, (int)Parameters[1].Value);
		}

		public override void OnClientExecute()
		{
			OnExecute();
		}

		public override SValue SerializeParameters()
		{
			SObject obj = new SObject();
			obj.Set("layer", (int)Parameters[0].Value);
			obj.Set("fade-out", (int)Parameters[1].Value);
			return obj;
		}
	}
}
