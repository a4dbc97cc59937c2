/*
 * Runs the pre-game lobby for local, hosted and joined sessions. It keeps an array of player seats
 * in step with the lobby widgets and with remote peers. One constructor opens a fresh lobby by
 * hosting, joining with retries, or seating players locally. The other rebuilds the lobby over a
 * running game, and the drop-in path then continues through JoinRequestResponseDropin and
 * StartGameDropinResponse. Network handlers change the seats and then call RefreshSlots, which
 * redraws every seat and decides whether Start is enabled. A campaign missing on a client is
 * fetched in numbered parts, with download progress shown per seat.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ARPGGame.GUI;
using System.Globalization;
using System.Threading;

using DortaZa;
using DortaZa.Drawing;
using DortaZa.Networking;

namespace ARPGGame.Menus
{
	public class LobbyMenu : GameMenu
	{
		/// <summary>
		/// Identifier passed to both Network.HostGame and Network.JoinGame, so a host and its
		/// clients must agree on it.
		/// </summary>
		public const string NetworkID = "Hammerwatch";
		/// <summary>
		/// Join target written by SetJoinHost and read by the joining constructor, so it must be
		/// set before that constructor runs.
		/// </summary>
		private static string iHost = "";
		/// <summary>
		/// A nonzero value selects the Steam join path, but only when the local Steam ID is also
		/// nonzero.
		/// </summary>
		private static ulong sHost = 0;
		/// <summary>
		/// Port used both to host and to join by IP.
		/// </summary>
		public const int port = 9995;
		
		/// <summary>
		/// Shown while a client waits to connect and hidden by OnJoined. OnDisconnect uses its
		/// visibility to tell a failed join from a later drop.
		/// </summary>
		private Widget joining;
		/// <summary>
		/// Four widgets named "slot0" to "slot3". Their count, not slots.Length, bounds the loop in
		/// RefreshSlots.
		/// </summary>
		private Widget[] slotWidgets;
		
		/// <summary>
		/// Indexed by peer ID; null marks an empty seat.
		/// </summary>
		public PlayerSlot[] slots;
		/// <summary>
		/// Stays -1 until a client gets a seat from JoinRequestResponse; it is 0 for a host or a
		/// local game.
		/// </summary>
		private int myPeerId = 0;
		/// <summary>
		/// True when every seat is on this machine, which enables adding players and editing any
		/// seat.
		/// </summary>
		private bool local = false;
		
		private string gameName;
		private string modification;
		private Difficulty diff;
		
		/// <summary>
		/// Countdown in milliseconds armed by "name-change". Each change resets it, so the host
		/// sends the name only once the countdown runs out in Update.
		/// </summary>
		private int nameRefresh;
		
		public string hostIp;
		
		/// <summary>
		/// True when the lobby sits over a running game. The field starts true for the drop-in
		/// constructor, and the fresh-lobby constructor clears it. While true, difficulty, campaign
		/// and costume changes are locked.
		/// </summary>
		private bool midGame = true;
		/// <summary>
		/// Marks a client joining a game already started; Start then asks the host instead of
		/// starting the game here.
		/// </summary>
		private bool droppingIn = false;
		/// <summary>
		/// Player set received during drop-in. OnDropin and ChangeClass keep it current, and
		/// StartGameDropinResponse hands it to DropinGame.
		/// </summary>
		private GamePlayers dropInPlayers;
		/// <summary>
		/// Campaign ID as requested. Unlike modification, it is not cleared to "" when the campaign
		/// is missing, so download replies can be matched against it and the campaign reapplied
		/// once the download completes.
		/// </summary>
		private string actualMod;
		
		public static string JoinHostIP { get { return iHost; } }
		
		/// <summary>
		/// A null IP is stored as "". A steamId of 0 means joining by IP.
		/// </summary>
		public static void SetJoinHost(string ip, ulong steamId = 0)
		{
			iHost = ip == null ? "" : ip;
			sHost = steamId;
		}
		
		/// <summary>
		/// Rebuilds the lobby from the players of a running game. Each player goes into the seat at
		/// its PeerID, marked ready. There are always four seats, and myPeerId and local keep their
		/// defaults of 0 and false.
		/// </summary>
		public LobbyMenu(GameBase gameBase, ResourceBank resBank, GamePlayers players) : base(gameBase)
		{
			slots = new PlayerSlot[4];
			foreach (PlayerInfo p in players)
			{
				slots[p.PeerID] = new PlayerSlot()
				{
					Name = p.Name,
					PlayerClass = p.Class,
					PlayerClassVariation = p.ClassVariation,
					Ready = true
				};
			}
			
			// Game name and campaign come from the master server state rather than from defaults.
			gameName = MasterServerCommunicator.GameName;
			
			diff = game.Difficulty;
			
			LoadGUI(new GUILoader(resBank, this), resBank);
			
			Widget modPnl = Document.GetWidget("pick-modifiers");
			// Sets the modifier checkboxes from the current global modifiers, so the panel matches
			// the running game.
			GameModifiers.RunOnAllModifiers(delegate (string id, bool val)
			{
				((CheckboxWidget)(modPnl.GetWidget(id).Children[0])).Checked = val;
			});
			((TextWidget)Document.GetWidget("modifiers")).SetText(GameBase.Instance.GameModifiers.ToString());
			// SetLevel also updates the campaign label and icon and redraws the seats.
			SetLevel(MasterServerCommunicator.Modification, "");
		}
		
		/// <summary>
		/// Client side of the host's drop-in reply built in ClientJoinRequestWhenStarted. It
		/// applies modifiers, difficulty and campaign, takes peerId as its own seat, and fills the
		/// seats from the sent player list. After this, Start becomes a request to the host.
		/// </summary>
		public void JoinRequestResponseDropin(int peerId, SValue syncData)
		{
			var data = syncData.GetObject();
			
			UpdateModifiers(data.Get("modifiers").GetObject());
			SetDifficulty((Difficulty)data.Get("difficulty").GetInteger());
			SetLevel(data.Get("modification").GetString(), data.Get("modification-file").GetString());
			
			myPeerId = peerId;
			local = false;
			midGame = true;
			droppingIn = true;
			GamePlayers players = GamePlayers.Load(data.Get("players"), peerId, false);
			
			// A fresh four-seat array replaces the one the joining constructor sized from
			// maxPlayers.
			slots = new PlayerSlot[4];
			foreach (PlayerInfo p in players)
			{
				slots[p.PeerID] = new PlayerSlot()
				{
					Name = p.Name,
					PlayerClass = p.Class,
					PlayerClassVariation = p.ClassVariation,
					Ready = true
				};
			}
			
			dropInPlayers = players;
			RefreshSlots();
		}
		
		/// <summary>
		/// Second drop-in stage. The host's level snapshot and level ID go to DropinGame together
		/// with the difficulty, players and campaign gathered earlier, so JoinRequestResponseDropin
		/// must have run first.
		/// </summary>
		public void StartGameDropinResponse(SValue syncData)
		{
			var data = syncData.GetObject();
			game.DropinGame(diff, dropInPlayers, modification, data.Get("level-id").GetString(), data.Get("level"));
		}
		
		/// <summary>
		/// Opens a fresh lobby. A network host takes seat 0, a client connects to the join target,
		/// and a local game seats player one with no network. The lobby state is then published to
		/// the master server and the GUI is built with the defaults.
		/// </summary>
		public LobbyMenu(GameBase gameBase, ResourceBank resBank, bool host, bool local, int maxPlayers) : base(gameBase)
		{
			ChatWidget.ClearChat();
			slots = new PlayerSlot[maxPlayers];
			myPeerId = -1;
			this.local = local;
			midGame = false;
			droppingIn = false;
			
			hostIp = "";
			
			if (!local)
			{
				if (host)
				{
					gameName = GamePlayers.UserName + "'s Game";
					
					try
					{
						// Failure messages are sent through delayed callbacks, so they run after
						// this constructor has loaded the GUI that Back reads.
						Network.HostGame(NetworkID, port, game.OnDisconnect);
					}
					catch (System.Net.Sockets.SocketException ex)
					{
						// An in-use port gets its own message; any other socket error is logged
						// and reported generically.
						if (ex.SocketErrorCode == System.Net.Sockets.SocketError.AddressAlreadyInUse)
						{
							EventSystem.Instance.AddDelayedCallback(1, delegate()
							{
								gameBase.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.h-title"), LanguageManager.Get("err.h-inuse"));
								Back();
							});
						}
						else
						{
							ResourceContext.OutputError("HOST ERROR", ex.ToString());
							EventSystem.Instance.AddDelayedCallback(1, delegate()
							{
								gameBase.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.h-title"), LanguageManager.Get("err.h-nohost"));
								Back();
							});
						}
					}
					
					// Seat 0 is filled even when hosting failed; the delayed Back closes the lobby
					// afterwards.
					slots[0] = new PlayerSlot();
					slots[0].Name = GamePlayers.UserName;
					slots[0].PlayerClass = PlayerClass.KNIGHT;
					AssignClassVariation(0);
					slots[0].Ready = true;
						
					myPeerId = 0;
				}
				else
				{
					gameName = "";
					bool steam = sHost != 0 && SteamManager.Steam.SteamID != 0;
					// Retry trace: with Steam, the attempts at tries 5, 4 and 3 use Steam, and the
					// last of these switches to IP. The attempts at 2, 1 and 0 then use IP, six
					// attempts in all. Without Steam there are four attempts, at 3, 2, 1 and 0.
					int tries = steam ? 5 : 3;
					while (true)
					{
						try
						{
							if (steam)
								Network.JoinGame(NetworkID, sHost, OnJoined, game.OnDisconnect);
							else
								Network.JoinGame(NetworkID, iHost, port, OnJoined, game.OnDisconnect);
							break;
						}
						catch (Exception)
						{
							if (steam && tries <= 3)
								steam = false;
							if (tries-- > 0)
							{
								// The network is shut down between attempts, then the loop waits
								// 10 ms before retrying.
								Network.ShutDown();
								Thread.Sleep(10);
								continue;
							}
							EventSystem.Instance.AddDelayedCallback(1, delegate()
							{
								gameBase.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.j-title"), LanguageManager.Get("err.j-noaddress"));
								Back();
							});
							break;
						}
					}
					
					// The IP target is shown even when the connection went through Steam.
					hostIp = iHost;
				}
			}
			else
			{
				gameName = LanguageManager.Get("local-game");
				slots[0] = new PlayerSlot();
				// A one-seat local game uses the user's name; otherwise seats are numbered.
				slots[0].Name = maxPlayers == 1 ? GamePlayers.UserName : "Player 1";
				slots[0].PlayerClass = PlayerClass.KNIGHT;
				AssignClassVariation(0);
				slots[0].Ready = true;
				
				myPeerId = 0;
			}
			
			// The master server mirrors the lobby. modification is still null here; SetLevel
			// updates it further down.
			MasterServerCommunicator.NumPlayers = GetNumPlayers();
			MasterServerCommunicator.Modification = modification;
			MasterServerCommunicator.Private = false;
			MasterServerCommunicator.GameName = gameName;
			MasterServerCommunicator.Act = "";
			MasterServerCommunicator.Level = "";
			MasterServerCommunicator.ServerState = ServerState.InLobby;
			
			// Reset before LoadGUI, so the SetDifficulty call inside LoadGUI shows medium.
			diff = Difficulty.MEDIUM;
			
			LoadGUI(new GUILoader(resBank, this), resBank);
			
			// Builds the modifiers from the panel checkboxes; a host also broadcasts them.
			UpdateModifiers(null);
			
			// On a host, SetLevel also broadcasts SetCampaign.
			if (game.modList.DefaultMod != null)
				SetLevel(game.modList.DefaultMod.ID, Path.GetFileName(game.modList.DefaultMod.Path));
			else
				SetLevel("", "");
			
			// A client keeps the joining notice visible until OnJoined.
			if (!host)
				joining.Visible = true;
		}
		
		/// <summary>
		/// Stores the difficulty and redraws its button. The button is disabled for clients and
		/// mid-game, and nothing here enables it again. Resource keys use the lowercased enum name:
		/// MEDIUM gives "diff-medium".
		/// </summary>
		public void SetDifficulty(Difficulty difficulty)
		{
			diff = difficulty;
			Widget btn = Document.GetWidget("btn-diff");
			
			if (Network.IsClient || midGame)
				btn.Enabled = false;
			
			string diffStr = LanguageManager.Get("diff-"+difficulty.ToString().ToLower());
			Sprite s = game.resources.GetResource<Sprite>("menus/menus.xml:diff-" + difficulty.ToString().ToLower());
			((SpriteWidget)btn.Children[0]).SetSprite(s);
			((TextWidget)btn.Children[1]).SetText(diffStr);
		}
		
		/// <summary>
		/// Loads lobby.xml at the window size divided by MenuScale. It caches the joining and seat
		/// widgets and pushes the current name, privacy, campaign and difficulty into the new
		/// widgets. When the constructors call it, modification is still null, so SetLevel is
		/// skipped.
		/// </summary>
		public override void LoadGUI(GUILoader loader, ResourceBank resBank)
		{
			Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/lobby.xml", new ErrorLogger()), game.Width / GameMenu.MenuScale, game.Height / GameMenu.MenuScale);
			
			joining = Document.GetWidget("joining");
			
			slotWidgets = new Widget[4];
			for (int i = 0; i < slotWidgets.Length; i++)
			{
				slotWidgets[i] = Document.GetWidget("slot" + i);
			}
			
			((InputWidget)Document.GetWidget("game-name-input")).SetText(gameName);
			((CheckboxWidget)(Document.GetWidget("private-game").Children[0])).Checked = MasterServerCommunicator.Private;
			
			if (modification != null)
				SetLevel(modification, "");
			
			SetDifficulty(diff);
			
		}
		
		/// <summary>
		/// The main panel is disabled while the modifier popup is open.
		/// </summary>
		public override void Update(int ms, bool updateControls)
		{
			Widget modPnl = Document.GetWidget("pick-modifiers");
			Document.GetWidget("panel").Enabled = !modPnl.Visible;
			
			base.Update(ms, updateControls);
			
			if (Network.IsServer)
			{
				if (nameRefresh > 0)
				{
					nameRefresh -= ms;
					if (nameRefresh <= 0)
					{
						InputWidget inp = (InputWidget)Document.GetWidget("game-name-input");
						gameName = inp.GetText();
						// Names are cut to 25 characters, and the input is rewritten so it shows
						// exactly what was sent.
						if (gameName.Length > 25)
						{
							gameName = gameName.Substring(0, 25);
							inp.SetText(gameName);
						}
						Network.SendToAll("SetGameName", gameName);
						
						MasterServerCommunicator.GameName = gameName;
					}
				}
			}
		}
		
		/// <summary>
		/// A first press only closes the modifier popup. Otherwise the network is shut down, except
		/// when the lobby sits over a running game and this peer is not dropping in.
		/// </summary>
		public override void Back(bool menu = false)
		{
			Widget modPnl = Document.GetWidget("pick-modifiers");
			if (modPnl.Visible)
			{
				modPnl.Visible = false;
				return;
			}
			
			if (!midGame || droppingIn)
			{
				Network.ShutDown();
			}
			
			game.CloseMenu(MenuType.LOBBY);
		}
		
		/// <summary>
		/// Turns each occupied seat into a PlayerInfo and starts the game. Each player gains the
		/// campaign's StartLives, doubled by DoubleLives: StartLives 3 adds 6.
		/// </summary>
		public void StartGame()
		{
			MasterServerCommunicator.GameName = gameName;
			
			ModificationInfo modInfo = game.modList.GetModification(modification);
			
			SharedPlayerInfo shared = new SharedPlayerInfo();
			List<PlayerInfo> information = new List<PlayerInfo>();
			for (int i = 0; i < slots.Length; i++)
			{
				if (slots[i] != null)
				{
					PlayerTweakData playerData = new PlayerTweakData(null);
					
					// The last argument is true for every seat in a local game, but online only
					// for this peer's own seat.
					information.Add(new PlayerInfo(slots[i].Name, shared, slots[i].PlayerClass, slots[i].PlayerClassVariation, playerData, local ? i : 0, i, local || myPeerId == i));
					information[information.Count - 1].Lives += modInfo.StartLives * (GameBase.Instance.GameModifiers.DoubleLives ? 2 : 1);
				}
			}
			game.StartGame(diff, new GamePlayers(information), modification);
		}
		
		/// <summary>
		/// Called once connected. The host checks the sent name and NetworkVersion in
		/// ClientJoinRequest and answers with JoinRequestResponse or a drop-in reply.
		/// </summary>
		private void OnJoined()
		{
			joining.Visible = false;
			Network.SendToHost("JoinRequest", GamePlayers.UserName, ResourceContext.NetworkVersion);
		}
		
		/// <summary>
		/// Seats a player who dropped into the running game. It is ignored in a fresh lobby and for
		/// peer IDs outside the array.
		/// </summary>
		public void OnDropin(PlayerInfo plr)
		{
			if (!midGame)
				return;
			if (!IsSlotIndex(plr.PeerID))
				return;
			
			slots[plr.PeerID] = new PlayerSlot()
			{
				Name = plr.Name,
				PlayerClass = plr.Class,
				PlayerClassVariation = plr.ClassVariation,
				Ready = true
			};
			
			if (dropInPlayers != null)
			{
				dropInPlayers.PlayerConnected(plr);
			}
			
			RefreshSlots();
		}
		
		/// <summary>
		/// Peer 0 is the host, and losing it closes the lobby. If the join was still pending, the
		/// message depends on whether the reason was "version"; after joining, only a "kick" shows
		/// a message. Other peers lose their seat and a chat line is added.
		/// </summary>
		public void OnDisconnect(int peerId, string reason)
		{
			if (peerId == 0)
			{
				if (joining.Visible)
				{
					if (reason == "version")
						game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.j-title"), LanguageManager.Get("err.j-version"));
					else
						game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.j-title"), LanguageManager.Get("err.j-nojoin"));
				}
				else if (reason == "kick")
				{
					game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("msg.t-kicked"), LanguageManager.Get("msg.m-kicked"));
				}
				
				Back();
			}
			// Also runs after losing the host, freeing seat 0 if it is occupied.
			if (slots.Length <= peerId || slots[peerId] == null)
				return;
			
			ChatWidget.AddSystemLine(LanguageManager.Get("status-disced", "name", slots[peerId].Name));
			slots[peerId] = null;
			RefreshSlots();
			MasterServerCommunicator.NumPlayers = GetNumPlayers();
		}
		
		private bool IsSlotIndex(int index)
		{
			return slots != null && index >= 0 && index < slots.Length;
		}
		
		/// <summary>
		/// Counts occupied seats for the master server.
		/// </summary>
		private int GetNumPlayers()
		{
			int plrs = 0;
			foreach (var plr in slots)
			{
				if (plr != null)
					plrs += 1;
			}
			
			return plrs;
		}
		
		/// <summary>
		/// Host handler for joins after the game has started. Code -3 means a version mismatch and
		/// -1 means no player was produced. A returning player found by GetDropinPlayer gets the
		/// settings and the level snapshot at once. A new player gets only the settings and must
		/// press Start, which sends RequestStartGameDropin.
		/// </summary>
		public static void ClientJoinRequestWhenStarted(int peerId, string name, int version)
		{
			if (version != ResourceContext.NetworkVersion)
			{
				Network.SendToPeer(peerId, "JoinRequestResponse", -3, peerId);
				return;
			}
			if (GameBase.Instance.Players != null)
			{
				bool newer = false;
				PlayerInfo fromExisting = GameBase.Instance.Players.GetDropinPlayer(peerId, name);
				if (fromExisting == null)
				{
					newer = true;
					fromExisting = GameBase.Instance.Players.MakeNewPlayer(peerId, name);
				}
				
				if (fromExisting != null)
				{
					// Other peers hear of the newcomer before the host applies it locally.
					Network.SendToAllExcept(peerId, "ClientDropin", peerId, fromExisting.Save());
					GameBase.Instance.ClientDropin(fromExisting);
					
					SObject modifiers = new SObject();
					GameModifiers.RunOnAllModifiers(delegate (string id, bool val)
					{
						modifiers.Set(id, val);
					});
					
					SObject outData = new SObject();
					outData.Set("modification", GameBase.Instance.modList.CurrentMod.ID);
					outData.Set("modification-file", Path.GetFileName(GameBase.Instance.modList.CurrentMod.Path));
					outData.Set("modifiers", modifiers);
					outData.Set("players", GameBase.Instance.Players.Save());
					outData.Set("difficulty", (int)GameBase.Instance.Difficulty);
					
					Network.SendToPeer(peerId, "JoinRequestResponseDropin", peerId, outData);
					if (!newer)
						RequestStartGameDropin(peerId);
					return;
				}
			}
			
			// Reached when there is no running player set or no player could be made.
			Network.SendToPeer(peerId, "JoinRequestResponse", -1, peerId);
		}
		
		/// <summary>
		/// Serializes the current world and map objects into a level snapshot with its ID; the
		/// client hands this to DropinGame.
		/// </summary>
		public static void RequestStartGameDropin(int peerId)
		{
			SObject outData = new SObject();
			outData.Set("level", GameBase.Instance.lvlList.SaveLevel(GameBase.Instance.lvlList.CurrentLevel.File, GameBase.Instance.world, GameBase.Instance.mapObs));
			outData.Set("level-id", GameBase.Instance.lvlList.LevelID);
			Network.SendToPeer(peerId, "StartGameDropinResponse", outData);
		}
		
		/// <summary>
		/// Host handler for joins. Checks run in order: running game, seat range (-2, full), then
		/// version (-3). Acceptance sends NetworkVersion as the code. The newcomer is announced to
		/// the others, existing seats are replayed to it, settings are resent, and only then is it
		/// seated.
		/// </summary>
		public void ClientJoinRequest(int peerId, string name, int version)
		{
			if (midGame)
			{
				ClientJoinRequestWhenStarted(peerId, name, version);
				return;
			}
			if (peerId >= slots.Length)
			{
				Network.SendToPeer(peerId, "JoinRequestResponse", -2, peerId);
				return;
			}
			if (version != ResourceContext.NetworkVersion)
			{
				Network.SendToPeer(peerId, "JoinRequestResponse", -3, peerId);
				return;
			}
			
			Network.SendToPeer(peerId, "JoinRequestResponse", ResourceContext.NetworkVersion, peerId);
			// The newcomer is announced with class 0 and not ready, matching the seat created
			// below.
			Network.SendToAllExcept(peerId, "PlayerJoined", peerId, name, 0, false);
			
			for (int i = 0; i < slots.Length; i++)
			{
				if (slots[i] != null)
				{
					Network.SendToPeer(peerId, "PlayerJoined", i, slots[i].Name, slots[i].PlayerClass, slots[i].Ready);
					Network.SendToPeer(peerId, "SetClassVariation", i, slots[i].PlayerClassVariation);
				}
			}
			
			// Rebroadcasts the panel modifiers to every peer, including the newcomer.
			UpdateModifiers(null);
			if (!midGame)
			{
				ModificationInfo modInfo = game.modList.GetModification(modification);
				if (modInfo != null)
					Network.SendToPeer(peerId, "SetCampaign", modInfo.ID, Path.GetFileName(modInfo.Path));
				Network.SendToPeer(peerId, "SetDifficulty", (int)diff);
				Network.SendToPeer(peerId, "SetGameName", gameName);
			}
			
			// The newcomer is seated after the replay loop, so it is not sent its own seat.
			slots[peerId] = new PlayerSlot()
			{
				Name = name,
				PlayerClass = PlayerClass.KNIGHT,
				Ready = false
			};
			// Picks a free costume for the newcomer and broadcasts it.
			AssignClassVariation(peerId);
			RefreshSlots();
			
			MasterServerCommunicator.NumPlayers = GetNumPlayers();
			ChatWidget.AddSystemLine(LanguageManager.Get("status-conned", "name", name));
		}
		
		/// <summary>
		/// Client handler. After -1 (started) and -2 (full), any code other than this build's
		/// NetworkVersion counts as a version mismatch.
		/// </summary>
		public void JoinRequestResponse(int responseCode, int peerId)
		{
			if (responseCode == -1)
			{
				game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.j-title"), LanguageManager.Get("err.j-started"));
				Back();
				return;
			}
			if (responseCode == -2)
			{
				game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.j-title"), LanguageManager.Get("err.j-full"));
				Back();
				return;
			}
			if (responseCode == -3 || responseCode != ResourceContext.NetworkVersion)
			{
				game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.j-title"), LanguageManager.Get("err.j-version"));
				Back();
				return;
			}
			if (!IsSlotIndex(peerId))
			{
				game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.j-title"), LanguageManager.Get("err.j-full"));
				Back();
				return;
			}
			
			// The own seat is built here. Its costume is left to the host, because
			// AssignClassVariation does nothing on a client.
			myPeerId = peerId;
			
			Document.GetWidget("ready").Visible = true;
			
			slots[peerId] = new PlayerSlot
			{
				Name = GamePlayers.UserName,
				PlayerClass = PlayerClass.KNIGHT,
				Ready = false
			};
			AssignClassVariation(peerId);
			
			RefreshSlots();
		}
		
		/// <summary>
		/// Client handler run once per peer, including peers present before this client joined;
		/// each adds a chat line.
		/// </summary>
		public void PlayerJoined(int peerId, string name, int classId, bool ready)
		{
			if (!IsSlotIndex(peerId))
				return;
			
			slots[peerId] = new PlayerSlot
			{
				Name = name,
				PlayerClass = (PlayerClass)classId,
				Ready = ready
			};
			AssignClassVariation(peerId);
			
			RefreshSlots();
			
			ChatWidget.AddSystemLine(LanguageManager.Get("status-conned", "name", name));
		}
		
		/// <summary>
		/// Also mirrored into the drop-in player set, so DropinGame starts with the chosen class.
		/// </summary>
		public void ChangeClass(int peerId, PlayerClass newClass)
		{
			if (!IsSlotIndex(peerId) || slots[peerId] == null)
				return;
			
			slots[peerId].PlayerClass = newClass;
			AssignClassVariation(peerId);
			if (dropInPlayers != null)
			{
				dropInPlayers.ChangeClass(peerId, newClass);
			}
			RefreshSlots();
		}
		
		public void ChangeReady(int peerId, bool ready)
		{
			if (!IsSlotIndex(peerId) || slots[peerId] == null)
				return;
			
			slots[peerId].Ready = ready;
			RefreshSlots();
		}
		
		public void SetGameName(string name)
		{
			gameName = name;
			RefreshSlots();
		}
		
		/// <summary>
		/// Selects a campaign by ID; a host in a fresh lobby broadcasts it. If the ID is not
		/// installed, modification is cleared, an error label is shown, and this peer's readiness
		/// is cleared and broadcast. A client then starts the download at the part StartDownload
		/// returns.
		/// </summary>
		public void SetLevel(string id, string modFileName)
		{
			modification = id;
			actualMod = id;
			
			if (Network.IsServer && !midGame)
				Network.SendToAll("SetCampaign", modification, modFileName);
			
			ModificationInfo modInfo = game.modList.GetModification(modification);
			
			if (modInfo == null)
			{
				modification = "";
				((TextWidget)Document.GetWidget("level")).SetText(LanguageManager.Get("err.missing"));
				Document.GetWidget("image").Visible = false;
				
				CheckboxWidget ready = ((CheckboxWidget)Document.GetWidget("ready").Children[0]);
				ready.Checked = false;
				Network.SendToAll("ChangeReady", false);
				
				if (myPeerId >= 0 && myPeerId < slots.Length)
					slots[myPeerId].Ready = false;
				
				if (Network.IsClient)
				{
					int part = game.modList.StartDownload(id, modFileName);
					Network.SendToHost("RequestCampaignData", id, part);
				}
			}
			else
			{
				((TextWidget)Document.GetWidget("level")).SetText(modInfo.Name);
				if (modInfo.Icon != null)
				{
					SpriteWidget imgWid = ((SpriteWidget)Document.GetWidget("image"));
					imgWid.Visible = true;
					// The icon is wrapped in a one-frame sprite covering an 80 by 60 region at the
					// origin.
					Sprite icon = new Sprite(modInfo.Icon, new SpriteFrames(Tuple.Create<int, Point, Rectangle>(100, new Point(0,0), new Rectangle(0,0, 80,60))), 1, false);
					imgWid.SetSprite(icon);
				}
				else
				{
					Document.GetWidget("image").Visible = false;
				}
			}
			// Stays "" while the campaign is missing.
			MasterServerCommunicator.Modification = modification;
			RefreshSlots();
		}
		
		/// <summary>
		/// Client receives one campaign part. Result 0 means more parts follow: it asks the sender
		/// for the next part, reports progress to the other peers, and updates its own seat. Result
		/// 1 means complete, and actualMod is reapplied so it now resolves. Other results are
		/// ignored.
		/// </summary>
		public void GotLevelData(int peerId, string id, int part, int totSize, byte[] data)
		{
			int result = game.modList.SetModificationData(id, part, totSize, data);
			if (result == 0)
			{
				Network.SendToPeer(peerId, "RequestCampaignData", id, part + 1);
				Network.SendToAllExcept(peerId, "DownloadProgress", part + 1, totSize);
				RequestedLevelData(myPeerId, id, part + 1);
			}
			else if (result == 1)
			{
				ModificationInfo mod = this.game.modList.GetModification(actualMod);
				if (mod != null)
				{
					SetLevel(mod.ID, Path.GetFileName(mod.Path));
				}
			}
		}
		
		
		/// <summary>
		/// Updates a peer's download progress and returns whether lvlId is the current campaign.
		/// Progress assumes 102400-byte parts: for a size of 1,024,000 and part 4, 5×102400/1024000
		/// gives 0.5, so 50%. A value of 100 or more, or a different campaign, gives -1, which
		/// hides progress. An unknown size (-1) gives 0, shown as "?%".
		/// </summary>
		public bool RequestedLevelData(int peerId, string lvlId, int part)
		{
			if (!IsSlotIndex(peerId))
				return actualMod == lvlId;
			PlayerSlot plr = slots[peerId];
			if (plr == null)
				return actualMod == lvlId;
			
			if (actualMod != lvlId)
			{
				plr.DownloadProgress = -1;
			}
			else
			{
				int size = game.modList.GetModSize(lvlId);
				if (size == -1)
					plr.DownloadProgress = 0;
				else
					plr.DownloadProgress = (int)(((part+1) * 102400f / (float)size) * 100);
				if (plr.DownloadProgress >= 100)
					plr.DownloadProgress = -1;
			}
			
			RefreshSlots();
			return actualMod == lvlId;
		}
		
		/// <summary>
		/// Same formula, using the total size the sender reports.
		/// </summary>
		public void DownloadProgress(int peerId, int part, int totSize)
		{
			if (!IsSlotIndex(peerId))
				return;
			PlayerSlot plr = slots[peerId];
			if (plr == null)
				return;
			plr.DownloadProgress = (int)(((part+1) * 102400f / (float)totSize) * 100);
			if (plr.DownloadProgress >= 100)
				plr.DownloadProgress = -1;
			
			RefreshSlots();
		}
		
		/// <summary>
		/// Redraws every seat widget. An occupied seat shows the player panel (Children[1]). In
		/// local games, the empty seat right after an occupied one shows Children[0], used to add a
		/// player. Every other widget is hidden. Any occupied seat that is not ready clears
		/// allReady.
		/// </summary>
		public void RefreshSlots()
		{
			if (slots == null)
				return;
			
			bool allReady = true;
			
			for (int i = 0; i < slotWidgets.Length; i++)
			{
				if (slots.Length > i && slots[i] != null)
				{
					slotWidgets[i].Visible = true;
					
					slotWidgets[i].Children[0].Visible = false;
					slotWidgets[i].Children[1].Visible = true;
					
					// The preview uses the southeast sprite of the seat's class and variation
					// file.
					Sprite preview = game.resources.GetResource<Sprite>(PlayerInfo.GetPlayerFile(slots[i].PlayerClass, slots[i].PlayerClassVariation)+":southeast").Copy();
					preview.Scale = 1;
					
					((TextWidget)slotWidgets[i].GetWidget("name")).SetText(slots[i].Name);
					((CheckboxWidget)slotWidgets[i].GetWidget("plr-ready")).Checked = slots[i].Ready;
					((ButtonWidget)slotWidgets[i].GetWidget("costume")).SetSprites(preview, preview, preview, preview);
					((ButtonWidget)slotWidgets[i].GetWidget("costume")).Enabled = ((i == myPeerId || local) && !midGame);
					
					// A host sees a kick button instead of the class button on other seats.
					if (Network.IsServer && i != myPeerId)
					{
						slotWidgets[i].GetWidget("class").Visible = false;
						slotWidgets[i].GetWidget("kick").Visible = true;
					}
					else
					{
						slotWidgets[i].GetWidget("class").Visible = true;
						slotWidgets[i].GetWidget("kick").Visible = false;
						((ButtonWidget)slotWidgets[i].GetWidget("class").Children[0]).Enabled = ((i == myPeerId || local) && (!midGame || droppingIn));
						((TextWidget)slotWidgets[i].GetWidget("class").Children[0].Children[0]).SetText(LanguageManager.Get("class-" + slots[i].PlayerClass.ToString().ToLower()));
					}
					
					int prog = slots[i].DownloadProgress;
					if (prog >= 0)
					{
						slotWidgets[i].GetWidget("plr-ready").Visible = false;
						var status = (TextWidget)slotWidgets[i].GetWidget("dl-status");
						status.Visible = true;
						if (prog == 0)
							status.SetText("?%");
						else
							status.SetText(prog + "%");
					}
					else
					{
						slotWidgets[i].GetWidget("dl-status").Visible = false;
						// The ready box is hidden for seat 0 and in local games, where those seats
						// are always ready.
						slotWidgets[i].GetWidget("plr-ready").Visible = (i != 0 && !local);
					}
					
					if (!slots[i].Ready)
						allReady = false;
				}
				else
					if (local)
				{
					if (slots.Length > i-1 && slots[i-1] != null && slots.Length > i)
					{
						slotWidgets[i].Visible = true;
						
						slotWidgets[i].Children[0].Visible = true;
						slotWidgets[i].Children[1].Visible = false;
					}
					else
					{
						slotWidgets[i].Visible = false;
					}
				}
				else
					slotWidgets[i].Visible = false;
			}
			
			CheckboxWidget ready = (CheckboxWidget)Document.GetWidget("ready").Children[0];
			ready.Checked = (myPeerId != -1 && slots[myPeerId].Ready);
			ready.Enabled = true;
			
			// With no campaign resolved, Start and the ready box are disabled.
			if (string.IsNullOrEmpty(modification))
			{
				allReady = false;
				ready.Checked = false;
				ready.Enabled = false;
			}
			
			((ButtonWidget)Document.GetWidget("start").Children[0]).Enabled = ((!Network.IsClient && allReady) || droppingIn) && slots[myPeerId].DownloadProgress < 0;
			// Start is enabled above for a host or local game when all seats are ready, or for a
			// drop-in client, and only if this peer has no download in progress.
			Document.GetWidget("start").Visible = (!Network.IsClient && !midGame) || droppingIn;
			Document.GetWidget("ready").Visible = (Network.IsClient && !droppingIn);
			
			((ButtonWidget)Document.GetWidget("btn-lvl").Children[0]).Enabled = (!Network.IsClient && !midGame);
			
			((TextWidget)Document.GetWidget("host-ip")).SetText(hostIp);
			((TextWidget)Document.GetWidget("game-name")).SetText(gameName);
			
			// Only the host edits the name and privacy; others see a plain label.
			Document.GetWidget("game-name-input-bg").Visible = Network.IsServer;
			Document.GetWidget("private-game").Visible = Network.IsServer;
			Document.GetWidget("game-name").Visible = !Network.IsServer;
		}
		
		/// <summary>
		/// Client side of the SetClassVariation messages sent by AssignClassVariation.
		/// </summary>
		public void NetSetClassVariation(int slot, int var)
		{
			if (!IsSlotIndex(slot) || slots[slot] == null)
				return;
			
			slots[slot].PlayerClassVariation = var;
			
			RefreshSlots();
		}
		
		/// <summary>
		/// Host or local only. Picks the first costume 0 to 3 that no other seat with the same
		/// class uses. It starts at 0, or at current+1 when change is true, wrapping: current 2
		/// tries 3, 0, 1, 2. If all four are taken it uses 3. The choice is broadcast.
		/// </summary>
		public void AssignClassVariation(int slot, bool change = false)
		{
			if (Network.IsClient)
				return;
			
			int locV = 0;
			if (change)
				locV = slots[slot].PlayerClassVariation + 1;
			
			int[] list = new[] { locV % 4, (locV + 1) % 4, (locV + 2) % 4, (locV + 3) % 4 };
			int i = 0;
			do
			{
				bool free = true;
				for (int j = 0; j < slots.Length; j++)
				{
					if (j == slot)
						continue;
					if (slots[j] != null && slots[slot].PlayerClass == slots[j].PlayerClass && slots[j].PlayerClassVariation == list[i])
						free = false;
				}
				if (free)
				{
					slots[slot].PlayerClassVariation = list[i];
					Network.SendToAll("SetClassVariation", slot, list[i]);
					return;
				}
				i++;
			} while (i <= 3);
			slots[slot].PlayerClassVariation = 3;
			Network.SendToAll("SetClassVariation", slot, 3);
		}
		
		/// <summary>
		/// With null, flags are read from the panel checkboxes, applied globally, and broadcast by
		/// a host. With data from the network, flags are read from it, applied, and the checkboxes
		/// are set to match.
		/// </summary>
		public void UpdateModifiers(SObject modData)
		{
			Func<string, bool> getModBool;
			if (modData == null)
			{
				Widget modPnl = Document.GetWidget("pick-modifiers");
				getModBool = delegate (string id)
				{
					return ((CheckboxWidget)(modPnl.GetWidget(id).Children[0])).Checked;
				};
			}
			else
			{
				getModBool = delegate (string id)
				{
					return modData.Get(id).GetBoolean();
				};
			}
			
			GameModifiers mods = new GameModifiers()
			{
				NoLives = getModBool("nolives"),
				OneHealth = getModBool("1hp"),
				SharedHpPool = getModBool("sharehp"),
				NoHpPickups = getModBool("nohppup"),
				NoManaRegen = getModBool("nomanaregen"),
				ReverseHpRegen = getModBool("revhpregen"),
				InfiniteLives = getModBool("inflives"),
				HpRegen = getModBool("hpregen"),
				DoubleDamage = getModBool("doubledmg"),
				DoubleLives = getModBool("doublelife")
			};
			
			GameBase.Instance.GameModifiers = mods;
			
			if (modData == null)
			{
				SObject outMod = new SObject();
				GameModifiers.RunOnAllModifiers(delegate (string id, bool val)
				{
					outMod.Set(id, val);
				});
				if (Network.IsServer)
				{
					Network.SendToAll("SetModifiers", outMod);
				}
			}
			else
			{
				Widget modPnl = Document.GetWidget("pick-modifiers");
				GameModifiers.RunOnAllModifiers(delegate (string id, bool val)
				{
					((CheckboxWidget)(modPnl.GetWidget(id).Children[0])).Checked = val;
				});
			}
			((TextWidget)Document.GetWidget("modifiers")).SetText(GameBase.Instance.GameModifiers.ToString());
		}
		
		/// <summary>
		/// Maps GUI action names to handlers. Unknown names get null, and so does "mod" on clients
		/// or mid-game, because that condition is checked when GetFunction is called.
		/// </summary>
		public override Action<Widget> GetFunction(string name)
		{
			switch (name)
			{
				case "back":
					return delegate (Widget w)
					{
						Back();
					};
				case "levels":
					return delegate (Widget w)
					{
						game.SetMenu(MenuType.PICK_LEVEL, this);
					};
				case "difficulty":
					return delegate (Widget w)
					{
						// Cycles through the first three difficulty values, (d+1) % 3; the change
						// is broadcast before it is applied here.
						Difficulty diff = (Difficulty)(((int)this.diff + 1) % 3);
						Network.SendToAll("SetDifficulty", (int)(diff));
						SetDifficulty(diff);
					};
				case "modifiers":
					return delegate (Widget w)
					{
						Document.GetWidget("pick-modifiers").Visible = true;
					};
				case "add-plr":
					return delegate (Widget w)
					{
						if (!local)
							return;
						
						// Looks for the first empty seat from index 1.
						int i = 1;
						for (i = 1; i < slotWidgets.Length; i++)
						{
							if (slots.Length >= i && slots[i] == null)
								break;
						}
						
						slots[i] = new PlayerSlot();
						slots[i].Name = "Player " + (i+1);
						slots[i].PlayerClass = PlayerClass.KNIGHT;
						AssignClassVariation(i);
						slots[i].Ready = true;
						
						RefreshSlots();
					};
				case "name-change":
					return delegate (Widget w)
					{
						nameRefresh = 1000;
					};
				case "private":
					return delegate (Widget w)
					{
						MasterServerCommunicator.Private = ((CheckboxWidget)w).Checked;
					};
				case "ready":
					return delegate (Widget w)
					{
						// A client without a seat cannot tick ready.
						if (myPeerId == -1)
						{
							((CheckboxWidget)w).Checked = false;
							return;
						}
						
						bool ready = ((CheckboxWidget)w).Checked;
						slots[myPeerId].Ready = ready;
						Network.SendToAll("ChangeReady", ready);
						RefreshSlots();
					};
				case "costume":
					return delegate (Widget w)
					{
						if (Network.IsClient)
						{
							// Clients only ask; the host picks the costume and broadcasts it.
							Network.SendToHost("ChangeClassVariation");
							return;
						}
						
						int pId = myPeerId;
						// In local games the seat comes from the "slotN" widget two levels up:
						// "slot2".Substring(4) gives 2.
						if (local)
							pId = int.Parse(w.Parent.Parent.Id.Substring(4), CultureInfo.InvariantCulture);
						AssignClassVariation(pId, true);
						RefreshSlots();
					};
				case "class":
					return delegate (Widget w)
					{
						int pId = myPeerId;
						if (local)
							pId = int.Parse(w.Parent.Parent.Parent.Id.Substring(4), CultureInfo.InvariantCulture);
						
						// Classes cycle modulo NUM_CLASSES; the change is applied here, then
						// broadcast.
						var cls = (int)(slots[pId].PlayerClass) + 1;
						cls %= (int)PlayerClass.NUM_CLASSES;
						ChangeClass(pId, (PlayerClass)cls);
						Network.SendToAll("ChangeClass", cls);
						RefreshSlots();
					};
				case "kick":
					return delegate (Widget w)
					{
						// The seat index comes from the "slotN" widget three levels above the kick
						// button.
						int pId = int.Parse(w.Parent.Parent.Parent.Id.Substring(4), CultureInfo.InvariantCulture);
						Network.DisconnectPlayer(pId);
					};
				case "start":
					return delegate (Widget w)
					{
						// A fresh lobby starts everyone at once. A drop-in client asks the host
						// for the level snapshot instead.
						if (!droppingIn)
						{
							Network.SendToAll("StartGame");
							StartGame();
						}
						else
						{
							Network.SendToHost("RequestStartGameDropin");
						}
					};
				case "mod":
					if (!Network.IsClient && !midGame)
					{
						return delegate (Widget w)
						{
							UpdateModifiers(null);
						};
					}
					break;
			}
			return null;
		}
	}
}
