/*
 * Static handlers for incoming network messages, each receiving the sending peer's id as its first
 * argument. Most of them look up the lobby menu through GetLobby and pass the values on to it,
 * doing nothing when no lobby menu exists. The rest act on the running game through
 * GameBase.Instance, covering level loading, drop-in, disconnects and the end of the game.
 * Campaign files move as numbered parts through RequestCampaignData, DownloadProgress and
 * SupplyCampaignData. Statistics travel as a four-slot SValue array that GetStatisticsData builds
 * and ExtractData turns back into trackers.
 */
using System;
using OpenTK;
using DortaZa;
using DortaZa.Networking;
using DortaZa.WorldObjects;

namespace ARPGGame.Networking
{
	internal static class SystemHandler
	{
		/// <summary>
		/// The name is looked up in a fixed order: first the player list, then the lobby slot at
		/// index peerId, and finally the placeholder "???", so a chat line is always shown.
		/// </summary>
		public static void ChatMessage(int peerId, string message)
		{
			string name = null;
			PlayerInfo player = PlayerHandler.GetPlayer(peerId);
			if (player != null)
				name = player.Name;
			
			// fall back to the name in the lobby slot
			if (name == null)
			{
				if (GameBase.Instance != null)
				{
					var lobbyMenu = GameBase.Instance.GetMenu<Menus.LobbyMenu>();
					// The slot array is indexed directly by peer id, so an id outside the array
					// skips the lobby lookup and the name stays null.
					if (lobbyMenu != null && lobbyMenu.slots != null &&
					    peerId >= 0 && peerId < lobbyMenu.slots.Length)
					{
						var slot = lobbyMenu.slots[peerId];
						if (slot != null)
							name = slot.Name;
					}
				}
			}
			if (name == null)
				name = "???";
			
			GUI.ChatWidget.AddChatLine(name, message);
		}

		/// <summary>
		/// Returns null when there is no game instance or no lobby menu. Every caller treats null
		/// as a reason to drop the message.
		/// </summary>
		private static Menus.LobbyMenu GetLobby()
		{
			if (GameBase.Instance == null) return null;
			return GameBase.Instance.GetMenu<Menus.LobbyMenu>();
		}

		public static void JoinRequest(int peerId, string name, int version)
		{
			var menu = GetLobby();
			// When there is no lobby menu, the join goes to the static handler
			// ClientJoinRequestWhenStarted instead of being dropped like the other lobby messages.
			if (menu == null)
			{
				Menus.LobbyMenu.ClientJoinRequestWhenStarted(peerId, name, version);
				return;
			}
			menu.ClientJoinRequest(peerId, name, version);
		}
		public static void JoinRequestResponse(int peerId, int response, int myPeerId)
		{
			var menu = GetLobby();
			if (menu == null) return;
			menu.JoinRequestResponse(response, myPeerId);
		}
		public static void JoinRequestResponseDropin(int peerId, int myPeerId, SValue syncData)
		{
			var menu = GetLobby();
			if (menu == null) return;
			menu.JoinRequestResponseDropin(myPeerId, syncData);
		}
		public static void RequestStartGameDropin(int peerId)
		{
			Menus.LobbyMenu.RequestStartGameDropin(peerId);
		}
		public static void StartGameDropinResponse(int peerId, SValue syncData)
		{
			var menu = GetLobby();
			if (menu == null) return;
			menu.StartGameDropinResponse(syncData);
		}
		public static void ClientDropin(int peerId, int plrPeerId, SValue player)
		{
			if (GameBase.Instance.Players == null) return;
			// The joining player is rebuilt from the SValue under the id plrPeerId and shares the
			// first local player's SharedPlayerInfo. Initialize runs before GameBase receives the
			// player.
			PlayerInfo plr = PlayerInfo.Load(player, GameBase.Instance.Players.GetFirstLocalPlayer().SharedPlayerInfo, 0, plrPeerId, false);
			plr.Initialize();
			GameBase.Instance.ClientDropin(plr);
		}
		public static void PlayerJoined(int peerId, int plrPeerId, string name, int classId, bool ready)
		{
			var menu = GetLobby();
			if (menu == null) return;
			menu.PlayerJoined(plrPeerId, name, classId, ready);
		}
		public static void ClientDisconnected(int peerId, int plrPeerId)
		{
			GameBase.Instance.ClientDisconnected(plrPeerId, null);
		}
		public static void ChangeClass(int peerId, int classId)
		{
			var menu = GetLobby();
			// The class change is applied to the lobby and to the in-game players independently,
			// so it takes effect whether or not a lobby menu exists. The UI is reloaded only after
			// the in-game change.
			if (menu != null)
				menu.ChangeClass(peerId, (PlayerClass)classId);
			if (GameBase.Instance.Players != null)
			{
				GameBase.Instance.Players.ChangeClass(peerId, (PlayerClass)classId);
				GameBase.Instance.menus.ReloadUI();
			}
		}
		public static void SetClassVariation(int peerId, int plrPeerId, int classVar)
		{
			var menu = GetLobby();
			if (menu == null) return;
			menu.NetSetClassVariation(plrPeerId, classVar);
		}
		public static void ChangeClassVariation(int peerId)
		{
			var menu = GetLobby();
			if (menu == null) return;
			menu.AssignClassVariation(peerId, true);
			menu.RefreshSlots();
		}
		public static void ChangeReady(int peerId, bool ready)
		{
			var menu = GetLobby();
			if (menu == null) return;
			menu.ChangeReady(peerId, ready);
		}
		public static void SetModifiers(int peerId, SValue val)
		{
			var menu = GetLobby();
			if (menu == null) return;
			menu.UpdateModifiers(val.GetObject());
		}
		public static void SetDifficulty(int peerId, int difficulty)
		{
			var menu = GetLobby();
			if (menu == null) return;
			menu.SetDifficulty((Difficulty)difficulty);
		}
		public static void SetCampaign(int peerId, string campaign, string fileName)
		{
			var menu = GetLobby();
			if (menu == null) return;
			menu.SetLevel(campaign, fileName);
		}
		public static void SetGameName(int peerId, string gameName)
		{
			var menu = GetLobby();
			if (menu == null) return;
			menu.SetGameName(gameName);
		}
		public static void StartGame(int peerId)
		{
			var menu = GetLobby();
			if (menu == null) return;
			menu.StartGame();
		}
		public static void StartLoadingLevel(int peerId)
		{
			GameBase.Instance.StartLoadingLevel();
		}
		public static void StartLevel(int peerId, string lvlId, int startPos, SValue save)
		{
			GameBase.Instance.ChangeLevel(lvlId, startPos, save);
		}
		public static void FinishedLoading(int peerId)
		{
			var plr = PlayerHandler.GetPlayer(peerId);
			if (plr != null)
				plr.LoadingLevel = false;

			// A player who is dropping in finishes through FinishedDroppingIn. Any other case,
			// including an unknown peer id, goes through CheckFinishedLoading.
			if (plr != null && plr.DroppingIn)
				GameBase.Instance.FinishedDroppingIn(peerId);
			else GameBase.Instance.CheckFinishedLoading();
		}
		
