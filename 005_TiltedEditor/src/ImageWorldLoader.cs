using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace TiltedEditor
{
	/// <summary>
	/// Builds walls from a picture: every dark pixel is a wall cell half a unit wide, placed
	/// around the camera. The piece for a cell follows from which of its four neighbours are walls
	/// too; straight runs are filled with 16 pixel pieces and one 8 pixel piece for an odd cell.
	/// </summary>
	public class ImageWorldLoader
	{
		const float Cell = 0.5f;

		const int Left = 1;
		const int Right = 2;
		const int Up = 4;
		const int Down = 8;

		private DoodadsEditorLayer layer;
		private DoodadType pillar, h8, h16, v8, v16;
		private DoodadType[] pieces;

		private bool[,] wall;
		private Vector2 origin;
		private List<WorldObject> objs;

		public ImageWorldLoader(DoodadsEditorLayer layer, DoodadType pillar, DoodadType h8, DoodadType h16, DoodadType v8, DoodadType v16,
			DoodadType x, DoodadType xUp, DoodadType xDown, DoodadType xLeft, DoodadType xRight,
			DoodadType hCapRight, DoodadType hCapLeft, DoodadType vCapDown, DoodadType vCapUp,
			DoodadType cornerLeftDown, DoodadType cornerLeftUp, DoodadType cornerRightDown, DoodadType cornerRightUp)
		{
			this.layer = layer;
			this.pillar = pillar;
			this.h8 = h8;
			this.h16 = h16;
			this.v8 = v8;
			this.v16 = v16;

			// Indexed by the neighbour mask; the straight masks are left to the runs. Pieces are
			// named by where they sit on an outline: the top-left corner has walls right and down.
			pieces = new DoodadType[16];
			pieces[0] = pillar;
			pieces[Left] = hCapRight;
			pieces[Right] = hCapLeft;
			pieces[Up] = vCapDown;
			pieces[Down] = vCapUp;
			pieces[Right | Down] = cornerLeftUp;
			pieces[Left | Down] = cornerRightUp;
			pieces[Right | Up] = cornerLeftDown;
			pieces[Left | Up] = cornerRightDown;
			pieces[Left | Right | Down] = xUp;
			pieces[Left | Right | Up] = xDown;
			pieces[Up | Down | Right] = xLeft;
			pieces[Up | Down | Left] = xRight;
			pieces[Left | Right | Up | Down] = x;
		}

		public List<WorldObject> LoadImage(Image image)
		{
			var bmp = new Bitmap(image);
			int w = bmp.Width;
			int h = bmp.Height;
			wall = new bool[w, h];
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					var c = bmp.GetPixel(x, y);
					wall[x, y] = c.A > 127 && c.GetBrightness() < 0.5f;
				}
			}
			bmp.Dispose();

			origin = TiltedEditorViewControl.SnapToGrid(TiltedEditorForm.Instance.gameView.GetCameraPos() - new Vector2(w, h) * Cell / 2);
			objs = new List<WorldObject>();

			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					if (!wall[x, y])
						continue;
					int mask = Mask(x, y);
					if (mask == (Left | Right))
					{
						// Only the first cell of a run places it.
						if (Mask(x - 1, y) != (Left | Right))
						{
							int n = 0;
							while (Mask(x + n, y) == (Left | Right))
								n++;
							for (int i = 0; i + 1 < n; i += 2)
								Place(h16, x + i + 1, y + 0.5f);
							if (n % 2 == 1)
								Place(h8, x + n - 0.5f, y + 0.5f);
						}
					}
					else if (mask == (Up | Down))
					{
						if (Mask(x, y - 1) != (Up | Down))
						{
							int n = 0;
							while (Mask(x, y + n) == (Up | Down))
								n++;
							for (int i = 0; i + 1 < n; i += 2)
								Place(v16, x + 0.5f, y + i + 1);
							if (n % 2 == 1)
								Place(v8, x + 0.5f, y + n - 0.5f);
						}
					}
					else
						Place(pieces[mask], x + 0.5f, y + 0.5f);
				}
			}

			return objs;
		}

		/// <summary>
		/// The neighbour mask of a wall cell, or -1 for a cell that is no wall.
		/// </summary>
		private int Mask(int x, int y)
		{
			if (!IsWall(x, y))
				return -1;
			int mask = 0;
			if (IsWall(x - 1, y))
				mask |= Left;
			if (IsWall(x + 1, y))
				mask |= Right;
			if (IsWall(x, y - 1))
				mask |= Up;
			if (IsWall(x, y + 1))
				mask |= Down;
			return mask;
		}

		private bool IsWall(int x, int y)
		{
			return x >= 0 && y >= 0 && x < wall.GetLength(0) && y < wall.GetLength(1) && wall[x, y];
		}

		/// <summary>
		/// Cell coordinates are in pixels of the picture; a piece missing from the resources is
		/// left out.
		/// </summary>
		private void Place(DoodadType type, float x, float y)
		{
			if (type == null)
				return;
			var obj = type.Produce(origin + new Vector2(x, y) * Cell);
			WorldManagement.Instance.AddItem(layer, obj);
			objs.Add(obj);
		}
	}
}
