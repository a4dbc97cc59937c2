/*
 * Runs the upgrade shop. RefreshSlots fills a fixed set of visible slots with the player's
 * available upgrades from the current scroll position, with prices discounted by collectables, and
 * Update re-runs it whenever the player's money changes. Layout actions "buy N" and "focus N"
 * drive Buy and Focus for slot N. Personal purchases are paid and applied locally, while shared
 * ones are charged on the host, which broadcasts them so each machine applies them through
 * BougtSharedUpgrade.
 */
using System;
using System.Collections.Generic;
using DortaZa;
using ARPGGame.GUI;
using System.Globalization;
using ARPGGame.ScriptNodes;
using ARPGGame.Behaviors.Players;
using ARPGGame.WorldItemBehaviors;
using DortaZa.Audio;
using DortaZa.Networking;

namespace ARPGGame.Menus
{
	public class ShopMenu : GameMenu
	{
		ScrollWidget scrollWidget;
		public ShopArea Shop { get; private set; }
		PlayerInfo plr;
		string[] categories;

		TextWidget descWidget;

		/// <summary>
		/// Slot whose description is shown, or -1 for none.
		/// </summary>
		int focusedSlot;
		Upgrade[] upgrades;
		/// <summary>
		/// Money at the last refresh, so that Update can notice income or spending from any source.
		/// </summary>
		int lastMoney;

		Sound buySnd;
		Sound noBuySnd;

		public ShopMenu(GameBase gameBase, ResourceBank resBank, PlayerInfo player, ShopArea shop)
			: base(gameBase, resBank)
		{
			plr = player;
			Shop = shop;
			if( shop != null )
				categories = shop.GetCategories();
			
			buySnd = resBank.GetResource<Sound>("sound/gui.xml:buy");
			noBuySnd = resBank.GetResource<Sound>("sound/gui.xml:no_buy");

			RefreshSlots();
		}

		public override void LoadGUI(GUILoader loader, ResourceBank resBank)
		{
			Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/shop.xml", new ErrorLogger()),
				game.Width / GameMenu.MenuScale, game.Height / GameMenu.MenuScale);

			descWidget = (TextWidget)Document.GetWidget("desc");
			scrollWidget = (ScrollWidget)Document.GetWidget("scroll");
			RefreshSlots();
		}

		public override void Update(int ms, bool updateControls)
		{
			// Refreshes with keepDescription set, so a money change keeps the focused slot's
			// description.
			if( lastMoney != plr.Money )
				RefreshSlots(true);

			base.Update(ms, updateControls);
		}

		public override void Back(bool menu)
		{
			game.CloseMenu(MenuType.SHOP);
		}

		// Gives a percentage bonus on collectables
		private static float PriceMultiplier(PlayerInfo plr)
		{
			// With 10 collectables the factor is 0.995^10 ≈ 0.951, so a cost of 100 becomes
			// (int)95.1 = 95.
			return (float)Math.Pow(0.995f, plr.Collectables);
		}

		private bool UpgradeEnabled(Upgrade u)
		{
			if( (int)(u.Cost * PriceMultiplier(plr)) > plr.Money )
				return false;

			string id = u.ID;
			// Rejuvenation is refused when health and mana are both full, and potions are refused
			// while one is already held.
			if( id == "rejuv" && plr.Health == plr.MaxHealth && plr.Mana == plr.MaxMana )
				return false;
			if( id == "pot-dmg" || id == "pot-rejuv" || id == "pot-invul" )
			{
				if( plr.Potion != PotionType.None )
					return false;
			}
			return true;
		}

