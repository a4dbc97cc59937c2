/*
 * An editor layer that paints, draws, rerolls and saves the per-leaf tile grids of the tilesets
 * listed in the form's tilemap list. Update paints with a round brush into the leaves under the
 * mouse while a button is held, and records one history entry when the buttons are released.
 * OnDraw runs only in the PreShadows pass. It draws each checked tileset cell by cell and uses
 * border sprites for empty cells. Save writes each leaf's tile and alpha grids, and Load hands the
 * data to the loader. Initialize must run before OnDraw, because it creates the drawer and the
 * border helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;

using OpenTK;

using DortaZa;
using DortaZa.Drawing;

namespace TiltedEditor
{
	public class TilemapEditorLayer : EditorLayer
	{
		/// <summary>
		/// A single random source, shared by painting and RandomizeTiles, that picks tile variants.
		/// </summary>
		Random rnd;

		Drawer drawer;
		BorderDrawHelper borderHelper;

		/// <summary>
		/// Written in OnDraw with the level of each tileset that is drawn, keyed by the tileset's
		/// name.
		/// </summary>
		Dictionary<string, int> oldTilesetNameToLayer;

		/// <summary>
		/// Set by SetBorders; when it is false, OnDraw skips the border lookup entirely.
		/// </summary>
		bool showBorders;

		/// <summary>
		/// True while a brush stroke is in progress, so that Update adds one history entry per
		/// stroke rather than one per frame.
		/// </summary>
		bool editing;

		public TilemapEditorLayer(ToolStripMenuItem renderedMenuItem, ToolStripMenuItem activateMenuItem, TabPage tabPage)
			: base(renderedMenuItem, activateMenuItem, tabPage)
		{
			oldTilesetNameToLayer = new Dictionary<string, int>();

			editing = false;
			showBorders = true;
			rnd = new Random();
		}

		public override void Initialize()
		{
			drawer = new Drawer();
			borderHelper = new BorderDrawHelper();
		}

		public override void Clear()
		{
			editing = false;
		}

		public override System.Windows.Forms.ListBox GetObjectListBox()
		{
			return TiltedEditorForm.Instance.tilemapListBox;
		}

		public override System.Collections.IEnumerable GetSelectableObjects()
		{
			// Uses the same fallback order as OnDraw and Save, so selecting, drawing and saving
			// all see one set of tilesets.
			return (System.Collections.IEnumerable)TiltedEditorForm.Instance.unfilteredTilemaps ?? TiltedEditorForm.Instance.tilemapListBox.Items;
		}

		public override void SelectObject(object obj)
		{
			// Empties the filter text when the object is not among the list's current items, and
			// only then selects it.
			if (!TiltedEditorForm.Instance.tilemapListBox.Items.Contains(obj))
			{
				TiltedEditorForm.Instance.filterTilemaps.Text = "";
			}
			TiltedEditorForm.Instance.tilemapListBox.SelectedItem = obj;
		}

		public override List<DortaZa.WorldObjects.WorldObject> OnGetRenderables(Camera cam, WorldNode world)
		{
			// We don't return renderables, but do the actual drawing here
			return null;
		}

		public override void ScrollWheel(float wheelDelta)
		{
			decimal size = TiltedEditorForm.Instance.brushSize.Value + (decimal)wheelDelta;
			// NumericUpDown throws when Value is set outside Minimum..Maximum, so the sum is
			// clamped first; e.g. value 5, delta 3, maximum 6 gives 6.
			size = Math.Max(TiltedEditorForm.Instance.brushSize.Minimum, Math.Min(TiltedEditorForm.Instance.brushSize.Maximum, size));
			TiltedEditorForm.Instance.brushSize.Value = size;
		}

		public override void OnDraw(Camera cam, WorldNode world, MouseEditorState mouseState, DrawState drawState)
		{
			if (drawState != DrawState.PreShadows)
				return;

			List<WorldNodeLeaf> nodes = new List<WorldNodeLeaf>();
			// The camera rectangle is padded by 2 units on each side, so leaves that straddle the
			// view edge are still drawn.
			world.GetNodesWithin(nodes, new System.Drawing.RectangleF(cam.X - 2, cam.Y - 2, cam.W + 4, cam.H + 4), false);

			drawer.Begin(null, BlendMode.AlphaBlend);

			// The count comes from unfilteredTilemaps when that is set; otherwise it comes from
			// the list box's items.
			for (int i = TiltedEditorForm.Instance.unfilteredTilemaps == null ? TiltedEditorForm.Instance.tilemapListBox.Items.Count : TiltedEditorForm.Instance.unfilteredTilemaps.Count, k = 0; k < i; ++k)
			{
				Tileset tileset;
				if (TiltedEditorForm.Instance.unfilteredTilemaps == null)
				{
					tileset = (Tileset)TiltedEditorForm.Instance.tilemapListBox.Items[k];
					if (!TiltedEditorForm.Instance.tilemapListBox.GetItemChecked(k))
						continue;
				}
				else
				{
					// The checked state is looked up by reference among the list box items; a
					// tileset that is not found there keeps skip false and is drawn.
					tileset = (Tileset)TiltedEditorForm.Instance.unfilteredTilemaps[k];
					bool skip = false;
					int j;
					for (j = 0; j < TiltedEditorForm.Instance.tilemapListBox.Items.Count; j++)
					{
						if ((object)tileset == TiltedEditorForm.Instance.tilemapListBox.Items[j])
						{
							skip = !TiltedEditorForm.Instance.tilemapListBox.GetItemChecked(j);
							break;
						}
					}
					if (skip) continue;
				}

				oldTilesetNameToLayer[tileset.Name] = tileset.Level;

				// Source pixels per world cell, the inverse of the tile scale, truncated to an
				// int; e.g. Scale 0.0625 gives 16.
				int spriteYScale = (int)(1f / tileset.Tiles[0].Scale);

				// The number of cells one sprite frame spans. The first tile sets this for the
				// whole tileset; e.g. a 64-pixel frame at 16 pixels per cell spans 4 cells.
				int ownerWidth = tileset.Tiles[0].Frame.Width / spriteYScale;
				int ownerHeight = tileset.Tiles[0].Frame.Height / spriteYScale;

				foreach (WorldNodeLeaf leaf in nodes)
				{
					float ox = leaf.Bounds.Left;
					float oy = leaf.Bounds.Top;

					TilemapTile[][] tilemap = leaf.Tilemap(tileset.Level, tileset.Isometric, false);

					if (tilemap == null)
						continue;

					// Isometric grids have twice the rows and half the columns: 10 by 40 cells
					// instead of 20 by 20.
					int multHeight = tileset.Isometric ? 2 : 1;

					short[][] borderMap = null;

					// Update clears the border cache for every leaf it paints, so it is rebuilt
					// here on the next draw.
					if (tileset.Borders != null && showBorders)
						borderMap = borderHelper.GetBorders(tileset, leaf, tilemap);

					for (int rrow = 0; rrow < 20 * multHeight; ++rrow)
					{
						float y = leaf.Bounds.Top + rrow;

						// Skips rows that lie wholly outside the camera's vertical range.
						if (y + 1.0f < cam.Y || y > cam.Y + cam.H)
							continue;

						// spriteY is the frame-height band that y falls in, and subY is the offset
						// within it, so neighbouring cells sample consecutive slices of one
						// sprite; e.g. y 9 with ownerHeight 4 gives spriteY 2 and subY 1.
						long spriteY = (uint)y / ownerHeight;
						long subY = (uint)y - ownerHeight * spriteY;

						for (int rcol = 0; rcol < 20 / multHeight; ++rcol)
						{
							float x = leaf.Bounds.Left + rcol;

							if (x + 1.0f < cam.X || x > cam.X + cam.W)
								continue;

							long spriteX = (uint)x / ownerWidth;
							long subX = (uint)x - ownerWidth * spriteX;

							Vector2 pos = new Vector2(ox + rcol, oy + rrow);

							TilemapTile val = tilemap[rcol][rrow];

							// Tile 0 means empty; other values are 1-based indexes into Tiles.
							if (val.Tile != 0)
							{
								Sprite sp = tileset.Tiles[val.Tile - 1];
								drawer.DrawSprite(sp.Texture, new System.Drawing.RectangleF(pos.X, pos.Y, 1, 1), new System.Drawing.Rectangle(
									(int)(sp.Frame.X + subX * spriteYScale), (int)(sp.Frame.Y + subY * spriteYScale), spriteYScale, spriteYScale), val.Tint);
							}
							else if (borderMap != null)
							{
								short borderTile = borderMap[rcol][rrow];
								// -1 marks a cell with no border.
								if (borderTile != -1)
								{
									Sprite sp = tileset.Borders[borderTile];
									drawer.DrawSprite(sp.Texture, new System.Drawing.RectangleF(pos.X, pos.Y, 1, 1), new System.Drawing.Rectangle(
										(int)(sp.Frame.X + subX * spriteYScale), (int)(sp.Frame.Y + subY * spriteYScale), spriteYScale, spriteYScale),
										Color.White); // border has its own opacity
								}
							}
						}
					}
				}
			}

			drawer.End();
		}

		/// <summary>
		/// Only stores the flag; the next OnDraw reads it.
		/// </summary>
		public void SetBorders(WorldNode world, bool borders)
		{
			showBorders = borders;
		}

		public override void Update(int ms, Camera cam, MouseEditorState mouseState, WorldNode world)
		{
			if (!Active)
				return;

			Tileset tileset = TiltedEditorForm.Instance.tilemapListBox.SelectedItem as Tileset;

			if (tileset == null)
				return;

			int multHeight = tileset.Isometric ? 2 : 1;

			if (mouseState.LeftDown || mouseState.RightDown)
			{
				editing = true;

				// The right button inverts the erase checkbox; e.g. with erase checked, a
				// right-button drag paints.
				bool erase = TiltedEditorForm.Instance.brushErase.Checked ^ mouseState.RightDown;

				// Painting checks the selected tileset, so OnDraw shows the stroke.
				TiltedEditorForm.Instance.tilemapListBox.SetItemChecked(TiltedEditorForm.Instance.tilemapListBox.SelectedIndex, true);

				float size = (float)TiltedEditorForm.Instance.brushSize.Value;
				// A square around the mouse, truncated to whole units and widened by one on each
				// side; e.g. mouse x 10.3 with size 4 gives left 7 and width 6.
				System.Drawing.RectangleF area = new System.Drawing.RectangleF(
					(int)(mouseState.WorldPos.X - size / 2) - 1, (int)(mouseState.WorldPos.Y - size / 2) - 1, (int)size + 2, (int)size + 2);

				List<WorldNodeLeaf> affectedNodes = new List<WorldNodeLeaf>();
				world.GetNodesWithin(affectedNodes, area, true);

				foreach (WorldNodeLeaf leaf in affectedNodes)
				{
					TilemapTile[][] tilemap = leaf.Tilemap(tileset.Level, tileset.Isometric, true);

					if (tilemap == null)
						continue;

					// Every touched leaf loses its border data for this level, even when none of
					// its cells ends up inside the brush.
					leaf.SetBorders(tileset.Level, null);

					for (int row = 0; row < 20 / multHeight; ++row)
					{
						for (int col = 0; col < 20 * multHeight; ++col)
						{
							// Offset from the mouse to the cell centre. In isometric grids x steps
							// by 2 per row and y by half a unit per column.
							float x = leaf.Bounds.Left + row * multHeight - mouseState.WorldPos.X + 0.5f * multHeight;
							float y = leaf.Bounds.Top + (float)col / multHeight - mouseState.WorldPos.Y + 0.5f;

							if (tileset.Isometric)
							{
								// Alternate isometric rows shift one unit to the right, which
								// staggers the grid.
								if ((leaf.Bounds.Top + col) % 2 == 0)
									x += 1;
							}
							
							// dist is 1 at the brush centre, 0 at its radius and negative outside.
							// Dividing x squared by multHeight narrows the horizontal distance in
							// isometric grids.
							double dist = 1.0 - Math.Sqrt(x * x / multHeight + y * y) / (size / 2);
							if (dist > 0)
							{
								// Hardness pulls the falloff towards full opacity; e.g. dist 0.5
								// with hardness 50 gives 0.5 + 0.5 * 0.5 = 0.75, and hardness 100
								// gives 1 anywhere inside the brush.
								double opacity = dist + (1.0 - dist) * (float)(TiltedEditorForm.Instance.brushHardness.Value / 100);
								// Scales the opacity by the brush alpha percentage; e.g. 0.75 at
								// 100 percent gives 191.
								int alpha = (int)(opacity * 255 * (float)(TiltedEditorForm.Instance.brushAlpha.Value / 100));

								if (erase)
									alpha = -alpha;

								// Alpha builds up every frame the button is held and is clamped to
								// 0..255; e.g. 200 + 191 gives 255.
								byte val = (byte)Math.Min(255, Math.Max(0, (int)tilemap[row][col].Tint.A + alpha));

								tilemap[row][col].Tint = new Color(val, val, val, val);

								// A cell whose alpha reaches 0 becomes empty. Otherwise each
								// painted frame gives it a new random variant from 1 to
								// Tiles.Length.
								if (val <= 0)
								{
									tilemap[row][col].Tile = 0;
								}
								else
								{
									tilemap[row][col].Tile = (short)(rnd.Next(tileset.Tiles.Length) + 1);
								}
							}
						}
					}
				}
			}
			else if (editing)
			{
				editing = false;

				TiltedEditorForm.Instance.AddHistory("Edited tilemap");
			}
		}

		/// <summary>
		/// Rerolls the variant of every non-empty cell for each tileset in the list box's current
		/// items, across all leaves; alphas and empty cells stay unchanged.
		/// </summary>
		public void RandomizeTiles(WorldNode world)
		{
			world.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
			{
				foreach (Tileset tileset in TiltedEditorForm.Instance.tilemapListBox.Items)
				{
					TilemapTile[][] tilemap = leaf.Tilemap(tileset.Level, tileset.Isometric, false);

					if (tilemap == null)
						continue;

					int multHeight = tileset.Isometric ? 2 : 1;

					for (int row = 0; row < 20 / multHeight; ++row)
					{
						for (int col = 0; col < 20 * multHeight; ++col)
						{
							if (tilemap[row][col].Tile > 0)
								tilemap[row][col].Tile = (short)(rnd.Next(tileset.Tiles.Length) + 1);
						}
					}
				}
			});
		}

		/// <summary>
		/// For each leaf, writes its centre and one dataset per tileset whose alpha total is above
		/// zero; leaves with no dataset are left out.
		/// </summary>
		public override void Save(SObject save, WorldNode world)
		{
			SObject tilemap = new SObject();
			save["tilemap"] = tilemap;

			IEnumerable tilesets = (IEnumerable)TiltedEditorForm.Instance.unfilteredTilemaps ?? TiltedEditorForm.Instance.tilemapListBox.Items;

			List<SValue> tileData = new List<SValue>();
			world.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
				{
					SObject leafData = new SObject();
					leafData["x"] = leaf.Center.X;
					leafData["y"] = leaf.Center.Y;

					List<SValue> datasets = new List<SValue>();

					foreach (Tileset tileset in tilesets)
					{
						TilemapTile[][] tilemap = leaf.Tilemap(tileset.Level, tileset.Isometric, false);

						if (tilemap == null)
							continue;

						SObject data = new SObject();
						data["tileset"] = tileset.Name;

						// Check that there is at least one tile on here
						int total = 0;

						int multHeight = tileset.Isometric ? 2 : 1;

						// 400 entries fit both the 20 by 20 and the 10 by 40 layout.
						int[] tiles = new int[400];
						int[] tints = new int[400];

						for (int row = 0; row < 20 / multHeight; ++row)
						{
							for (int col = 0; col < 20 * multHeight; ++col)
							{
								// Square grids use col * 20 + row, and isometric grids use col *
								// 10 + row; e.g. isometric row 3, col 5 gives 53.
								int i = col * 20 / multHeight + row;
								tiles[i] = tilemap[row][col].Tile;
								tints[i] = tilemap[row][col].Tint.A;
								total += tints[i];
							}
						}

						data["data-t"] = tiles;
						data["data-a"] = tints;

						if (total > 0)
						{
							datasets.Add(data);
						}
					}

					if (datasets.Count <= 0)
						return;

					leafData["datasets"] = datasets.ToArray();
					tileData.Add(leafData);
				});

			tilemap["tiledata"] = tileData.ToArray();
		}

		/// <summary>
		/// Reading is left entirely to the loader's LoadTilemap.
		/// </summary>
		public override void Load(WorldLoader loader, SObject save, WorldNode world)
		{
			loader.LoadTilemap(save, world);
		}
	}

	/// <summary>
	/// Parallel vertex arrays (positions, colours, texture coordinates) plus an index list; the
	/// constructor keeps the array references it is given.
	/// </summary>
	internal class WorldNodeTilemapPatch
	{
		public Vector2[] Positions;
		public Color[] Colors;
		public Vector2[] TexCoords;
		public ushort[] Indices;

		public WorldNodeTilemapPatch(ushort[] indices, Vector2[] pos, Color[] cols, Vector2[] tcs)
		{
			Indices = indices;
			Positions = pos;
			Colors = cols;
			TexCoords = tcs;
		}
	}
}
