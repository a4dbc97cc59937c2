using System;
using DortaZa;
using ARPGGame.GUI;

namespace ARPGGame.Menus
{
	/// <summary>
	/// Asks for the player name used when Steam gives none, and stores it in the config with the
	/// other options.
	/// </summary>
	public class UsernameMenu : GameMenu
	{
		InputWidget nameInput;

		public UsernameMenu(GameBase gameBase, ResourceBank resBank)
			: base(gameBase, resBank)
		{
		}

		public override void LoadGUI(GUILoader loader, ResourceBank resBank)
		{
			Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/username.xml", new ErrorLogger()),
				game.Width / GameMenu.MenuScale, game.Height / GameMenu.MenuScale);

			nameInput = (InputWidget)Document.GetWidget("name");
			nameInput.SetText(ARPGGame.Instance.Username);
			// Focused at once so typing goes straight into the field.
			SetKeyboardFocus(nameInput);
		}

		public override void Back(bool menu)
		{
			game.CloseMenu(MenuType.USERNAME);
		}

		/// <summary>
		/// "ok" keeps a non-empty name and saves it; "cancel" closes without change.
		/// </summary>
		public override Action<Widget> GetFunction(string name)
		{
			switch( name )
			{
				case "ok":
					return (Widget w) =>
					{
						string text = nameInput.GetText().Trim();
						if (text.Length == 0)
							return;
						ARPGGame.Instance.Username = text;
						OptionsMenu.SaveOptions();
						Back(false);
					};
				case "cancel":
					return (Widget w) =>
					{
						Back(false);
					};
			}
			return null;
		}
	}
}
