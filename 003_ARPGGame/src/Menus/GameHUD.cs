/*
 * The HUD menu drawn over gameplay. LoadGUI builds the widget tree from hud.xml and picks a player
 * panel group for up to four players, and each Update then counts down the chat, announcement and
 * saved-text timers before UpdateHUD refreshes bars, combo meters, potions, keys, lives and the
 * boss bar. Two countdowns throttle the text refreshes: refreshTimer1 runs every 300 ms and
 * refreshTimer2 every 100 ms. Boss health is summed across SetBossHealth calls and cleared on
 * every UpdateHUD, so the bar only stays up while callers keep reporting. LoadGUI must run before
 * Update or the public setters, because it assigns the widgets they use.
 */
using System;

using DortaZa;
using ARPGGame.GUI;
using ARPGGame.Behaviors.Players;
using ARPGGame.WorldItemBehaviors;

namespace ARPGGame.Menus
{
	public class GameHUD : GameMenu
	{
		/// <summary>
		/// Panel group named "players-N", where N is the capped player count; each child "playerK"
		/// holds one player's combo and no-combo layouts.
		/// </summary>
		Widget plrGroup;

		Sprite potEmpty;
		Sprite potImmor;
		Sprite potRejuv;
		Sprite potDamag;

		TextWidget announceText;
		/// <summary>
		/// Milliseconds left on screen; the last 500 ms fade the text out in Update.
		/// </summary>
		int announceTextTime;

		TextWidget announceTextTitle;
		int announceTextTitleTime;

		TextWidget announceTextSubTitle;
		int announceTextSubTitleTime;

		TextWidget savedText;
		int savedTextTime;

		/// <summary>
		/// Sum of the hp values reported since the last UpdateHUD; dividing by bosses gives the
		/// average used as a fraction of the bar height.
		/// </summary>
		float bossHp;
		bool showBossHp;
		/// <summary>
		/// Set by every SetBossHealth call, so the last caller in a frame decides the bar colour.
		/// </summary>
		bool bossHpImmortal;
		int bosses;

		Widget chatField;
		Widget chatInput;

		/// <summary>
		/// One slot per player panel index; null means no mana requirement is shown for that
		/// player.
		/// </summary>
		ManaWarning[] manaWarnings;

		/// <summary>
		/// Milliseconds the chat field stays visible; Update hides the field once this drops to
		/// zero or below.
		/// </summary>
		int chatTimer;
		int refreshTimer1;
		int refreshTimer2;

		/// <summary>
		/// Returns false, letting this menu take input, when chat or back is pressed, the chat
		/// input is open, or the mouse is shown because an end or game-over menu exists.
		/// </summary>
		public override bool NoInput
		{
			get
			{
				if(game.Controls.ChatPress || game.Controls.BackPress)
					return false;

				if(chatInput.Visible)
					return false;
				
				return !HideMouse;
			}
		}

		public override bool HideMouse
		{
			get
			{
				if(game.GetMenu<EndMenu>() != null)
					return false;
				if(game.GetMenu<GameOverMenu>() != null)
					return false;
				return true;
			}
		}

		/// <summary>
		/// End and game-over menus always pause; otherwise networked games never pause, and local
		/// games pause when another menu is stacked or the Steam overlay is active.
		/// </summary>
		public override bool PauseGame
		{
			get
			{
				if(game.GetMenu<EndMenu>() != null)
					return true;
				if(game.GetMenu<GameOverMenu>() != null)
					return true;

				return DortaZa.Networking.Network.Enabled ? false : game.menus.NumMenus() > 1 || DortaZa.SteamManager.Steam.OverlayActive;
			}
		}

		/// <summary>
		/// Timer starts at 1 and UpdateHUD lowers it by ms/750, so the red requirement text fades
		/// over 750 ms.
		/// </summary>
		private sealed class ManaWarning
		{
			public int Mana;
			public float Timer;

			public ManaWarning(int mana)
			{
				Mana = mana;
				Timer = 1.0f;
			}
		}

		public GameHUD(GameBase gameBase, ResourceBank resBank)
			: base(gameBase, resBank)
		{
		}

		/// <summary>
		/// Can be called several times per frame, once per boss; e.g. hp 0.5 and 1.0 give bossHp
		/// 1.5 and bosses 2, a bar at 75% height.
		/// </summary>
		public void SetBossHealth(bool immortal, float hp)
		{
			bossHp += hp;
			bosses++;
			showBossHp = true;
			bossHpImmortal = immortal;
		}

