/*
 * Provides a two-tab window that either publishes a map file to the Steam Workshop as a new item
 * or replaces the file of an item the user has already shared. The constructor subscribes four
 * Steam Cloud result handlers and starts enumerating the user's shared files. Each returned id is
 * then queried for details one at a time, because each details callback issues the next request,
 * and the list box fills as the details arrive. Uploading writes the map and its optional icon
 * into Steam Cloud storage before publishing or updating, and the result comes back in a callback
 * that hides the spinner and re-enables the button. While enumeration runs, the loading flag
 * blocks closing, and Dispose removes the same four handlers.
 */
using ARPGGame;
using ManagedSteam;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Path = System.IO.Path;

namespace TiltedEditor {
	public class WorkshopUpload : Form {
		/// <summary>
		/// Map picked on the upload-new tab; PickMapNew disables uploadBtn1 while this is null.
		/// </summary>
		private ModificationInfo mapInfo1;
		private ModificationInfo mapInfo2;
		/// <summary>
		/// Receives the icon bytes written by LoadModFile, and is read back from position 0 when
		/// uploading.
		/// </summary>
		private MemoryStream mapIcon;
		private MemoryStream mapIcon2;
		/// <summary>
		/// Set in the constructor and cleared only when the enumeration or details chain ends;
		/// FormClosing checks it.
		/// </summary>
		private bool loading;
		/// <summary>
		/// Ids copied from the enumeration result, created on the first successful callback.
		/// </summary>
		private List<PublishedFileId> publishedFileIds;
		/// <summary>
		/// Position in publishedFileIds of the id whose details request is outstanding.
		/// </summary>
		private int publishedFileIdsIndex;

		public WorkshopUpload() {
			InitializeComponent();

			// Links
			var link = new LinkLabel.Link();
			link.LinkData = "http://steamcommunity.com/sharedfiles/workshoplegalagreement";
			this.legalAgreement.Links.Add(link);

			// Clear the form
			this.PickMapNew(null);
			this.PickMapToUpdate(null);

			// Events
			Steam sw = DortaZa.SteamManager.Steam.SteamInstance;
			// Dispose removes these same four handlers, so the two lists must stay in step.
			sw.Cloud.CloudPublishFileResult += this.Cloud_CloudPublishFileResult;
			sw.Cloud.CloudUpdatePublishedFileResult += this.Cloud_CloudUpdatePublishedFileResult;
			sw.Cloud.CloudEnumerateUserSharedWorkshopFilesResult += this.Cloud_CloudEnumerateUserSharedWorkshopFilesResult;
			sw.Cloud.CloudGetPublishedFileDetailsResult += this.Cloud_CloudGetPublishedFileDetailsResult;

			{
				int totalBytes, availableBytes;
				// The quota is only printed to the console; nothing else reads it.
				bool hasQuota = sw.Cloud.GetQuota(out totalBytes, out availableBytes);
				Console.WriteLine(hasQuota);
			}

			// Start a loading query for existing posts
			this.loading = true;
			// This placeholder must stay at index 0, because every path that ends loading removes
			// item 0.
			this.workshopItems.Items.Add("Loading...");
			// Starts at index 0 with empty tag arrays; the reply arrives in
			// Cloud_CloudEnumerateUserSharedWorkshopFilesResult.
			sw.Cloud.EnumerateUserSharedWorkshopFiles(sw.User.GetSteamID(), 0, new string[0], new string[0]);
		}

		/// <summary>
		/// Failed lookups add no entry but still advance the chain. With 3 ids: the callback for
		/// index 0 requests id 1 and shows "(1/3)", index 1 requests id 2 and shows "(2/3)", and
		/// index 2 removes the placeholder and clears loading.
		/// </summary>
		private void Cloud_CloudGetPublishedFileDetailsResult(CloudGetPublishedFileDetailsResult value, bool ioFailure) {
			if (value.Result == Result.OK) {
				this.workshopItems.Items.Add(new WorkshopMapEntry(value));
			}

			if (this.publishedFileIdsIndex < this.publishedFileIds.Count - 1) {
				// Load next entry
				DortaZa.SteamManager.Steam.SteamInstance.Cloud.GetPublishedFileDetails(this.publishedFileIds[++this.publishedFileIdsIndex], uint.MaxValue);

				// Update progress meter
				this.workshopItems.Items.RemoveAt(0);
				// Replaces the placeholder text in place, so it stays first and above the entries
				// that were added.
				this.workshopItems.Items.Insert(0, "Loading... (" + this.publishedFileIdsIndex + "/" + this.publishedFileIds.Count + ")");
			} else {
				// Finished loading
				this.workshopItems.Items.RemoveAt(0);
				this.loading = false;
			}
		}

