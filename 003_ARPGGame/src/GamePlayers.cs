using System;
using System.Collections;
using System.Collections.Generic;
using DortaZa;

namespace ARPGGame
{
	/// <summary>
	/// The session's players, one slot per peer id; enumerating gives the filled slots, including
	/// disconnected players, who keep their slot until they drop in again.
	/// </summary>
	public class GamePlayers : IEnumerable<PlayerInfo>
	{
		const int MaxPlayers = 4;

		readonly PlayerInfo[] players = new PlayerInfo[MaxPlayers];
		readonly SharedPlayerInfo shared;

		public static string UserName
		{
			get { return SteamManager.Steam.Username ?? ARPGGame.Instance.Username; }
		}

		public GamePlayers(List<PlayerInfo> players)
			: this(players, null, 0)
		{
		}

		/// <summary>
		/// shared is what new drop-in players share; null takes it from the first player.
		/// </summary>
		public GamePlayers(List<PlayerInfo> players, SharedPlayerInfo shared, int localPeerId)
		{
			foreach (PlayerInfo plr in players)
				this.players[plr.PeerID] = plr;
			this.shared = shared ?? players[0].SharedPlayerInfo;
		}

		public PlayerInfo this[int peerId]
		{
			get { return peerId >= 0 && peerId < players.Length ? players[peerId] : null; }
		}

		public int Count
		{
			get
			{
				int n = 0;
				foreach (PlayerInfo plr in players)
					if (plr != null)
						n++;
				return n;
			}
		}

		public IEnumerator<PlayerInfo> GetEnumerator()
		{
			foreach (PlayerInfo plr in players)
				if (plr != null)
					yield return plr;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Update(int ms)
		{
			foreach (PlayerInfo plr in this)
				plr.Update(ms);
		}

		public PlayerInfo GetFirstLocalPlayer()
		{
			foreach (PlayerInfo plr in this)
				if (plr.IsLocalPlayer)
					return plr;
			return null;
		}

		/// <summary>
		/// Money is kept per player, but gains and losses from the world apply to every player.
		/// </summary>
		public void ChangeMoney(Func<int, int> change)
		{
			foreach (PlayerInfo plr in this)
				plr.Money = change(plr.Money);
		}

		public void ChangeClass(int peerId, PlayerClass newClass)
		{
			PlayerInfo plr = this[peerId];
			if (plr != null)
				plr.Class = newClass;
		}

		/// <summary>
		/// A disconnected player of that name rejoining takes the new peer id, if that slot is free.
		/// </summary>
		public PlayerInfo GetDropinPlayer(int peerId, string name)
		{
			if (peerId < 0 || peerId >= players.Length)
				return null;
			foreach (PlayerInfo plr in this)
			{
				if (plr.Disconnected && plr.Name == name && (plr.PeerID == peerId || players[peerId] == null))
				{
					players[plr.PeerID] = null;
					plr.PeerID = peerId;
					players[peerId] = plr;
					return plr;
				}
			}
			return null;
		}

		/// <summary>
		/// Makes a player for a peer joining a running game; null when its slot is taken or out of
		/// range. The player is added by PlayerConnected.
		/// </summary>
		public PlayerInfo MakeNewPlayer(int peerId, string name)
		{
			if (peerId < 0 || peerId >= players.Length || players[peerId] != null)
				return null;
			PlayerInfo plr = new PlayerInfo(name, shared, PlayerClass.KNIGHT, EnemyHiveMind.Random.Next(4), new PlayerTweakData(null), 0, peerId, false);
			plr.Rejuvenate();
			return plr;
		}

		public void PlayerConnected(PlayerInfo plr)
		{
			plr.Disconnected = false;
			players[plr.PeerID] = plr;
		}

		public PlayerInfo PlayerDisconnected(int peerId)
		{
			PlayerInfo plr = this[peerId];
			if (plr != null)
				plr.Disconnected = true;
			return plr;
		}

		/// <summary>
		/// One entry per slot, an empty value for an empty slot.
		/// </summary>
		public SValue Save()
		{
			SValue[] data = new SValue[players.Length];
			for (int i = 0; i < data.Length; i++)
				data[i] = players[i] == null ? new SValue() : players[i].Save();
			return data;
		}

		/// <summary>
		/// The player in slot peerId is local; with local set, every player is, each on the controls
		/// of its slot.
		/// </summary>
		public static GamePlayers Load(SValue data, int peerId, bool local)
		{
			SharedPlayerInfo sharedInfo = new SharedPlayerInfo();
			List<PlayerInfo> list = new List<PlayerInfo>();
			SValue[] arr = data.GetArray();
			for (int i = 0; i < arr.Length && i < MaxPlayers; i++)
			{
				PlayerInfo plr = PlayerInfo.Load(arr[i], sharedInfo, local ? i : 0, i, local || i == peerId);
				if (plr != null)
					list.Add(plr);
			}
			return new GamePlayers(list, sharedInfo, peerId);
		}
	}
}