		// sending client campaign data
		public static void RequestCampaignData(int peerId, string campaign, int part)
		{
			// Defaults to true, so a server without a lobby menu still sends the part. When a
			// lobby menu exists, its RequestedLevelData decides.
			bool toSend = true;
			var menu = GetLobby();
			if (menu != null)
                toSend = menu.RequestedLevelData(peerId, campaign, part);

			// Send if we are the server
            if(Network.IsServer && GameBase.Instance != null)
            {
                if (toSend)
					GameBase.Instance.modList.SendModPart(peerId, campaign, part);
            }
		}
		public static void DownloadProgress(int peerId, int part, int totSize)
		{
			var menu = GetLobby();
			if (menu != null)
				menu.DownloadProgress(peerId, part, totSize);
		}
		public static void SupplyCampaignData(int peerId, string campaign, int part, int totSize, byte[] data)
		{
			var menu = GetLobby();
			if (menu == null) return;
			
			menu.GotLevelData(peerId, campaign, part, totSize, data);
		}

		/// <summary>
		/// Always builds exactly four entries in slot order, with an empty SValue for an empty
		/// slot, so positions stay aligned with player slots when ExtractData reads them back.
		/// </summary>
		public static SValue GetStatisticsData()
		{
			var plrs = GameBase.Instance.Players;
			var data = new SValue[4];

			for (int i = 0; i < data.Length; i++)
				data[i] = plrs[i] == null ? new SValue() : plrs[i].Statistics.Save();
			
			return new SValue(data);
		}

		public static void RequestStatistics(int peerId)
		{
			if (GameBase.Instance == null) return;
			if (GameBase.Instance.Players == null) return;
			// The four-slot array is sent only to the requesting peer, under the message name
			// FullStatisticsData.
			Network.SendToPeer(peerId, "FullStatisticsData", new object[] { GetStatisticsData() });
		}
		public static void FullStatisticsData(int peerId, SValue data)
		{
			if (GameBase.Instance == null) return;

			var menu = GameBase.Instance.GetMenu<Menus.StatisticsMenu>();
			if (menu == null) return;
			
			// Expects the array layout built by GetStatisticsData. A null result, when there are
			// no players or the data is not an array, leaves the menu unchanged.
			var l = ExtractData(data);
			if (l != null)
				menu.SetData(l);
		}

		public static void GameOver(int peerId, SValue data)
		{
			if (GameBase.Instance == null) return;
			StatisticsTracker[] statsData = ExtractData(data);
			// The tracker array is passed to the game-over menu even when ExtractData returned
			// null.
			GameBase.Instance.SetMenu(MenuType.GAME_OVER, statsData);
		}

		public static void EndGame(int peerId, string head, string msg, SValue data)
		{
			if (GameBase.Instance == null) return;
			// The end menu receives the heading, the message and the raw data, not extracted
			// trackers.
			GameBase.Instance.SetMenu(MenuType.END, new object[]{head, msg, data});
		}

		/// <summary>
		/// Returns null when there are no players or when data is not an array. Otherwise the
		/// result has the same length as the incoming array, but only the first four positions can
		/// be filled. For example, six entries where the third is null give an array of six with
		/// positions 2, 4 and 5 left null.
		/// </summary>
		public static StatisticsTracker[] ExtractData(SValue data)
		{
			if (GameBase.Instance.Players == null) return null;
			if (data.Type != SValueType.Array) return null;

			SValue[] svs = data.GetArray();
			StatisticsTracker[] l = new StatisticsTracker[svs.Length];
			
			// statistics are only kept for the four player slots
			int count = Math.Min(svs.Length, 4);
			for (int i = 0; i < count; i++)
			{
				SValue sv = svs[i];
				if (sv != null && !sv.IsNull())
				{
					// Each tracker is bound to the local player at the same slot index, so the
					// sender's slot order must match the receiver's.
					StatisticsTracker st = new StatisticsTracker(GameBase.Instance.Players[i]);
					st.Load(sv);
					l[i] = st;
				}
			}
			return l;
		}
	}
}
