/*
 * World object that only carries a light. It has no sprite, shadows or physics body, sits on a
 * fixed layer 20, and does nothing on update, activation or disposal.
 */
using FarseerPhysics.Dynamics;
using OpenTK;
using System.Drawing;

namespace DortaZa.WorldObjects {
	public class WorldLight : WorldObject {
		RectangleF size;
		Light light;

		public override RectangleF Size { get { return size; } }
		/// <summary>
		/// Size and Bounds return the same rectangle.
		/// </summary>
		public override RectangleF Bounds { get { return size; } }
		public override int Layer { get { return 20; } }
		public override Color SpriteColor { get { return Color.White; } }
		public override Vector2 Position { get; set; }
		public override Sprite Sprite { get { return null; } }
		public override ShadowShape[] Shadows { get { return null; } }
		public override Body PhysicsBody { get { return null; } }
		public override Light Light { get { return light; } }


		public WorldLight(Light light) {
			// Outside the editor, the bounds come from WorldDoodad.SetBounds, given an empty
			// rectangle and the light. In the editor, the light gets a fixed 1-by-1 box at (0.5,
			// 0.5).
			if (!EnemyHiveMind.InEditor) {
				size = new RectangleF(0, 0, 0, 0);
				size = WorldDoodad.SetBounds(size, size, null, light);
			} else size = new RectangleF(0.5f, 0.5f, 1f, 1f);
			this.light = light;
		}

		public override void Activate() { }
		public override void Deactivate() { }
		public override void Dispose() { }
		public override bool Update(int ms, WorldNodeLeaf worldNode) { return false; }
		public override bool IsStatic() { return true; }
	}
}