		public override void LoadGUI(GUILoader loader, ResourceBank resBank)
		{
			// Registered before parsing so the layout can contain ClippedSpriteWidget elements,
			// which UpdateHUD casts to.
			if(!loader.HasProducer(typeof(ClippedSpriteWidgetProducer)))
				loader.AddWidgetProducer(new ClippedSpriteWidgetProducer());

			// Clears boss totals left from an earlier load.
			bossHp = 0;
			bosses = 0;
			showBossHp = false;

			Document = loader.LoadGUI(
				resBank.Context.LoadXML("menus/gui/hud.xml", new ErrorLogger()),
				game.Width / GameMenu.MenuScale,
				game.Height / GameMenu.MenuScale
			);

			Widget overlayBg = Document.GetWidget("game-over-bg");
			if(overlayBg != null)
				overlayBg.Visible = false;
			Widget overlay = Document.GetWidget("game-over");
			if(overlay != null)
				overlay.Visible = false;

			// Chat Stuff
			chatField = Document.GetWidget("chat");

			// The chat widget is the chat field's first child, and the text input sits at its
			// first grandchild.
			ChatWidget chatWidget = (ChatWidget)chatField.Children[0];
			chatWidget.DoHideInput = HideChatInput;
			chatWidget.OnNewMessage = OnNewChatMessage;
			chatTimer = 5000;

			chatInput = chatWidget.Children[0].Children[0];
			// HideChatInput sets chatTimer to 1000, overriding the 5000 above, so the chat field
			// shows for about one second after loading.
			HideChatInput();

			// Text widgets for the fancy announce texts
			announceText = (TextWidget)Document.GetWidget("announce-text");
			announceText.Visible = false;
			announceTextTitle = (TextWidget)Document.GetWidget("announce-text-title");
			announceTextTitle.Visible = false;
			announceTextSubTitle = (TextWidget)Document.GetWidget("announce-text-subtitle");
			announceTextSubTitle.Visible = false;

			// Text widgets for the saved text
			savedText = (TextWidget)Document.GetWidget("saved-text");
			if(savedText != null)
				savedText.Visible = false;

			// Determine number of player widgets
			int numPlayers = (game.Players.Count > 4) ? 4 : game.Players.Count;

			manaWarnings = new ManaWarning[numPlayers];

			plrGroup = Document.GetWidget("players-" + numPlayers);
			plrGroup.Visible = true;

			potEmpty = resBank.GetResource<Sprite>("menus/hud.xml:potion-empty");
			potImmor = resBank.GetResource<Sprite>("menus/hud.xml:potion-immortality");
			potRejuv = resBank.GetResource<Sprite>("menus/hud.xml:potion-rejuv");
			potDamag = resBank.GetResource<Sprite>("menus/hud.xml:potion-damage");

			// Both refresh timers are still zero or below here, so every throttled text field is
			// filled immediately.
			UpdateHUD(0);

			int i = 0;
			foreach(PlayerInfo plr in game.Players)
			{
				Sprite sprPort = GetPortraitSprite(plr);

				Widget plrItm = plrGroup.GetWidget("player" + (i + 1));
				Widget combo = plrItm.GetWidget("combo");
				Widget noCombo = plrItm.GetWidget("no-combo");
				((SpriteWidget)combo.GetWidget("portrait")).SetSprite(sprPort);
				((SpriteWidget)noCombo.GetWidget("portrait")).SetSprite(sprPort);

				i++;
			}
		}

		/// <summary>
		/// Returns null for null info; otherwise loads the actor's portrait sprite, falling back to
		/// its southeast sprite, and returns the result of Copy with scale set to 1.
		/// </summary>
		public static Sprite GetPortraitSprite(PlayerInfo nfo)
		{
			if(nfo == null)
				return null;

			ResourceBank resbank = GameBase.Instance.resources;

			string res = nfo.ActorString;

			Sprite sprite = resbank.GetResource<Sprite>(res + ":portrait");
			if(sprite == null)
				sprite = resbank.GetResource<Sprite>(res + ":southeast");

			sprite = sprite.Copy();
			sprite.Scale = 1.0f;

			return sprite;
		}

		/// <summary>
		/// A new message keeps the chat field visible for 12.5 seconds.
		/// </summary>
		void OnNewChatMessage()
		{
			chatTimer = 12500;
		}

