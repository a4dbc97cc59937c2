/*
 * Shows the given lines in a read-only text box filling the window, with an OK button that closes
 * it with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TiltedEditor
{
	/// <summary>
	/// Lists the errors of the last resource load, one per line.
	/// </summary>
	public class ResourceErrorBox : Form
	{
		public ResourceErrorBox(string[] errors)
		{
			Text = "Resource errors";
			ClientSize = new Size(640, 320);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;

			var text = new TextBox();
			text.Multiline = true;
			text.ReadOnly = true;
			// Wrapping is off and both scroll bars are on, so each error stays on one line.
			text.WordWrap = false;
			text.ScrollBars = ScrollBars.Both;
			text.Dock = DockStyle.Fill;
			text.Lines = errors;

			var ok = new Button();
			ok.Text = "OK";
			ok.Dock = DockStyle.Bottom;
			ok.DialogResult = DialogResult.OK;

			Controls.Add(text);
			Controls.Add(ok);
			AcceptButton = ok;
		}
	}
}
