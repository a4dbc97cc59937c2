/*
 * Shows a modal message: the constructor stores a title and text, then builds the page from the
 * message layout and fills its two text widgets. The layout's close action, like Back, closes the
 * message menu.
 */
using System;
using DortaZa;
using ARPGGame.GUI;
using ARPGGame.ScriptNodes;
using ARPGGame.Behaviors.Players;
using ARPGGame.WorldItemBehaviors;

namespace ARPGGame.Menus
{
	public class MessageMenu : GameMenu
	{
		string title;
		string message;

		public MessageMenu(GameBase gameBase, ResourceBank resBank, string title, string message)
			: base(gameBase)
		{
			// Both strings must be stored before LoadGUI runs, because it reads them to fill the
			// widgets.
			this.title = title;
			this.message = message;

			LoadGUI(new GUILoader(resBank, this), resBank);
		}

		public override void LoadGUI(GUILoader loader, ResourceBank resBank)
		{
			Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/message.xml", new ErrorLogger()),
				game.Width / GameMenu.MenuScale, game.Height / GameMenu.MenuScale);

			((TextWidget)Document.GetWidget("title")).SetText(title);
			((TextWidget)Document.GetWidget("message")).SetText(message);
		}

		public override void Back(bool menu)
		{
			game.CloseMenu(MenuType.MESSAGE);
		}

		public override Action<Widget> GetFunction(string name)
		{
			switch( name )
			{
				case "close":
					return (Widget w) =>
					{
						Back(false);
					};
			}
			return null;
		}
	}
}