		private void Cloud_CloudEnumerateUserSharedWorkshopFilesResult(CloudEnumerateUserSharedWorkshopFilesResult value, bool ioFailure) {
			Console.WriteLine("Cloud_CloudEnumerateUserSubscribedFilesResult - " + value.Result + " - " + value.ResultsReturned + " / " + value.TotalResultCount);
			if (value.Result == Result.OK) {
				// Setup to get data about each result
				if (this.publishedFileIds == null)
					this.publishedFileIds = new List<PublishedFileId>();
				// Only ResultsReturned ids are present in the array, so this count, not
				// TotalResultCount, bounds the loop.
				for (int i = 0; i < value.ResultsReturned; i++) {
					this.publishedFileIds.Add(value.PublishedFileId[i]);
				}

				// Request first entry
				if (this.publishedFileIds.Count > 0) {
					this.publishedFileIdsIndex = 0;
					DortaZa.SteamManager.Steam.SteamInstance.Cloud.GetPublishedFileDetails(this.publishedFileIds[0], uint.MaxValue);
				} else {
					this.workshopItems.Items.RemoveAt(0);
					this.loading = false;
				}
			} else {
				this.workshopItems.Items.RemoveAt(0);
				this.loading = false;
			}
		}

		/// <summary>
		/// Runs when the publish from uploadBtn_Click completes, and undoes the spinner and button
		/// state set there.
		/// </summary>
		private void Cloud_CloudPublishFileResult(CloudPublishFileResult value, bool ioFailure) {
			Console.WriteLine(value.Result);
			if (value.Result == Result.OK)
				MessageBox.Show("Upload successful");
			else
				MessageBox.Show("Upload failed");

			this.loadingIcon1.Visible = false;
			this.uploadBtn1.Enabled = true;
		}

		private void Cloud_CloudUpdatePublishedFileResult(CloudUpdatePublishedFileResult value, bool ioFailure) {
			Console.WriteLine(value.Result);
			if (value.Result == Result.OK)
				MessageBox.Show("Update successful");
			else
				MessageBox.Show("Update failed");

			this.loadingIcon2.Visible = false;
			this.uploadBtn2.Enabled = true;
		}

		private void pickMapBtn_Click(object sender, EventArgs e) {
			OpenFileDialog diag = new OpenFileDialog();
			diag.Filter = "Hammerwatch Map (*.hwm)|*.hwm";
			diag.FilterIndex = 1;
			if (diag.ShowDialog() == DialogResult.OK) {
				// Each tab keeps its own stream, so only this tab's pick supplies the icon that
				// gets uploaded.
				this.mapIcon = new MemoryStream();

				// LoadModFile writes the icon into the stream; a null result means the file could
				// not be loaded.
				var mod = ModificationList.LoadModFile(diag.FileName, null, this.mapIcon);
				this.PickMapNew(mod);

				// PickMapNew(null) has already set the label to "None", so this message must come
				// after that call.
				if (mod == null)
					this.mapName1.Text = "Failed to load";
			} else {
				// Cancelling the dialog also clears any earlier pick.
				this.PickMapNew(null);
			}
		}

		private void pickMapBtn2_Click(object sender, EventArgs e) {
			OpenFileDialog diag = new OpenFileDialog();
			diag.Filter = "Hammerwatch Map (*.hwm)|*.hwm";
			diag.FilterIndex = 1;
			if (diag.ShowDialog() == DialogResult.OK) {
				this.mapIcon2 = new MemoryStream();

				var mod = ModificationList.LoadModFile(diag.FileName, null, this.mapIcon2);
				this.PickMapToUpdate(mod);

				if (mod == null)
					this.mapName2.Text = "Failed to load";
			} else {
				this.PickMapToUpdate(null);
			}
		}