		void HideChatInput()
		{
			this.chatInput.Visible = false;
			chatTimer = 1000;
		}

		/// <summary>
		/// Focus goes to the input's first child so typing reaches the text box.
		/// </summary>
		void ShowChatInput()
		{
			chatTimer = 1000;
			chatField.Visible = true;
			chatInput.Visible = true;
			SetKeyboardFocus(chatInput.Children[0]);
		}

		public override void Update(int ms, bool updateControls)
		{
			// Captured before base.Update, which may hide the input through DoHideInput; the
			// ChatPress check below then refuses to reopen chat in the same frame it closed.
			bool chatting = this.chatInput.Visible;

			// Increase the time that the chat message is going to be visible,
			// while the focus is on the chat.
			if(chatting)
				chatTimer = 7500;

			base.Update(ms, updateControls);

			// Game controls freeze whenever this menu is not updating controls or the chat input
			// was open at frame start.
			game.FreezeControls = !updateControls ? true : chatting;

			if(updateControls)
			{
				if(game.Controls.InfoPress)
					game.WorldDrawer.ShowMinimap = !game.WorldDrawer.ShowMinimap;

				if(game.Controls.ChatPress && !chatInput.Visible && !chatting)
					ShowChatInput();
			}

			if(chatTimer > 0)
				chatTimer -= ms;

			chatField.Visible = (chatTimer > 0);
			refreshTimer1 -= ms;
			refreshTimer2 -= ms;

			UpdateHUD(ms);

			// Alpha is 255 times the remaining fraction of 500 ms; e.g. 250 ms left gives alpha
			// 127.
			if(announceTextTime > 0)
			{
				announceTextTime -= ms;
				if(announceTextTime <= 0)
					announceText.Visible = false;
				else if(announceTextTime <= 500)
					announceText.Text.StringColor = new Color(announceText.Text.StringColor, (byte)(255 * (announceTextTime / 500.0f)));
			}

			if(announceTextTitleTime > 0)
			{
				announceTextTitleTime -= ms;
				if(announceTextTitleTime <= 0)
					announceTextTitle.Visible = false;
				else if(announceTextTitleTime <= 500)
					announceTextTitle.Text.StringColor = new Color(announceTextTitle.Text.StringColor, (byte)(255 * (announceTextTitleTime / 500.0f)));
			}

			if(announceTextSubTitleTime > 0)
			{
				announceTextSubTitleTime -= ms;
				if(announceTextSubTitleTime <= 0)
					announceTextSubTitle.Visible = false;
				else if(announceTextSubTitleTime <= 500)
					announceTextSubTitle.Text.StringColor = new Color(announceTextSubTitle.Text.StringColor, (byte)(255 * (announceTextSubTitleTime / 500.0f)));
			}

			if(savedTextTime > 0 && savedText != null)
			{
				savedTextTime -= ms;
				if(savedTextTime <= 0)
				{
					savedText.Visible = false;
				}
				else if(savedTextTime <= 500)
				{
					savedText.Text.StringColor = new Color(savedText.Text.StringColor, (byte)(255 * (savedTextTime / 500.0f)));
				}
			}
		}

		/// <summary>
		/// Out-of-range indexes are ignored; a new call replaces any current warning and restarts
		/// its fade at full opacity.
		/// </summary>
		public void LowMana(int player, int amount)
		{
			if(player < 0 || player >= manaWarnings.Length)
				return;

			manaWarnings[player] = new ManaWarning(amount);
		}

