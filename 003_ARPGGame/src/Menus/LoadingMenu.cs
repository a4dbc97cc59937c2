using System.Linq;
using System.Text;
using ARPGGame.GUI;
using DortaZa;
namespace ARPGGame.Menus
{
	/// <summary>GUI to display while (usually) a remote players are loading</summary>
	public class LoadingMenu : GameMenu
	{
		private TextWidget waiting; // Text to show which players are not yet done loading

		public override bool HideMouse { get {
			return true;
		}
		}
		// Used when the level is loading (before it's seen), so should hide the level
		public override bool PauseGame { get {
			return true;
		}
		}
		public LoadingMenu(GameBase gameBase, ResourceBank resBank) : base (gameBase, resBank)
		{
		}
		public override void LoadGUI(GUILoader loader, ResourceBank resBank)
		{
			// Registered only when absent, so loading this GUI again adds no duplicate producer.
			if (!loader.HasProducer(typeof(BGSpriteWidgetProducer)))
			{
				loader.AddWidgetProducer(new BGSpriteWidgetProducer());
			}
			Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/loading.xml", new ErrorLogger()), game.Width / GameMenu.MenuScale, game.Height / GameMenu.MenuScale);
			var bg = (BGSpriteWidget)Document.GetWidget("bg");
			bg.SetDimensions(game.Width + GameMenu.MenuScale, Document.Height + GameMenu.MenuScale);
			bg.SetColor(Color.Black);
			waiting = (TextWidget)Document.GetWidget("wait");
			UpdateWaitingText();
		}
		public override void Update(int ms, bool updateControls)
		{
			base.Update (ms, updateControls);
			UpdateWaitingText();
			game.CheckFinishedLoading();
		}
		private void UpdateWaitingText()
		{
			// Stays empty when Players is null or nobody is loading, so the text is cleared.
			string waitToShow = "";

			if (game.Players != null)
			{
				// Collect names of players who aren't done loading (and will thus hold up other clients)
				StringBuilder builder = new StringBuilder();
				foreach (PlayerInfo player in game.Players)
				{
					// Disconnected players are skipped, since they will never finish loading and
					// would otherwise stay listed.
					if (player.LoadingLevel && !player.Disconnected)
					{
						// Commas go only between names, giving "A, B" rather than "A, B, ".
						if (builder.Length > 0)
						{
							builder.Append(", ");
						}
						builder.Append(player.Name);
					}
				}
				// Set the text, if you're waiting on anyone, at all
				if (builder.Length > 0)
				{
					waitToShow = LanguageManager.Get("waiting-for", new string[] { "names", builder.ToString() });
				}
			}
			waiting.SetText(waitToShow);
		}
		/// <summary>
		/// Left empty so going back cannot leave the loading screen.
		/// </summary>
		public override void Back(bool menu)
		{
		}
	}
}
