/*
 * Aims the camera each frame. GameCameraBehaviour centres the camera and the sound listener on the
 * mean position of the local players' characters, and follows another player's character when no
 * local one exists. When no character exists at all, it moves to the spawn point only if the
 * camera is still at (0, 0), and otherwise leaves camera and listener untouched.
 * MenuCameraBehaviour holds a fixed point.
 */
using System.Collections.Generic;
using DortaZa;
using DortaZa.Audio;

namespace ARPGGame
{
	public class GameCameraBehaviour : ICameraBehaviour
	{
		int spectating = 0;

		public void Update(int ms, Camera camera)
		{
			int characterCount = 0;
			OpenTK.Vector2 centerPos = new OpenTK.Vector2();
			foreach (PlayerInfo player in GameBase.Instance.Players)
			{
				if (player.IsLocalPlayer)
				{
					if (player.Controls.Attack1Press)
						spectating++;
					if (player.Actor != null)
					{
						centerPos += player.Actor.Position;
						characterCount++;
					}
				}
			}

			if (characterCount == 0)
			{
				// no local character alive - collect the players that still have a character
				List<PlayerInfo> specList = new List<PlayerInfo>();
				foreach (PlayerInfo player in GameBase.Instance.Players)
				{
					if (player.Actor != null)
						specList.Add(player);
				}
				if (specList.Count == 0)
				{
					// nobody to follow; only place the camera if it has never been placed
					if (camera.X == 0 && camera.Y == 0)
						centerPos = GameBase.Instance.GetSpawnPos(null);
					else
						return;
				} else {
					// spectate another player's character
					spectating = spectating % specList.Count;
					centerPos = specList[spectating].Actor.Position;
				}
			}
			else
			{
				// Two characters at (0, 0) and (10, 4) give (5, 2).
				centerPos /= characterCount;
			}

			camera.LookAt(centerPos.X, centerPos.Y);
			SoundEngine.SetListener(centerPos);
		}
	}

	public class MenuCameraBehaviour : ICameraBehaviour
	{
		OpenTK.Vector2 pos;
		float t;

		public MenuCameraBehaviour(float x = 0, float y = 0)
		{
			pos = new OpenTK.Vector2(x, y);
			t = 0;
		}

		public void Update(int ms, Camera camera)
		{
			camera.LookAt(pos.X, pos.Y);
		}
	}
}