		/// <summary>
		/// Shows the combo or no-combo layout per player, updating bars every call and text only
		/// when the refresh timers have run out.
		/// </summary>
		void UpdateHUD(int ms)
		{
			if(game.Players == null)
				return;

			int plrNum = 0;
			foreach(PlayerInfo plrInfo in game.Players)
			{
				Widget widgets = plrGroup.GetWidget(String.Concat("player", plrNum + 1));
				Widget combo = widgets.GetWidget("combo");
				Widget noCombo = widgets.GetWidget("no-combo");

				Widget plrInfos = null;
				if(plrInfo.ComboEnabled)
				{
					combo.Visible = true;
					noCombo.Visible = false;
					plrInfos = combo;
				}
				else
				{
					combo.Visible = false;
					noCombo.Visible = true;
					plrInfos = noCombo;
				}

				ClippedSpriteWidget hp = (ClippedSpriteWidget)plrInfos.GetWidget("hp");
				ClippedSpriteWidget mana = (ClippedSpriteWidget)plrInfos.GetWidget("mana");

				// Bar width scales with the current value; e.g. MaxWidth 100 with 30 of 120 health
				// gives width 25.
				hp.SetWidth(hp.MaxWidth * plrInfo.Health / plrInfo.MaxHealth);
				mana.SetWidth(mana.MaxWidth * plrInfo.Mana / plrInfo.MaxMana);

				// Make the mana required appear
				if(manaWarnings[plrNum] != null)
				{
					TextWidget reqbalwidget = (TextWidget)plrInfos.GetWidget("mana-req");

					// Sets the mana requirement
					reqbalwidget.SetText(manaWarnings[plrNum].Mana.ToString());
					
					// Fades out the mana requirement
					reqbalwidget.Text.StringColor = new Color(255, 0, 0, (int)(byte)(255.0f * manaWarnings[plrNum].Timer));
					manaWarnings[plrNum].Timer -= ms / 750.0f;

					// Removes the warning instance
					if(manaWarnings[plrNum].Timer <= 0)
						manaWarnings[plrNum] = null;
				}

				if(refreshTimer2 <= 0)
				{
					((TextWidget)hp.GetWidget("text")).SetText(plrInfo.Health.ToString());
					((TextWidget)mana.GetWidget("text")).SetText(plrInfo.Mana.ToString());
					// Names are hidden while the minimap is on, when the money panel is shown
					// instead.
					plrInfos.GetWidget("name").Visible = !game.WorldDrawer.ShowMinimap;
				}

				if(refreshTimer1 <= 0)
					((TextWidget)plrInfos.GetWidget("name")).SetText((game.Players.Count > 1) ? plrInfo.Name : "");

				if(plrInfo.ComboEnabled)
				{
					// Show Combo
					int comboCount = 0;
					if(plrInfo.Actor != null)
					{
						// Local players use PlayerActorBehavior and remote ones
						// PlayerActorHuskBehavior; both expose ComboCount.
						if(plrInfo.IsLocalPlayer)
							comboCount = ((PlayerActorBehavior)plrInfo.Actor.Behavior).ComboCount;
						else
							comboCount = ((PlayerActorHuskBehavior)plrInfo.Actor.Behavior).ComboCount;
					}

					if(refreshTimer2 <= 0)
						((TextWidget)combo.GetWidget("combo-text")).SetText(GetComboText(comboCount));

					ClippedSpriteWidget cc = (ClippedSpriteWidget)combo.GetWidget("cc");
					// The meter fills at 10 hits; e.g. 5 hits gives half width, and higher counts
					// are clamped to MaxWidth.
					cc.SetWidth(Math.Min(cc.MaxWidth, (int)(cc.MaxWidth * comboCount / 10.0f)));
				}

				Widget plrMoney = widgets.GetWidget("money");
				plrMoney.Visible = game.WorldDrawer.ShowMinimap;
				if(refreshTimer2 <= 0)
				{
					if(plrMoney.Visible)
					{
						((TextWidget)plrMoney.GetWidget("money-txt")).SetText(plrInfo.Money.ToString());
						((TextWidget)plrMoney.GetWidget("deaths-txt")).SetText(plrInfo.Deaths.ToString());
					}

					SpriteWidget pot = (SpriteWidget)plrInfos.GetWidget("potion");
					switch(plrInfo.Potion)
					{
					case PotionType.Immortality:
						pot.SetSprite(potImmor);
						break;
					case PotionType.Rejuvenation:
						pot.SetSprite(potRejuv);
						break;
					case PotionType.Damage:
						pot.SetSprite(potDamag);
						break;
					case PotionType.None:
						pot.SetSprite(potEmpty);
						break;
					}
				}

				plrNum++;
			}

			if(refreshTimer1 <= 0)
			{
				PlayerInfo firstLocal = game.Players.GetFirstLocalPlayer();

				// Key labels "keys-0" to "keys-9" are filled from the first local player, stopping
				// at the first missing widget.
				for(int i = 0; i < 10; i++)
				{
					TextWidget widget = Document.GetWidget("keys-" + i) as TextWidget;
					if(widget == null)
						break;

					widget.SetText(firstLocal.GetKey(i).ToString());
				}

				if(GameBase.Instance.GameModifiers.InfiniteLives)
					((TextWidget)Document.GetWidget("lives")).SetText("Inf");
				else
					((TextWidget)Document.GetWidget("lives")).SetText((Math.Min(99, firstLocal.Lives)).ToString());
			}

			if(showBossHp)
			{
				Document.GetWidget("boss-hp").Visible = showBossHp;

				ClippedSpriteWidget barWidget = (ClippedSpriteWidget)Document.GetWidget("boss-hp").Children[0];
				// Height is the average of the reported boss health values times MaxHeight.
				barWidget.SetHeight((int)(barWidget.MaxHeight * bossHp / bosses));
				barWidget.SetColor(bossHpImmortal ? Color.Gray : Color.Red);

				showBossHp = false;
			}
			else
				Document.GetWidget("boss-hp").Visible = false;

			// Reset each frame so only values reported before the next UpdateHUD count.
			bossHp = 0;
			bosses = 0;

			Widget extra = Document.GetWidget("extra-info");
			extra.Visible = game.WorldDrawer.ShowMinimap;
			if(extra.Visible && refreshTimer1 <= 0)
			{
				if(game.lvlList.CurrentLevel != null)
				{
					((TextWidget)extra.GetWidget("act")).SetText(LanguageManager.Get(game.lvlList.CurrentLevel.ActName));
					((TextWidget)extra.GetWidget("level")).SetText(LanguageManager.Get(game.lvlList.CurrentLevel.Name));
				}
			}

			// Each timer restarts only after a pass in which it had run out, so its text refreshes
			// follow on that pass.
			if(refreshTimer1 <= 0)
				refreshTimer1 = 300;
			if(refreshTimer2 <= 0)
				refreshTimer2 = 100;
		}

