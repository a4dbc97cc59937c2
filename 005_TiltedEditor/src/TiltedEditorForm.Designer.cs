namespace TiltedEditor
{
	partial class TiltedEditorForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TiltedEditorForm));
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripSeparator();
			this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem12 = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.undoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.redoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripSeparator();
			this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.duplicateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem13 = new System.Windows.Forms.ToolStripSeparator();
			this.reloadResourcesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.layersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.activeLayerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.activateTilemapMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.activateDoodadsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.activateScriptingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.activateCharactersMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.activateItemsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.activateLightingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.activatePrefabsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renderedLayersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renderTilemapMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renderDoodadsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renderScriptingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renderCharactersMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renderItemsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renderLightingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.renderPrefabsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.zoomToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
			this.renderModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.rmNormalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.rmShadowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.rmGlowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.rmAmbientOcclusionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.shortResourceNamesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showPhysicsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.hardShadowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ambientOcclusionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showTileBordersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.informationTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.minimapOverlayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.hideShadowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.actorRangesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showOriginToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showGridToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.useGridToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.gridSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.gridSizeMenuItem1o8 = new System.Windows.Forms.ToolStripMenuItem();
			this.gridSizeMenuItem1o4 = new System.Windows.Forms.ToolStripMenuItem();
			this.gridSizeMenuItem1o2 = new System.Windows.Forms.ToolStripMenuItem();
			this.gridSizeMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.gridSizeMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.gridSizeMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
			this.gridSizeMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
			this.gridSizeMenuItem16 = new System.Windows.Forms.ToolStripMenuItem();
			this.gridSizeMenuItem32 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.runGameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.rungameAtCamera = new System.Windows.Forms.ToolStripMenuItem();
			this.runWithToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.paladinToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.wizardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.rangerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.warlockToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.thiefToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.priestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.hideObjectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showAllObjectsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectobjectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.randomizeTilesetsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.optimizeObjectIDsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.simulatePhysicsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.uploadMapToSteamWorkshopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.statusLabelCoords = new System.Windows.Forms.ToolStripStatusLabel();
			this.layerTabControl = new System.Windows.Forms.TabControl();
			this.layerPageTilemap = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.brushErase = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.brushSize = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.brushAlpha = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.brushHardness = new System.Windows.Forms.NumericUpDown();
			this.panel1 = new System.Windows.Forms.Panel();
			this.tilemapListBox = new System.Windows.Forms.CheckedListBox();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.filterTilemaps = new System.Windows.Forms.ToolStripTextBox();
			this.filterTilemapsMods = new System.Windows.Forms.ToolStripButton();
			this.layerPageDoodads = new System.Windows.Forms.TabPage();
			this.panel2 = new System.Windows.Forms.Panel();
			this.doodadListBox = new System.Windows.Forms.ListBox();
			this.toolStrip2 = new System.Windows.Forms.ToolStrip();
			this.filterDoodads = new System.Windows.Forms.ToolStripTextBox();
			this.filterDoodadMods = new System.Windows.Forms.ToolStripButton();
			this.layerPageScripting = new System.Windows.Forms.TabPage();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.panel4 = new System.Windows.Forms.Panel();
			this.scriptingListBox = new System.Windows.Forms.ListBox();
			this.toolStrip3 = new System.Windows.Forms.ToolStrip();
			this.filterScripts = new System.Windows.Forms.ToolStripTextBox();
			this.nodeGroupBox = new System.Windows.Forms.GroupBox();
			this.nodeLb2 = new System.Windows.Forms.Label();
			this.nodeLb1 = new System.Windows.Forms.Label();
			this.nodeTriggerTimes = new System.Windows.Forms.NumericUpDown();
			this.nodeConnectionDelay = new System.Windows.Forms.NumericUpDown();
			this.nodeConnectionList = new System.Windows.Forms.ComboBox();
			this.nodeEnabled = new System.Windows.Forms.CheckBox();
			this.scriptPropertiesPanel = new System.Windows.Forms.Panel();
			this.layerPageCharacters = new System.Windows.Forms.TabPage();
			this.panel3 = new System.Windows.Forms.Panel();
			this.actorListBox = new System.Windows.Forms.ListBox();
			this.toolStrip4 = new System.Windows.Forms.ToolStrip();
			this.filterCharacters = new System.Windows.Forms.ToolStripTextBox();
			this.filterCharactersMods = new System.Windows.Forms.ToolStripButton();
			this.layerPageItems = new System.Windows.Forms.TabPage();
			this.itemListBox = new System.Windows.Forms.ListBox();
			this.toolStrip5 = new System.Windows.Forms.ToolStrip();
			this.filterItems = new System.Windows.Forms.ToolStripTextBox();
			this.filterItemMods = new System.Windows.Forms.ToolStripButton();
			this.layerPageLighting = new System.Windows.Forms.TabPage();
			this.label9 = new System.Windows.Forms.Label();
			this.shadowLength = new System.Windows.Forms.NumericUpDown();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.lightAddRange = new System.Windows.Forms.TrackBar();
			this.lightMulRange = new System.Windows.Forms.TrackBar();
			this.label8 = new System.Windows.Forms.Label();
			this.lightAddColor3 = new System.Windows.Forms.PictureBox();
			this.lightAddColor2 = new System.Windows.Forms.PictureBox();
			this.lightAddColor1 = new System.Windows.Forms.PictureBox();
			this.label7 = new System.Windows.Forms.Label();
			this.lightMulColor3 = new System.Windows.Forms.PictureBox();
			this.lightMulColor2 = new System.Windows.Forms.PictureBox();
			this.lightMulColor1 = new System.Windows.Forms.PictureBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.addColor = new System.Windows.Forms.PictureBox();
			this.ambientColor = new System.Windows.Forms.PictureBox();
			this.shadowColor = new System.Windows.Forms.PictureBox();
			this.layerPagePrefabs = new System.Windows.Forms.TabPage();
			this.prefabListBox = new System.Windows.Forms.ListBox();
			this.toolStrip6 = new System.Windows.Forms.ToolStrip();
			this.filterPrefabs = new System.Windows.Forms.ToolStripTextBox();
			this.filterPrefabsMods = new System.Windows.Forms.ToolStripButton();
			this.itemContext = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.openFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openLocationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pageSetupDialog1 = new System.Windows.Forms.PageSetupDialog();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.historyView = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.gameView = new TiltedEditor.TiltedEditorViewControl();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.levelScreenshotToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.menuStrip1.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.layerTabControl.SuspendLayout();
			this.layerPageTilemap.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.brushSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.brushAlpha)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.brushHardness)).BeginInit();
			this.panel1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.layerPageDoodads.SuspendLayout();
			this.panel2.SuspendLayout();
			this.toolStrip2.SuspendLayout();
			this.layerPageScripting.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.panel4.SuspendLayout();
			this.toolStrip3.SuspendLayout();
			this.nodeGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nodeTriggerTimes)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nodeConnectionDelay)).BeginInit();
			this.layerPageCharacters.SuspendLayout();
			this.panel3.SuspendLayout();
			this.toolStrip4.SuspendLayout();
			this.layerPageItems.SuspendLayout();
			this.toolStrip5.SuspendLayout();
			this.layerPageLighting.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.shadowLength)).BeginInit();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.lightAddRange)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lightMulRange)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lightAddColor3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lightAddColor2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lightAddColor1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lightMulColor3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lightMulColor2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lightMulColor1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.addColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ambientColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.shadowColor)).BeginInit();
			this.layerPagePrefabs.SuspendLayout();
			this.toolStrip6.SuspendLayout();
			this.itemContext.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.fileToolStripMenuItem,
			this.editToolStripMenuItem,
			this.layersToolStripMenuItem,
			this.showToolStripMenuItem,
			this.toolsToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(1165, 24);
			this.menuStrip1.TabIndex = 0;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.newToolStripMenuItem,
			this.openToolStripMenuItem,
			this.toolStripMenuItem11,
			this.saveToolStripMenuItem,
			this.saveAsToolStripMenuItem,
			this.toolStripMenuItem12,
			this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
			this.fileToolStripMenuItem.Text = "&File";
			// 
			// newToolStripMenuItem
			// 
			this.newToolStripMenuItem.Name = "newToolStripMenuItem";
			this.newToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.newToolStripMenuItem.Text = "&New";
			this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
			// 
			// openToolStripMenuItem
			// 
			this.openToolStripMenuItem.Name = "openToolStripMenuItem";
			this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
			this.openToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.openToolStripMenuItem.Text = "&Open...";
			this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
			// 
			// toolStripMenuItem11
			// 
			this.toolStripMenuItem11.Name = "toolStripMenuItem11";
			this.toolStripMenuItem11.Size = new System.Drawing.Size(192, 6);
			// 
			// saveToolStripMenuItem
			// 
			this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
			this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
			this.saveToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.saveToolStripMenuItem.Text = "&Save";
			this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
			// 
			// saveAsToolStripMenuItem
			// 
			this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
			this.saveAsToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
			| System.Windows.Forms.Keys.S)));
			this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.saveAsToolStripMenuItem.Text = "Save &As...";
			this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
			// 
			// toolStripMenuItem12
			// 
			this.toolStripMenuItem12.Name = "toolStripMenuItem12";
			this.toolStripMenuItem12.Size = new System.Drawing.Size(192, 6);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// editToolStripMenuItem
			// 
			this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.undoToolStripMenuItem,
			this.redoToolStripMenuItem,
			this.toolStripMenuItem10,
			this.copyToolStripMenuItem,
			this.pasteToolStripMenuItem,
			this.duplicateToolStripMenuItem,
			this.toolStripMenuItem13,
			this.reloadResourcesToolStripMenuItem});
			this.editToolStripMenuItem.Name = "editToolStripMenuItem";
			this.editToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
			this.editToolStripMenuItem.Text = "&Edit";
			// 
			// undoToolStripMenuItem
			// 
			this.undoToolStripMenuItem.Name = "undoToolStripMenuItem";
			this.undoToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Z)));
			this.undoToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
			this.undoToolStripMenuItem.Text = "&Undo";
			this.undoToolStripMenuItem.Click += new System.EventHandler(this.undoToolStripMenuItem_Click);
			// 
			// redoToolStripMenuItem
			// 
			this.redoToolStripMenuItem.Name = "redoToolStripMenuItem";
			this.redoToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Y)));
			this.redoToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
			this.redoToolStripMenuItem.Text = "&Redo";
			this.redoToolStripMenuItem.Click += new System.EventHandler(this.redoToolStripMenuItem_Click);
			// 
			// toolStripMenuItem10
			// 
			this.toolStripMenuItem10.Name = "toolStripMenuItem10";
			this.toolStripMenuItem10.Size = new System.Drawing.Size(204, 6);
			// 
			// copyToolStripMenuItem
			// 
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this.copyToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
			this.copyToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
			this.copyToolStripMenuItem.Text = "&Copy";
			this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
			// 
			// pasteToolStripMenuItem
			// 
			this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
			this.pasteToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
			this.pasteToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
			this.pasteToolStripMenuItem.Text = "&Paste";
			this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
			// 
			// duplicateToolStripMenuItem
			// 
			this.duplicateToolStripMenuItem.Name = "duplicateToolStripMenuItem";
			this.duplicateToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D)));
			this.duplicateToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
			this.duplicateToolStripMenuItem.Text = "&Duplicate";
			this.duplicateToolStripMenuItem.Click += new System.EventHandler(this.duplicateToolStripMenuItem_Click);
			// 
			// toolStripMenuItem13
			// 
			this.toolStripMenuItem13.Name = "toolStripMenuItem13";
			this.toolStripMenuItem13.Size = new System.Drawing.Size(204, 6);
			// 
			// reloadResourcesToolStripMenuItem
			// 
			this.reloadResourcesToolStripMenuItem.Name = "reloadResourcesToolStripMenuItem";
			this.reloadResourcesToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
			this.reloadResourcesToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
			this.reloadResourcesToolStripMenuItem.Text = "R&eload Resources";
			this.reloadResourcesToolStripMenuItem.Click += new System.EventHandler(this.reloadResourcesToolStripMenuItem_Click);
			// 
			// layersToolStripMenuItem
			// 
			this.layersToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.activeLayerToolStripMenuItem,
			this.renderedLayersToolStripMenuItem});
			this.layersToolStripMenuItem.Name = "layersToolStripMenuItem";
			this.layersToolStripMenuItem.Size = new System.Drawing.Size(52, 20);
			this.layersToolStripMenuItem.Text = "&Layers";
			// 
			// activeLayerToolStripMenuItem
			// 
			this.activeLayerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.activateTilemapMenuItem,
			this.activateDoodadsMenuItem,
			this.activateScriptingMenuItem,
			this.activateCharactersMenuItem,
			this.activateItemsMenuItem,
			this.activateLightingMenuItem,
			this.activatePrefabsMenuItem});
			this.activeLayerToolStripMenuItem.Name = "activeLayerToolStripMenuItem";
			this.activeLayerToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
			this.activeLayerToolStripMenuItem.Text = "&Active Layer";
			// 
			// activateTilemapMenuItem
			// 
			this.activateTilemapMenuItem.Name = "activateTilemapMenuItem";
			this.activateTilemapMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.D1)));
			this.activateTilemapMenuItem.Size = new System.Drawing.Size(166, 22);
			this.activateTilemapMenuItem.Text = "&Tilemap";
			// 
			// activateDoodadsMenuItem
			// 
			this.activateDoodadsMenuItem.Name = "activateDoodadsMenuItem";
			this.activateDoodadsMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.D2)));
			this.activateDoodadsMenuItem.Size = new System.Drawing.Size(166, 22);
			this.activateDoodadsMenuItem.Text = "&Doodads";
			// 
			// activateScriptingMenuItem
			// 
			this.activateScriptingMenuItem.Name = "activateScriptingMenuItem";
			this.activateScriptingMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.D3)));
			this.activateScriptingMenuItem.Size = new System.Drawing.Size(166, 22);
			this.activateScriptingMenuItem.Text = "&Scripting";
			// 
			// activateCharactersMenuItem
			// 
			this.activateCharactersMenuItem.Name = "activateCharactersMenuItem";
			this.activateCharactersMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.D4)));
			this.activateCharactersMenuItem.Size = new System.Drawing.Size(166, 22);
			this.activateCharactersMenuItem.Text = "&Characters";
			// 
			// activateItemsMenuItem
			// 
			this.activateItemsMenuItem.Name = "activateItemsMenuItem";
			this.activateItemsMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.D5)));
			this.activateItemsMenuItem.Size = new System.Drawing.Size(166, 22);
			this.activateItemsMenuItem.Text = "&Items";
			// 
			// activateLightingMenuItem
			// 
			this.activateLightingMenuItem.Name = "activateLightingMenuItem";
			this.activateLightingMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.D6)));
			this.activateLightingMenuItem.Size = new System.Drawing.Size(166, 22);
			this.activateLightingMenuItem.Text = "&Lighting";
			// 
			// activatePrefabsMenuItem
			// 
			this.activatePrefabsMenuItem.Name = "activatePrefabsMenuItem";
			this.activatePrefabsMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.D7)));
			this.activatePrefabsMenuItem.Size = new System.Drawing.Size(166, 22);
			this.activatePrefabsMenuItem.Text = "&Prefabs";
			// 
			// renderedLayersToolStripMenuItem
			// 
			this.renderedLayersToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.renderTilemapMenuItem,
			this.renderDoodadsMenuItem,
			this.renderScriptingMenuItem,
			this.renderCharactersMenuItem,
			this.renderItemsMenuItem,
			this.renderLightingMenuItem,
			this.renderPrefabsMenuItem});
			this.renderedLayersToolStripMenuItem.Name = "renderedLayersToolStripMenuItem";
			this.renderedLayersToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
			this.renderedLayersToolStripMenuItem.Text = "&Rendered Layers";
			// 
			// renderTilemapMenuItem
			// 
			this.renderTilemapMenuItem.Name = "renderTilemapMenuItem";
			this.renderTilemapMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.F1)));
			this.renderTilemapMenuItem.Size = new System.Drawing.Size(181, 22);
			this.renderTilemapMenuItem.Text = "&Tilemap";
			// 
			// renderDoodadsMenuItem
			// 
			this.renderDoodadsMenuItem.Name = "renderDoodadsMenuItem";
			this.renderDoodadsMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.F2)));
			this.renderDoodadsMenuItem.Size = new System.Drawing.Size(181, 22);
			this.renderDoodadsMenuItem.Text = "&Doodads";
			// 
			// renderScriptingMenuItem
			// 
			this.renderScriptingMenuItem.Name = "renderScriptingMenuItem";
			this.renderScriptingMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.F3)));
			this.renderScriptingMenuItem.Size = new System.Drawing.Size(181, 22);
			this.renderScriptingMenuItem.Text = "&Scripting";
			// 
			// renderCharactersMenuItem
			// 
			this.renderCharactersMenuItem.Name = "renderCharactersMenuItem";
			this.renderCharactersMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.F4)));
			this.renderCharactersMenuItem.Size = new System.Drawing.Size(181, 22);
			this.renderCharactersMenuItem.Text = "&Characters";
			// 
			// renderItemsMenuItem
			// 
			this.renderItemsMenuItem.Name = "renderItemsMenuItem";
			this.renderItemsMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.F5)));
			this.renderItemsMenuItem.Size = new System.Drawing.Size(181, 22);
			this.renderItemsMenuItem.Text = "&Items";
			// 
			// renderLightingMenuItem
			// 
			this.renderLightingMenuItem.Name = "renderLightingMenuItem";
			this.renderLightingMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.F6)));
			this.renderLightingMenuItem.Size = new System.Drawing.Size(181, 22);
			this.renderLightingMenuItem.Text = "&Lighting";
			// 
			// renderPrefabsMenuItem
			// 
			this.renderPrefabsMenuItem.Name = "renderPrefabsMenuItem";
			this.renderPrefabsMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.F7)));
			this.renderPrefabsMenuItem.Size = new System.Drawing.Size(181, 22);
			this.renderPrefabsMenuItem.Text = "&Prefabs";
			// 
			// showToolStripMenuItem
			// 
			this.showToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.zoomToolStripMenuItem1,
			this.renderModeToolStripMenuItem,
			this.shortResourceNamesToolStripMenuItem,
			this.showPhysicsToolStripMenuItem,
			this.hardShadowsToolStripMenuItem,
			this.ambientOcclusionToolStripMenuItem,
			this.showTileBordersToolStripMenuItem,
			this.informationTextToolStripMenuItem,
			this.minimapOverlayToolStripMenuItem,
			this.hideShadowsToolStripMenuItem,
			this.actorRangesToolStripMenuItem,
			this.showOriginToolStripMenuItem});
			this.showToolStripMenuItem.Name = "showToolStripMenuItem";
			this.showToolStripMenuItem.Size = new System.Drawing.Size(48, 20);
			this.showToolStripMenuItem.Text = "&Show";
			// 
			// zoomToolStripMenuItem1
			// 
			this.zoomToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripMenuItem2,
			this.toolStripMenuItem3,
			this.toolStripMenuItem4,
			this.toolStripMenuItem5,
			this.toolStripMenuItem6,
			this.toolStripMenuItem7,
			this.toolStripMenuItem8,
			this.toolStripMenuItem9});
			this.zoomToolStripMenuItem1.Name = "zoomToolStripMenuItem1";
			this.zoomToolStripMenuItem1.Size = new System.Drawing.Size(213, 22);
			this.zoomToolStripMenuItem1.Text = "&Zoom";
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(92, 22);
			this.toolStripMenuItem2.Text = "1";
			this.toolStripMenuItem2.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
			// 
			// toolStripMenuItem3
			// 
			this.toolStripMenuItem3.Name = "toolStripMenuItem3";
			this.toolStripMenuItem3.Size = new System.Drawing.Size(92, 22);
			this.toolStripMenuItem3.Text = "2";
			this.toolStripMenuItem3.Click += new System.EventHandler(this.toolStripMenuItem3_Click);
			// 
			// toolStripMenuItem4
			// 
			this.toolStripMenuItem4.Name = "toolStripMenuItem4";
			this.toolStripMenuItem4.Size = new System.Drawing.Size(92, 22);
			this.toolStripMenuItem4.Text = "4";
			this.toolStripMenuItem4.Click += new System.EventHandler(this.toolStripMenuItem4_Click);
			// 
			// toolStripMenuItem5
			// 
			this.toolStripMenuItem5.Name = "toolStripMenuItem5";
			this.toolStripMenuItem5.Size = new System.Drawing.Size(92, 22);
			this.toolStripMenuItem5.Text = "8";
			this.toolStripMenuItem5.Click += new System.EventHandler(this.toolStripMenuItem5_Click);
			// 
			// toolStripMenuItem6
			// 
			this.toolStripMenuItem6.Name = "toolStripMenuItem6";
			this.toolStripMenuItem6.Size = new System.Drawing.Size(92, 22);
			this.toolStripMenuItem6.Text = "16";
			this.toolStripMenuItem6.Click += new System.EventHandler(this.toolStripMenuItem6_Click);
			// 
			// toolStripMenuItem7
			// 
			this.toolStripMenuItem7.Name = "toolStripMenuItem7";
			this.toolStripMenuItem7.Size = new System.Drawing.Size(92, 22);
			this.toolStripMenuItem7.Text = "32";
			this.toolStripMenuItem7.Click += new System.EventHandler(this.toolStripMenuItem7_Click);
			// 
			// toolStripMenuItem8
			// 
			this.toolStripMenuItem8.Name = "toolStripMenuItem8";
			this.toolStripMenuItem8.Size = new System.Drawing.Size(92, 22);
			this.toolStripMenuItem8.Text = "64";
			this.toolStripMenuItem8.Click += new System.EventHandler(this.toolStripMenuItem8_Click);
			// 
			// toolStripMenuItem9
			// 
			this.toolStripMenuItem9.Name = "toolStripMenuItem9";
			this.toolStripMenuItem9.Size = new System.Drawing.Size(92, 22);
			this.toolStripMenuItem9.Text = "128";
			this.toolStripMenuItem9.Click += new System.EventHandler(this.toolStripMenuItem9_Click);
			// 
			// renderModeToolStripMenuItem
			// 
			this.renderModeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.rmNormalToolStripMenuItem,
			this.rmShadowsToolStripMenuItem,
			this.rmGlowToolStripMenuItem,
			this.rmAmbientOcclusionToolStripMenuItem});
			this.renderModeToolStripMenuItem.Name = "renderModeToolStripMenuItem";
			this.renderModeToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.renderModeToolStripMenuItem.Text = "&Render mode";
			// 
			// rmNormalToolStripMenuItem
			// 
			this.rmNormalToolStripMenuItem.Name = "rmNormalToolStripMenuItem";
			this.rmNormalToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
			this.rmNormalToolStripMenuItem.Text = "&Normal";
			this.rmNormalToolStripMenuItem.Click += new System.EventHandler(this.rmNormalToolStripMenuItem_Click);
			// 
			// rmShadowsToolStripMenuItem
			// 
			this.rmShadowsToolStripMenuItem.Name = "rmShadowsToolStripMenuItem";
			this.rmShadowsToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
			this.rmShadowsToolStripMenuItem.Text = "&Shadows";
			this.rmShadowsToolStripMenuItem.Click += new System.EventHandler(this.rmShadowsToolStripMenuItem_Click);
			// 
			// rmGlowToolStripMenuItem
			// 
			this.rmGlowToolStripMenuItem.Name = "rmGlowToolStripMenuItem";
			this.rmGlowToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
			this.rmGlowToolStripMenuItem.Text = "&Glow";
			this.rmGlowToolStripMenuItem.Click += new System.EventHandler(this.rmGlowToolStripMenuItem_Click);
			// 
			// rmAmbientOcclusionToolStripMenuItem
			// 
			this.rmAmbientOcclusionToolStripMenuItem.Name = "rmAmbientOcclusionToolStripMenuItem";
			this.rmAmbientOcclusionToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
			this.rmAmbientOcclusionToolStripMenuItem.Text = "&Ambient occlusion";
			this.rmAmbientOcclusionToolStripMenuItem.Click += new System.EventHandler(this.rmAmbientOcclusionToolStripMenuItem_Click);
			// 
			// shortResourceNamesToolStripMenuItem
			// 
			this.shortResourceNamesToolStripMenuItem.Name = "shortResourceNamesToolStripMenuItem";
			this.shortResourceNamesToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F10;
			this.shortResourceNamesToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.shortResourceNamesToolStripMenuItem.Text = "Short resource &names";
			this.shortResourceNamesToolStripMenuItem.Click += new System.EventHandler(this.shortResourceNamesToolStripMenuItem_Click);
			// 
			// showPhysicsToolStripMenuItem
			// 
			this.showPhysicsToolStripMenuItem.CheckOnClick = true;
			this.showPhysicsToolStripMenuItem.Name = "showPhysicsToolStripMenuItem";
			this.showPhysicsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F1;
			this.showPhysicsToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.showPhysicsToolStripMenuItem.Text = "Show &physics";
			// 
			// hardShadowsToolStripMenuItem
			// 
			this.hardShadowsToolStripMenuItem.CheckOnClick = true;
			this.hardShadowsToolStripMenuItem.Name = "hardShadowsToolStripMenuItem";
			this.hardShadowsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F2;
			this.hardShadowsToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.hardShadowsToolStripMenuItem.Text = "Hard &shadows";
			// 
			// ambientOcclusionToolStripMenuItem
			// 
			this.ambientOcclusionToolStripMenuItem.Checked = true;
			this.ambientOcclusionToolStripMenuItem.CheckOnClick = true;
			this.ambientOcclusionToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ambientOcclusionToolStripMenuItem.Name = "ambientOcclusionToolStripMenuItem";
			this.ambientOcclusionToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F3;
			this.ambientOcclusionToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.ambientOcclusionToolStripMenuItem.Text = "&Ambient occlusion";
			// 
			// showTileBordersToolStripMenuItem
			// 
			this.showTileBordersToolStripMenuItem.Checked = true;
			this.showTileBordersToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.showTileBordersToolStripMenuItem.Name = "showTileBordersToolStripMenuItem";
			this.showTileBordersToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F4;
			this.showTileBordersToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.showTileBordersToolStripMenuItem.Text = "Show tile &borders";
			this.showTileBordersToolStripMenuItem.Click += new System.EventHandler(this.showTileBordersToolStripMenuItem_Click);
			// 
			// informationTextToolStripMenuItem
			// 
			this.informationTextToolStripMenuItem.CheckOnClick = true;
			this.informationTextToolStripMenuItem.Name = "informationTextToolStripMenuItem";
			this.informationTextToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
			this.informationTextToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.informationTextToolStripMenuItem.Text = "&Information text";
			// 
			// minimapOverlayToolStripMenuItem
			// 
			this.minimapOverlayToolStripMenuItem.CheckOnClick = true;
			this.minimapOverlayToolStripMenuItem.Name = "minimapOverlayToolStripMenuItem";
			this.minimapOverlayToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F6;
			this.minimapOverlayToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.minimapOverlayToolStripMenuItem.Text = "&Minimap overlay";
			// 
			// hideShadowsToolStripMenuItem
			// 
			this.hideShadowsToolStripMenuItem.CheckOnClick = true;
			this.hideShadowsToolStripMenuItem.Name = "hideShadowsToolStripMenuItem";
			this.hideShadowsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F7;
			this.hideShadowsToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.hideShadowsToolStripMenuItem.Text = "&Hide shadows";
			// 
			// actorRangesToolStripMenuItem
			// 
			this.actorRangesToolStripMenuItem.CheckOnClick = true;
			this.actorRangesToolStripMenuItem.Name = "actorRangesToolStripMenuItem";
			this.actorRangesToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F8;
			this.actorRangesToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.actorRangesToolStripMenuItem.Text = "A&ctor ranges";
			// 
			// showOriginToolStripMenuItem
			// 
			this.showOriginToolStripMenuItem.Checked = true;
			this.showOriginToolStripMenuItem.CheckOnClick = true;
			this.showOriginToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.showOriginToolStripMenuItem.Name = "showOriginToolStripMenuItem";
			this.showOriginToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F9;
			this.showOriginToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
			this.showOriginToolStripMenuItem.Text = "Show origin";
			// 
			// toolsToolStripMenuItem
			// 
			this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.showGridToolStripMenuItem,
			this.useGridToolStripMenuItem,
			this.gridSizeToolStripMenuItem,
			this.toolStripMenuItem1,
			this.runGameToolStripMenuItem,
			this.rungameAtCamera,
			this.runWithToolStripMenuItem,
			this.hideObjectToolStripMenuItem,
			this.showAllObjectsToolStripMenuItem,
			this.selectobjectToolStripMenuItem,
			this.randomizeTilesetsToolStripMenuItem,
			this.optimizeObjectIDsToolStripMenuItem,
			this.simulatePhysicsToolStripMenuItem,
			this.toolStripSeparator1,
			this.uploadMapToSteamWorkshopToolStripMenuItem,
			this.toolStripSeparator2,
			this.levelScreenshotToolStripMenuItem});
			this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
			this.toolsToolStripMenuItem.Size = new System.Drawing.Size(48, 20);
			this.toolsToolStripMenuItem.Text = "&Tools";
			// 
			// showGridToolStripMenuItem
			// 
			this.showGridToolStripMenuItem.CheckOnClick = true;
			this.showGridToolStripMenuItem.Name = "showGridToolStripMenuItem";
			this.showGridToolStripMenuItem.ShortcutKeyDisplayString = "0";
			this.showGridToolStripMenuItem.Size = new System.Drawing.Size(265, 22);
			this.showGridToolStripMenuItem.Text = "&Show Grid";
			// 
			// useGridToolStripMenuItem
			// 
			this.useGridToolStripMenuItem.Checked = true;
			this.useGridToolStripMenuItem.CheckOnClick = true;
			this.useGridToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.useGridToolStripMenuItem.Name = "useGridToolStripMenuItem";
			this.useGridToolStripMenuItem.Size = new System.Drawing.Size(265, 22);
			this.useGridToolStripMenuItem.Text = "&Use Grid";
			// 
			// gridSizeToolStripMenuItem
			// 
			this.gridSizeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.gridSizeMenuItem1o8,
			this.gridSizeMenuItem1o4,
			this.gridSizeMenuItem1o2,
			this.gridSizeMenuItem1,
			this.gridSizeMenuItem2,
			this.gridSizeMenuItem4,
			this.gridSizeMenuItem8,
			this.gridSizeMenuItem16,
			this.gridSizeMenuItem32});
			this.gridSizeToolStripMenuItem.Name = "gridSizeToolStripMenuItem";
			this.gridSizeToolStripMenuItem.Size = new System.Drawing.Size(265, 22);
			this.gridSizeToolStripMenuItem.Text = "Grid &Size";
			// 
			// gridSizeMenuItem1o8
			// 
			this.gridSizeMenuItem1o8.Name = "gridSizeMenuItem1o8";
			this.gridSizeMenuItem1o8.ShortcutKeyDisplayString = "1";
			this.gridSizeMenuItem1o8.Size = new System.Drawing.Size(104, 22);
			this.gridSizeMenuItem1o8.Text = "1/8";
			this.gridSizeMenuItem1o8.Click += new System.EventHandler(this.gridSizeMenuItem1o8_Click);
			// 
			// gridSizeMenuItem1o4
			// 
			this.gridSizeMenuItem1o4.Name = "gridSizeMenuItem1o4";
			this.gridSizeMenuItem1o4.ShortcutKeyDisplayString = "2";
			this.gridSizeMenuItem1o4.Size = new System.Drawing.Size(104, 22);
			this.gridSizeMenuItem1o4.Text = "1/4";
			this.gridSizeMenuItem1o4.Click += new System.EventHandler(this.gridSizeMenuItem1o4_Click);
			// 
			// gridSizeMenuItem1o2
			// 
			this.gridSizeMenuItem1o2.Name = "gridSizeMenuItem1o2";
			this.gridSizeMenuItem1o2.ShortcutKeyDisplayString = "3";
			this.gridSizeMenuItem1o2.Size = new System.Drawing.Size(104, 22);
			this.gridSizeMenuItem1o2.Text = "1/2";
			this.gridSizeMenuItem1o2.Click += new System.EventHandler(this.gridSizeMenuItem1o2_Click);
			// 
			// gridSizeMenuItem1
			// 
			this.gridSizeMenuItem1.Checked = true;
			this.gridSizeMenuItem1.CheckState = System.Windows.Forms.CheckState.Checked;
			this.gridSizeMenuItem1.Name = "gridSizeMenuItem1";
			this.gridSizeMenuItem1.ShortcutKeyDisplayString = "4";
			this.gridSizeMenuItem1.Size = new System.Drawing.Size(104, 22);
			this.gridSizeMenuItem1.Text = "1";
			this.gridSizeMenuItem1.Click += new System.EventHandler(this.gridSizeMenuItem1_Click);
			// 
			// gridSizeMenuItem2
			// 
			this.gridSizeMenuItem2.Name = "gridSizeMenuItem2";
			this.gridSizeMenuItem2.ShortcutKeyDisplayString = "5";
			this.gridSizeMenuItem2.Size = new System.Drawing.Size(104, 22);
			this.gridSizeMenuItem2.Text = "2";
			this.gridSizeMenuItem2.Click += new System.EventHandler(this.gridSizeMenuItem2_Click);
			// 
			// gridSizeMenuItem4
			// 
			this.gridSizeMenuItem4.Name = "gridSizeMenuItem4";
			this.gridSizeMenuItem4.ShortcutKeyDisplayString = "6";
			this.gridSizeMenuItem4.Size = new System.Drawing.Size(104, 22);
			this.gridSizeMenuItem4.Text = "4";
			this.gridSizeMenuItem4.Click += new System.EventHandler(this.gridSizeMenuItem4_Click);
			// 
			// gridSizeMenuItem8
			// 
			this.gridSizeMenuItem8.Name = "gridSizeMenuItem8";
			this.gridSizeMenuItem8.ShortcutKeyDisplayString = "7";
			this.gridSizeMenuItem8.Size = new System.Drawing.Size(104, 22);
			this.gridSizeMenuItem8.Text = "8";
			this.gridSizeMenuItem8.Click += new System.EventHandler(this.gridSizeMenuItem8_Click);
			// 
			// gridSizeMenuItem16
			// 
			this.gridSizeMenuItem16.Name = "gridSizeMenuItem16";
			this.gridSizeMenuItem16.ShortcutKeyDisplayString = "8";
			this.gridSizeMenuItem16.Size = new System.Drawing.Size(104, 22);
			this.gridSizeMenuItem16.Text = "16";
			this.gridSizeMenuItem16.Click += new System.EventHandler(this.gridSizeMenuItem16_Click);
			// 
			// gridSizeMenuItem32
			// 
			this.gridSizeMenuItem32.Name = "gridSizeMenuItem32";
			this.gridSizeMenuItem32.ShortcutKeyDisplayString = "9";
			this.gridSizeMenuItem32.Size = new System.Drawing.Size(104, 22);
			this.gridSizeMenuItem32.Text = "32";
			this.gridSizeMenuItem32.Click += new System.EventHandler(this.gridSizeMenuItem32_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(262, 6);
			// 
			// runGameToolStripMenuItem
			// 
			this.runGameToolStripMenuItem.Name = "runGameToolStripMenuItem";
			this.runGameToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.T)));
			this.runGameToolStripMenuItem.Size = new System.Drawing.Size(265, 22);
			this.runGameToolStripMenuItem.Text = "&Run game...";
			this.runGameToolStripMenuItem.Click += new System.EventHandler(this.runGameToolStripMenuItem_Click);
			// 
			// rungameAtCamera
			// 
			this.rungameAtCamera.Name = "rungameAtCamera";
			this.rungameAtCamera.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
			| System.Windows.Forms.Keys.T)));
			this.rungameAtCamera.Size = new System.Drawing.Size(265, 22);
			this.rungameAtCamera.Text = "Run &game at camera...";
			this.rungameAtCamera.Click += new System.EventHandler(this.rungameAtCamera_Click);
			// 
			// runWithToolStripMenuItem
			// 
			this.runWithToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.paladinToolStripMenuItem,
			this.wizardToolStripMenuItem,
			this.rangerToolStripMenuItem,
			this.warlockToolStripMenuItem,
			this.thiefToolStripMenuItem,
			this.priestToolStripMenuItem});
			this.runWithToolStripMenuItem.Name = "runWithToolStripMenuItem";
			this.runWithToolStripMenuItem.Size = new System.Drawing.Size(265, 22);
			this.runWithToolStripMenuItem.Text = "P&lay as";
			// 
			// paladinToolStripMenuItem
			// 
			this.paladinToolStripMenuItem.Checked = true;
			this.paladinToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.paladinToolStripMenuItem.Name = "paladinToolStripMenuItem";
			this.paladinToolStripMenuItem.Size = new System.Drawing.Size(117, 22);
			this.paladinToolStripMenuItem.Text = "&Paladin";
			this.paladinToolStripMenuItem.Click += new System.EventHandler(this.paladinToolStripMenuItem_Click);
			// 
			// wizardToolStripMenuItem
			// 
			this.wizardToolStripMenuItem.Name = "wizardToolStripMenuItem";
			this.wizardToolStripMenuItem.Size = new System.Drawing.Size(117, 22);
			this.wizardToolStripMenuItem.Text = "&Wizard";
			this.wizardToolStripMenuItem.Click += new System.EventHandler(this.wizardToolStripMenuItem_Click);
			// 
			// rangerToolStripMenuItem
			// 
			this.rangerToolStripMenuItem.Name = "rangerToolStripMenuItem";
			this.rangerToolStripMenuItem.Size = new System.Drawing.Size(117, 22);
			this.rangerToolStripMenuItem.Text = "&Ranger";
			this.rangerToolStripMenuItem.Click += new System.EventHandler(this.rangerToolStripMenuItem_Click);
			// 
			// warlockToolStripMenuItem
			// 
			this.warlockToolStripMenuItem.Name = "warlockToolStripMenuItem";
			this.warlockToolStripMenuItem.Size = new System.Drawing.Size(117, 22);
			this.warlockToolStripMenuItem.Text = "W&arlock";
			this.warlockToolStripMenuItem.Click += new System.EventHandler(this.warlockToolStripMenuItem_Click);
			// 
			// thiefToolStripMenuItem
			// 
			this.thiefToolStripMenuItem.Name = "thiefToolStripMenuItem";
			this.thiefToolStripMenuItem.Size = new System.Drawing.Size(117, 22);
			this.thiefToolStripMenuItem.Text = "&Thief";
			this.thiefToolStripMenuItem.Click += new System.EventHandler(this.thiefToolStripMenuItem_Click);
			// 
			// priestToolStripMenuItem
			// 
			this.priestToolStripMenuItem.Name = "priestToolStripMenuItem";
			this.priestToolStripMenuItem.Size = new System.Drawing.Size(117, 22);
			this.priestToolStripMenuItem.Text = "Pr&iest";
			this.priestToolStripMenuItem.Click += new System.EventHandler(this.priestToolStripMenuItem_Click);
			// 
			// hideObjectToolStripMenuItem
			// 
			this.hideObjectToolStripMenuItem.Name = "hideObjectToolStripMenuItem";
			this.hideObjectToolStripMenuItem.ShortcutKeyDisplayString = "H";
			this.hideObjectToolStripMenuItem.Size = new System.Drawing.Size(265, 22);
			this.hideObjectToolStripMenuItem.Text = "&Hide object";
			this.hideObjectToolStripMenuItem.Click += new System.EventHandler(this.hideObjectToolStripMenuItem_Click);
			// 
			// showAllObjectsToolStripMenuItem
			// 
			this.showAllObjectsToolStripMenuItem.Name = "showAllObjectsToolStripMenuItem";
			this.showAllObjectsToolStripMenuItem.ShortcutKeyDisplayString = "Shift+H";
			this.showAllObjectsToolStripMenuItem.Size = new System.Drawing.Size(265, 22);
			this.showAllObjectsToolStripMenuItem.Text = "Show &all objects";
			this.showAllObjectsToolStripMenuItem.Click += new System.EventHandler(this.showAllObjectsToolStripMenuItem_Click);
			// 
			// selectobjectToolStripMenuItem
			// 
			this.selectobjectToolStripMenuItem.Name = "selectobjectToolStripMenuItem";
			this.selectobjectToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Alt) 
			| System.Windows.Forms.Keys.S)));
			this.selectobjectToolStripMenuItem.Size = new System.Drawing.Size(265, 22);
			this.selectobjectToolStripMenuItem.Text = "Select &object...";
			this.selectobjectToolStripMenuItem.Click += new System.EventHandler(this.selectobjectToolStripMenuItem_Click);
			// 
			// randomizeTilesetsToolStripMenuItem
			// 
			this.randomizeTilesetsToolStripMenuItem.Name = "randomizeTilesetsToolStripMenuItem";
			this.randomizeTilesetsToolStripMenuItem.Size = new System.Drawing.Size(265, 22);
			this.randomizeTilesetsToolStripMenuItem.Text = "Randomi&ze tiles";
			this.randomizeTilesetsToolStripMenuItem.Click += new System.EventHandler(this.randomizeTilesetsToolStripMenuItem_Click);
			// 
			// optimizeObjectIDsToolStripMenuItem
			// 
			this.optimizeObjectIDsToolStripMenuItem.Name = "optimizeObjectIDsToolStripMenuItem";
			this.optimizeObjectIDsToolStripMenuItem.Size = new System.Drawing.Size(265, 22);
			this.optimizeObjectIDsToolStripMenuItem.Text = "&Optimize object IDs";
			this.optimizeObjectIDsToolStripMenuItem.Click += new System.EventHandler(this.optimizeObjectIDsToolStripMenuItem_Click);
			// 
			// simulatePhysicsToolStripMenuItem
			// 
			this.simulatePhysicsToolStripMenuItem.Checked = true;
			this.simulatePhysicsToolStripMenuItem.CheckOnClick = true;
			this.simulatePhysicsToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.simulatePhysicsToolStripMenuItem.Name = "simulatePhysicsToolStripMenuItem";
			this.simulatePhysicsToolStripMenuItem.Size = new System.Drawing.Size(265, 22);
			this.simulatePhysicsToolStripMenuItem.Text = "Simulate &physics";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(262, 6);
			// 
			// uploadMapToSteamWorkshopToolStripMenuItem
			// 
			this.uploadMapToSteamWorkshopToolStripMenuItem.Name = "uploadMapToSteamWorkshopToolStripMenuItem";
			this.uploadMapToSteamWorkshopToolStripMenuItem.Size = new System.Drawing.Size(265, 22);
			this.uploadMapToSteamWorkshopToolStripMenuItem.Text = "Upload map to Steam Workshop...";
			this.uploadMapToSteamWorkshopToolStripMenuItem.Click += new System.EventHandler(this.uploadMapToSteamWorkshopToolStripMenuItem_Click);
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.statusLabelCoords});
			this.statusStrip1.Location = new System.Drawing.Point(0, 677);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(1165, 22);
			this.statusStrip1.TabIndex = 1;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// statusLabelCoords
			// 
			this.statusLabelCoords.Name = "statusLabelCoords";
			this.statusLabelCoords.Size = new System.Drawing.Size(43, 17);
			this.statusLabelCoords.Text = "            ";
			// 
			// layerTabControl
			// 
			this.layerTabControl.Controls.Add(this.layerPageTilemap);
			this.layerTabControl.Controls.Add(this.layerPageDoodads);
			this.layerTabControl.Controls.Add(this.layerPageScripting);
			this.layerTabControl.Controls.Add(this.layerPageCharacters);
			this.layerTabControl.Controls.Add(this.layerPageItems);
			this.layerTabControl.Controls.Add(this.layerPageLighting);
			this.layerTabControl.Controls.Add(this.layerPagePrefabs);
			this.layerTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layerTabControl.Location = new System.Drawing.Point(842, 3);
			this.layerTabControl.Multiline = true;
			this.layerTabControl.Name = "layerTabControl";
			this.layerTabControl.SelectedIndex = 0;
			this.layerTabControl.Size = new System.Drawing.Size(320, 647);
			this.layerTabControl.TabIndex = 0;
			this.layerTabControl.SelectedIndexChanged += new System.EventHandler(this.layerTabControl_SelectedIndexChanged);
			// 
			// layerPageTilemap
			// 
			this.layerPageTilemap.Controls.Add(this.groupBox1);
			this.layerPageTilemap.Controls.Add(this.panel1);
			this.layerPageTilemap.Location = new System.Drawing.Point(4, 40);
			this.layerPageTilemap.Name = "layerPageTilemap";
			this.layerPageTilemap.Padding = new System.Windows.Forms.Padding(3);
			this.layerPageTilemap.Size = new System.Drawing.Size(312, 603);
			this.layerPageTilemap.TabIndex = 0;
			this.layerPageTilemap.Tag = "tilemap";
			this.layerPageTilemap.Text = "Tilemap";
			this.layerPageTilemap.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.brushErase);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.brushSize);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.brushAlpha);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.brushHardness);
			this.groupBox1.Location = new System.Drawing.Point(6, 403);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(136, 123);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Brush";
			// 
			// brushErase
			// 
			this.brushErase.AutoSize = true;
			this.brushErase.Location = new System.Drawing.Point(37, 95);
			this.brushErase.Name = "brushErase";
			this.brushErase.Size = new System.Drawing.Size(53, 17);
			this.brushErase.TabIndex = 4;
			this.brushErase.Text = "Erase";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(14, 21);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(27, 13);
			this.label3.TabIndex = 6;
			this.label3.Text = "Size";
			// 
			// brushSize
			// 
			this.brushSize.Location = new System.Drawing.Point(72, 19);
			this.brushSize.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.brushSize.Name = "brushSize";
			this.brushSize.Size = new System.Drawing.Size(50, 20);
			this.brushSize.TabIndex = 1;
			this.brushSize.Value = new decimal(new int[] {
			5,
			0,
			0,
			0});
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(14, 71);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(34, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "Alpha";
			// 
			// brushAlpha
			// 
			this.brushAlpha.Location = new System.Drawing.Point(72, 69);
			this.brushAlpha.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.brushAlpha.Name = "brushAlpha";
			this.brushAlpha.Size = new System.Drawing.Size(50, 20);
			this.brushAlpha.TabIndex = 3;
			this.brushAlpha.Value = new decimal(new int[] {
			100,
			0,
			0,
			0});
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(14, 45);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(52, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Hardness";
			// 
			// brushHardness
			// 
			this.brushHardness.Location = new System.Drawing.Point(72, 43);
			this.brushHardness.Name = "brushHardness";
			this.brushHardness.Size = new System.Drawing.Size(50, 20);
			this.brushHardness.TabIndex = 2;
			this.brushHardness.Value = new decimal(new int[] {
			100,
			0,
			0,
			0});
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.tilemapListBox);
			this.panel1.Controls.Add(this.toolStrip1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(3, 3);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(306, 394);
			this.panel1.TabIndex = 0;
			// 
			// tilemapListBox
			// 
			this.tilemapListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tilemapListBox.FormattingEnabled = true;
			this.tilemapListBox.Location = new System.Drawing.Point(0, 25);
			this.tilemapListBox.Name = "tilemapListBox";
			this.tilemapListBox.Size = new System.Drawing.Size(306, 369);
			this.tilemapListBox.TabIndex = 1;
			this.tilemapListBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listBoxMouseDown);
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.filterTilemaps,
			this.filterTilemapsMods});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(306, 25);
			this.toolStrip1.TabIndex = 0;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// filterTilemaps
			// 
			this.filterTilemaps.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.filterTilemaps.Name = "filterTilemaps";
			this.filterTilemaps.Size = new System.Drawing.Size(150, 25);
			this.filterTilemaps.TextChanged += new System.EventHandler(this.filterTilemaps_TextChanged);
			// 
			// filterTilemapsMods
			// 
			this.filterTilemapsMods.CheckOnClick = true;
			this.filterTilemapsMods.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.filterTilemapsMods.Image = ((System.Drawing.Image)(resources.GetObject("filterTilemapsMods.Image")));
			this.filterTilemapsMods.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.filterTilemapsMods.Name = "filterTilemapsMods";
			this.filterTilemapsMods.Size = new System.Drawing.Size(23, 22);
			this.filterTilemapsMods.ToolTipText = "Only show modification items";
			this.filterTilemapsMods.CheckStateChanged += new System.EventHandler(this.filterTilemapsMods_CheckStateChanged);
			// 
			// layerPageDoodads
			// 
			this.layerPageDoodads.Controls.Add(this.panel2);
			this.layerPageDoodads.Location = new System.Drawing.Point(4, 40);
			this.layerPageDoodads.Name = "layerPageDoodads";
			this.layerPageDoodads.Padding = new System.Windows.Forms.Padding(3);
			this.layerPageDoodads.Size = new System.Drawing.Size(312, 603);
			this.layerPageDoodads.TabIndex = 1;
			this.layerPageDoodads.Tag = "doodads";
			this.layerPageDoodads.Text = "Doodads";
			this.layerPageDoodads.UseVisualStyleBackColor = true;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.doodadListBox);
			this.panel2.Controls.Add(this.toolStrip2);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(3, 3);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(306, 597);
			this.panel2.TabIndex = 1;
			// 
			// doodadListBox
			// 
			this.doodadListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.doodadListBox.FormattingEnabled = true;
			this.doodadListBox.Location = new System.Drawing.Point(0, 25);
			this.doodadListBox.Name = "doodadListBox";
			this.doodadListBox.Size = new System.Drawing.Size(306, 572);
			this.doodadListBox.TabIndex = 1;
			this.doodadListBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listBoxMouseDown);
			// 
			// toolStrip2
			// 
			this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.filterDoodads,
			this.filterDoodadMods});
			this.toolStrip2.Location = new System.Drawing.Point(0, 0);
			this.toolStrip2.Name = "toolStrip2";
			this.toolStrip2.Size = new System.Drawing.Size(306, 25);
			this.toolStrip2.TabIndex = 0;
			this.toolStrip2.Text = "toolStrip2";
			// 
			// filterDoodads
			// 
			this.filterDoodads.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.filterDoodads.Name = "filterDoodads";
			this.filterDoodads.Size = new System.Drawing.Size(150, 25);
			this.filterDoodads.TextChanged += new System.EventHandler(this.filterDoodads_TextChanged);
			// 
			// filterDoodadMods
			// 
			this.filterDoodadMods.CheckOnClick = true;
			this.filterDoodadMods.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.filterDoodadMods.Image = ((System.Drawing.Image)(resources.GetObject("filterDoodadMods.Image")));
			this.filterDoodadMods.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.filterDoodadMods.Name = "filterDoodadMods";
			this.filterDoodadMods.Size = new System.Drawing.Size(23, 22);
			this.filterDoodadMods.ToolTipText = "Only show modification items";
			this.filterDoodadMods.CheckStateChanged += new System.EventHandler(this.filterDoodadMods_CheckStateChanged);
			// 
			// layerPageScripting
			// 
			this.layerPageScripting.Controls.Add(this.tableLayoutPanel2);
			this.layerPageScripting.Location = new System.Drawing.Point(4, 40);
			this.layerPageScripting.Name = "layerPageScripting";
			this.layerPageScripting.Size = new System.Drawing.Size(312, 603);
			this.layerPageScripting.TabIndex = 4;
			this.layerPageScripting.Tag = "scripting";
			this.layerPageScripting.Text = "Scripting";
			this.layerPageScripting.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.ColumnCount = 1;
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel2.Controls.Add(this.panel4, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.nodeGroupBox, 0, 1);
			this.tableLayoutPanel2.Controls.Add(this.scriptPropertiesPanel, 0, 2);
			this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 3;
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 85F));
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 282F));
			this.tableLayoutPanel2.Size = new System.Drawing.Size(312, 603);
			this.tableLayoutPanel2.TabIndex = 0;
			// 
			// panel4
			// 
			this.panel4.Controls.Add(this.scriptingListBox);
			this.panel4.Controls.Add(this.toolStrip3);
			this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel4.Location = new System.Drawing.Point(3, 3);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(306, 230);
			this.panel4.TabIndex = 9;
			// 
			// scriptingListBox
			// 
			this.scriptingListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.scriptingListBox.FormattingEnabled = true;
			this.scriptingListBox.Location = new System.Drawing.Point(0, 25);
			this.scriptingListBox.Name = "scriptingListBox";
			this.scriptingListBox.Size = new System.Drawing.Size(306, 205);
			this.scriptingListBox.TabIndex = 1;
			// 
			// toolStrip3
			// 
			this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.filterScripts});
			this.toolStrip3.Location = new System.Drawing.Point(0, 0);
			this.toolStrip3.Name = "toolStrip3";
			this.toolStrip3.Size = new System.Drawing.Size(306, 25);
			this.toolStrip3.TabIndex = 2;
			this.toolStrip3.Text = "toolStrip3";
			// 
			// filterScripts
			// 
			this.filterScripts.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.filterScripts.Name = "filterScripts";
			this.filterScripts.Size = new System.Drawing.Size(150, 25);
			this.filterScripts.TextChanged += new System.EventHandler(this.filterScripts_TextChanged);
			// 
			// nodeGroupBox
			// 
			this.nodeGroupBox.Controls.Add(this.nodeLb2);
			this.nodeGroupBox.Controls.Add(this.nodeLb1);
			this.nodeGroupBox.Controls.Add(this.nodeTriggerTimes);
			this.nodeGroupBox.Controls.Add(this.nodeConnectionDelay);
			this.nodeGroupBox.Controls.Add(this.nodeConnectionList);
			this.nodeGroupBox.Controls.Add(this.nodeEnabled);
			this.nodeGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.nodeGroupBox.Location = new System.Drawing.Point(3, 239);
			this.nodeGroupBox.Name = "nodeGroupBox";
			this.nodeGroupBox.Size = new System.Drawing.Size(306, 79);
			this.nodeGroupBox.TabIndex = 0;
			this.nodeGroupBox.TabStop = false;
			// 
			// nodeLb2
			// 
			this.nodeLb2.AutoSize = true;
			this.nodeLb2.Location = new System.Drawing.Point(221, 20);
			this.nodeLb2.Name = "nodeLb2";
			this.nodeLb2.Size = new System.Drawing.Size(64, 13);
			this.nodeLb2.TabIndex = 8;
			this.nodeLb2.Text = "(-1 = infinite)";
			// 
			// nodeLb1
			// 
			this.nodeLb1.AutoSize = true;
			this.nodeLb1.Location = new System.Drawing.Point(97, 20);
			this.nodeLb1.Name = "nodeLb1";
			this.nodeLb1.Size = new System.Drawing.Size(67, 13);
			this.nodeLb1.TabIndex = 7;
			this.nodeLb1.Text = "Trigger times";
			// 
			// nodeTriggerTimes
			// 
			this.nodeTriggerTimes.Enabled = false;
			this.nodeTriggerTimes.Location = new System.Drawing.Point(169, 18);
			this.nodeTriggerTimes.Maximum = new decimal(new int[] {
			1000,
			0,
			0,
			0});
			this.nodeTriggerTimes.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			-2147483648});
			this.nodeTriggerTimes.Name = "nodeTriggerTimes";
			this.nodeTriggerTimes.Size = new System.Drawing.Size(46, 20);
			this.nodeTriggerTimes.TabIndex = 6;
			// 
			// nodeConnectionDelay
			// 
			this.nodeConnectionDelay.Enabled = false;
			this.nodeConnectionDelay.Increment = new decimal(new int[] {
			25,
			0,
			0,
			0});
			this.nodeConnectionDelay.Location = new System.Drawing.Point(221, 43);
			this.nodeConnectionDelay.Maximum = new decimal(new int[] {
			1000000,
			0,
			0,
			0});
			this.nodeConnectionDelay.Name = "nodeConnectionDelay";
			this.nodeConnectionDelay.Size = new System.Drawing.Size(56, 20);
			this.nodeConnectionDelay.TabIndex = 5;
			// 
			// nodeConnectionList
			// 
			this.nodeConnectionList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.nodeConnectionList.Enabled = false;
			this.nodeConnectionList.FormattingEnabled = true;
			this.nodeConnectionList.Location = new System.Drawing.Point(6, 42);
			this.nodeConnectionList.Name = "nodeConnectionList";
			this.nodeConnectionList.Size = new System.Drawing.Size(209, 21);
			this.nodeConnectionList.TabIndex = 4;
			// 
			// nodeEnabled
			// 
			this.nodeEnabled.AutoSize = true;
			this.nodeEnabled.Enabled = false;
			this.nodeEnabled.Location = new System.Drawing.Point(6, 19);
			this.nodeEnabled.Name = "nodeEnabled";
			this.nodeEnabled.Size = new System.Drawing.Size(65, 17);
			this.nodeEnabled.TabIndex = 3;
			this.nodeEnabled.Text = "Enabled";
			this.nodeEnabled.UseVisualStyleBackColor = true;
			// 
			// scriptPropertiesPanel
			// 
			this.scriptPropertiesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.scriptPropertiesPanel.Location = new System.Drawing.Point(3, 324);
			this.scriptPropertiesPanel.Name = "scriptPropertiesPanel";
			this.scriptPropertiesPanel.Size = new System.Drawing.Size(306, 276);
			this.scriptPropertiesPanel.TabIndex = 2;
			// 
			// layerPageCharacters
			// 
			this.layerPageCharacters.Controls.Add(this.panel3);
			this.layerPageCharacters.Location = new System.Drawing.Point(4, 40);
			this.layerPageCharacters.Name = "layerPageCharacters";
			this.layerPageCharacters.Padding = new System.Windows.Forms.Padding(3);
			this.layerPageCharacters.Size = new System.Drawing.Size(312, 603);
			this.layerPageCharacters.TabIndex = 2;
			this.layerPageCharacters.Tag = "characters";
			this.layerPageCharacters.Text = "Characters";
			this.layerPageCharacters.UseVisualStyleBackColor = true;
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.actorListBox);
			this.panel3.Controls.Add(this.toolStrip4);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(3, 3);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(306, 597);
			this.panel3.TabIndex = 2;
			// 
			// actorListBox
			// 
			this.actorListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.actorListBox.FormattingEnabled = true;
			this.actorListBox.Location = new System.Drawing.Point(0, 25);
			this.actorListBox.Name = "actorListBox";
			this.actorListBox.Size = new System.Drawing.Size(306, 572);
			this.actorListBox.TabIndex = 0;
			this.actorListBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listBoxMouseDown);
			// 
			// toolStrip4
			// 
			this.toolStrip4.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.filterCharacters,
			this.filterCharactersMods});
			this.toolStrip4.Location = new System.Drawing.Point(0, 0);
			this.toolStrip4.Name = "toolStrip4";
			this.toolStrip4.Size = new System.Drawing.Size(306, 25);
			this.toolStrip4.TabIndex = 0;
			this.toolStrip4.Text = "toolStrip4";
			// 
			// filterCharacters
			// 
			this.filterCharacters.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.filterCharacters.Name = "filterCharacters";
			this.filterCharacters.Size = new System.Drawing.Size(150, 25);
			this.filterCharacters.TextChanged += new System.EventHandler(this.filterCharacters_TextChanged);
			// 
			// filterCharactersMods
			// 
			this.filterCharactersMods.CheckOnClick = true;
			this.filterCharactersMods.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.filterCharactersMods.Image = ((System.Drawing.Image)(resources.GetObject("filterCharactersMods.Image")));
			this.filterCharactersMods.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.filterCharactersMods.Name = "filterCharactersMods";
			this.filterCharactersMods.Size = new System.Drawing.Size(23, 22);
			this.filterCharactersMods.ToolTipText = "Only show modification items";
			this.filterCharactersMods.CheckStateChanged += new System.EventHandler(this.filterCharactersMods_CheckStateChanged);
			// 
			// layerPageItems
			// 
			this.layerPageItems.Controls.Add(this.itemListBox);
			this.layerPageItems.Controls.Add(this.toolStrip5);
			this.layerPageItems.Location = new System.Drawing.Point(4, 40);
			this.layerPageItems.Name = "layerPageItems";
			this.layerPageItems.Padding = new System.Windows.Forms.Padding(3);
			this.layerPageItems.Size = new System.Drawing.Size(312, 603);
			this.layerPageItems.TabIndex = 3;
			this.layerPageItems.Tag = "items";
			this.layerPageItems.Text = "Items";
			this.layerPageItems.UseVisualStyleBackColor = true;
			// 
			// itemListBox
			// 
			this.itemListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.itemListBox.FormattingEnabled = true;
			this.itemListBox.Location = new System.Drawing.Point(3, 28);
			this.itemListBox.Name = "itemListBox";
			this.itemListBox.Size = new System.Drawing.Size(306, 572);
			this.itemListBox.TabIndex = 0;
			this.itemListBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listBoxMouseDown);
			// 
			// toolStrip5
			// 
			this.toolStrip5.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.filterItems,
			this.filterItemMods});
			this.toolStrip5.Location = new System.Drawing.Point(3, 3);
			this.toolStrip5.Name = "toolStrip5";
			this.toolStrip5.Size = new System.Drawing.Size(306, 25);
			this.toolStrip5.TabIndex = 2;
			this.toolStrip5.Text = "toolStrip5";
			// 
			// filterItems
			// 
			this.filterItems.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.filterItems.Name = "filterItems";
			this.filterItems.Size = new System.Drawing.Size(150, 25);
			this.filterItems.TextChanged += new System.EventHandler(this.filterItems_TextChanged);
			// 
			// filterItemMods
			// 
			this.filterItemMods.CheckOnClick = true;
			this.filterItemMods.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.filterItemMods.Image = ((System.Drawing.Image)(resources.GetObject("filterItemMods.Image")));
			this.filterItemMods.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.filterItemMods.Name = "filterItemMods";
			this.filterItemMods.Size = new System.Drawing.Size(23, 22);
			this.filterItemMods.ToolTipText = "Only show modification items";
			this.filterItemMods.CheckStateChanged += new System.EventHandler(this.filterItemMods_CheckStateChanged);
			// 
			// layerPageLighting
			// 
			this.layerPageLighting.Controls.Add(this.label9);
			this.layerPageLighting.Controls.Add(this.shadowLength);
			this.layerPageLighting.Controls.Add(this.groupBox2);
			this.layerPageLighting.Controls.Add(this.label6);
			this.layerPageLighting.Controls.Add(this.label5);
			this.layerPageLighting.Controls.Add(this.label4);
			this.layerPageLighting.Controls.Add(this.addColor);
			this.layerPageLighting.Controls.Add(this.ambientColor);
			this.layerPageLighting.Controls.Add(this.shadowColor);
			this.layerPageLighting.Location = new System.Drawing.Point(4, 40);
			this.layerPageLighting.Name = "layerPageLighting";
			this.layerPageLighting.Size = new System.Drawing.Size(312, 603);
			this.layerPageLighting.TabIndex = 5;
			this.layerPageLighting.Tag = "lighting";
			this.layerPageLighting.Text = "Lighting";
			this.layerPageLighting.UseVisualStyleBackColor = true;
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(53, 149);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(78, 13);
			this.label9.TabIndex = 8;
			this.label9.Text = "Shadow length";
			// 
			// shadowLength
			// 
			this.shadowLength.DecimalPlaces = 3;
			this.shadowLength.Increment = new decimal(new int[] {
			1,
			0,
			0,
			65536});
			this.shadowLength.Location = new System.Drawing.Point(137, 147);
			this.shadowLength.Name = "shadowLength";
			this.shadowLength.Size = new System.Drawing.Size(69, 20);
			this.shadowLength.TabIndex = 7;
			this.shadowLength.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.lightAddRange);
			this.groupBox2.Controls.Add(this.lightMulRange);
			this.groupBox2.Controls.Add(this.label8);
			this.groupBox2.Controls.Add(this.lightAddColor3);
			this.groupBox2.Controls.Add(this.lightAddColor2);
			this.groupBox2.Controls.Add(this.lightAddColor1);
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Controls.Add(this.lightMulColor3);
			this.groupBox2.Controls.Add(this.lightMulColor2);
			this.groupBox2.Controls.Add(this.lightMulColor1);
			this.groupBox2.Location = new System.Drawing.Point(3, 192);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(294, 233);
			this.groupBox2.TabIndex = 6;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Light";
			// 
			// lightAddRange
			// 
			this.lightAddRange.LargeChange = 10;
			this.lightAddRange.Location = new System.Drawing.Point(14, 169);
			this.lightAddRange.Maximum = 400;
			this.lightAddRange.Name = "lightAddRange";
			this.lightAddRange.Size = new System.Drawing.Size(256, 45);
			this.lightAddRange.TabIndex = 10;
			this.lightAddRange.TickFrequency = 10;
			// 
			// lightMulRange
			// 
			this.lightMulRange.LargeChange = 10;
			this.lightMulRange.Location = new System.Drawing.Point(14, 59);
			this.lightMulRange.Maximum = 400;
			this.lightMulRange.Name = "lightMulRange";
			this.lightMulRange.Size = new System.Drawing.Size(256, 45);
			this.lightMulRange.TabIndex = 9;
			this.lightMulRange.TickFrequency = 10;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(30, 143);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(76, 13);
			this.label8.TabIndex = 8;
			this.label8.Text = "Additive colors";
			// 
			// lightAddColor3
			// 
			this.lightAddColor3.BackColor = System.Drawing.Color.Transparent;
			this.lightAddColor3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lightAddColor3.Location = new System.Drawing.Point(222, 135);
			this.lightAddColor3.Name = "lightAddColor3";
			this.lightAddColor3.Size = new System.Drawing.Size(44, 28);
			this.lightAddColor3.TabIndex = 7;
			this.lightAddColor3.TabStop = false;
			// 
			// lightAddColor2
			// 
			this.lightAddColor2.BackColor = System.Drawing.Color.Transparent;
			this.lightAddColor2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lightAddColor2.Location = new System.Drawing.Point(167, 135);
			this.lightAddColor2.Name = "lightAddColor2";
			this.lightAddColor2.Size = new System.Drawing.Size(44, 28);
			this.lightAddColor2.TabIndex = 6;
			this.lightAddColor2.TabStop = false;
			// 
			// lightAddColor1
			// 
			this.lightAddColor1.BackColor = System.Drawing.Color.Transparent;
			this.lightAddColor1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lightAddColor1.Location = new System.Drawing.Point(112, 135);
			this.lightAddColor1.Name = "lightAddColor1";
			this.lightAddColor1.Size = new System.Drawing.Size(44, 28);
			this.lightAddColor1.TabIndex = 5;
			this.lightAddColor1.TabStop = false;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(11, 33);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(99, 13);
			this.label7.TabIndex = 4;
			this.label7.Text = "Multiplicative colors";
			// 
			// lightMulColor3
			// 
			this.lightMulColor3.BackColor = System.Drawing.Color.Transparent;
			this.lightMulColor3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lightMulColor3.Location = new System.Drawing.Point(226, 25);
			this.lightMulColor3.Name = "lightMulColor3";
			this.lightMulColor3.Size = new System.Drawing.Size(44, 28);
			this.lightMulColor3.TabIndex = 3;
			this.lightMulColor3.TabStop = false;
			// 
			// lightMulColor2
			// 
			this.lightMulColor2.BackColor = System.Drawing.Color.Transparent;
			this.lightMulColor2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lightMulColor2.Location = new System.Drawing.Point(171, 25);
			this.lightMulColor2.Name = "lightMulColor2";
			this.lightMulColor2.Size = new System.Drawing.Size(44, 28);
			this.lightMulColor2.TabIndex = 2;
			this.lightMulColor2.TabStop = false;
			// 
			// lightMulColor1
			// 
			this.lightMulColor1.BackColor = System.Drawing.Color.Transparent;
			this.lightMulColor1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lightMulColor1.Location = new System.Drawing.Point(116, 25);
			this.lightMulColor1.Name = "lightMulColor1";
			this.lightMulColor1.Size = new System.Drawing.Size(44, 28);
			this.lightMulColor1.TabIndex = 1;
			this.lightMulColor1.TabStop = false;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(105, 109);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(26, 13);
			this.label6.TabIndex = 5;
			this.label6.Text = "Add";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(86, 74);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(45, 13);
			this.label5.TabIndex = 4;
			this.label5.Text = "Ambient";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(80, 40);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(51, 13);
			this.label4.TabIndex = 3;
			this.label4.Text = "Shadows";
			// 
			// addColor
			// 
			this.addColor.BackColor = System.Drawing.Color.Transparent;
			this.addColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.addColor.Location = new System.Drawing.Point(137, 101);
			this.addColor.Name = "addColor";
			this.addColor.Size = new System.Drawing.Size(69, 27);
			this.addColor.TabIndex = 2;
			this.addColor.TabStop = false;
			// 
			// ambientColor
			// 
			this.ambientColor.BackColor = System.Drawing.Color.Transparent;
			this.ambientColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.ambientColor.Location = new System.Drawing.Point(137, 66);
			this.ambientColor.Name = "ambientColor";
			this.ambientColor.Size = new System.Drawing.Size(69, 29);
			this.ambientColor.TabIndex = 1;
			this.ambientColor.TabStop = false;
			// 
			// shadowColor
			// 
			this.shadowColor.BackColor = System.Drawing.Color.Transparent;
			this.shadowColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.shadowColor.Location = new System.Drawing.Point(137, 32);
			this.shadowColor.Name = "shadowColor";
			this.shadowColor.Size = new System.Drawing.Size(69, 28);
			this.shadowColor.TabIndex = 0;
			this.shadowColor.TabStop = false;
			// 
			// layerPagePrefabs
			// 
			this.layerPagePrefabs.Controls.Add(this.prefabListBox);
			this.layerPagePrefabs.Controls.Add(this.toolStrip6);
			this.layerPagePrefabs.Location = new System.Drawing.Point(4, 40);
			this.layerPagePrefabs.Name = "layerPagePrefabs";
			this.layerPagePrefabs.Padding = new System.Windows.Forms.Padding(3);
			this.layerPagePrefabs.Size = new System.Drawing.Size(312, 603);
			this.layerPagePrefabs.TabIndex = 6;
			this.layerPagePrefabs.Text = "Prefabs";
			this.layerPagePrefabs.UseVisualStyleBackColor = true;
			// 
			// prefabListBox
			// 
			this.prefabListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.prefabListBox.FormattingEnabled = true;
			this.prefabListBox.Location = new System.Drawing.Point(3, 28);
			this.prefabListBox.Name = "prefabListBox";
			this.prefabListBox.Size = new System.Drawing.Size(306, 572);
			this.prefabListBox.TabIndex = 3;
			this.prefabListBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listBoxMouseDown);
			// 
			// toolStrip6
			// 
			this.toolStrip6.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.filterPrefabs,
			this.filterPrefabsMods});
			this.toolStrip6.Location = new System.Drawing.Point(3, 3);
			this.toolStrip6.Name = "toolStrip6";
			this.toolStrip6.Size = new System.Drawing.Size(306, 25);
			this.toolStrip6.TabIndex = 4;
			this.toolStrip6.Text = "toolStrip6";
			// 
			// filterPrefabs
			// 
			this.filterPrefabs.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.filterPrefabs.Name = "filterPrefabs";
			this.filterPrefabs.Size = new System.Drawing.Size(150, 25);
			this.filterPrefabs.TextChanged += new System.EventHandler(this.filterPrefabs_TextChanged);
			// 
			// filterPrefabsMods
			// 
			this.filterPrefabsMods.CheckOnClick = true;
			this.filterPrefabsMods.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.filterPrefabsMods.Image = ((System.Drawing.Image)(resources.GetObject("filterPrefabsMods.Image")));
			this.filterPrefabsMods.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.filterPrefabsMods.Name = "filterPrefabsMods";
			this.filterPrefabsMods.Size = new System.Drawing.Size(23, 22);
			this.filterPrefabsMods.ToolTipText = "Only show modification items";
			this.filterPrefabsMods.CheckStateChanged += new System.EventHandler(this.filterPrefabsMods_CheckStateChanged);
			// 
			// itemContext
			// 
			this.itemContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.openFileToolStripMenuItem,
			this.openLocationToolStripMenuItem});
			this.itemContext.Name = "itemContext";
			this.itemContext.Size = new System.Drawing.Size(159, 48);
			// 
			// openFileToolStripMenuItem
			// 
			this.openFileToolStripMenuItem.Name = "openFileToolStripMenuItem";
			this.openFileToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
			this.openFileToolStripMenuItem.Text = "Open file...";
			this.openFileToolStripMenuItem.Click += new System.EventHandler(this.openFileToolStripMenuItem_Click);
			// 
			// openLocationToolStripMenuItem
			// 
			this.openLocationToolStripMenuItem.Name = "openLocationToolStripMenuItem";
			this.openLocationToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
			this.openLocationToolStripMenuItem.Text = "Open location...";
			this.openLocationToolStripMenuItem.Click += new System.EventHandler(this.openLocationToolStripMenuItem_Click);
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "openFileDialog1";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 225F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 326F));
			this.tableLayoutPanel1.Controls.Add(this.historyView, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.layerTabControl, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.gameView, 1, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 24);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(1165, 653);
			this.tableLayoutPanel1.TabIndex = 4;
			// 
			// historyView
			// 
			this.historyView.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.historyView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader1,
			this.columnHeader2});
			this.historyView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.historyView.FullRowSelect = true;
			this.historyView.GridLines = true;
			this.historyView.Location = new System.Drawing.Point(3, 3);
			this.historyView.MultiSelect = false;
			this.historyView.Name = "historyView";
			this.historyView.Size = new System.Drawing.Size(219, 647);
			this.historyView.TabIndex = 0;
			this.historyView.TileSize = new System.Drawing.Size(168, 30);
			this.historyView.UseCompatibleStateImageBehavior = false;
			this.historyView.View = System.Windows.Forms.View.Details;
			this.historyView.SelectedIndexChanged += new System.EventHandler(this.historyView_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Action";
			this.columnHeader1.Width = 140;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Size";
			this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.columnHeader2.Width = 55;
			// 
			// gameView
			// 
			this.gameView.BackColor = System.Drawing.Color.Black;
			this.gameView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gameView.Location = new System.Drawing.Point(228, 3);
			this.gameView.Name = "gameView";
			this.gameView.Size = new System.Drawing.Size(608, 647);
			this.gameView.TabIndex = 0;
			this.gameView.VSync = false;
			this.gameView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gameView_KeyDown);
			this.gameView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.gameView_KeyUp);
			this.gameView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.arpgEditorViewControl1_MouseClick);
			this.gameView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.arpgEditorViewControl1_MouseDoubleClick);
			this.gameView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.arpgEditorViewControl1_MouseDown);
			this.gameView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.arpgEditorViewControl1_MouseMove);
			this.gameView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.arpgEditorViewControl1_MouseUp);
			this.gameView.Resize += new System.EventHandler(this.arpgEditorViewControl1_Resize);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(262, 6);
			// 
			// levelScreenshotToolStripMenuItem
			// 
			this.levelScreenshotToolStripMenuItem.Name = "levelScreenshotToolStripMenuItem";
			this.levelScreenshotToolStripMenuItem.Size = new System.Drawing.Size(265, 22);
			this.levelScreenshotToolStripMenuItem.Text = "Level screenshot";
			this.levelScreenshotToolStripMenuItem.Click += new System.EventHandler(this.levelScreenshotToolStripMenuItem_Click);
			// 
			// TiltedEditorForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1165, 699);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.menuStrip1);
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "TiltedEditorForm";
			this.Text = "ARPG Editor";
			this.Deactivate += new System.EventHandler(this.TiltedEditorForm_Deactivate);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ARPGEditorForm_FormClosing);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TiltedEditorForm_FormClosed);
			this.Load += new System.EventHandler(this.ARPGEditorForm_Load);
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.layerTabControl.ResumeLayout(false);
			this.layerPageTilemap.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.brushSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.brushAlpha)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.brushHardness)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.layerPageDoodads.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.toolStrip2.ResumeLayout(false);
			this.toolStrip2.PerformLayout();
			this.layerPageScripting.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panel4.PerformLayout();
			this.toolStrip3.ResumeLayout(false);
			this.toolStrip3.PerformLayout();
			this.nodeGroupBox.ResumeLayout(false);
			this.nodeGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nodeTriggerTimes)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nodeConnectionDelay)).EndInit();
			this.layerPageCharacters.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.toolStrip4.ResumeLayout(false);
			this.toolStrip4.PerformLayout();
			this.layerPageItems.ResumeLayout(false);
			this.layerPageItems.PerformLayout();
			this.toolStrip5.ResumeLayout(false);
			this.toolStrip5.PerformLayout();
			this.layerPageLighting.ResumeLayout(false);
			this.layerPageLighting.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.shadowLength)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.lightAddRange)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lightMulRange)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lightAddColor3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lightAddColor2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lightAddColor1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lightMulColor3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lightMulColor2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lightMulColor1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.addColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ambientColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.shadowColor)).EndInit();
			this.layerPagePrefabs.ResumeLayout(false);
			this.layerPagePrefabs.PerformLayout();
			this.toolStrip6.ResumeLayout(false);
			this.toolStrip6.PerformLayout();
			this.itemContext.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem layersToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem activeLayerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem activateTilemapMenuItem;
		private System.Windows.Forms.ToolStripMenuItem activateDoodadsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem activateCharactersMenuItem;
		private System.Windows.Forms.ToolStripMenuItem renderedLayersToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem renderTilemapMenuItem;
		private System.Windows.Forms.ToolStripMenuItem renderDoodadsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem renderCharactersMenuItem;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.TabPage layerPageTilemap;
		private System.Windows.Forms.TabPage layerPageDoodads;
		private System.Windows.Forms.TabPage layerPageCharacters;
		public System.Windows.Forms.TabControl layerTabControl;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.PageSetupDialog pageSetupDialog1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ToolStripControlHost myControlHost;
		public System.Windows.Forms.NumericUpDown brushHardness;
		public System.Windows.Forms.NumericUpDown brushAlpha;
		public System.Windows.Forms.NumericUpDown brushSize;
		public System.Windows.Forms.CheckBox brushErase;
		public TiltedEditorViewControl gameView;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		public System.Windows.Forms.CheckedListBox tilemapListBox;
		private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.ToolStrip toolStrip2;
		public System.Windows.Forms.ListBox doodadListBox;
		private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showToolStripMenuItem;
		public System.Windows.Forms.ToolStripStatusLabel statusLabelCoords;
		public System.Windows.Forms.ToolStripMenuItem showPhysicsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem gridSizeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem gridSizeMenuItem1o8;
		private System.Windows.Forms.ToolStripMenuItem gridSizeMenuItem1o4;
		private System.Windows.Forms.ToolStripMenuItem gridSizeMenuItem1o2;
		private System.Windows.Forms.ToolStripMenuItem gridSizeMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem gridSizeMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem gridSizeMenuItem4;
		private System.Windows.Forms.ToolStripMenuItem gridSizeMenuItem8;
		private System.Windows.Forms.ToolStripMenuItem gridSizeMenuItem16;
		private System.Windows.Forms.ToolStripMenuItem runGameToolStripMenuItem;
		public System.Windows.Forms.ToolStripMenuItem hardShadowsToolStripMenuItem;
		private System.Windows.Forms.ContextMenuStrip itemContext;
		private System.Windows.Forms.ToolStripMenuItem openFileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openLocationToolStripMenuItem;
		private System.Windows.Forms.TabPage layerPageItems;
		public System.Windows.Forms.ListBox itemListBox;
		private System.Windows.Forms.ToolStripMenuItem activateItemsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem renderItemsMenuItem;
		public System.Windows.Forms.ToolStripTextBox filterDoodads;
		public System.Windows.Forms.ListBox actorListBox;
		private System.Windows.Forms.ToolStripMenuItem zoomToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem5;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem6;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem8;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem9;
		private System.Windows.Forms.ListView historyView;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem undoToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem redoToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showTileBordersToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem activateScriptingMenuItem;
		private System.Windows.Forms.ToolStripMenuItem renderScriptingMenuItem;
		private System.Windows.Forms.TabPage layerPageScripting;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		public System.Windows.Forms.ListBox scriptingListBox;
		public System.Windows.Forms.CheckBox nodeEnabled;
		public System.Windows.Forms.ToolStripMenuItem informationTextToolStripMenuItem;
		public System.Windows.Forms.GroupBox nodeGroupBox;
		public System.Windows.Forms.ComboBox nodeConnectionList;
		public System.Windows.Forms.NumericUpDown nodeConnectionDelay;
		public System.Windows.Forms.NumericUpDown nodeTriggerTimes;
		public System.Windows.Forms.Label nodeLb1;
		public System.Windows.Forms.Label nodeLb2;
		public System.Windows.Forms.ToolStripMenuItem useGridToolStripMenuItem;
		public System.Windows.Forms.ToolStripMenuItem showGridToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem hideObjectToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showAllObjectsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectobjectToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem11;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem12;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem10;
		private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem13;
		private System.Windows.Forms.ToolStripMenuItem reloadResourcesToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		public System.Windows.Forms.Panel scriptPropertiesPanel;
		private System.Windows.Forms.ToolStripMenuItem duplicateToolStripMenuItem;
		private System.Windows.Forms.TabPage layerPageLighting;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ToolStripMenuItem activateLightingMenuItem;
		private System.Windows.Forms.ToolStripMenuItem renderLightingMenuItem;
		public System.Windows.Forms.PictureBox shadowColor;
		public System.Windows.Forms.PictureBox ambientColor;
		public System.Windows.Forms.PictureBox addColor;
		public System.Windows.Forms.ToolStripMenuItem ambientOcclusionToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem renderModeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem rmNormalToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem rmShadowsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem rmGlowToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem rmAmbientOcclusionToolStripMenuItem;
		public System.Windows.Forms.ToolStripMenuItem minimapOverlayToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem shortResourceNamesToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem randomizeTilesetsToolStripMenuItem;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label7;
		public System.Windows.Forms.PictureBox lightMulColor3;
		public System.Windows.Forms.PictureBox lightMulColor2;
		public System.Windows.Forms.PictureBox lightMulColor1;
		private System.Windows.Forms.Label label8;
		public System.Windows.Forms.PictureBox lightAddColor3;
		public System.Windows.Forms.PictureBox lightAddColor2;
		public System.Windows.Forms.PictureBox lightAddColor1;
		public System.Windows.Forms.TrackBar lightMulRange;
		public System.Windows.Forms.TrackBar lightAddRange;
		private System.Windows.Forms.ToolStripMenuItem rungameAtCamera;
		public System.Windows.Forms.ToolStripTextBox filterTilemaps;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.ToolStrip toolStrip4;
		public System.Windows.Forms.ToolStripTextBox filterCharacters;
		private System.Windows.Forms.ToolStrip toolStrip5;
		public System.Windows.Forms.ToolStripTextBox filterItems;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.ToolStrip toolStrip3;
		public System.Windows.Forms.ToolStripTextBox filterScripts;
		private System.Windows.Forms.ToolStripButton filterTilemapsMods;
		private System.Windows.Forms.ToolStripButton filterDoodadMods;
		private System.Windows.Forms.ToolStripButton filterCharactersMods;
		private System.Windows.Forms.ToolStripButton filterItemMods;
		public System.Windows.Forms.ToolStripMenuItem hideShadowsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem runWithToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem paladinToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem wizardToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem rangerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem warlockToolStripMenuItem;
		public System.Windows.Forms.ToolStripMenuItem actorRangesToolStripMenuItem;
		private System.Windows.Forms.TabPage layerPagePrefabs;
		private System.Windows.Forms.ToolStripMenuItem activatePrefabsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem renderPrefabsMenuItem;
		public System.Windows.Forms.ListBox prefabListBox;
		private System.Windows.Forms.ToolStrip toolStrip6;
		public System.Windows.Forms.ToolStripTextBox filterPrefabs;
		private System.Windows.Forms.ToolStripButton filterPrefabsMods;
		private System.Windows.Forms.ToolStripMenuItem optimizeObjectIDsToolStripMenuItem;
		public System.Windows.Forms.ToolStripMenuItem simulatePhysicsToolStripMenuItem;
		public System.Windows.Forms.ToolStripMenuItem showOriginToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem gridSizeMenuItem32;
		private System.Windows.Forms.Label label9;
		public System.Windows.Forms.NumericUpDown shadowLength;
		private System.Windows.Forms.ToolStripMenuItem thiefToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem priestToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem uploadMapToSteamWorkshopToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem levelScreenshotToolStripMenuItem;
	}
}