		/// <summary>
		/// Title and description become editable, and their text, not mapInfo1, is what gets
		/// published.
		/// </summary>
		private void PickMapNew(ModificationInfo mod) {
			this.mapInfo1 = mod;
			if (mod == null) {
				this.uploadBtn1.Enabled = false;
				this.mapName1.Text = "None";
				this.mapTitle.Text = "";
				this.mapTitle.Enabled = false;
				this.mapDesc.Text = "";
				this.mapDesc.Enabled = false;
			} else {
				this.uploadBtn1.Enabled = true;
				this.mapName1.Text = mod.Path;
				this.mapTitle.Text = mapInfo1.Name;
				this.mapTitle.Enabled = true;
				this.mapDesc.Text = mapInfo1.Description;
				this.mapDesc.Enabled = true;
			}
		}

		/// <summary>
		/// Unlike the new-upload tab, this tab shows only the path, because an update replaces only
		/// the file and preview.
		/// </summary>
		private void PickMapToUpdate(ModificationInfo mod) {
			this.mapInfo2 = mod;
			if (mod == null) {
				this.uploadBtn2.Enabled = false;
				this.mapName2.Text = "None";
			} else {
				this.uploadBtn2.Enabled = true;
				this.mapName2.Text = mod.Path;
			}
		}

		/// <summary>
		/// Reachable only with a non-null mapInfo1, since PickMapNew disables the button otherwise.
		/// A failed map write returns before anything is published.
		/// </summary>
		private void uploadBtn_Click(object sender, EventArgs e) {
			// Upload both files
			Steam steam = DortaZa.SteamManager.Steam.SteamInstance;
			string file = Path.GetFileName(this.mapInfo1.Path);
			string iconName = null;
			using (FileStream fs = new FileStream(this.mapInfo1.Path, FileMode.Open)) {
				using (BinaryReader br = new BinaryReader(fs)) {
					long numBytes = br.BaseStream.Length;
					// The whole file is read in one call, with its length cast to int.
					byte[] data = br.ReadBytes((int) numBytes);
					unsafe {
						// fixed pins the array so the pointer stays valid for the native write.
						fixed (byte* ptr = data) {
							if (!steam.Cloud.Write(file, (IntPtr) ptr, data.Length)) {
								MessageBox.Show("Steam Cloud quota reached?", "Error");
								return;
							}
						}
					}
				}
			}

			// The icon is stored as the map's file name plus ".png"; if that write fails, iconName
			// goes back to null and the item is published without a preview.
			if (this.mapInfo1.Icon != null) {
				this.mapIcon.Seek(0, SeekOrigin.Begin);

				byte[] data = new byte[this.mapIcon.Length];
				this.mapIcon.Read(data, 0, data.Length);

				unsafe {
					fixed (byte* ptr = data) {
						iconName = file + ".png";
						if (!steam.Cloud.Write(iconName, (IntPtr) ptr, data.Length))
							iconName = null;
					}
				}
			}

			AppID tilted = DortaZa.SteamManager.Steam.SteamInstance.AppID;
			// Publishes publicly with no tags; the result arrives in Cloud_CloudPublishFileResult.
			steam.Cloud.PublishWorkshopFile(file, iconName, tilted, this.mapTitle.Text, this.mapDesc.Text, RemoteStoragePublishedFileVisibility.Public, new string[0], WorkshopFileType.Community);

			this.loadingIcon1.Visible = true;
			// Stays disabled until the callback, which blocks a second publish meanwhile.
			this.uploadBtn1.Enabled = false;
		}

