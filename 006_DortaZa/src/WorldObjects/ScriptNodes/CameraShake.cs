/*
 * Builds a camera shake from four editable parameters, read by index, and adds it to the camera
 * reached through EnemyHiveMind.Instance. OnExecute and OnClientExecute each add a new shake. Play
 * does the same but keeps the shake so Stop can end it early.
 */
using DortaZa.WorldObjects;
using OpenTK;

namespace DortaZa.WorldObjects.ScriptNodes {
    public class CameraShake : BaseScriptNode, IPlayableScriptNode {
		private DortaZa.CameraShake playing;

		public CameraShake(Sprite icon, Color color, int dur, Vector2 amount, int speed)
			: base(icon, color, true) {
			// This order sets the indices that MakeCameraShake and SerializeParameters read: 0 is
			// duration, 1 is X, 2 is Y and 3 is speed. Speed has a minimum of 1.
			Parameters = new IScriptNodeParameter[] {
				new IntegerScriptNodeParameter("Duration", dur, 0, 1000000),
				new FloatScriptNodeParameter("X Amount", amount.X, 0f, 1000f),
				new FloatScriptNodeParameter("Y Amount", amount.Y, 0f, 1000f),
				new IntegerScriptNodeParameter("Speed", speed, 1, 1000000),
			};
		}
		private DortaZa.CameraShake MakeCameraShake() {
			int duration = (int)Parameters[0].Value;
			float xAmount = (float)Parameters[1].Value;
			float yAmount = (float)Parameters[2].Value;
			int speed = (int)Parameters[3].Value;

			return new DortaZa.CameraShake(duration, xAmount, yAmount, speed);
		}

		public override bool SyncExecution {
			get {
				return true;
			}
		}
		public override void OnExecute() {
			EnemyHiveMind.Instance.Camera.AddCameraShake(MakeCameraShake());
		}

        public override void OnClientExecute() {
			OnExecute();
        }

        public override SValue SerializeParameters() {
			SObject ser = new SObject();
			ser.Set("duration", (int)Parameters[0].Value);
			ser.Set("x-amount", (float)Parameters[1].Value);
			ser.Set("y-amount", (float)Parameters[2].Value);
			ser.Set("speed", (int)Parameters[3].Value);
			return ser;
        }

		/// <summary>
		/// Each Play replaces the stored shake, so Stop only reaches the one added last.
		/// </summary>
		public void Play(WorldNode node, bool looping) {
			playing = MakeCameraShake();
			EnemyHiveMind.Instance.Camera.AddCameraShake(playing);
		}

		public void Stop(WorldNode node) {
			if(playing != null) {
				playing.Stop();
			}
			playing = null;
		}
	}
}
