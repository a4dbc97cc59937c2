/*
 * Main editor window: it builds seven editor layers over one shared game view and routes every
 * menu, mouse and key action to them. Each layer saves its part of the world into a shared SObject
 * tree, which the code reuses for file saving, resource reloading, undo history snapshots, copy,
 * paste and duplicate. Opening a map clears the world first, then works out which mod the file
 * belongs to, then lets each layer load its part inside one WorldLoader pass. After the load,
 * RefreshWorld settles the world. The window title, the history list, the per-list filter caches
 * and the launch arguments for the game all follow the current file, mod and prefab state held
 * here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

using OpenTK;

using SDL2;

using TiltedEditor.Layers;

using DortaZa;
using DortaZa.Audio;
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace TiltedEditor
{
	public partial class TiltedEditorForm : Form
	{
		static public bool NoShaders;
		/// <summary>
		/// Set first thing in the constructor; Nudge reads KeyFilter through it.
		/// </summary>
		static public TiltedEditorForm Instance;
		/// <summary>
		/// Order here does not match the tab order; layers are matched to tabs by TabPage, not by
		/// index.
		/// </summary>
		public List<EditorLayer> Layers;
		public EditorLayer SelectedLayer;
		public MouseEditorState MouseState;
		/// <summary>
		/// Created in the Load handler, not in the constructor, so it is null until the form has
		/// loaded.
		/// </summary>
		public KeyMessageFilter KeyFilter;
		/// <summary>
		/// True when the current file was opened or last saved as a prefab, that is, wrapped in a
		/// prefab root element.
		/// </summary>
		private Boolean prefab;
		private string currentFile_v;
		/// <summary>
		/// The setter rebuilds the window title from the file, currMod and prefab, so prefab and
		/// currMod must be set before this is assigned for the title to match.
		/// </summary>
		private string currentFile
		{
			get
			{
				return currentFile_v;
			}
			set
			{
				currentFile_v = value;
				if (currentFile_v != "") {
					// Empty string means no file yet; Save and both run commands test for "" to
					// decide whether Save As is needed.
					Text = "HammerEditor - " + currentFile_v;
				} else {
					Text = "HammerEditor";
				}
				
				if(!string.IsNullOrEmpty(currMod)) {
                    Text += " (" + currMod + ")";
				}
				if(prefab) {
					Text += " *pf";
				}
			}
		}
		public readonly TiltedEditorSettings Settings;
		/// <summary>
		/// Every resource filter box, so New and ResourcesLoaded can reset all of them at once.
		/// </summary>
		private List<ToolStripTextBox> filters;

		/// <summary>
		/// Null means the base game assets; SetMod maps the name "assets" and the asset folder to null.
		/// </summary>
		private string currMod = null;

		public TiltedEditorForm(TiltedEditorSettings settings)
		{
			// Set before anything else so code reached from the rest of the constructor can
			// already find the form.
			Instance = this;
            Settings = settings;

			SoundEngine.Initialize(1f, 1f, 1f);

			new EditorEventSystem(settings.GameEvents);
			EnemyHiveMind.InEditor = true;

			MouseState = new MouseEditorState();
			
			// Designer controls must exist before gameView, the menu items and the tab pages are
			// passed to the layers below.
			InitializeComponent();

			gameView.AssetPath = settings.AssetPath;
			currentFile = "";
			
			// Needs gameView, so it can only come after InitializeComponent.
			WorldManagement.Instance = new WorldManagement(gameView);
			
			gameView.MouseWheel += new MouseEventHandler(gameView_MouseWheel);

			Layers = new List<EditorLayer>();
			Layers.Add(new TilemapEditorLayer(renderTilemapMenuItem, activateTilemapMenuItem, layerPageTilemap));
			Layers.Add(new DoodadsEditorLayer(renderDoodadsMenuItem, activateDoodadsMenuItem, layerPageDoodads));
			Layers.Add(new CharactersEditorLayer(renderCharactersMenuItem, activateCharactersMenuItem, layerPageCharacters));
			Layers.Add(new ItemsLayer(renderItemsMenuItem, activateItemsMenuItem, layerPageItems));
			Layers.Add(new ScriptingEditorLayer(renderScriptingMenuItem, activateScriptingMenuItem, layerPageScripting));
			Layers.Add(new LightingLayer(renderLightingMenuItem, activateLightingMenuItem, layerPageLighting));
			Layers.Add(new PrefabsLayer(renderPrefabsMenuItem, activatePrefabsMenuItem, layerPagePrefabs));
			
			// The tilemap layer starts active, matching the tab control's initial SelectedIndex of
			// 0.
			Layers[ 0 ].Selected();
			SelectedLayer = Layers[ 0 ];
			
			foreach(EditorLayer layer in Layers) {
				layer.Clear();
			}
			
			SetRenderMode(RenderMode.Normal);
			
			// Built before the Load handler runs, because ResourcesLoaded, called from Load, walks
			// this list.
			filters = new List<ToolStripTextBox>();
			filters.Add(filterDoodads);
			filters.Add(filterTilemaps);
			filters.Add(filterCharacters);
			filters.Add(filterItems);
			filters.Add(filterScripts);
			filters.Add(filterPrefabs);

			// Starts with an empty world so the first frame has a valid root node and camera.
			ClearWorld();
		}

		private void showTileBordersToolStripMenuItem_Click(object sender, EventArgs e) {
			// The item is not CheckOnClick, so the check mark is flipped by hand before it is
			// passed on to every tilemap layer.
			showTileBordersToolStripMenuItem.Checked = !showTileBordersToolStripMenuItem.Checked;
			TilemapEditorLayer tlayer;
			foreach(EditorLayer layer in Layers) {
				tlayer = layer as TilemapEditorLayer;
				if (tlayer != null) {
					tlayer.SetBorders(gameView.world, showTileBordersToolStripMenuItem.Checked);
				}
			}
		}

		private void ARPGEditorForm_Load(object sender, EventArgs e)
		{
			KeyFilter = new KeyMessageFilter();
			// The filter watches keyboard messages for the whole application, so Ctrl checks work
			// whichever control has focus.
			Application.AddMessageFilter(KeyFilter);

			ResourcesLoaded();
		}

		/// <summary>
		/// Normalizes the mod: the name "assets", or a path whose full form equals the asset path,
		/// becomes null, meaning the base game. Resources are reloaded only when the normalized
		/// value changes, so opening several maps from the same mod does not reload each time.
		/// </summary>
		private void SetMod(string mod) {
			if(mod == "assets" || (mod != null && Path.GetFullPath(mod) == Settings.AssetPath)) {
				mod = null;
			}
			if(currMod != mod) {
				currMod = mod;
				reloadResourcesToolStripMenuItem_Click(null, null);
			}
		}

		/// <summary>
		/// Reloads resources for the current mod, then sends the world through a save and reload so
		/// every object is rebuilt from the new resource definitions. Layers save from the old
		/// objects before ClearWorld drops them, and OpenWorld then rebuilds them from the saved
		/// tree with the fresh ResourceBank.
		/// </summary>
		private void reloadResourcesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			gameView.LoadResources(currMod);
			ResourcesLoaded();

			SObject saveWorld = new SObject();

			foreach (EditorLayer layer in Layers)
				layer.Save(saveWorld, gameView.world);

			ClearWorld();

			OpenWorld(saveWorld);
		}
		
		private void ResourcesLoaded() {

			// Clearing a filter that had text fires its TextChanged handler, which puts the cached
			// full list back and drops the cache. This runs before the list boxes are refilled, so
			// an old cache cannot later replace the new items.
			foreach(ToolStripTextBox filter in filters) {
				filter.Text = "";
			}

			doodadListBox.Items.Clear();

			{
				IEnumerable<DoodadType> resources = gameView.ResourceBank.GetAllResources<DoodadType>();
				foreach (DoodadType resource in resources)
					doodadListBox.Items.Add(resource);
			}
			
			itemListBox.Items.Clear();
            
			{
				IEnumerable<ItemType> resources = gameView.ResourceBank.GetAllResources<ItemType>();
				foreach (ItemType resource in resources)
					itemListBox.Items.Add(resource);
			}
			
			actorListBox.Items.Clear();
            
			{
				IEnumerable<ActorType> resources = gameView.ResourceBank.GetAllResources<ActorType>();
				foreach (ActorType resource in resources)
					actorListBox.Items.Add(resource);
			}
			
			tilemapListBox.Items.Clear();
            
			{
				IEnumerable<Tileset> resources = gameView.ResourceBank.GetAllResources<Tileset>();
				// Tilesets are copied out so they can be sorted by Level before they are listed;
				// each is added already checked.
				var rsrc = new List<Tileset>();
				foreach (Tileset resource in resources)
					rsrc.Add(resource);
				rsrc.Sort((a, b) => {
					return a.Level.CompareTo(b.Level);
				});
				foreach (Tileset resource in rsrc)
					tilemapListBox.Items.Add(resource, true);
			}
			
			prefabListBox.Items.Clear();
			{
				IEnumerable<PrefabProducer> resources = gameView.ResourceBank.GetAllResources<PrefabProducer>();
				foreach (var resource in resources)
					prefabListBox.Items.Add(resource);
			}
			
			
			{
				// Any load errors the resource bank collected are shown in one modal box after all
				// lists are filled.
				string[] errors = gameView.ResourceBank.GetAllErrors();
				if (errors.Length > 0)
				{
					ResourceErrorBox resourceErrorWindow = new ResourceErrorBox(errors);
					resourceErrorWindow.ShowDialog();
				}
			}
		}

		private void layerTabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Exactly the layer whose TabPage is now selected becomes SelectedLayer; every other
			// layer gets Deselected.
			foreach (EditorLayer layer in Layers) {
				if (layer.TabPage == layerTabControl.SelectedTab) {
					layer.Selected();
					SelectedLayer = layer;
				}
				else
					layer.Deselected();
			}
		}
		
		private void arpgEditorViewControl1_Resize(object sender, EventArgs e)
		{
			gameView.OnResize(gameView.Width, gameView.Height);
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}
		
		private void arpgEditorViewControl1_MouseMove(object sender, MouseEventArgs e)
		{
			// Only records state; the view and the layers read MouseState elsewhere.
			MouseState.Pos = e.Location;
		}

		private void arpgEditorViewControl1_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
				MouseState.LeftDown = true;
			if (e.Button == MouseButtons.Right)
				MouseState.RightDown = true;

			// Focus moves to the view so its KeyDown and KeyUp handlers receive the following key
			// presses.
			gameView.Focus();
		}

		private void arpgEditorViewControl1_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
				MouseState.LeftDown = false;
			if (e.Button == MouseButtons.Right)
				MouseState.RightDown = false;
		}

		private void gameView_MouseWheel(object sender, MouseEventArgs e)
		{
			// One standard wheel notch reports a Delta of 120, so one notch gives 1.0 and two
			// notches give 2.0. The scroll reaches the active layer only while Ctrl is held.
			MouseState.WheelDelta = e.Delta / 120f;
			if (KeyFilter.IsCtrlPressed())
				SelectedLayer.ScrollWheel(MouseState.WheelDelta);
		}
		
		private void arpgEditorViewControl1_MouseClick(object sender, MouseEventArgs e)
		{
			gameView.Focus();
		}

		private void arpgEditorViewControl1_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			gameView.Focus();
		}
		
		private void newToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Clearing the filters first restores the full resource lists. History is dropped
			// because its snapshots belong to the old map.
			foreach (var filter in filters)
				filter.Text = "";
			historyView.Items.Clear();
			ClearWorld();
			prefab = false;
			currentFile = "";
			
			gameView.ResetCameraPos();

			ResourceContext.Log("New map");
		}
		
		private void saveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Without a file name, Save behaves like Save As.
			if (currentFile == "")
				saveAsToolStripMenuItem_Click(sender, e);
			else
				Save(currentFile, prefab);
		}
		
		private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "Hammerwatch Level (*.xml)|*.xml|Hammerwatch Prefab (*.xml)|*.xml|All Files (*.*)|*.*";
			// Filter index 2 is the prefab entry; the choice made in the dialog decides whether
			// the file is written as a prefab.
			saveFileDialog.FilterIndex = prefab ? 2 : 1;
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				Save(saveFileDialog.FileName, saveFileDialog.FilterIndex == 2);
			}
		}

		/// <summary>
		/// Each layer writes its part into one SObject, which is serialized as UTF-8 XML. As a
		/// prefab, the same XML is wrapped in a prefab element, and openToolStripMenuItem_Click
		/// unwraps that again. prefab is set before currentFile so the title shows the new state.
		/// </summary>
		private void Save(string fileName, bool saveAsPrefab) {
			SObject saveWorld = new SObject();

			foreach (EditorLayer layer in Layers)
				layer.Save(saveWorld, gameView.world);

			// FileMode.Create replaces any existing file.
			FileStream stream = File.Open(fileName, FileMode.Create);
			TextWriter t = new StreamWriter(stream, Encoding.UTF8);
			if (saveAsPrefab)
			{
				t.WriteLine("<prefab>");
                SValue.SaveXML(new SValue(saveWorld), t, "", null);
				t.WriteLine("</prefab>");
			}
			else
				SValue.SaveXML(new SValue(saveWorld), t, "", null);
			t.Close();
			stream.Close();

			prefab = saveAsPrefab;
			currentFile = fileName;
		}
		
		private void openToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "Tilted World (*.xml)|*.xml|All Files (*.*)|*.*";
			openFileDialog.FilterIndex = 1;
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				// Resets the editor first. If SetMod below triggers a reload, it therefore
				// round-trips an empty world instead of the old map.
				newToolStripMenuItem_Click(sender, e);
				
				var execDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				// Finds the mod by walking the file path relative to the executable's folder, one
				// directory at a time. Each prefix is tested for an info.xml file. For example,
				// with "mods\foo\levels\a.xml", first "mods" is tried, then "mods\foo"; if
				// "mods\foo\info.xml" exists, that prefix becomes the mod. When no separator is
				// left, or the path begins with one (index 0), the base game is used.
				var relPath = ResourceContext.RelativePath(execDir, openFileDialog.FileName);
				var indx = -1;
				while(true) {
					indx = relPath.IndexOf(Path.DirectorySeparatorChar, indx + 1);
					if(indx <= 0) {
						SetMod(null);
						break;
					}
					var sub = relPath.Substring(0, indx);
					if (File.Exists(Path.Combine(sub, "info.xml"))) {
						SetMod(sub);
					    break;
					}
				}
				
				FileStream stream = File.Open(openFileDialog.FileName, FileMode.Open);
				TextReader t = new StreamReader(stream, Encoding.UTF8);
				
				XmlReaderSettings readerSettings = new XmlReaderSettings();
				// DTDs are ignored and no resolver is set, so the reader fetches no external
				// entities. Whitespace-only nodes are dropped before SValue parses the tree.
				readerSettings.DtdProcessing = DtdProcessing.Ignore;
				readerSettings.XmlResolver = null;
				readerSettings.IgnoreWhitespace = true;
				XElement xel = XDocument.Load(XmlReader.Create(t, readerSettings)).Root;
				// A prefab file has a prefab root that wraps the same dictionary a level file has
				// at its root.
				if(xel.Name == "prefab") {
					xel = xel.Element("dictionary");
					prefab = true;
				} else {
					prefab = false;
				}
                SObject saveWorld = SValue.FromXMLDocument(xel).GetObject();

				t.Close();
				stream.Close();

				OpenWorld(saveWorld);
				currentFile = openFileDialog.FileName;

				// The first history entry is the loaded state, so undo can always return to it.
				AddHistory("Loaded map");

				// Builds the same label as the window title for the log line.
				var n = currentFile_v;
				if(!string.IsNullOrEmpty(currMod)) {
					n += " (" + currMod + ")";
				}
				if(prefab) {
					n += " *pf";
				}
				ResourceContext.Log("Opened map: " + n);
			ResourceContext.LogGlErrorState();
			}
		}
		
		/// <summary>
		/// Each layer is cleared before the world root is replaced. The camera and physics are
		/// reset, and NodeCount goes back to 0 so object IDs start over for the next load.
		/// </summary>
		private void ClearWorld()
		{
			foreach (EditorLayer layer in Layers)
				layer.Clear();
			
			WorldManagement.Instance.Clear();
			
			gameView.world = new WorldNodeLeaf(null, new Point(0, 0));
			gameView.cam.Reset(gameView.cam.Behaviour, false);
			if (gameView.physics != null)
				gameView.physics.Reset();
			
			WorldObject.NodeCount = 0;
		}
		
		/// <summary>
		/// All layers load inside a single BeginLoad and FinishLoad pair, so the loader handles
		/// every layer's objects together before RefreshWorld settles the world.
		/// </summary>
		private void OpenWorld(SObject save)
		{
			WorldLoader worldLoader = new WorldLoader(gameView.ResourceBank);
			worldLoader.BeginLoad(false);
			foreach (EditorLayer layer in Layers)
				layer.Load(worldLoader, save, gameView.world);
			worldLoader.FinishLoad();

			RefreshWorld();
		}

		public void RefreshWorld() {
			gameView.RefreshWorldParent();
			// The rectangle runs from -2^30 to +2^30 on both axes, a width of 2^31, so every node
			// in the world is pinged.
			gameView.world.Ping(new RectangleF(-1073741824, -1073741824, 2147483648, 2147483648), 0);
			// Three update-and-finalize passes, each with a time step of 0, run after the ping.
			gameView.world.Update(0);
			gameView.world.UpdateFinalize();
			gameView.world.Update(0);
			gameView.world.UpdateFinalize();
			gameView.world.Update(0);
			gameView.world.UpdateFinalize();
		}

		private void ARPGEditorForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Yes saves through the normal Save path, so an unnamed map gets the Save As dialog.
			// Cancel sets e.Cancel to keep the window open.
			DialogResult result = MessageBox.Show("Do you want to save before you exit?", "Save?", MessageBoxButtons.YesNoCancel);

			if (result == DialogResult.Yes)
				saveToolStripMenuItem_Click(sender, e);
			else if (result == DialogResult.Cancel)
				e.Cancel = true;
		}

		/// <summary>
		/// Passes the size to the view, then clears every grid menu check and marks only the
		/// matching entry. A size not in the menu leaves none checked. All listed values are exact
		/// in binary, so the float comparisons match what the menu handlers pass.
		/// </summary>
		public void SetGridSize(float sz) {
			gameView.SetGridSize(sz);
			foreach (ToolStripMenuItem item in gridSizeToolStripMenuItem.DropDownItems) {
				item.Checked = false;
			}
			if      (sz == 0.125f) gridSizeMenuItem1o8.Checked = true;
			else if (sz == 0.25f)  gridSizeMenuItem1o4.Checked = true;
			else if (sz == 0.5f)   gridSizeMenuItem1o2.Checked = true;
			else if (sz == 1)      gridSizeMenuItem1.Checked = true;
			else if (sz == 2)      gridSizeMenuItem2.Checked = true;
			else if (sz == 4)      gridSizeMenuItem4.Checked = true;
			else if (sz == 8)      gridSizeMenuItem8.Checked = true;
			else if (sz == 16)     gridSizeMenuItem16.Checked = true;
			else if (sz == 32)     gridSizeMenuItem32.Checked = true;
		}

		/// <summary>
		/// Each grid menu entry passes its label's value, from 1/8 through 32.
		/// </summary>
		private void gridSizeMenuItem1o8_Click(object sender, EventArgs e) {
			SetGridSize(0.125f);
		}

		private void gridSizeMenuItem1o4_Click(object sender, EventArgs e) {
			SetGridSize(0.25f);
		}

		private void gridSizeMenuItem1o2_Click(object sender, EventArgs e) {
			SetGridSize(0.5f);
		}

		private void gridSizeMenuItem1_Click(object sender, EventArgs e) {
			SetGridSize(1);
		}

		private void gridSizeMenuItem2_Click(object sender, EventArgs e) {
			SetGridSize(2);
		}

		private void gridSizeMenuItem4_Click(object sender, EventArgs e) {
			SetGridSize(4);
		}

		private void gridSizeMenuItem8_Click(object sender, EventArgs e) {
			SetGridSize(8);
		}

		private void gridSizeMenuItem16_Click(object sender, EventArgs e) {
			SetGridSize(16);
		}

		private void gridSizeMenuItem32_Click(object sender, EventArgs e) {
			SetGridSize(32);
		}

		/// <summary>
		/// Builds the game's command line from the saved file, the mod and the chosen class, and
		/// returns null when there is no file. Embedded quotes are escaped with a backslash.
		/// Example: file C:\maps\a.xml, mod "m1", Wizard checked gives: l "C:\maps\a.xml" m "m1" c
		/// wizard. The Paladin entry is sent as knight.
		/// </summary>
		private string GetStartOptions() {
			if (currentFile == "") return null;
			var sb = new StringBuilder();
			sb.Append("l \"");
			sb.Append(currentFile.Replace("\"", "\\\""));
			sb.Append("\"");
			if(!string.IsNullOrEmpty(currMod)) {
				sb.Append(" m \"");
				sb.Append(currMod.Replace("\"", "\\\""));
				sb.Append("\"");
			}
			sb.Append(" c ");
			if (paladinToolStripMenuItem.Checked) 
				sb.Append("knight");
			else if (wizardToolStripMenuItem.Checked) 
				sb.Append("wizard");
			else if (rangerToolStripMenuItem.Checked) 
				sb.Append("ranger");
			else if (warlockToolStripMenuItem.Checked) 
				sb.Append("warlock");
			else if (thiefToolStripMenuItem.Checked) 
				sb.Append("thief");
			else if (priestToolStripMenuItem.Checked) 
				sb.Append("priest");
			else 
				sb.Append("none");
			return sb.ToString();
		}

		private void runGameToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Offers Save As first. If that is cancelled, currentFile stays empty, GetStartOptions
			// returns null and nothing is launched.
			if (currentFile == "") saveAsToolStripMenuItem_Click(sender, e);
			var l = GetStartOptions();
			if(l != null) {
				// On Windows the game executable is started directly; on other platforms it is
				// started through mono with the arguments appended.
				if(SDL.SDL_GetPlatform() == "Windows") {
					System.Diagnostics.Process.Start(Settings.GameExe, l);
				} else {
					System.Diagnostics.Process.Start("mono", Settings.GameExe + " " + l);
				}
			}
		}

		private void rungameAtCamera_Click(object sender, EventArgs e)
		{
			if (currentFile == "") saveAsToolStripMenuItem_Click(sender, e);
			var pos = gameView.GetCameraPos();
			var l = GetStartOptions();
			if(l != null) {
				// Adding 0.5 and then casting to int rounds non-negative camera coordinates to the
				// nearest whole unit; for example (10.6, 3.2) gives " sp 11x3".
				l += $" sp {(int)(pos.X + 0.5f)}x{(int)(pos.Y + 0.5f)}";
				if(SDL.SDL_GetPlatform() == "Windows") {
					System.Diagnostics.Process.Start(Settings.GameExe, l);
				} else {
					System.Diagnostics.Process.Start("mono", Settings.GameExe + " " + l);
				}
			}
		}

		/// <summary>
		/// Item last right-clicked in a resource list, set by listBoxMouseDown for the context
		/// menu.
		/// </summary>
		private object selItem = null;
		private void openFileToolStripMenuItem_Click(object sender, EventArgs e) {
			if(selItem != null) {
				var ctx = gameView.ResourceBank.Context;
				// Resource names use forward slashes; they are turned into backslashes so they can
				// join the mod or asset path.
				var sel = selItem.ToString().Replace('/', '\\');
				// The copy in the mod folder wins if it exists; otherwise the base asset path is
				// used.
				if(File.Exists(Path.Combine(ctx.GetModificationPath(), sel))) {
					System.Diagnostics.Process.Start(Path.Combine(ctx.GetModificationPath(), sel));
				} else {
					System.Diagnostics.Process.Start(Path.Combine(ctx.GetAssetPath(), sel));
				}
			}
		}
		private void openLocationToolStripMenuItem_Click(object sender, EventArgs e) {
			if(selItem != null) {
				var ctx = gameView.ResourceBank.Context;
				var sel = selItem.ToString().Replace('/', '\\');
				var args = "";
				if(File.Exists(Path.Combine(ctx.GetModificationPath(), sel))) {
					// The /select switch makes Explorer open the folder with the file highlighted.
					args = "/select, " + Path.Combine(ctx.GetModificationPath(), sel);
				} else {
					args = "/select, " + Path.Combine(ctx.GetAssetPath(), sel);
				}
				System.Diagnostics.Process.Start("explorer.exe", args);
			}
		}
		/// <summary>
		/// Shared by the resource lists. A right click on an item selects that item, stores it in
		/// selItem and opens the context menu at the cursor. Clicks on empty space (index -1) are
		/// ignored.
		/// </summary>
		private void listBoxMouseDown(object sender, MouseEventArgs e) {
			var list = (ListBox)sender;

			int index = list.IndexFromPoint(e.Location);
			if (index == -1)
				return;
			if(e.Button == MouseButtons.Right) {
				list.SelectedIndex = index;
				selItem = list.SelectedItem;
				itemContext.Show(list, e.Location);
			}
		}

		/// <summary>
		/// Each zoom entry passes the factor shown in its label, from 1 to 128.
		/// </summary>
		private void toolStripMenuItem2_Click(object sender, EventArgs e) {
			gameView.SetZoom(1);
		}

		private void toolStripMenuItem3_Click(object sender, EventArgs e) {
			gameView.SetZoom(2);
		}

		private void toolStripMenuItem4_Click(object sender, EventArgs e) {
			gameView.SetZoom(4);
		}

		private void toolStripMenuItem5_Click(object sender, EventArgs e) {
			gameView.SetZoom(8);
		}

		private void toolStripMenuItem6_Click(object sender, EventArgs e) {
			gameView.SetZoom(16);
		}

		private void toolStripMenuItem7_Click(object sender, EventArgs e) {
			gameView.SetZoom(32);
		}

		private void toolStripMenuItem8_Click(object sender, EventArgs e) {
			gameView.SetZoom(64);
		}

		private void toolStripMenuItem9_Click(object sender, EventArgs e) {
			gameView.SetZoom(128);
		}

		/// <summary>
		/// Entry whose snapshot is currently loaded, so selecting it again does not reload the
		/// world.
		/// </summary>
		private ListViewItem currHistory = null;

		/// <summary>
		/// Saves every layer into a new snapshot and records the managed-memory growth and the time
		/// the save took. The newest entry goes at index 0. If an older entry is selected, which
		/// happens after undo, the newer entries above it are dropped first. For example, with
		/// index 3 selected, three items are removed and then the new one is inserted. The list
		/// keeps 50 entries, or 5 after an OutOfMemoryException.
		/// </summary>
		public void AddHistory(string action) {
			int max = 50;
			try {
			var startT = DateTime.Now;
			var startM = GC.GetTotalMemory(false);

			SObject hsave = new SObject();
			foreach (EditorLayer layer in Layers) {
				layer.Save(hsave, gameView.world);
			}

			var sizeM = GC.GetTotalMemory(false) - startM;
			var sizeT = DateTime.Now - startT;

			ListViewItem item = new ListViewItem(action);
			item.SubItems.Add(sizeM / 1024 + " Kb");
			item.SubItems.Add((int)sizeT.TotalMilliseconds + " ms");
			item.Tag = hsave;
			// Set before the new row is selected, so the SelectedIndexChanged this triggers sees
			// it as current and does not reload.
			currHistory = item;

			if(historyView.SelectedItems.Count > 0) {
				var indx = historyView.SelectedItems[0].Index;
				for(int i = 0; i < indx; i++) {
					historyView.Items.RemoveAt(0);
				}
			}
			historyView.Items.Insert(0, item);
			historyView.Items[0].Selected = true;
			} catch(OutOfMemoryException) {
				max = 5;
			}
			while (historyView.Items.Count > max) {
				historyView.Items.RemoveAt(max);
			}
		}

		/// <summary>
		/// Highlights the selected row, then restores its snapshot into a cleared world unless it
		/// is already the loaded one.
		/// </summary>
		private void historyView_SelectedIndexChanged(object sender, EventArgs e) {
			if(historyView.SelectedItems.Count <= 0) return;
			foreach(ListViewItem item in historyView.Items) {
				item.BackColor = historyView.BackColor;
			}
			historyView.SelectedItems[0].BackColor = System.Drawing.Color.CornflowerBlue;
			if(currHistory == historyView.SelectedItems[0]) return;
			ClearWorld();
			OpenWorld((SObject)historyView.SelectedItems[0].Tag);
			currHistory = historyView.SelectedItems[0];
		}

		private void undoToolStripMenuItem_Click(object sender, EventArgs e) {
			if(historyView.SelectedItems.Count <= 0) return;
			// Older entries sit at higher indexes, so undo moves one step down the list; the
			// selection change does the restore.
			var sel = historyView.SelectedItems[0].Index + 1;
			if(historyView.Items.Count <= sel) return;
			historyView.Items[sel].Selected = true;
		}

		private void redoToolStripMenuItem_Click(object sender, EventArgs e) {
			if(historyView.SelectedItems.Count <= 0) return;
			// Redo moves one step up, toward index 0, the newest entry.
			var sel = historyView.SelectedItems[0].Index - 1;
			if(sel < 0) return;
			historyView.Items[sel].Selected = true;
		}

		private void TiltedEditorForm_Deactivate(object sender, EventArgs e) {
			// Drops all held keys when the window loses focus, since KeyUp for keys released
			// elsewhere never reaches gameView.
			KeyFilter.Clear();
		}

		public void showAllObjectsToolStripMenuItem_Click(object sender, EventArgs e) {
			foreach(var layer in Layers) {
				layer.ShowAll(gameView.world);
			}
		}

		public void hideObjectToolStripMenuItem_Click(object sender, EventArgs e) {
			foreach(var layer in Layers) {
				layer.HideSelected();
			}
		}

		/// <summary>
		/// Collects the selectable objects of every layer into one picker list, with the active
		/// layer's current selection preselected. A layer returning null is skipped. Picking an
		/// object switches to its layer's tab before selecting it, so the tab change handler has
		/// already made that layer active.
		/// </summary>
		private void selectobjectToolStripMenuItem_Click(object sender, EventArgs e) {
			var selected = SelectedLayer.GetSelectedObject();
			SelectableObject defaultOne = null;
			var allObjs = new List<SelectableObject>();
			foreach(var layer in Layers) {
				var objs = layer.GetSelectableObjects();
				if(objs == null) continue;
				foreach(var obj in objs) {
					var selec = new SelectableObject(layer, obj);
					allObjs.Add(selec);
					if(obj == selected) {
						defaultOne = selec;
					}
				}
			}
			var picker = new ListPicker("Select object", allObjs, defaultOne);
			if(picker.ShowDialog() == DialogResult.OK) {
				var obj = (SelectableObject)picker.PickedEntry;
				layerTabControl.SelectedTab = obj.Layer.TabPage;
				obj.Layer.SelectObject(obj.Object);
			}
		}

		/// <summary>
		/// Each layer adds its part to one SObject, which is put on the clipboard as XML text that
		/// paste can parse back.
		/// </summary>
		private void copyToolStripMenuItem_Click(object sender, EventArgs e) {
			var saveWorld = new SObject();
			foreach (var layer in Layers)
				layer.Copy(saveWorld, gameView.world);
			var str = new StringWriter();
			SValue.SaveXML(saveWorld, str, "", null);
			Clipboard.SetText(str.ToString());
			str.Close();
		}

		private void pasteToolStripMenuItem_Click(object sender, EventArgs e) {
			// Image path: the clipboard image is turned into doodads by ImageWorldLoader, given
			// the doodads layer and a fixed set of theme_a doodad types for pillars, straight
			// pieces, crossings, caps and corners.
			if(Clipboard.ContainsImage()) {
				DoodadsEditorLayer de = null;
				foreach(var layer in Layers) {
					if(layer is DoodadsEditorLayer) {
						de = layer as DoodadsEditorLayer;
					}
				}

				var doodad = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_special_pillar.xml");
				var doodad_h_8 = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_h_8.xml");
				var doodad_h_16 = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_h_16.xml");
				var doodad_v_8 = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_v_8.xml");
				var doodad_v_16 = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_v_16.xml");
				var doodad_x = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_x_x.xml");
				var doodad_x_up = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_x_t_up.xml");
				var doodad_x_down = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_x_t_dn.xml");
				var doodad_x_left = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_x_t_l.xml");
				var doodad_x_right = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_x_t_r.xml");
				var doodad_h_cap_r = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_h_cap_r.xml");
				var doodad_h_cap_l = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_h_cap_l.xml");
				var doodad_v_cap_down = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_v_cap_dn.xml");
				var doodad_v_cap_up = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_v_cap_up.xml");
				var doodad_crn_l_dn = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_crn_l_dn.xml");
				var doodad_crn_l_up = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_crn_l_up.xml");
				var doodad_crn_r_dn = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_crn_r_dn.xml");
				var doodad_crn_r_up = gameView.ResourceBank.GetResource<DoodadType>("doodads/theme_a/a_crn_r_up.xml");
				var loader = new ImageWorldLoader(de, doodad, doodad_h_8, doodad_h_16, doodad_v_8, doodad_v_16,
				doodad_x, doodad_x_up, doodad_x_down, doodad_x_left, doodad_x_right,
				doodad_h_cap_r, doodad_h_cap_l, doodad_v_cap_down, doodad_v_cap_up,
				doodad_crn_l_dn, doodad_crn_l_up, doodad_crn_r_dn, doodad_crn_r_up);
				var objs = loader.LoadImage(Clipboard.GetImage());
				foreach(var layer in Layers) {
					layer.SelectObjects(objs);
				}
			} else {
			SValue obj = null;
			// Text that is not valid SValue XML, or whose root is not an object, is ignored
			// without a message.
			try {
				obj = SValue.FromXMLString(Clipboard.GetText());
			} catch(Exception) {}
			if(obj == null || obj.Type != SValueType.Object) return;
			var worldLoader = new WorldLoader(gameView.ResourceBank);
			worldLoader.BeginLoad(false);
			foreach (var layer in Layers)
				layer.Load(worldLoader, obj.GetObject(), gameView.world);
			worldLoader.FinishLoad();
			// Center the objects around the camera position
			OpenTK.Vector2 average = new OpenTK.Vector2();
			var objs = worldLoader.GetLoadedObjects();
			foreach(var o in objs) {
				average += o.Position;
			}
			// Centering example: objects at (0,0) and (4,2) average (2,1); with the camera at
			// (10,10) the offset is (8,9) snapped to the grid, and every object is moved by it.
			average /= objs.Count;
			var offset = TiltedEditorViewControl.SnapToGrid(gameView.GetCameraPos() - average);
			foreach(var o in objs) {
				o.Position += offset;
			}
			foreach(var layer in Layers) {
				layer.SelectObjects(objs);
			}
			}
			// Both paste paths end with one world refresh and one history entry.
			RefreshWorld();
			AddHistory("Pasted from clipboard");
		}

		/// <summary>
		/// Copies the layers' content and loads it straight back into the same world, so the copies
		/// start at the same positions. The new objects become the selection, and history is
		/// recorded only if something was created.
		/// </summary>
		private void duplicateToolStripMenuItem_Click(object sender, EventArgs e) {
			var saveWorld = new SObject();
			foreach (var layer in Layers)
				layer.Copy(saveWorld, gameView.world);
			var worldLoader = new WorldLoader(gameView.ResourceBank);
			worldLoader.BeginLoad(false);
			foreach (var layer in Layers)
				layer.Load(worldLoader, saveWorld, gameView.world);
			worldLoader.FinishLoad();
			
			var objs = worldLoader.GetLoadedObjects();
			if(objs.Count > 0) {
				foreach(var layer in Layers) {
					layer.SelectObjects(objs);
				}
				RefreshWorld();
				AddHistory("Duplicated");
			}
		}

		/// <summary>
		/// Moves the selection by whole grid steps; for example, with a grid size of 4, Nudge(1, 0)
		/// moves 4 units on x. With Ctrl held, the selection is first duplicated and the copies are
		/// selected, so the copy moves and the original stays.
		/// </summary>
		public void Nudge(int x, int y) {
			if(Instance.KeyFilter.IsCtrlPressed()) {
				var saveWorld = new SObject();
				foreach (var layer in Layers)
					layer.Copy(saveWorld, gameView.world);
				var worldLoader = new WorldLoader(gameView.ResourceBank);
				worldLoader.BeginLoad(false);
				foreach (var layer in Layers)
					layer.Load(worldLoader, saveWorld, gameView.world);
				worldLoader.FinishLoad();
				var objs = worldLoader.GetLoadedObjects();
				foreach(var layer in Layers) {
					layer.SelectObjects(objs);
				}
			}
			foreach(var layer in Layers) {
				layer.Nudge(x * gameView.GetGridSize(), y * gameView.GetGridSize());
			}
			RefreshWorld();
		}

		private void rmNormalToolStripMenuItem_Click(object sender, EventArgs e) {
			SetRenderMode(RenderMode.Normal);
		}

		private void rmShadowsToolStripMenuItem_Click(object sender, EventArgs e) {
			SetRenderMode(RenderMode.Shadows);
		}

		private void rmGlowToolStripMenuItem_Click(object sender, EventArgs e) {
			SetRenderMode(RenderMode.Glow);
		}

		private void rmAmbientOcclusionToolStripMenuItem_Click(object sender, EventArgs e) {
			SetRenderMode(RenderMode.AmbientOcclusion);
		}

		/// <summary>
		/// Keeps exactly one render mode item checked, then applies the mode to the view.
		/// </summary>
		private void SetRenderMode(RenderMode rm) {
			ResourceContext.Log("RenderMode: " + rm);
			rmNormalToolStripMenuItem.Checked = rm == RenderMode.Normal;
			rmShadowsToolStripMenuItem.Checked = rm == RenderMode.Shadows;
			rmGlowToolStripMenuItem.Checked = rm == RenderMode.Glow;
			rmAmbientOcclusionToolStripMenuItem.Checked = rm == RenderMode.AmbientOcclusion;
			gameView.SetRenderMode(rm);
		}

		private void shortResourceNamesToolStripMenuItem_Click(object sender, EventArgs e) {
			shortResourceNamesToolStripMenuItem.Checked = !shortResourceNamesToolStripMenuItem.Checked;
			// ShortNames is a static flag read when item text is produced. The non-public
			// ListBox.RefreshItems is called through reflection so each list rebuilds its display
			// strings; the checked tilemap list is a ListBox subclass too.
			DoodadType.ShortNames = shortResourceNamesToolStripMenuItem.Checked;

			typeof(ListBox).InvokeMember("RefreshItems", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, tilemapListBox, new object[] { });
			typeof(ListBox).InvokeMember("RefreshItems", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, doodadListBox, new object[] { });
			typeof(ListBox).InvokeMember("RefreshItems", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, actorListBox, new object[] { });
			typeof(ListBox).InvokeMember("RefreshItems", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, itemListBox, new object[] { });
			typeof(ListBox).InvokeMember("RefreshItems", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, prefabListBox, new object[] { });
		}

		private void randomizeTilesetsToolStripMenuItem_Click(object sender, EventArgs e) {
			foreach(var layer in Layers) {
				if(layer is TilemapEditorLayer)
					((TilemapEditorLayer)layer).RandomizeTiles(gameView.world);
			}
		}

		/// <summary>
		/// Step commands only reach the scripting layer, and only while it is active.
		/// </summary>
		public void StepNext(bool ctrl, bool shift) {
			var scripting = SelectedLayer as ScriptingEditorLayer;
			if(scripting != null) scripting.StepNext(ctrl, shift);
		}

		public void StepPrev(bool ctrl, bool shift) {
			var scripting = SelectedLayer as ScriptingEditorLayer;
			if(scripting != null) scripting.StepPrev(ctrl, shift);
		}

		/// <summary>
		/// Joins the rectangles of all selected objects into one, each offset from its Position by
		/// its Bounds X and Y, and widens the camera to fit. With no active layer or an empty
		/// selection nothing happens.
		/// </summary>
		public void CenterCameraOnSelection() {
			if(SelectedLayer == null) return;
			IList<WorldObject> sel = SelectedLayer.GetSelectedObjects();
			if(sel == null || sel.Count == 0) return;
			var first = sel[0];
			var unified = new RectangleF(first.Position.X - first.Bounds.X, first.Position.Y - first.Bounds.Y, first.Bounds.Width, first.Bounds.Height);
			foreach(var obj in sel) {
				var rectangle = new RectangleF(obj.Position.X - obj.Bounds.X, obj.Position.Y - obj.Bounds.Y, obj.Bounds.Width, obj.Bounds.Height);
				unified = RectangleF.Union(unified, rectangle);
			}
			gameView.ExpandCamera(unified);
		}

		/// <summary>
		/// On the first filtering, the full item list is cached in unfilteredObjs. Later filters
		/// always match against that cache, so narrowing and widening both work. When the text is
		/// empty and the mod-only button is off, the cache is written back and set to null.
		/// Matching is a case-insensitive substring test, optionally restricted to mod data; for
		/// example, "Pillar" matches "doodads/theme_a/a_special_pillar.xml".
		/// </summary>
		private void UpdateFilter(ToolStripTextBox filterBox, ListBox listBox, ToolStripButton onlyMod, ref List<object> unfilteredObjs) {
			if (filterBox.Text == "" && (onlyMod == null || !onlyMod.Checked)) {
				if (unfilteredObjs != null) {
					listBox.BeginUpdate();
					listBox.Items.Clear();
					listBox.Items.AddRange(unfilteredObjs.ToArray());
					listBox.EndUpdate();
					unfilteredObjs = null;
				}
				return;
			}

			if (unfilteredObjs == null) {
				unfilteredObjs = new List<object>();
				foreach (object obj in listBox.Items)
					unfilteredObjs.Add(obj);
			}

			string filter = filterBox.Text.ToLowerInvariant();

			// The flag is restored after the loop so the displayed names stay as the user chose.
			bool isShort = DoodadType.ShortNames;
			DoodadType.ShortNames = false; // for filter works for xml names
			List<object> filtered = new List<object>();
			foreach (object obj in unfilteredObjs) {
				string str = obj.ToString();
				if((onlyMod == null || !onlyMod.Checked || gameView.ResourceBank.Context.IsModData(str)) && str.ToLowerInvariant().Contains(filter))
					filtered.Add(obj);
			}
			DoodadType.ShortNames = isShort;

			// BeginUpdate and EndUpdate hold off repainting while the list is cleared and
			// refilled.
			listBox.BeginUpdate();
			listBox.Items.Clear();
			listBox.Items.AddRange(filtered.ToArray());
			listBox.EndUpdate();
		}

		private void filterTilemaps_TextChanged(object sender, EventArgs e) {
			// Re-added items come back unchecked, so every tilemap entry is checked again after
			// filtering.
			UpdateFilter(filterTilemaps, tilemapListBox, filterTilemapsMods, ref unfilteredTilemaps);
			for (int i = 0; i < tilemapListBox.Items.Count; i++)
				tilemapListBox.SetItemChecked(i, true);
		}

		private void filterTilemapsMods_CheckStateChanged(object sender, EventArgs e) {
			filterTilemaps_TextChanged(sender, e);
		}

		private void filterDoodads_TextChanged(object sender, EventArgs e) {
			UpdateFilter(filterDoodads, doodadListBox, filterDoodadMods, ref unfilteredDoodads);
		}

		private void filterDoodadMods_CheckStateChanged(object sender, EventArgs e) {
			filterDoodads_TextChanged(null, null);
		}

		private void filterCharacters_TextChanged(object sender, EventArgs e) {
			UpdateFilter(filterCharacters, actorListBox, filterCharactersMods, ref unfilteredActors);
		}

		private void filterCharactersMods_CheckStateChanged(object sender, EventArgs e) {
			filterCharacters_TextChanged(null, null);
		}

		private void filterItems_TextChanged(object sender, EventArgs e) {
			UpdateFilter(filterItems, itemListBox, filterItemMods, ref unfilteredItems);
		}

		private void filterItemMods_CheckStateChanged(object sender, EventArgs e) {
			filterItems_TextChanged(null, null);
		}

		private void filterPrefabs_TextChanged(object sender, EventArgs e) {
			UpdateFilter(filterPrefabs, prefabListBox, filterPrefabsMods, ref unfilteredPrefabs);
		}
		private void filterPrefabsMods_CheckStateChanged(object sender, EventArgs e) {
			filterPrefabs_TextChanged(null, null);
		}

		private void filterScripts_TextChanged(object sender, EventArgs e) {
			// The script list has no mod-only button, so null is passed and only the text is used.
			UpdateFilter(filterScripts, scriptingListBox, null, ref unfilteredScripts);
		}

		/// <summary>
		/// Full-list caches, one per filtered list; null means the list box currently shows
		/// everything.
		/// </summary>
		public List<object> unfilteredTilemaps;
		public List<object> unfilteredDoodads;
		public List<object> unfilteredActors;
		public List<object> unfilteredItems;
		public List<object> unfilteredPrefabs;
		public List<object> unfilteredScripts;

		private void gameView_KeyDown(object sender, KeyEventArgs e) {
			// KeyData includes modifier bits, so Ctrl+A and A are stored as separate entries.
			if (KeyFilter != null && e != null) KeyFilter.KeyTable[e.KeyData] = true;
		}

		private void gameView_KeyUp(object sender, KeyEventArgs e) {
			if (KeyFilter != null && e != null) KeyFilter.KeyTable[e.KeyData] = false;
		}

		private void TiltedEditorForm_FormClosed(object sender, FormClosedEventArgs e) {
			SoundEngine.Shutdown();
		}

		private void paladinToolStripMenuItem_Click(object sender, EventArgs e) {
			SetClass(0);
		}

		private void wizardToolStripMenuItem_Click(object sender, EventArgs e) {
			SetClass(1);
		}

		private void rangerToolStripMenuItem_Click(object sender, EventArgs e) {
			SetClass(2);
		}

		private void warlockToolStripMenuItem_Click(object sender, EventArgs e) {
			SetClass(3);
		}

		private void thiefToolStripMenuItem_Click(object sender, EventArgs e) {
			SetClass(4);
		}

		private void priestToolStripMenuItem_Click(object sender, EventArgs e) {
			SetClass(5);
		}

		/// <summary>
		/// Keeps exactly one class checked; the indexes follow the menu order that GetStartOptions
		/// checks.
		/// </summary>
		private void SetClass(int c) {
			paladinToolStripMenuItem.Checked = c == 0;
			wizardToolStripMenuItem.Checked = c == 1;
			rangerToolStripMenuItem.Checked = c == 2;
			warlockToolStripMenuItem.Checked = c == 3;
			thiefToolStripMenuItem.Checked = c == 4;
			priestToolStripMenuItem.Checked = c == 5;
		}

		/// <summary>
		/// Resets the node counter and sets NodeId to -1 on every object in every leaf that has an
		/// ID.
		/// </summary>
		private void optimizeObjectIDsToolStripMenuItem_Click(object sender, EventArgs e) {
			WorldObject.NodeCount = 0;
			int sum = 0;
			gameView.world.ExecuteOnAllChildLeafs((leaf) => {
				foreach(var obj in leaf.AllItems()) {
					if(obj.HasId()) {
						obj.NodeId = -1;
						sum += obj.NodeId;
					}
				}
			});
		}
		
		private void uploadMapToSteamWorkshopToolStripMenuItem_Click(object sender, EventArgs e) {
			// The upload dialog is only shown when a Steam instance exists.
			if(SteamManager.Steam.SteamInstance != null) {
				using (var workshop = new WorkshopUpload())
					workshop.ShowDialog();
			} else {
				MessageBox.Show("Must be connected to Steam!", "Error");
			}
		}

		private void levelScreenshotToolStripMenuItem_Click(object sender, EventArgs e) {
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "PNG image (*.png)|*.png|All Files (*.*)|*.*";
			saveFileDialog.FilterIndex = 1;
			if (saveFileDialog.ShowDialog() == DialogResult.OK) {
				// The history snapshots are dropped and a garbage collection is forced before the
				// screenshot is taken, so their memory can be reclaimed first.
				historyView.Items.Clear();
				GC.Collect();
				gameView.TakeScreenshot(saveFileDialog.FileName);
			}
		}
	}
}