		/// <summary>
		/// Runs the same cloud writes as uploadBtn_Click for the modify tab's map, then updates the
		/// selected workshop entry.
		/// </summary>
		private void uploadBtn2_Click(object sender, EventArgs e) {
			// Upload both files
			Steam steam = DortaZa.SteamManager.Steam.SteamInstance;
			string file = Path.GetFileName(this.mapInfo2.Path);
			string iconName = null;
			using (FileStream fs = new FileStream(this.mapInfo2.Path, FileMode.Open)) {
				using (BinaryReader br = new BinaryReader(fs)) {
					long numBytes = br.BaseStream.Length;
					byte[] data = br.ReadBytes((int) numBytes);
					unsafe {
						fixed (byte* ptr = data) {
							if (!steam.Cloud.Write(file, (IntPtr) ptr, data.Length)) {
								MessageBox.Show("Steam Cloud quota reached?", "Error");
								return;
							}
						}
					}
				}
			}

			if (this.mapInfo2.Icon != null) {
				this.mapIcon2.Seek(0, SeekOrigin.Begin);

				byte[] data = new byte[this.mapIcon2.Length];
				this.mapIcon2.Read(data, 0, data.Length);

				unsafe {
					fixed (byte* ptr = data) {
						iconName = file + ".png";
						if (!steam.Cloud.Write(iconName, (IntPtr) ptr, data.Length))
							iconName = null;
					}
				}
			}

			// The placeholder string or an empty selection goes to the else branch; the cloud
			// writes above have already run by then.
			var obj = this.workshopItems.SelectedItem;
			if (obj is WorkshopMapEntry) {
				var post = (obj as WorkshopMapEntry).Data;

				// The file and preview are both set on one handle and then committed together; the
				// result arrives in Cloud_CloudUpdatePublishedFileResult.
				var hnd = steam.Cloud.CreatePublishedFileUpdateRequest(post.PublishedFileId);
				steam.Cloud.UpdatePublishedFileFile(hnd, file);
				// iconName is null here when the map had no icon or its write failed.
				steam.Cloud.UpdatePublishedFilePreviewFile(hnd, iconName);
				steam.Cloud.CommitPublishedFileUpdate(hnd);

				this.loadingIcon2.Visible = true;
				this.uploadBtn2.Enabled = false;
			} else {
				MessageBox.Show("Failed to update entry!");
			}
		}

		private void WorkshopUpload_FormClosing(object sender, FormClosingEventArgs e) {
			if (this.loading) {
				// Cancels the close while the details chain is still running.
				e.Cancel = true;
				MessageBox.Show("Still loading", "Error");
			}
		}

		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			// LinkData is the string added to the link in the constructor.
			System.Diagnostics.Process.Start((string) e.Link.LinkData);
		}