		public void AnnounceCombo(PlayerInfo playerInfo, int comboCount)
		{
			if(comboCount >= 10)
				SetAnnounceText(GetComboText(comboCount), 2500, AnnounceTextType.SystemText);
		}

		/// <summary>
		/// Below 10 returns empty; 10-20 uses combo_str_1, 21-30 combo_str_2, 31-40 combo_str_3,
		/// above 40 combo_str_4; e.g. 25 selects combo_str_2 with count "25".
		/// </summary>
		static string GetComboText(int cc)
		{
			if(cc < 10)
				return "";

			string lang =
				cc > 40 ? "combo_str_4" :
				cc > 30 ? "combo_str_3" :
				cc > 20 ? "combo_str_2" :
				"combo_str_1";

			return LanguageManager.Get(lang, "count", cc.ToString());
		}

		/// <summary>
		/// Shows for 3 seconds, with the last 500 ms fading out; nothing happens if the layout has
		/// no saved-text widget.
		/// </summary>
		public void ShowSaved(string filename)
		{
			if(savedText != null)
			{
				savedText.Visible = true;
				savedText.SetText(LanguageManager.Get("hud.saved", "file", filename));
				savedText.Text.StringColor = new Color(savedText.Text.StringColor, (byte)255);
				savedTextTime = 3000;
			}
		}

		public override void Back(bool menu)
		{
			// Only a menu back action opens the escape menu.
			if(menu)
				game.SetMenu(MenuType.ESCAPE);
		}

		/// <summary>
		/// Text and SystemText share one widget; each call replaces the text, restores full opacity
		/// and restarts the countdown.
		/// </summary>
		public void SetAnnounceText(string text, int time, AnnounceTextType type)
		{
			switch(type)
			{
			case AnnounceTextType.Title:
				announceTextTitle.Visible = true;
				announceTextTitle.SetText(text);
				announceTextTitle.Text.StringColor = new Color(announceTextTitle.Text.StringColor, (byte)255);
				announceTextTitleTime = time;
				break;
			case AnnounceTextType.SubTitle:
				announceTextSubTitle.Visible = true;
				announceTextSubTitle.SetText(text);
				announceTextSubTitle.Text.StringColor = new Color(announceTextSubTitle.Text.StringColor, (byte)255);
				announceTextSubTitleTime = time;
				break;
			case AnnounceTextType.Text:
			case AnnounceTextType.SystemText:
				announceText.Visible = true;
				announceText.SetText(text);
				announceText.Text.StringColor = new Color(announceText.Text.StringColor, (byte)255);
				announceTextTime = time;
				break;
			}
		}

		/// <summary>
		/// Only "quit" maps to an action, which resets the game; any other name yields null.
		/// </summary>
		public override Action<Widget> GetFunction(string name)
		{
			switch(name)
			{
				case "quit":
					return (Widget) => { game.ResetGame(true); };
			}
			return null;
		}
	}
}