		private void RefreshSlots(bool keepDescription = false)
		{
			if( plr != null )
				lastMoney = plr.Money;

			int i = 0;
			if( plr != null )
			{
				List<Upgrade> upgrs = plr.TweakData.GetAvailableUpgrades(categories);

				// Only upgrades that fit in view are bound: with 5 slots and 3 upgrades, slots 3
				// and 4 are hidden by the loop at the end.
				upgrades = new Upgrade[Math.Min(scrollWidget.ItemsInView, upgrs.Count)];
				scrollWidget.NumItems = upgrs.Count;
				// When Scroll(0) returns true the method stops here, leaving slots and description
				// untouched.
				if( scrollWidget.Scroll(0) )
					return;
				
				Sprite buttonSprite = game.resources.GetResource<Sprite>("menus/menus.xml:shop-entry");
				Sprite buttonFocusSprite = game.resources.GetResource<Sprite>("menus/menus.xml:shop-entry-focus");
				Sprite buttonDisabledSprite = game.resources.GetResource<Sprite>("menus/menus.xml:shop-entry-disabled");
				Sprite buttonDisabledFocusSprite = game.resources.GetResource<Sprite>("menus/menus.xml:shop-entry-disabled-focus");

				for( ; i < upgrades.Length; i++ )
				{
					// With ScrollPosition 2, slot 0 shows upgrade 2; the index stays in range only
					// while ScrollPosition plus upgrades.Length does not exceed the list count.
					upgrades[i] = upgrs[i + scrollWidget.ScrollPosition];

					Widget w = Document.GetWidget("slot" + i);
					w.Visible = true;

					List<string> values = new List<string>();
					foreach( var d in upgrades[i].Data )
					{
						values.Add(d.Key);
						values.Add(d.Value.GetRawValue().ToString());
					}

					TextWidget name = (TextWidget)w.GetWidget("name");
					name.SetText(LanguageManager.Get(upgrades[i].Name, values.ToArray()));

					
					
					// Rejuvenation and potion rules can also disable a button, but the cost label
					// below turns red only for lack of money.
					bool canBuy = UpgradeEnabled(upgrades[i]);

					// Disable button if not enough cash
					if( canBuy )
						((ButtonWidget)w.GetWidget("button")).SetSprites(buttonSprite, buttonFocusSprite, buttonFocusSprite, buttonDisabledSprite);
					else
						((ButtonWidget)w.GetWidget("button")).SetSprites(buttonDisabledSprite, buttonDisabledFocusSprite, buttonDisabledFocusSprite, buttonDisabledSprite);

					int cost = (int)(upgrades[i].Cost * PriceMultiplier(plr));
					
					// Cost
					TextWidget cos = (TextWidget)w.GetWidget("cost");
					cos.SetText(cost.ToString());
					cos.Text.StringColor = (cost > plr.Money) ? Color.Red : Color.White;
				}

				// The collectables label shows the discount as a negative percentage, e.g. "10 =
				// -4.9%".
				TextWidget money = (TextWidget)Document.GetWidget("money");
				int tmp = plr.Money;
				money.SetText(tmp.ToString());
				((TextWidget)Document.GetWidget("collectables")).SetText(plr.Collectables + " = " + ((1f - PriceMultiplier(plr)) * -100f).ToString("0.0", CultureInfo.InvariantCulture) + "%");
				
			}
			for( ; i < scrollWidget.ItemsInView; i++ )
				Document.GetWidget("slot" + i).Visible = false;

			if( !keepDescription )
			{
				focusedSlot = -1;
				descWidget.SetText("");
			}
		}

		private static void ActivateUpgrade(PlayerInfo plr, Upgrade upgr)
		{
			switch( upgr.ID )
			{
				case "life":
					// Consumables apply only to the local player, so each machine handles its own
					// player.
					if( !plr.IsLocalPlayer )
						return;

					// A life adds 2 lives under DoubleLives, otherwise 1; a client asks the host
					// to change the count.
					int numLives = (GameBase.Instance.GameModifiers.DoubleLives) ? 2 : 1;

					if( !Network.IsClient )
						plr.Lives += numLives;
					else
						Network.SendToHost("ChangeNumLives", numLives);
					
					break;

				case "rejuv":
					if( !plr.IsLocalPlayer )
						return;

					plr.ChangeHealth(plr.MaxHealth);
					plr.Mana = plr.MaxMana;
					break;

				case "pot-dmg":
					if( !plr.IsLocalPlayer )
						return;

					plr.Potion = PotionType.Damage;
					break;

				case "pot-rejuv":
					if( !plr.IsLocalPlayer )
						return;

					plr.Potion = PotionType.Rejuvenation;
					break;

				case "pot-invul":
					if( !plr.IsLocalPlayer )
						return;

					plr.Potion = PotionType.Immortality;
					break;

				default: // All other upgrades
					// The local player broadcasts its new upgrade set and refreshes its actor;
					// other players only get the TweakData change.
					if( plr.IsLocalPlayer )
					{
						plr.TweakData.ActivateUpgrade(upgr.ID);

						Network.SendToAll("SetPlayerUpgrades", plr.TweakData.SaveActiveUpgrades());
						((PlayerActorBehavior)plr.Actor.Behavior).RefreshTweakData(GameBase.Instance.resources);
					}
					else
						plr.TweakData.ActivateUpgrade(upgr.ID);
					break;
			}

		}

		public static void ActivatedUpgrade(string id)
		{
			EventSystem.Instance.FireEvent(id);
		}

