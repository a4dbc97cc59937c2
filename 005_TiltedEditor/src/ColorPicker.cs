/*
 * Shows one 0..255 slider per channel, three without alpha and four with it, beside a preview
 * panel. Any slider move rebuilds the colour from all sliders, paints the preview and hands it to
 * the callback, so the caller sees each intermediate value. OK only closes the window, and nothing
 * is undone.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TiltedEditor
{
	/// <summary>
	/// Tool window with a slider per channel. Every change is passed straight to the callback;
	/// without alpha the colour keeps the alpha it was opened with.
	/// </summary>
	public class ColorPicker : Form
	{
		private Action<Color> changed;
		private TrackBar[] bars;
		private Panel preview;
		private int baseAlpha;

		public ColorPicker(string title, bool alpha, Color color, Action<Color> changed)
		{
			this.changed = changed;
			baseAlpha = color.A;

			string[] names = { "R", "G", "B", "A" };
			// The alpha entry is read only when a fourth slider exists.
			int[] values = { color.R, color.G, color.B, color.A };
			bars = new TrackBar[alpha ? 4 : 3];

			Text = title;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			// Height follows the slider count: three sliders give 170 pixels, four give 210.
			ClientSize = new Size(330, bars.Length * 40 + 50);

			for (int i = 0; i < bars.Length; i++)
			{
				var label = new Label();
				label.Text = names[i];
				label.Location = new Point(8, 12 + i * 40);
				label.Width = 20;
				var bar = new TrackBar();
				bar.Minimum = 0;
				bar.Maximum = 255;
				bar.TickStyle = TickStyle.None;
				bar.Value = values[i];
				bar.Location = new Point(30, 8 + i * 40);
				bar.Width = 220;
				// The handler is attached after Value is set, so the starting values do not call
				// back during construction.
				bar.ValueChanged += (s, e) => ColorChanged();
				bars[i] = bar;
				Controls.Add(label);
				Controls.Add(bar);
			}

			preview = new Panel();
			preview.BorderStyle = BorderStyle.FixedSingle;
			preview.BackColor = color;
			preview.Location = new Point(260, 8);
			preview.Size = new Size(60, bars.Length * 40 - 10);
			Controls.Add(preview);

			var ok = new Button();
			ok.Text = "OK";
			ok.Location = new Point(245, bars.Length * 40 + 15);
			ok.Click += (s, e) => Close();
			Controls.Add(ok);
			AcceptButton = ok;
		}

		private void ColorChanged()
		{
			int a = bars.Length > 3 ? bars[3].Value : baseAlpha;
			var c = Color.FromArgb(a, bars[0].Value, bars[1].Value, bars[2].Value);
			preview.BackColor = c;
			changed(c);
		}
	}
}
