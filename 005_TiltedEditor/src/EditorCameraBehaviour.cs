/*
 * Moves the editor camera each frame. W/S and A/D pan it by an amount scaled by elapsed
 * milliseconds and the current zoom. The mouse wheel changes the zoom while keeping the world
 * point under the cursor fixed. Nothing happens while Ctrl is held.
 */
using System;
using System.Linq;
using OpenTK;
using DortaZa;

namespace TiltedEditor
{
	class EditorCameraBehaviour : ICameraBehaviour
	{
		public void Update(int ms, Camera camera)
		{
			var form = TiltedEditorForm.Instance;
			var filter = form.KeyFilter;

			if (filter.IsCtrlPressed())
				return;

			var move = Vector2.Zero;
			if (filter.IsKeyPressed(System.Windows.Forms.Keys.W))
				move.Y -= 1.0f;
			else if (filter.IsKeyPressed(System.Windows.Forms.Keys.S))
				move.Y += 1.0f;
			if (filter.IsKeyPressed(System.Windows.Forms.Keys.A))
				move.X -= 1.0f;
			else if (filter.IsKeyPressed(System.Windows.Forms.Keys.D))
				move.X += 1.0f;

			// Dividing by half the scale keeps the on-screen pan speed steady; at ScaleFact 4 and
			// 15 ms, one key moves 15/1.5/2 = 5 world units.
			move *= (ms / 1.5f) / (camera.ScaleFact / 2);
			camera.Move(move.X, move.Y);

			if (form.MouseState.WheelDelta != 0)
			{
				// redo scale
				var before = new Vector2()
				{
					X = form.MouseState.Pos.X / camera.ScaleFact + camera.X,
					Y = form.MouseState.Pos.Y / camera.ScaleFact + camera.Y
				};

				var oldWidth = camera.W * camera.ScaleFact;
				var oldHeight = camera.H * camera.ScaleFact;

				// Each wheel step changes the scale by a tenth of itself, kept within 1 to 128;
				// for example, scale 10 with delta 1 becomes 11.
				camera.ScaleFact = Math.Min(Math.Max(1, camera.ScaleFact + form.MouseState.WheelDelta * camera.ScaleFact / 10), 128);

				camera.W = oldWidth / camera.ScaleFact;
				camera.H = oldHeight / camera.ScaleFact;

				// Moves by the shift of the world point under the cursor so that point stays put
				// after zooming.
				camera.Move(
					before.X - (form.MouseState.Pos.X / camera.ScaleFact + camera.X),
					before.Y - (form.MouseState.Pos.Y / camera.ScaleFact + camera.Y));
			}
		}
	}
}