		// Executed on host only
		public static void BuySharedUpgrade(PlayerInfo buyer, string id)
		{
			// Categories are ignored here; an id the buyer cannot get does nothing.
			List<Upgrade> upgrs = buyer.TweakData.GetAvailableUpgrades(null);

			Upgrade? upgr = null;
			foreach( Upgrade u in upgrs )
			{
				if( u.ID == id )
				{
					upgr = u;
					break;
				}
			}

			if( upgr != null )
			{
				// The host repeats the affordability check against its own copy of the buyer's
				// money.
				int cost = (int)(upgr.Value.Cost * PriceMultiplier(buyer));
				if( cost > buyer.Money )
					return;

				buyer.Money -= cost;
				Network.SendToAll("BougtSharedUpgrade", id);
				BougtSharedUpgrade(upgr.Value.ID);

				ActivatedUpgrade(upgr.Value.ID);
			}
		}

		public static void BougtSharedUpgrade(string id)
		{
			foreach( PlayerInfo plr in GameBase.Instance.Players )
			{
				// A player receives the upgrade only if it is available to them.
				List<Upgrade> upgrs = plr.TweakData.GetAvailableUpgrades(null);

				Upgrade? upgr = null;
				foreach( Upgrade u in upgrs )
				{
					if( u.ID == id )
					{
						upgr = u;
						break;
					}
				}

				if( upgr != null )
				{
					ActivateUpgrade(plr, upgr.Value);
				}
			}

			// Refresh money and prices
			ShopMenu sm = GameBase.Instance.GetMenu<ShopMenu>();
			if( sm != null )
				sm.RefreshSlots();
		}

		private void Buy(int slot)
		{
			if( upgrades.Length <= slot )
				return;

			if( !UpgradeEnabled(upgrades[slot]) )
			{
				noBuySnd.Play2D(false);
				return;
			}
			else
				buySnd.Play2D(false);

			// Shared upgrades are not charged here: a client sends a request to the host, and the
			// host buys directly.
			if( upgrades[slot].Shared )
			{
				if( Network.IsClient )
					Network.SendToHost("BuySharedUpgrade", upgrades[slot].ID);
				else
					BuySharedUpgrade(plr, upgrades[slot].ID);
			}
			else
			{
				// A client also sends the negative cost to the host, so both sides deduct the same
				// amount.
				int cost = (int)(upgrades[slot].Cost * PriceMultiplier(plr));
				plr.Money -= cost;
				if( Network.IsClient )
					Network.SendToHost("ChangeMoney", -cost);

				ActivateUpgrade(plr, upgrades[slot]);

				if( Network.IsClient )
					Network.SendToHost("ActivatedUpgrade", upgrades[slot].ID);
				else
					ActivatedUpgrade(upgrades[slot].ID);

				// Refreshing clears focus, so the slot is focused again to show its new
				// description; lastMoney is current, so Update does not refresh again.
				RefreshSlots();
				Focus(slot, true);
			}
		}

		private void Focus(int slot, bool focus)
		{
			if( focus && slot < upgrades.Length )
			{
				focusedSlot = slot;

				List<string> values = new List<string>();
				SValue data;

				// For damage 1.5 with a current value of 1, the list becomes damage, 1.5,
				// curr-damage, 1.
				foreach( var d in upgrades[slot].Data )
				{
					data = d.Value;
					values.Add(d.Key);
					if( data.Type == SValueType.Float )
						values.Add(data.GetFloat().ToString(CultureInfo.InvariantCulture));
					else
						values.Add(data.GetRawValue().ToString());

					data = plr.TweakData.GetValue(d.Key);
					if( data.Type != SValueType.Null )
					{
						values.Add("curr-" + d.Key);
						if( data.Type == SValueType.Float )
							values.Add(data.GetFloat().ToString(CultureInfo.InvariantCulture));
						else
							values.Add(data.GetRawValue().ToString());
					}
				}

				string descr = LanguageManager.Get(upgrades[slot].Description, values.ToArray());
				descWidget.SetText(descr);
			}
			else if( focusedSlot == slot )
			{
				focusedSlot = -1;
				descWidget.SetText("");
			}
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
				case "scroll":
					return (Widget w) =>
					{
						// The slot is saved before RefreshSlots resets it to -1; afterwards it
						// describes whichever upgrade now fills that slot.
						int focused  = focusedSlot;
						RefreshSlots();
						if( focused != -1 )
							Focus(focused, true);
					};
			}

			if( name != null )
			{
				// Other actions carry a slot number after a space, e.g. "buy 3", parsed each time
				// the action fires.
				string[] arr = name.Split(' ');

				switch( arr[0] )
				{
					case "buy":
						{
							return (Widget w) =>
							{
								Buy(Int32.Parse(arr[1], CultureInfo.InvariantCulture));
							};
						}
					case "focus":
						{
							return (Widget w) =>
							{
								Focus(Int32.Parse(arr[1], CultureInfo.InvariantCulture), w.HasFocus);
							};
						}
				}
			}
			return null;
		}
	}
}
