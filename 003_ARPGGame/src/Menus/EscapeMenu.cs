/*
 * Builds the in-game escape menu from an XML layout and maps named widget actions to menu changes.
 * LoadGUI shows either the client or the host section, depending on whether this peer is the
 * server. GetFunction returns one delegate per action name.
 */
using ARPGGame.GUI;
using DortaZa;
using DortaZa.Networking;
using System;

namespace ARPGGame.Menus
{
	public class EscapeMenu : GameMenu
	{
		public EscapeMenu(GameBase gameBase, ResourceBank resBank) : base(gameBase, resBank)
		{
		}

		public override void LoadGUI(GUILoader loader, ResourceBank resBank)
		{
			// The layout is sized to the window dimensions divided by MenuScale.
			Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/escape.xml", new ErrorLogger()), game.Width / GameMenu.MenuScale, game.Height / GameMenu.MenuScale);

			Widget clientWidget = Document.GetWidget("client");
			Widget hostWidget = Document.GetWidget("host");
			// Both widgets must exist; if either is missing from the XML, visibility is left
			// unchanged instead of throwing.
			if (clientWidget != null && hostWidget != null)
			{
				clientWidget.Visible = !Network.IsServer;
				hostWidget.Visible = Network.IsServer;
			}
		}

		public override void Back(bool menu)
		{
			game.CloseMenu(MenuType.ESCAPE);
		}

		public override Action<Widget> GetFunction(string name)
		{
			if (name != null)
			{
                if (name == "options")
                {
                    return delegate (Widget w)
                    {
                        this.game.SetMenu(MenuType.OPTIONS, new object[0]);
                    };
                }
                if (name == "stats")
                {
                    return delegate (Widget w)
                    {
                        this.game.SetMenu(MenuType.STATISTICS, new object[0]);
                    };
                }
                if (name == "admin")
                {
                    return delegate (Widget w)
                    {
                        // The lobby receives the current player list as its only argument.
                        this.game.SetMenu(MenuType.LOBBY, new object[]
                        {
                this.game.Players
                        });
                    };
                }
                if (name == "close")
                {
                    return delegate (Widget w)
                    {
                        this.Back(false);
                    };
                }
                if (name == "quit")
                {
                    return delegate (Widget w)
                    {
                        this.game.ResetGame(true);
                    };
                }
			}
			// Returns null for a null or unrecognised name, so callers must check before invoking.
			return null;
		}
	}
}