		private void workshopItems_SelectedIndexChanged(object sender, EventArgs e) {
			// Any picked map is dropped on each selection change, so a map must be picked after
			// choosing the entry to update.
			this.PickMapToUpdate(null);

			var obj = this.workshopItems.SelectedItem;
			if (obj is WorkshopMapEntry) {
				var entry = (obj as WorkshopMapEntry);
				// Overwrites the "None" set above with the entry's current workshop file name.
				this.mapName2.Text = entry.Data.FileName;
			}
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Disposed in Dispose when it is not null.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private Button pickMapBtn1;
		private Button uploadBtn1;
		private Label mapName1;
		private TextBox mapTitle;
		private TextBox mapDesc;
		private Label label1;
		private Label label2;
		private PictureBox loadingIcon1;
		private LinkLabel legalAgreement;
		private TabControl tabControl1;
		private TabPage upNew;
		private TabPage modExisting;
		private PictureBox loadingIcon2;
		private Button uploadBtn2;
		private ListBox workshopItems;
		private Button pickMapBtn2;
		private Label mapName2;

		protected override void Dispose(bool disposing) {
			if (disposing) {
				// Removes exactly the handlers added in the constructor, so the shared Steam
				// instance stops calling into this disposed form.
				Steam sw = DortaZa.SteamManager.Steam.SteamInstance;
				sw.Cloud.CloudPublishFileResult -= this.Cloud_CloudPublishFileResult;
				sw.Cloud.CloudUpdatePublishedFileResult -= this.Cloud_CloudUpdatePublishedFileResult;
				sw.Cloud.CloudEnumerateUserSharedWorkshopFilesResult -= this.Cloud_CloudEnumerateUserSharedWorkshopFilesResult;
				sw.Cloud.CloudGetPublishedFileDetailsResult -= this.Cloud_CloudGetPublishedFileDetailsResult;
			}
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// modExisting is added to the tab control before upNew, so with SelectedIndex 0 the modify
		/// tab opens first.
		/// </summary>
		private void InitializeComponent() {
			this.pickMapBtn1 = new System.Windows.Forms.Button();
			this.uploadBtn1 = new System.Windows.Forms.Button();
			this.mapName1 = new System.Windows.Forms.Label();
			this.mapTitle = new System.Windows.Forms.TextBox();
			this.mapDesc = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.loadingIcon1 = new System.Windows.Forms.PictureBox();
			this.legalAgreement = new System.Windows.Forms.LinkLabel();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.modExisting = new System.Windows.Forms.TabPage();
			this.loadingIcon2 = new System.Windows.Forms.PictureBox();
			this.uploadBtn2 = new System.Windows.Forms.Button();
			this.workshopItems = new System.Windows.Forms.ListBox();
			this.pickMapBtn2 = new System.Windows.Forms.Button();
			this.mapName2 = new System.Windows.Forms.Label();
			this.upNew = new System.Windows.Forms.TabPage();
			((System.ComponentModel.ISupportInitialize)(this.loadingIcon1)).BeginInit();
			this.tabControl1.SuspendLayout();
			this.modExisting.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.loadingIcon2)).BeginInit();
			this.upNew.SuspendLayout();
			this.SuspendLayout();
			// 
			// pickMapBtn1
			// 
			this.pickMapBtn1.Location = new System.Drawing.Point(250, 9);
			this.pickMapBtn1.Name = "pickMapBtn1";
			this.pickMapBtn1.Size = new System.Drawing.Size(75, 23);
			this.pickMapBtn1.TabIndex = 0;
			this.pickMapBtn1.Text = "Pick map...";
			this.pickMapBtn1.UseVisualStyleBackColor = true;
			this.pickMapBtn1.Click += new System.EventHandler(this.pickMapBtn_Click);
			// 
			// uploadBtn1
			// 
			this.uploadBtn1.Location = new System.Drawing.Point(18, 310);
			this.uploadBtn1.Name = "uploadBtn1";
			this.uploadBtn1.Size = new System.Drawing.Size(75, 23);
			this.uploadBtn1.TabIndex = 1;
			this.uploadBtn1.Text = "Upload";
			this.uploadBtn1.UseVisualStyleBackColor = true;
			this.uploadBtn1.Click += new System.EventHandler(this.uploadBtn_Click);
			// 
			// mapName1
			// 
			this.mapName1.AutoSize = true;
			this.mapName1.Location = new System.Drawing.Point(15, 14);
			this.mapName1.Name = "mapName1";
			this.mapName1.Size = new System.Drawing.Size(57, 13);
			this.mapName1.TabIndex = 2;
			this.mapName1.Text = "Map name";
			// 
			// mapTitle
			// 
			this.mapTitle.Location = new System.Drawing.Point(18, 60);
			this.mapTitle.Name = "mapTitle";
			this.mapTitle.Size = new System.Drawing.Size(307, 20);
			this.mapTitle.TabIndex = 3;
			// 
			// mapDesc
			// 
			this.mapDesc.Location = new System.Drawing.Point(18, 108);
			this.mapDesc.Multiline = true;
			this.mapDesc.Name = "mapDesc";
			this.mapDesc.Size = new System.Drawing.Size(307, 185);
			this.mapDesc.TabIndex = 4;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(15, 44);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(30, 13);
			this.label1.TabIndex = 5;
			this.label1.Text = "Title:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(15, 92);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(63, 13);
			this.label2.TabIndex = 6;
			this.label2.Text = "Description:";
			// 
			// loadingIcon1
			// 
			this.loadingIcon1.Image = global::TiltedEditor.Properties.Resources.loading;
			this.loadingIcon1.Location = new System.Drawing.Point(287, 304);
			this.loadingIcon1.Name = "loadingIcon1";
			this.loadingIcon1.Size = new System.Drawing.Size(38, 34);
			this.loadingIcon1.TabIndex = 7;
			this.loadingIcon1.TabStop = false;
			this.loadingIcon1.Visible = false;
			// 
			// legalAgreement
			// 
			this.legalAgreement.AutoSize = true;
			this.legalAgreement.Location = new System.Drawing.Point(116, 388);
			this.legalAgreement.Name = "legalAgreement";
			this.legalAgreement.Size = new System.Drawing.Size(139, 13);
			this.legalAgreement.TabIndex = 10;
			this.legalAgreement.TabStop = true;
			this.legalAgreement.Text = "Workshop Legal Agreement";
			this.legalAgreement.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.modExisting);
			this.tabControl1.Controls.Add(this.upNew);
			this.tabControl1.Location = new System.Drawing.Point(12, 12);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(349, 373);
			this.tabControl1.TabIndex = 11;
			// 
			// modExisting
			// 
			this.modExisting.Controls.Add(this.loadingIcon2);
			this.modExisting.Controls.Add(this.uploadBtn2);
			this.modExisting.Controls.Add(this.workshopItems);
			this.modExisting.Controls.Add(this.pickMapBtn2);
			this.modExisting.Controls.Add(this.mapName2);
			this.modExisting.Location = new System.Drawing.Point(4, 22);
			this.modExisting.Name = "modExisting";
			this.modExisting.Padding = new System.Windows.Forms.Padding(3);
			this.modExisting.Size = new System.Drawing.Size(341, 347);
			this.modExisting.TabIndex = 1;
			this.modExisting.Text = "Modify existing";
			this.modExisting.UseVisualStyleBackColor = true;
			// 
			// loadingIcon2
			// 
			this.loadingIcon2.Image = global::TiltedEditor.Properties.Resources.loading;
			this.loadingIcon2.Location = new System.Drawing.Point(287, 304);
			this.loadingIcon2.Name = "loadingIcon2";
			this.loadingIcon2.Size = new System.Drawing.Size(38, 34);
			this.loadingIcon2.TabIndex = 9;
			this.loadingIcon2.TabStop = false;
			this.loadingIcon2.Visible = false;
			// 
			// uploadBtn2
			// 
			this.uploadBtn2.Location = new System.Drawing.Point(18, 310);
			this.uploadBtn2.Name = "uploadBtn2";
			this.uploadBtn2.Size = new System.Drawing.Size(75, 23);
			this.uploadBtn2.TabIndex = 8;
			this.uploadBtn2.Text = "Upload";
			this.uploadBtn2.UseVisualStyleBackColor = true;
			this.uploadBtn2.Click += new System.EventHandler(this.uploadBtn2_Click);
			// 
			// workshopItems
			// 
			this.workshopItems.FormattingEnabled = true;
			this.workshopItems.Location = new System.Drawing.Point(6, 6);
			this.workshopItems.Name = "workshopItems";
			this.workshopItems.Size = new System.Drawing.Size(329, 251);
			this.workshopItems.TabIndex = 5;
			this.workshopItems.SelectedIndexChanged += new System.EventHandler(this.workshopItems_SelectedIndexChanged);
			// 
			// pickMapBtn2
			// 
			this.pickMapBtn2.Location = new System.Drawing.Point(251, 263);
			this.pickMapBtn2.Name = "pickMapBtn2";
			this.pickMapBtn2.Size = new System.Drawing.Size(75, 23);
			this.pickMapBtn2.TabIndex = 3;
			this.pickMapBtn2.Text = "Pick map...";
			this.pickMapBtn2.UseVisualStyleBackColor = true;
			this.pickMapBtn2.Click += new System.EventHandler(this.pickMapBtn2_Click);
			// 
			// mapName2
			// 
			this.mapName2.AutoSize = true;
			this.mapName2.Location = new System.Drawing.Point(16, 268);
			this.mapName2.Name = "mapName2";
			this.mapName2.Size = new System.Drawing.Size(57, 13);
			this.mapName2.TabIndex = 4;
			this.mapName2.Text = "Map name";
			// 
			// upNew
			// 
			this.upNew.Controls.Add(this.mapDesc);
			this.upNew.Controls.Add(this.label1);
			this.upNew.Controls.Add(this.pickMapBtn1);
			this.upNew.Controls.Add(this.mapTitle);
			this.upNew.Controls.Add(this.loadingIcon1);
			this.upNew.Controls.Add(this.mapName1);
			this.upNew.Controls.Add(this.uploadBtn1);
			this.upNew.Controls.Add(this.label2);
			this.upNew.Location = new System.Drawing.Point(4, 22);
			this.upNew.Name = "upNew";
			this.upNew.Padding = new System.Windows.Forms.Padding(3);
			this.upNew.Size = new System.Drawing.Size(341, 347);
			this.upNew.TabIndex = 0;
			this.upNew.Text = "Upload new";
			this.upNew.UseVisualStyleBackColor = true;
			// 
			// WorkshopUpload
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(371, 410);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.legalAgreement);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "WorkshopUpload";
			this.Text = "WorkshopUpload";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WorkshopUpload_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.loadingIcon1)).EndInit();
			this.tabControl1.ResumeLayout(false);
			this.modExisting.ResumeLayout(false);
			this.modExisting.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.loadingIcon2)).EndInit();
			this.upNew.ResumeLayout(false);
			this.upNew.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
