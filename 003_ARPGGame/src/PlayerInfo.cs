/*
 * Holds each player's game state (health, mana, money, lives, keys and upgrade powerups) and sends
 * changes as network messages. PlayerInfo keeps its own values and passes pooled ones to a
 * SharedPlayerInfo, which the caller can hand to several players. PlayerTweakData merges per-class
 * and shared XML tuning with the active upgrades and the shared powerup bonuses. PlayerInfo reads
 * max health, max mana and combo from it whenever the class is set or powerups change. Save and
 * Load round-trip a player through an SObject. Load sets the static Loading flag so that restored
 * money is not reported to achievements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ARPGGame
{
	public class PlayerInfo
	{
		SharedPlayerInfo sharedData;
		PlayerClass _class;
		/// <summary>
		/// Picks the "_a" to "_d" suffix of the actor file in GetPlayerFile.
		/// </summary>
		public readonly int ClassVariation;
		public DortaZa.WorldObjects.WorldActor Actor;
		/// <summary>
		/// Returned by Controls whenever input must be ignored.
		/// </summary>
		readonly PlayerNullControls nullControls;
		/// <summary>
		/// Index into GameBase.Instance.Controls.PlayerControls, so it must be within that
		/// collection's range for a local player.
		/// </summary>
		readonly int controlId;
		WorldItemBehaviors.PotionType potion;
		int _money;
		int _deaths; 
		int lives;
		int health;
		int maxHealth;
		int mana;
		int maxMana;

		public readonly PlayerTweakData TweakData;

		/// <summary>
		/// Setting the class calls Initialize, which rebuilds TweakData from that class's XML and
		/// rereads max health, max mana and combo; current health and mana are left as they are.
		/// </summary>
		public PlayerClass Class
		{
			get
			{
				return _class;
			}
			set
			{
				_class = value;
				Initialize();
			}
		}

		public IPlayerControls Controls
		{
			get
			{
				//When the freezecontrols flag is enabled, we will use
				//a disabled (empty) controls implementation
				//Same goes for players that are not our own.
				if (GameBase.Instance.FreezeControls || !IsLocalPlayer)
					return nullControls;
				
				return GameBase.Instance.Controls.PlayerControls[controlId];
			}
		}

		public WorldItemBehaviors.PotionType Potion
		{
			get
			{
				return potion;
			}
			set
			{
				potion = value;

				// Only the local player's instance broadcasts, so setting the potion on a remote
				// player changes the local copy alone.
				if (IsLocalPlayer)
				{
					DortaZa.Networking.Network.SendToAll("SetPlayerPotion", (int)potion);
				}
			}
		}

		public int Money
		{
			get
			{
				return _money;
			}
			set
			{
				// Only gains by the local player outside Load are reported: going from 50 to 80
				// reports 30, and spending reports nothing.
				if (IsLocalPlayer && !Loading)
				{
					int dif = value - _money;
					if (dif > 0)
						AchievementManager.Instance.GotMoney(dif);
				}
				_money = value;

				// Only the server broadcasts money, tagged with PeerID so receivers can pick the
				// right player.
				if (DortaZa.Networking.Network.IsServer)
				{
					DortaZa.Networking.Network.SendToAll("SetMoney", PeerID, value);
				}
			}
		}

		public int Deaths
		{
			get
			{
				return _deaths;
			}
			set
			{
				_deaths = value;

				if (DortaZa.Networking.Network.IsServer)
				{
					DortaZa.Networking.Network.SendToAll("SetDeaths", PeerID, value);
				}
			}
		}

		public int Collectables
		{
			get { return sharedData.Collectables; }
			set { sharedData.Collectables = value; }
		}

		public int Lives
		{
			// The modifiers override the stored count: InfiniteLives always reads 1 and NoLives
			// always reads 0; otherwise the shared pool or the player's own count is used. The
			// setter ignores the modifiers and always writes the store.
			get { return GameBase.Instance.GameModifiers.InfiniteLives ? 1 : GameBase.Instance.GameModifiers.NoLives ? 0 : (sharedData.SharedLives ? sharedData.Lives : lives); }
			set { if (sharedData.SharedLives) sharedData.Lives = value; else lives = value; }
		}

		public int Health
		{
			get { return health; }
			set { health = value; }
		}

		public int MaxHealth
		{
			// With a shared HP pool, this is the sum of the base maxima of connected players: two
			// players with 100 and 80 give 180.
			get { return GameBase.Instance.GameModifiers.SharedHpPool ? GameBase.Instance.Players.Where(player => !player.Disconnected).Sum(player => player.maxHealth) : maxHealth; }
		}

		/// <summary>
		/// Applies a health value received from the network. With a shared pool, a nonzero peerId
		/// means hp is a delta, which matches the delta that clients send in ChangeHealth. Peer 0
		/// means hp is the absolute pool value, which is copied into every connected player.
		/// </summary>
		public void NetSetHealth(int peerId, int hp)
		{
			if (GameBase.Instance.GameModifiers.SharedHpPool)
			{
				if (peerId != 0)
					ChangeHealth(hp);
				else if (!Disconnected)
				{
					foreach (PlayerInfo info in GameBase.Instance.Players)
					{
						if (!info.Disconnected)
							info.health = hp;
					}
				}
			}
			else
		   	{
				health = hp;
			}
		}

		public void ChangeHealth(int d)
		{
			// Clamps to the range 0 to MaxHealth: with health 30 and MaxHealth 100, d = -50 gives
			// 0 and d = +90 gives 100.
			health = Math.Min(MaxHealth, Math.Max(0, health + d));

			// Copies the pooled value to every connected player, and lets each dead local player
			// run CheckDead, so a hit landing on one player can kill the others.
			if (GameBase.Instance.GameModifiers.SharedHpPool && !Disconnected)
			{
				foreach (PlayerInfo info in GameBase.Instance.Players)
				{
					if (!info.Disconnected)
					{
						info.health = health;
						if (info.IsLocalPlayer && info.Dead && info.Actor != null && info.Actor.Behavior is Behaviors.Players.PlayerActorBehavior)
							(info.Actor.Behavior as Behaviors.Players.PlayerActorBehavior).CheckDead();
					}
				}
			}
			// A client in shared-pool mode sends the delta d, so the receiver applies it to its
			// own pool; in every other case the absolute health is sent.
			if (IsLocalPlayer)
				DortaZa.Networking.Network.SendToAll("SetPlayerHealth", 
				                                          DortaZa.Networking.Network.IsClient && GameBase.Instance.GameModifiers.SharedHpPool ? d : health);
		}

		public bool Dead
		{
			get { return Health <= 0; }
		}
		public int Mana
		{
			get { return mana; }
			set
			{
				// Decreases by the local player are recorded as used mana: going from 40 to 25
				// records 15.
				if (IsLocalPlayer)
				{
					int dif = value - mana;
					if (dif < 0)
					{
						Statistics.UsedMana(-dif);
					}
				}
				// Only the upper bound is applied here.
				mana = Math.Min(MaxMana, value);

				if (IsLocalPlayer)
					DortaZa.Networking.Network.SendToAll("SetPlayerMana", mana);
			}
		}
		public int MaxMana
		{
			get { return maxMana; }
			set { maxMana = value; }
		}

		public SharedPlayerInfo SharedPlayerInfo
		{
			get { return sharedData; }
		}

		public StatisticsTracker Statistics
		{
			get; private set;
		}

		/// <summary>
		/// In shared-pool mode this compares against the summed MaxHealth.
		/// </summary>
		public bool FullHealth
		{
			get { return Health >= MaxHealth; }
		}
		public bool FullMana
		{
			get { return Mana >= MaxMana; }
		}

		public bool ComboEnabled
		{
			get; private set;
		}

		public bool IsLocalPlayer
		{
			get; private set;
		}

		public string Name
		{
			get;
			set;
		}

		public string ActorString
		{
			get
			{
				return GetPlayerFile(_class, ClassVariation);
			}
		}

		public int PeerID;
		public bool LoadingLevel;
		public int DeathDelay;
		public bool Disconnected;
		public bool DroppingIn;

		public bool BeforeStart;
		/// <summary>
		/// Static, so it affects every instance; Load sets it for the whole restore.
		/// </summary>
		public static bool Loading;

		/// <summary>
		/// TweakData must be assigned before Class, because the Class setter runs Initialize, which
		/// calls TweakData.Initialize(this) and reads this.Class. Health and mana are left at zero
		/// here.
		/// </summary>
		public PlayerInfo(string name, SharedPlayerInfo sharedData, PlayerClass pc, int classVariation, PlayerTweakData tweak, int controlId, int peerId, bool localPlayer)
		{
			Name = name;
			PeerID = peerId;
			this.controlId = controlId;
			this.sharedData = sharedData;
			this.TweakData = tweak;
			Class = pc;
			ClassVariation = classVariation;

			nullControls = new PlayerNullControls();
			IsLocalPlayer = localPlayer;
			Statistics = new StatisticsTracker(this);
		}

		public void Initialize()
		{
			TweakData.Initialize(this);
			ComboEnabled = TweakData.GetBoolean("combo");
			maxHealth = TweakData.GetInteger("max-health");
			maxMana = TweakData.GetInteger("max-mana");
		}

		/// <summary>
		/// Rereads the limits, then applies the change in capacity to the local player's current
		/// values. If max health rises from 100 to 120 while health is 70, ChangeHealth(+20) gives
		/// 90. maxHealth is updated first, so the clamp already uses the new maximum.
		/// </summary>
		public void RefreshTweakData()
		{
			int oldMaxHp = maxHealth;
			int oldMaxMana = maxMana;
			maxHealth = TweakData.GetInteger("max-health");
			MaxMana = TweakData.GetInteger("max-mana");
			ComboEnabled = TweakData.GetBoolean("combo");

			if (IsLocalPlayer)
			{
				ChangeHealth(maxHealth - oldMaxHp);
				// Goes through the Mana setter, so a drop in capacity is recorded as used mana and
				// broadcast.
				Mana += maxMana - oldMaxMana;
			}
		}

		public void Rejuvenate()
		{
			// Passing the full maximum as the delta always fills health, because ChangeHealth
			// clamps it at MaxHealth.
			ChangeHealth(maxHealth);
			Mana = MaxMana;
		}

		public bool HasKey(int type)
		{
			return sharedData.Key(type) > 0;
		}

		/// <summary>
		/// Returns false without changing anything when the count is zero or negative.
		/// </summary>
		public bool ConsumeKey(int type)
		{
			if (sharedData.Key(type) <= 0)
				return false;
			sharedData.Key(type, sharedData.Key(type) - 1);
			return true;
		}

		public void AddKey(int type)
		{
			sharedData.Key(type, sharedData.Key(type) + 1);
		}

		public int GetKey(int type)
		{
			return sharedData.Key(type);
		}

		public void SetKeys(int type, int num)
		{
			sharedData.Key(type, num);
		}

		public void ClearKeys()
		{
			// Ten slots, matching the key array in SharedPlayerInfo.
			for (int i = 0; i < 10; i++)
				sharedData.Key(i, 0);
		}

		/// <summary>
		/// upgrades is a flat array of name/value pairs, so its length must be even. Reassigning
		/// the same object at the end triggers the UpgradePowerups setter, which broadcasts and
		/// refreshes every player.
		/// </summary>
		public void GiveUpgradePowerups(DortaZa.SValue[] upgrades)
		{
			for (int i = 0; i < upgrades.Length; i+= 2)
			{
				string upgrade = upgrades[i].GetString();
				sharedData.GiveUpgradePowerup(upgrade, upgrades[i + 1]);
			}
			UpgradePowerups = sharedData.UpgradePowerups;
		}

		public DortaZa.SObject UpgradePowerups
		{
			get { return sharedData.UpgradePowerups; }
			set
			{
				sharedData.UpgradePowerups = value;
				if (DortaZa.Networking.Network.IsServer)
				{
					DortaZa.Networking.Network.SendToAll("SetUpgradePowerups", (DortaZa.SValue)sharedData.UpgradePowerups);
				}

				
				// Powerups live in the shared data and feed every typed getter of PlayerTweakData,
				// so every player and actor behaviour rereads its tweak values.
				if (GameBase.Instance.Players != null)
				{
					foreach (PlayerInfo player in GameBase.Instance.Players)
					{
						player.RefreshTweakData();
						if (player.Actor != null)
						{
							if (player.Actor.Behavior is Behaviors.Players.PlayerActorHuskBehavior)
								((Behaviors.Players.PlayerActorHuskBehavior)player.Actor.Behavior).RefreshTweakData(GameBase.Instance.resources);
							else
								if (player.Actor.Behavior is Behaviors.Players.PlayerActorBehavior)
								((Behaviors.Players.PlayerActorBehavior)player.Actor.Behavior).RefreshTweakData(GameBase.Instance.resources);
						}
					}
				}
			}
		}

		public void Update(int ms)
		{
			Statistics.Update(ms);
		}

		public DortaZa.SValue Save()
		{
			var o = new DortaZa.SObject();
			o.Set("name", Name);
			o.Set("class", (int)Class);
			o.Set("health", Health);
			o.Set("mana", Mana);
			o.Set("lives", Lives);
			o.Set("collectables", Collectables);
			o.Set("disconnected", Disconnected);
			o.Set("potion", (int)Potion);
			o.Set("money", Money);
			o.Set("deaths", Deaths);
			o.Set("upgrades", TweakData.SaveActiveUpgrades());
			o.Set("upgrade-powerups", UpgradePowerups);
			o.Set("class-variation", ClassVariation);
			o.Set("statistics", Statistics.Save());
			// Keys are stored as ten (type, count) pairs for types 0 to 9: [0, 2, 1, 0, ...] means
			// two keys of type 0 and none of type 1.
			int[] keys = new int[20];
			for (int i = 0; i < keys.Length; i += 2)
			{
				keys[i] = i / 2;
				keys[i + 1] = GetKey(i / 2);
			}
			o.Set("keys", (DortaZa.SValue)keys);
			return o;			 
		}

		/// <summary>
		/// Returns null if data is not an object.
		/// </summary>
		public static PlayerInfo Load(DortaZa.SValue data, SharedPlayerInfo sharedInfo, int controlId, int peerId, bool localPlayer)
	   	{
			if (data.Type != DortaZa.SValueType.Object)
				return null;

			Loading = true;
			var o = data.GetObject();
			PlayerClass pc = (PlayerClass)o.Get("class").GetInteger();
			int variation = o.Get("class-variation").GetInteger();

			// Powerups must be in the shared info before the constructor runs. Initialize calls
			// GetInteger, which adds powerup bonuses to max health and max mana.
			var powerups = o.Get("upgrade-powerups");
			if (powerups.Type == DortaZa.SValueType.Object)
				sharedInfo.UpgradePowerups = powerups.GetObject();

			PlayerTweakData tweak = new PlayerTweakData(o.Get("upgrades"));

			PlayerInfo info = new PlayerInfo(o.Get("name").GetString(), sharedInfo, pc, variation, tweak, controlId, peerId, localPlayer);
			// Loading is true here, so the restored amount is not reported as a gain; on the
			// server it is still broadcast.
			info.Money = o.Get("money").GetInteger();

			// Health is written directly, skipping the clamp and the network, while Mana goes
			// through its setter and is capped at MaxMana.
			info.Health = o.Get("health").GetInteger();
			info.Mana = o.Get("mana").GetInteger();
			info.Potion = (WorldItemBehaviors.PotionType)o.Get("potion").GetInteger();
			info.Lives = o.Get("lives").GetInteger();
			info.Collectables = o.Get("collectables").GetInteger();
			info.Disconnected = o.Get("disconnected").GetBoolean();
			// Optional: deaths are applied only when stored as an integer and otherwise stay 0.
			var deaths = o.Get("deaths");
			if (deaths.Type == DortaZa.SValueType.Integer)
				info.Deaths = deaths.GetInteger();

			var statistics = o.Get("statistics");
			info.Statistics.Load(statistics);

			var keys = o.Get("keys").GetIntegerArray();
			for (int i = 0; i < keys.Length; i+= 2)
			{
				info.SetKeys(keys[i], keys[i + 1]);
			}
			Loading = false;

			return info;
	   	}

		/// <summary>
		/// Joins the class path and the variation suffix: WIZARD with variation 2 gives
		/// "actors/player/wizard_c.xml". An unmatched class leaves fileName null, and string
		/// concatenation then yields just the suffix. An unmatched variation returns the path with
		/// no suffix.
		/// </summary>
		public static string GetPlayerFile(PlayerClass pc, int variation)
		{
			string fileName = null;
			switch (pc)
			{
				case PlayerClass.KNIGHT:
					fileName = "actors/player/knight";
					break;
				case PlayerClass.WIZARD:
					fileName = "actors/player/wizard";
					break;
				case PlayerClass.RANGER:
					fileName = "actors/player/ranger";
					break;
				case PlayerClass.WARLOCK:
					fileName = "actors/player/warlock";
					break;
				case PlayerClass.THIEF:
					fileName = "actors/player/thief";
					break;
				case PlayerClass.PRIEST:
					fileName = "actors/player/priest";
					break;
			}
			switch (variation)
			{
				case 0:
					fileName += "_a.xml";
					break;
				case 1:
					fileName += "_b.xml";
					break;
				case 2:
					fileName += "_c.xml";
					break;
				case 3:
					fileName += "_d.xml";
					break;
			}
			return fileName;
		}
	}

	/// <summary>
	/// Values pooled across the players that share this instance; the server broadcasts each change
	/// to them. SharedLives is always true in this constructor.
	/// </summary>
	public class SharedPlayerInfo
	{
		int _collectables;
		int _lives;
		int[] _keys;
		public readonly bool SharedLives;

		public int Collectables
		{
			get
			{
				return _collectables;
			}
			set
			{
				_collectables = value;
				if (DortaZa.Networking.Network.IsServer)
				{
					DortaZa.Networking.Network.SendToAll("SetNumCollectables", value);
				}
			}
		}

		public int Lives
		{
			get { return _lives; }
			set
			{
				_lives = value;
				if (DortaZa.Networking.Network.IsServer)
					DortaZa.Networking.Network.SendToAll("SetNumLives", value);
			}
		}

		/// <summary>
		/// type indexes a ten-element array, so values outside 0 to 9 throw.
		/// </summary>
		public int Key(int type)
		{
			return _keys[type];
		}
		public void Key(int type, int num)
		{
			_keys[type] = num;
			if (DortaZa.Networking.Network.IsServer)
				DortaZa.Networking.Network.SendToAll("SetNumKeys", type, num);
		}

		public DortaZa.SObject UpgradePowerups
		{
			get; set;
		}

		public SharedPlayerInfo()
		{
			UpgradePowerups = new DortaZa.SObject();
			SharedLives = true;
			_keys = new int[10];
		}

		/// <summary>
		/// An absent name is set as given. Matching types are combined: integers and floats are
		/// added (2 plus 3 gives 5) and booleans are ORed. Mismatched or other types are ignored.
		/// </summary>
		public void GiveUpgradePowerup(string name, DortaZa.SValue value)
		{
			var v = UpgradePowerups.Get(name);
			if (v.Type == DortaZa.SValueType.Null)
			{
				UpgradePowerups.Set(name, value);
				return;
			}

			if (v.Type == DortaZa.SValueType.Integer && value.Type == DortaZa.SValueType.Integer)
				UpgradePowerups.Set(name, v.GetInteger() + value.GetInteger());
			else if (v.Type == DortaZa.SValueType.Float && value.Type == DortaZa.SValueType.Float)
				UpgradePowerups.Set(name, v.GetFloat() + value.GetFloat());
			else if (v.Type == DortaZa.SValueType.Boolean && value.Type == DortaZa.SValueType.Boolean)
				UpgradePowerups.Set(name, v.GetBoolean() || value.GetBoolean());

		}
	}

	public class PlayerTweakData
	{
		Dictionary<string, Upgrade> upgrades;
		Dictionary<string, DortaZa.SValue> baseData;
		List<Upgrade> activeUpgrades;
		Dictionary<string, DortaZa.SValue> activeData;
		PlayerInfo plrInfo;

		PlayerClass plrClass;

		DortaZa.SValue startingUpgrades;

		/// <summary>
		/// startingUpgrades, if given, is an array of upgrade IDs that Initialize activates.
		/// </summary>
		public PlayerTweakData(DortaZa.SValue startingUpgrades = null)
		{
			this.startingUpgrades = startingUpgrades;
		}

		/// <summary>
		/// Loads the class file, then shared.xml, then the optional shared2.xml. Each call rebuilds
		/// every table, so active upgrades are reset to startingUpgrades. Because baseData.Add
		/// throws on a duplicate, no key may appear in two of these files.
		/// </summary>
		public void Initialize(PlayerInfo plrInfo)
		{
			this.plrInfo = plrInfo;
			plrClass = plrInfo.Class;
			baseData = new Dictionary<string, DortaZa.SValue>();
			activeUpgrades = new List<Upgrade>();
			upgrades = new Dictionary<string, Upgrade>();

			var logger = new DortaZa.ErrorLogger();

			switch (plrClass)
			{
				case PlayerClass.KNIGHT:
					AddData(GameBase.Instance.resources.Context.LoadXML("tweak/knight.xml", logger));
					break;
				case PlayerClass.RANGER:
					AddData(GameBase.Instance.resources.Context.LoadXML("tweak/ranger.xml", logger));
					break;
				case PlayerClass.WARLOCK:
					AddData(GameBase.Instance.resources.Context.LoadXML("tweak/warlock.xml", logger));
					break;
				case PlayerClass.WIZARD:
					AddData(GameBase.Instance.resources.Context.LoadXML("tweak/wizard.xml", logger));
					break;
				case PlayerClass.THIEF:
					AddData(GameBase.Instance.resources.Context.LoadXML("tweak/thief.xml", logger));
					break;
				case PlayerClass.PRIEST:
					AddData(GameBase.Instance.resources.Context.LoadXML("tweak/priest.xml", logger));
					break;
			}
			AddData(GameBase.Instance.resources.Context.LoadXML("tweak/shared.xml", logger));
			if (GameBase.Instance.resources.Context.FileExists("tweak/shared2.xml"))
			{
				AddData(GameBase.Instance.resources.Context.LoadXML("tweak/shared2.xml", logger));
			}

			activeData = new Dictionary<string, DortaZa.SValue>();
			if (startingUpgrades != null)
				LoadActiveUpgrades(startingUpgrades);
			else
				RefreshData();
		}

		/// <summary>
		/// Expects params/dictionary and upgrades/dictionary under the root. Each upgrade needs the
		/// id, cost, name, desc and cat attributes, plus an optional space-separated req list and
		/// an optional boolean shared.
		/// </summary>
		void AddData(XDocument loadXml)
		{
			var root = loadXml.Root;
			var springDic = DortaZa.SValue.FromXMLString(
				root.Element("params").Element("dictionary").ToString()
				).GetObject();
			foreach (KeyValuePair<string, DortaZa.SValue> entry in springDic)
			{
				baseData.Add(entry.Key, entry.Value);
			}

			IEnumerable<XElement> ups = root.Element("upgrades").Elements("dictionary");
			foreach (XElement up in ups)
			{
				string id = up.Attribute("id").Value;
				int cost = int.Parse(up.Attribute("cost").Value, System.Globalization.CultureInfo.InvariantCulture);
				string name = up.Attribute("name").Value;
				string desc = up.Attribute("desc").Value;
				string cat = up.Attribute("cat").Value;
				XAttribute a_req = up.Attribute("req");
				XAttribute a_shared = up.Attribute("shared");
				bool isShared = a_shared != null ? bool.Parse(a_shared.Value) : false;

				// The "life" upgrade is left out when either lives modifier is active.
				if ((GameBase.Instance.GameModifiers.InfiniteLives || GameBase.Instance.GameModifiers.NoLives) && id == "life")
					continue;

				string[] reqs;
				if (a_req != null)
					reqs = a_req.Value.Split(' ');
				else
					reqs = new string[0];

				var dataObj = DortaZa.SValue.FromXMLString(up.ToString()).GetObject();
				Dictionary<string, DortaZa.SValue> data = new Dictionary<string, DortaZa.SValue>();
				foreach (KeyValuePair<string, DortaZa.SValue> entry in dataObj)
				{
					// Under OneHealth, upgrades lose their max-health and dmg-reduction entries.
					if (GameBase.Instance.GameModifiers.OneHealth && (entry.Key == "max-health" || entry.Key == "dmg-reduction"))
						continue;
					data.Add(entry.Key, entry.Value);
				}
				// Duplicate IDs throw here.
				upgrades.Add(id, new Upgrade(name, desc, id, reqs, cat, cost, isShared, data));
			}
		}

		/// <summary>
		/// Base values first, then each active upgrade in activation order, with later ones
		/// winning. With base max-health 100, upgrade A setting 120 and B setting 150, the result
		/// is 150.
		/// </summary>
		void RefreshData()
		{
			activeData.Clear();
			foreach (var kv in baseData)
				activeData.Add(kv.Key, kv.Value);
			foreach (var up in activeUpgrades)
			{
				foreach (var kv in up.Data)
				{
					activeData[kv.Key] = kv.Value;
				}
			}
		}

		public void ClearUpgrades()
		{
			activeUpgrades.Clear();
			RefreshData();
		}

		public void ActivateUpgrade(string id)
		{
			Upgrade u;
			if (!upgrades.TryGetValue(id, out u))
				return;
			if (activeUpgrades.Contains(u))
				return;
			activeUpgrades.Add(u);
			RefreshData();
		}

		public void RemoveUpgrade(string id)
		{
			Upgrade u;
			if (!upgrades.TryGetValue(id, out u))
				return;
			if (!activeUpgrades.Contains(u))
				return;
			activeUpgrades.Remove(u);
			RefreshData();
		}

		public DortaZa.SValue GetValue(string name)
		{
			// OneHealth forces max-health to 1 before the tables are consulted.
			if (GameBase.Instance.GameModifiers.OneHealth && name == "max-health")
				return 1;

			DortaZa.SValue value;
			if (activeData.TryGetValue(name, out value))
				return value;
			else
				return new DortaZa.SValue();
		}

		/// <summary>
		/// Uses the tweak value if it is an integer, otherwise the fallback, then adds any integer
		/// powerup bonus: tweak 100 plus powerup 20 gives 120.
		/// </summary>
		public int GetInteger(string name, int fallback = 1)
		{
			var orig = GetValue(name);
			int o = fallback;
			if (orig.Type == DortaZa.SValueType.Integer)
				o = orig.GetInteger();

			var powerup = plrInfo.UpgradePowerups.Get(name);
			if (powerup.Type == DortaZa.SValueType.Integer)
				o += powerup.GetInteger();
			return o;
		}
		public float GetFloat(string name, float fallback = 1)
		{
			var orig = GetValue(name);
			float o = fallback;
			if (orig.Type == DortaZa.SValueType.Float)
				o = orig.GetFloat();

			var powerup = plrInfo.UpgradePowerups.Get(name);
			if (powerup.Type == DortaZa.SValueType.Float)
				o += powerup.GetFloat();
			return o;
		}
		/// <summary>
		/// A true powerup can turn the flag on but never off.
		/// </summary>
		public bool GetBoolean(string name, bool fallback = false)
		{
			var orig = GetValue(name);
			bool o = fallback;
			if (orig.Type == DortaZa.SValueType.Boolean)
				o = orig.GetBoolean();

			var powerup = plrInfo.UpgradePowerups.Get(name);
			if (powerup.Type == DortaZa.SValueType.Boolean)
				o |= powerup.GetBoolean();
			return o;
		}
		/// <summary>
		/// A string powerup replaces the tweak value instead of combining with it.
		/// </summary>
		public string GetString(string name, string fallback = null)
		{
			var orig = GetValue(name);
			string o = fallback;
			if (orig.Type == DortaZa.SValueType.String)
				o = orig.GetString();
			
			var powerup = plrInfo.UpgradePowerups.Get(name);
			if (powerup.Type == DortaZa.SValueType.String)
				o = powerup.GetString();

			return o;
		}

		public List<Upgrade> GetAllUpgrades()
		{
			List<Upgrade> list = new List<Upgrade>();
			foreach (var kv in upgrades)
			{
				list.Add(kv.Value);
			}
			return list;
		}

		public List<Upgrade> GetUpgrades(string category)
		{
			List<Upgrade> list = new List<Upgrade>();
			foreach (var kv in upgrades)
			{
				if (kv.Value.Category == category)
				{
					list.Add(kv.Value);
				}
			}
			return list;
		}

		public List<Upgrade> GetActiveUpgrades()
		{
			return new List<Upgrade>(activeUpgrades);
		}

		/// <summary>
		/// A null cats array disables category filtering. An upgrade is offered only if it is
		/// inactive and every requirement is active. Each requirement ID must exist in upgrades,
		/// since the indexer throws otherwise.
		/// </summary>
		public List<Upgrade> GetAvailableUpgrades(string[] cats)
		{
			List<Upgrade> availableUpgrades = new List<Upgrade>();
			List<string> catFilters = null;
			if (cats != null)
			{
				catFilters = new List<string>();
				catFilters.AddRange(cats);
			}
			foreach (var upgrade in upgrades)
			{
				if (activeUpgrades.Contains(upgrade.Value))
					continue;
				if (catFilters != null && !catFilters.Contains(upgrade.Value.Category))
					continue;
				bool unretent = false;
				foreach (var req in upgrade.Value.Requrements)
				{
					if (!activeUpgrades.Contains(upgrades[req]))
					{
						unretent = true;
						break;
					}
				}
				if (!unretent)
					availableUpgrades.Add(upgrade.Value);
			}
			return availableUpgrades;
		}

		/// <summary>
		/// IDs in activation order, which LoadActiveUpgrades reads back.
		/// </summary>
		public DortaZa.SValue SaveActiveUpgrades()
		{
			List<DortaZa.SValue> upgrades = new List<DortaZa.SValue>();
			foreach (var up in activeUpgrades)
			{
				upgrades.Add(up.ID);
			}
			return upgrades.ToArray();
		}

		/// <summary>
		/// Unknown IDs and repeats are skipped; data must be an array.
		/// </summary>
		public void LoadActiveUpgrades(DortaZa.SValue data)
		{
			activeUpgrades.Clear();
			var ups = data.GetArray();
			foreach (var nUpgrade in ups)
			{
				Upgrade u;
				if (!upgrades.TryGetValue(nUpgrade.GetString(), out u))
					continue;
				if (activeUpgrades.Contains(u))
					continue;
				activeUpgrades.Add(u);
			}
			RefreshData();
		}
	}

	/// <summary>
	/// A value type, so List.Contains and Remove compare the fields. Copies taken from the same
	/// upgrades entry share their array and dictionary, so they compare equal.
	/// </summary>
	public struct Upgrade
	{
		public string Name;
		public string Description;
		public string ID;
		public string[] Requrements;
		public string Category;
		public int Cost;
		public bool Shared;
		public Dictionary<string, DortaZa.SValue> Data;

		public Upgrade(string name, string desc, string id, string[] req, string cat, int cost, bool shared, Dictionary<string, DortaZa.SValue> data)
		{
			Name = name;
			Description = desc;
			ID = id;
			Requrements = req;
			Category = cat;
			Cost = cost;
			Data = data;
			Shared = shared;
		}
	}
}
