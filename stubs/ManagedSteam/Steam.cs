// Stand-in for the Steam client binding: a running client exists only when STEAM_STANDIN_USER names its persona.
using System;
using System.Collections.Generic;
using System.IO;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;

namespace ManagedSteam
{
	public class Steam
	{
		public static Steam Initialize()
		{
			return new Steam(Environment.GetEnvironmentVariable("STEAM_STANDIN_USER"));
		}

		Steam(string persona)
		{
			IsAvailable = !string.IsNullOrEmpty(persona);
			if (!IsAvailable)
				return;
			uint hash = 2166136261;
			foreach (char c in persona)
				hash = (hash ^ c) * 16777619;
			var id = new SteamID(0x0110000100000000UL | hash);
			string dir = Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR") ?? Path.Combine(Path.GetTempPath(), "steam-standin");
			Friends = new SteamFriends(persona);
			Stats = new SteamStats(this);
			Networking = new SteamNetworking();
			Cloud = new SteamCloud(this, dir, id);
			User = new SteamUser(id);
			Utils = new SteamUtils();
		}

		public bool IsAvailable { get; private set; }
		/// <summary>
		/// Always app 1, unlike Steam, which reports the ID of the app that is running.
		/// </summary>
		public AppID AppID { get { return new AppID(1); } }
		public SteamFriends Friends { get; private set; }
		public SteamStats Stats { get; private set; }
		public SteamNetworking Networking { get; private set; }
		public SteamCloud Cloud { get; private set; }
		public SteamUser User { get; private set; }
		public SteamUtils Utils { get; private set; }

		/// <summary>
		/// Runs the callbacks queued since the last call.
		/// </summary>
		public void Update()
		{
			var due = pending;
			pending = new List<Action>();
			foreach (var callback in due)
				callback();
		}

		public void Shutdown()
		{
		}

		internal void Post(Action callback)
		{
			pending.Add(callback);
		}

		List<Action> pending = new List<Action>();
	}

	public class SteamFriends
	{
		internal SteamFriends(string persona)
		{
			this.persona = persona;
		}

		/// <summary>
		/// Handlers are dropped, so these events never fire here, unlike Steam.
		/// </summary>
		public event Action<GameOverlayActivated> GameOverlayActivated { add { } remove { } }
		public event Action<GameRichPresenceJoinRequested> GameRichPresenceJoinRequested { add { } remove { } }

		public string GetPersonaName()
		{
			return persona;
		}

		public bool SetRichPresence(string key, string value)
		{
			return true;
		}

		public void ActivateGameOverlayToWebPage(string url)
		{
		}

		string persona;
	}

	public class SteamStats
	{
		internal SteamStats(Steam steam)
		{
			this.steam = steam;
		}

		public event Action<UserStatsReceived> UserStatsReceived;
		public event Action<UserStatsStored> UserStatsStored;
		public event Action<UserAchievementStored> UserAchievementStored;

		public bool RequestCurrentStats()
		{
			steam.Post(() => UserStatsReceived?.Invoke(new UserStatsReceived { Result = Result.OK }));
			return true;
		}

		/// <summary>
		/// A stat that was never set gives 0 and true here, whereas Steam returns false for a stat
		/// that is not defined.
		/// </summary>
		public bool GetStat(string name, out int value)
		{
			stats.TryGetValue(name, out value);
			return true;
		}

		public bool SetStat(string name, int value)
		{
			stats[name] = value;
			return true;
		}

		public bool SetAchievement(string name)
		{
			if (achieved.Add(name))
				unstored.Add(name);
			return true;
		}

		/// <summary>
		/// Returns the achievement name whatever the key, unlike Steam, which returns the requested
		/// display attribute.
		/// </summary>
		public string GetAchievementDisplayAttribute(string name, string key)
		{
			return name;
		}

		public bool StoreStats()
		{
			var stored = unstored;
			unstored = new List<string>();
			steam.Post(() =>
			{
				UserStatsStored?.Invoke(new UserStatsStored { Result = Result.OK });
				foreach (string name in stored)
					UserAchievementStored?.Invoke(new UserAchievementStored { Name = name });
			});
			return true;
		}

		public bool ResetAllStats(bool achievementsToo)
		{
			stats.Clear();
			if (achievementsToo)
			{
				achieved.Clear();
				unstored.Clear();
			}
			return true;
		}

		Steam steam;
		Dictionary<string, int> stats = new Dictionary<string, int>();
		HashSet<string> achieved = new HashSet<string>();
		List<string> unstored = new List<string>();
	}

	public class SteamNetworking
	{
		public event Action<P2PSessionRequest> P2PSessionRequest { add { } remove { } }
		public event Action<P2PSessionConnectFail> P2PSessionConnectFail { add { } remove { } }

		public bool AcceptP2PSessionWithUser(SteamID remote)
		{
			return true;
		}
	}

	public class SteamUser
	{
		internal SteamUser(SteamID id)
		{
			this.id = id;
		}

		public SteamID GetSteamID()
		{
			return id;
		}

		SteamID id;
	}

	public class SteamUtils
	{
		public bool IsOverlayEnabled()
		{
			// Always true here, whereas Steam reports whether its overlay is actually enabled.
			return true;
		}
	}
}
