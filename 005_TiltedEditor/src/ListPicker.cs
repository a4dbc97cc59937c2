/*
 * Fills a docked list box with the entries and preselects the given one. OK or a double click
 * stores the selection and ends the dialog with OK, while Cancel ends it with PickedEntry left
 * null.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace TiltedEditor
{
	/// <summary>
	/// Modal list of entries; a double click or OK closes it with the selected entry in
	/// PickedEntry.
	/// </summary>
	public class ListPicker : Form
	{
		private ListBox list;

		public object PickedEntry { get; private set; }

		public ListPicker(string title, IEnumerable entries, object selected)
		{
			Text = title;
			ClientSize = new Size(320, 420);
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;

			list = new ListBox();
			list.Dock = DockStyle.Fill;
			list.IntegralHeight = false;
			foreach (var entry in entries)
				list.Items.Add(entry);
			list.SelectedItem = selected;
			list.DoubleClick += (s, e) => Pick();

			var ok = new Button();
			ok.Text = "OK";
			ok.Dock = DockStyle.Bottom;
			ok.Click += (s, e) => Pick();
			var cancel = new Button();
			cancel.Text = "Cancel";
			cancel.Dock = DockStyle.Bottom;
			cancel.DialogResult = DialogResult.Cancel;

			Controls.Add(list);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		private void Pick()
		{
			// With nothing selected the pick is ignored and the dialog stays open.
			if (list.SelectedItem == null)
				return;
			PickedEntry = list.SelectedItem;
			// Setting DialogResult on a modal form is what closes it.
			DialogResult = DialogResult.OK;
		}
	}
}
