/*
 * Holds editor configuration and mouse state, and filters keyboard messages before the form
 * dispatches them, turning keys into editor commands. KeyMessageFilter keeps a table of which keys
 * are down. It records key-ups at any time, but records key-downs only while the game view has
 * focus. On a key-down it reads the modifier keys from that table, picks a step size, and calls
 * into the TiltedEditorForm instance to nudge, step, hide, change layer, set grid size or zoom.
 * Returning true from the filter keeps the message from reaching any control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using OpenTK;
using TiltedEditor;
using DortaZa;

namespace TiltedEditor
{
	public class TiltedEditorSettings
	{
		public string[] GameEvents;
		public string GameExe;
		public Type ScriptNodeTypeCollection;
		public InfoTextFunc InfoTextFunc;
		public string AssetPath;
		public Action<ResourceBank> ResourceBankInitFunc;
	}

	public class MouseEditorState
	{
		public System.Drawing.Point Pos;
		public Vector2 WorldPos;
		public bool LeftDown;
		public bool RightDown;
		public bool LeftPress;
		public bool RightPress;
		public bool LeftRelease;
		public bool RightRelease;
		public Single WheelDelta;
	}

	public class KeyMessageFilter : IMessageFilter
	{
		/// <summary>
		/// Last known state of each key seen by the filter; a key with no entry counts as up.
		/// </summary>
		public Dictionary<Keys, bool> KeyTable { get; private set; }

		/// <summary>
		/// Win32 key message identifiers; the SYS variants arrive when Alt is involved, so both
		/// pairs are handled.
		/// </summary>
		const int WM_KEYDOWN     = 0x0100;
		const int WM_KEYUP       = 0x0101;
		const int WM_SYSKEYDOWN  = 0x0104;
		const int WM_SYSKEYUP    = 0x0105;

		public KeyMessageFilter()
		{
			KeyTable = new Dictionary<Keys, bool>();
		}

		public bool IsAltPressed()
		{
			// Keys.Menu is the virtual key code of the Alt key.
			return IsKeyPressed( Keys.Menu );
		}

		public bool IsCtrlPressed()
		{
			return IsKeyPressed( Keys.ControlKey ) || IsKeyPressed( Keys.MButton | Keys.Back | Keys.ShiftKey | Keys.Space );
		}

		public bool IsKeyPressed( Keys k )
		{
			bool pressed;

			if( KeyTable.TryGetValue( k, out pressed ) )
				return pressed;
			else
				return false;
		}

		public void Clear()
		{
			// Every key reads as released until a new key-down is recorded.
			KeyTable.Clear();
		}

		public bool PreFilterMessage( ref Message m )
		{
			// For key messages WParam carries the virtual key code, which maps directly onto the
			// Keys enumeration.
			Keys key = ( Keys )( int )m.WParam;

			// Key-ups are recorded before the focus check, so a key released while the game view
			// lacks focus is not left marked as down.
			if( m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYUP )
				KeyTable[ key ] = false;

			// When the view is unfocused the message passes on untouched and key-downs are not
			// recorded.
			if( !TiltedEditorForm.Instance.gameView.Focused )
				return false;

			if( m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN )
			{
				// Recorded before the modifiers are read, so a modifier key's own press already
				// counts.
				KeyTable[ key ] = true;
				// Assumed handled unless a branch below clears it.
				bool eaten = true;
				var form = TiltedEditorForm.Instance;
				bool ctrl = IsCtrlPressed();
				bool alt = IsAltPressed();
				bool shift = IsKeyPressed( Keys.ShiftKey );
				// Shift+Alt gives 100, Alt alone 25, Shift alone 5, and none 1; Ctrl does not
				// change it.
				int magnitude = shift && alt ? 100 : alt ? 25 : shift ? 5 : 1;

				// These keys are tested before the modifier groups, so they fire with any
				// modifiers held. Q, E and Z are the exception: with Ctrl held they fall into the
				// Ctrl group and stay unhandled. Shift+H must be tested before plain H.
				if( key == Keys.Up )
					form.Nudge( 0, -magnitude );
				else if( key == Keys.Down )
					form.Nudge( 0, magnitude );
				else if( key == Keys.Left )
					form.Nudge( -magnitude, 0 );
				else if( key == Keys.Right )
					form.Nudge( magnitude, 0 );
				else if( key == Keys.Q && !ctrl )
					form.SelectedLayer.ItemStep( -magnitude );
				else if( key == Keys.E && !ctrl )
					form.SelectedLayer.ItemStep( magnitude );
				else if( key == Keys.H && shift )
					form.showAllObjectsToolStripMenuItem_Click( null, null );
				else if( key == Keys.H )
					form.hideObjectToolStripMenuItem_Click( null, null );
				else if( key == Keys.End )
					form.StepNext( ctrl, shift );
				else if( key == Keys.Home )
					form.StepPrev( ctrl, shift );
				else if( key == Keys.Z && !ctrl )
					form.CenterCameraOnSelection();
				else if( ctrl && alt )
				{
					// Ctrl+Alt is tested before Ctrl alone, which would otherwise catch it. Digits
					// 0 to 9 give layers -5 down to -50, so Ctrl+Alt+3 gives -20.
					if( key == Keys.NumPad0 || key == Keys.D0 )
						form.gameView.SetLayer( -5 );
					else if( key == Keys.NumPad1 || key == Keys.D1 )
						form.gameView.SetLayer( -10 );
					else if( key == Keys.NumPad2 || key == Keys.D2 )
						form.gameView.SetLayer( -15 );
					else if( key == Keys.NumPad3 || key == Keys.D3 )
						form.gameView.SetLayer( -20 );
					else if( key == Keys.NumPad4 || key == Keys.D4 )
						form.gameView.SetLayer( -25 );
					else if( key == Keys.NumPad5 || key == Keys.D5 )
						form.gameView.SetLayer( -30 );
					else if( key == Keys.NumPad6 || key == Keys.D6 )
						form.gameView.SetLayer( -35 );
					else if( key == Keys.NumPad7 || key == Keys.D7 )
						form.gameView.SetLayer( -40 );
					else if( key == Keys.NumPad8 || key == Keys.D8 )
						form.gameView.SetLayer( -45 );
					else if( key == Keys.NumPad9 || key == Keys.D9 )
						form.gameView.SetLayer( -50 );
					else
						eaten = false;
				}
				else if( ctrl )
				{
					// Digit n gives layer 5 times n, so Ctrl+3 gives 15 and this group covers 0 to
					// 45.
					if( key == Keys.NumPad0 || key == Keys.D0 )
						form.gameView.SetLayer( 0 );
					else if( key == Keys.NumPad1 || key == Keys.D1 )
						form.gameView.SetLayer( 5 );
					else if( key == Keys.NumPad2 || key == Keys.D2 )
						form.gameView.SetLayer( 10 );
					else if( key == Keys.NumPad3 || key == Keys.D3 )
						form.gameView.SetLayer( 15 );
					else if( key == Keys.NumPad4 || key == Keys.D4 )
						form.gameView.SetLayer( 20 );
					else if( key == Keys.NumPad5 || key == Keys.D5 )
						form.gameView.SetLayer( 25 );
					else if( key == Keys.NumPad6 || key == Keys.D6 )
						form.gameView.SetLayer( 30 );
					else if( key == Keys.NumPad7 || key == Keys.D7 )
						form.gameView.SetLayer( 35 );
					else if( key == Keys.NumPad8 || key == Keys.D8 )
						form.gameView.SetLayer( 40 );
					else if( key == Keys.NumPad9 || key == Keys.D9 )
						form.gameView.SetLayer( 45 );
					else
						eaten = false;
				}
				else if( !alt )
				{
					// Reached only with neither Ctrl nor Alt held. Digit 0 toggles the grid, and
					// digits 1 to 9 set sizes starting at 1/8 and doubling up to 32, so 4 gives 1.
					if( key == Keys.Delete || key == Keys.Back )
						form.gameView.Delete();
					else if( key == Keys.NumPad0 || key == Keys.D0 )
						form.showGridToolStripMenuItem.Checked = !form.showGridToolStripMenuItem.Checked;
					else if( key == Keys.NumPad1 || key == Keys.D1 )
						form.SetGridSize( 1f / 8f );
					else if( key == Keys.NumPad2 || key == Keys.D2 )
						form.SetGridSize( 1f / 4f );
					else if( key == Keys.NumPad3 || key == Keys.D3 )
						form.SetGridSize( 1f / 2f );
					else if( key == Keys.NumPad4 || key == Keys.D4 )
						form.SetGridSize( 1f );
					else if( key == Keys.NumPad5 || key == Keys.D5 )
						form.SetGridSize( 2f );
					else if( key == Keys.NumPad6 || key == Keys.D6 )
						form.SetGridSize( 4f );
					else if( key == Keys.NumPad7 || key == Keys.D7 )
						form.SetGridSize( 8f );
					else if( key == Keys.NumPad8 || key == Keys.D8 )
						form.SetGridSize( 16f );
					else if( key == Keys.NumPad9 || key == Keys.D9 )
						form.SetGridSize( 32f );
					else if( key == Keys.Add )
						form.gameView.ZoomIn();
					else if( key == Keys.Subtract )
						form.gameView.ZoomOut();
					else
						eaten = false;
				}
				else
					eaten = false;

				// Unmatched keys return false so the focused control still receives them.
				return eaten;
			}
			else
			{
				// Key-ups and non-key messages are never consumed.
				return false;
			}
		}
	}
}
