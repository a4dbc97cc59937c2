/*
 * Gives the game one static entry point for Steam features: achievements, stats, rich-presence
 * join info, P2P acceptance and downloading subscribed workshop maps. Initialize picks either a
 * live SteamInterface or a do-nothing NullSteamInterface, and all later calls go through that one
 * object. Update must be called regularly with the elapsed milliseconds. It pumps Steam callbacks
 * and flushes stat changes after a short delay. Workshop downloads form a callback chain:
 * enumerate subscribed files, then fetch each file's details, then download each new map, one
 * request at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagedSteam;
using CallbackStructures = ManagedSteam.CallbackStructures;
using SteamTypes = ManagedSteam.SteamTypes;

namespace DortaZa
{
	public static class SteamManager
	{
		/// <summary>
		/// Falls back to the Null implementation when Steam reports failure or throws, so later
		/// calls need no checks. It must run before any other member, because they all call through
		/// si.
		/// </summary>
		public static void Initialize(Action<string> joinRequest)
		{
			try
			{
				var SI = new SteamInterface();
				if (SI.Initialize(joinRequest))
					si = SI;
				else
					si = new NullSteamInterface();
			}
			catch (Exception e)
			{
				Drawing.ResourceContext.Log("Steam error [2]: " + e.ToString());
				si = new NullSteamInterface();
			}
			if (si is NullSteamInterface)
				Drawing.ResourceContext.Log("Failed to initialize Steam, using Null implementation");
		}

		/// <summary>
		/// ms is the elapsed time in milliseconds, and it drives the delayed stat store.
		/// </summary>
		public static void Update(int ms)
		{
			si.Update(ms);
		}

		public static void Shutdown()
		{
			si.Dispose();
		}

		public static ISteamInterface Steam
		{
			get { return si; }
		}

		public static void AwardAchievement(string id)
		{
			si.AwardAchievement(id);
		}

		public static void IncrementStat(string id, int incr)
		{
			si.IncrementStat(id, incr);
		}

		public static int GetStat(string id)
		{
			return si.GetStat(id);
		}

		public static void ResetStats()
		{
			si.ResetStats();
		}

		public static void SetJoinable(string ip, ulong steamId)
		{
			si.SetJoinable(ip, steamId);
		}

		public static void SetStatBigger(string id, int val)
		{
			si.SetStatBigger(id, val);
		}


		static ISteamInterface si;
	}

	/// <summary>
	/// steamInstance is static, so once one connection is held, any further Initialize call returns
	/// false.
	/// </summary>
	class SteamInterface : ISteamInterface
	{
		public bool Initialize(Action<string> joinRequest)
		{
			if (steamInstance != null)
				return false;
			try
			{
				steamInstance = Steam.Initialize();
			}
			catch (Exception e)
			{
				Drawing.ResourceContext.Log("Steam error [1]: " + e.ToString());
				steamInstance = null;
				return false;
			}
			// An unavailable instance is dropped so that Initialize reports failure and the caller
			// falls back to the Null implementation.
			if (!steamInstance.IsAvailable)
			{
				steamInstance = null;
				return false;
			}
			steamInstance.Friends.GameOverlayActivated += GameOverlayToggle;
			steamInstance.Stats.UserAchievementStored += UserAchievementStored;
			steamInstance.Stats.UserStatsStored += UserStatsStored;
			steamInstance.Stats.UserStatsReceived += UserStatsReceived;
			// A friend's join request passes on the connect string that SetJoinable published.
			steamInstance.Friends.GameRichPresenceJoinRequested += val => joinRequest(val.Connect);
			// Every incoming P2P session request is accepted.
			steamInstance.Networking.P2PSessionRequest += val =>
			{
				Console.WriteLine("P2PSessionRequest: " + val.SteamIDRemote + ", accepted");
				steamInstance.Networking.AcceptP2PSessionWithUser(val.SteamIDRemote);
			};
			steamInstance.Networking.P2PSessionConnectFail += val =>
			{
				Console.WriteLine("P2PSessionConnectFail: " + val.SessionError);
			};
			steamInstance.Stats.RequestCurrentStats();
			return true;
		}

		/// <summary>
		/// Starts the workshop pipeline: enumerate subscribed files, then request details per id,
		/// then download the ones mapExists does not know. gotMap receives the file name, the
		/// bytes, and the creation and update times.
		/// </summary>
		public void RegisterWorkshopFetch(Action<string, byte[], uint, uint> gotMap, Func<uint, uint, int, bool> mapExists)
		{
			this.gotMap = gotMap;
			this.mapExists = mapExists;
			ugcTimes = new List<Tuple<SteamTypes.UGCHandle, uint, uint>>();
			steamInstance.Cloud.CloudEnumerateUserSubscribedFilesResult += Cloud_CloudEnumerateUserSubscribedFilesResult;
			steamInstance.Cloud.CloudGetPublishedFileDetailsResult += Cloud_CloudGetPublishedFileDetailsResult;
			steamInstance.Cloud.CloudDownloadUGCResult += Cloud_CloudDownloadUGCResult;
			steamInstance.Cloud.CloudPublishedFileSubscribed += Cloud_CloudPublishedFileSubscribed;
			steamInstance.Cloud.EnumerateUserSubscribedFiles(0);
		}

		private void Cloud_CloudPublishedFileSubscribed(CallbackStructures.CloudPublishedFileSubscribed value)
		{
			// publishedFileIds is null only while no enumeration pass is running, so a new
			// subscription restarts enumeration only in that case.
			if (publishedFileIds == null)
			{
				steamInstance.Cloud.EnumerateUserSubscribedFiles(0);
			}
			Console.WriteLine("Subscribed new file");
		}

		void Cloud_CloudDownloadUGCResult(CallbackStructures.CloudDownloadUGCResult value, bool ioFailure)
		{
			if (value.Result == SteamTypes.Result.OK)
			{
				byte[] b = new byte[value.Size];
				int readAmount = steamInstance.Cloud.UGCRead(value.Handle, b, 0, SteamTypes.UGCReadAction.ContinueReadingUntilFinished);
				if (readAmount == b.Length)
				{
					Console.WriteLine("Downloaded workshop map " + value.FileName);
					// Downloads run one at a time, so the finished handle is expected to be the
					// queue head, whose times are passed along with the data.
					if (ugcTimes[0].Item1 == value.Handle)
					{
						gotMap(value.FileName, b, ugcTimes[0].Item2, ugcTimes[0].Item3);
					}
					else
					{
						Console.WriteLine("ERROR DURING UGC FETCH");
					}
				}
				else
				{
					Console.WriteLine("Failed UGC download");
				}
			}
			// The head is removed whatever the result, and the next queued download starts, which
			// keeps at most one download in flight.
			ugcTimes.RemoveAt(0);
			if (ugcTimes.Count > 0)
			{
				steamInstance.Cloud.UGCDownload(ugcTimes[0].Item1, 0);
			}
		}

		void Cloud_CloudGetPublishedFileDetailsResult(CallbackStructures.CloudGetPublishedFileDetailsResult value, bool ioFailure)
		{
			Console.Write(value.PublishedFileId.AsUInt64 + " - " + value.Result);
			// Only files belonging to this app that mapExists rejects, judged by creation time,
			// update time and size, are queued for download.
			if (value.Result == SteamTypes.Result.OK && value.ConsumerAppID == steamInstance.AppID)
			{
				if (!mapExists(value.TimeCreated, value.TimeUpdated, value.FileSize))
				{
					ugcTimes.Add(Tuple.Create(value.File, value.TimeCreated, value.TimeUpdated));
					// A download starts here only if the queue was empty. Otherwise the download
					// callback starts it later.
					if (ugcTimes.Count == 1)
					{
						steamInstance.Cloud.UGCDownload(ugcTimes[0].Item1, 0);
					}
				}
				Console.WriteLine(" - " + value.FileName);
			}
			else
				Console.WriteLine("");
			// Details are requested one at a time, each callback asking for the next id. With
			// three ids, the callbacks at index 0 and 1 request ids 1 and 2, and at index 2 the
			// list is cleared to end the pass.
			if (publishedFileIdsIndex < publishedFileIds.Count - 1)
				steamInstance.Cloud.GetPublishedFileDetails(publishedFileIds[++publishedFileIdsIndex], uint.MaxValue);
			else
				publishedFileIds = null;
		}

		void Cloud_CloudEnumerateUserSubscribedFilesResult(CallbackStructures.CloudEnumerateUserSubscribedFilesResult value, bool ioFailure)
		{
			Console.WriteLine("Cloud_CloudEnumerateUserSubscribedFilesResult - " + value.Result + " - " + value.ResultsReturned + " / " + value.TotalResultCount);
			// Only the ResultsReturned entries of this response are added. If no ids result, the
			// list is reset to null.
			if (value.Result == SteamTypes.Result.OK)
			{
				if (publishedFileIds == null)
					publishedFileIds = new List<SteamTypes.PublishedFileId>();
				for (int i = 0; i < value.ResultsReturned; i++)
					publishedFileIds.Add(value.PublishedFileId[i]);
				if (publishedFileIds.Count > 0)
				{
					publishedFileIdsIndex = 0;
					steamInstance.Cloud.GetPublishedFileDetails(publishedFileIds[0], uint.MaxValue);
				}
				else
					publishedFileIds = null;
			}
		}

		void UserStatsReceived(CallbackStructures.UserStatsReceived value)
		{
			Console.WriteLine("UserStatsReceived: " + value.Result);
		}

		void UserStatsStored(CallbackStructures.UserStatsStored value)
		{
			Console.WriteLine("UserStatsStored: " + value.Result);
		}

		void UserAchievementStored(CallbackStructures.UserAchievementStored value)
		{
			Console.WriteLine("UserAchievementStored: " + value.Name);
		}

		void GameOverlayToggle(CallbackStructures.GameOverlayActivated value)
		{
			OverlayActive = value.Active;
		}

		public string Username
		{
			get { return steamInstance.Friends.GetPersonaName(); }
		}

		public ulong SteamID
		{
			get { return steamInstance.User.GetSteamID().AsUInt64; }
		}

		public bool OverlayActive { get; private set; }

		public Steam SteamInstance
		{
			get { return steamInstance; }
		}

		/// <summary>
		/// storeStatsCounter counts down in milliseconds, and pending changes are stored in one
		/// call when it reaches zero. For example, two stat changes set it to 2000, and with
		/// Update(16) each frame StoreStats runs on the 125th call.
		/// </summary>
		public void Update(int ms)
		{
			steamInstance.Update();

			if (storeStatsCounter > 0)
			{
				storeStatsCounter -= ms;
				if (storeStatsCounter <= 0)
				{
					storeStatsCounter = 0;
					steamInstance.Stats.StoreStats();
				}
			}
		}

		/// <summary>
		/// Achievements are stored immediately rather than through the delay counter.
		/// </summary>
		public void AwardAchievement(string id)
		{
			string name = steamInstance.Stats.GetAchievementDisplayAttribute(id, "name");
			if (steamInstance.Stats.SetAchievement(id))
			{
				if (steamInstance.Stats.StoreStats())
				{
					Console.WriteLine("Awarded achievement: " + name);
				}
			}
		}

		public void IncrementStat(string id, int incr)
		{
			int value;
			if (steamInstance.Stats.GetStat(id, out value))
			{
				steamInstance.Stats.SetStat(id, value + incr);
				// Each change adds one second of delay, capped at five seconds, so a burst of
				// changes leads to a single store. For example, a counter of 4500 becomes 5000.
				storeStatsCounter = Math.Min(5000, storeStatsCounter + 1000);
			}
		}

		public void SetStatBigger(string id, int val)
		{
			int value;
			// Only raises a stat. A smaller or equal value, or a failed read, changes nothing.
			if (steamInstance.Stats.GetStat(id, out value) && val > value)
			{
				steamInstance.Stats.SetStat(id, val);
				storeStatsCounter = Math.Min(5000, storeStatsCounter + 1000);
			}
		}

		public int GetStat(string id)
		{
			int value;
			if (steamInstance.Stats.GetStat(id, out value))
			{
				return value;
			}
			// -1 marks a stat that could not be read, matching the Null implementation.
			return -1;
		}

		public void ResetStats()
		{
			steamInstance.Stats.ResetAllStats(true);
			steamInstance.Stats.StoreStats();
		}

		public void SetJoinable(string ip, ulong steamId)
		{
			// Publishes the connect string: empty clears it, otherwise it is "j ip", "js id", or
			// both. For example, ip null with steamId 5 gives "js 5".
			if (ip == null && steamId == 0)
				steamInstance.Friends.SetRichPresence("connect", "");
			else if (ip == null)
				steamInstance.Friends.SetRichPresence("connect", "js " + steamId);
			else if (steamId == 0)
				steamInstance.Friends.SetRichPresence("connect", "j " + ip);
			else
				steamInstance.Friends.SetRichPresence("connect", "j " + ip + " js " + steamId);
		}

		/// <summary>
		/// Opens the page in the Steam overlay when it is enabled, otherwise via Process.Start.
		/// </summary>
		public void ShowOverlayToURL(string url)
		{
			if (steamInstance.Utils.IsOverlayEnabled())
				steamInstance.Friends.ActivateGameOverlayToWebPage(url);
			else
				System.Diagnostics.Process.Start(url);
		}

		public void Dispose()
		{
			steamInstance.Shutdown();
		}

		static Steam steamInstance;

		/// <summary>
		/// Milliseconds left before pending stat changes are stored; 0 means nothing is pending.
		/// </summary>
		int storeStatsCounter;
		Action<string, byte[], uint, uint> gotMap;
		Func<uint, uint, int, bool> mapExists;
		/// <summary>
		/// Download queue of (UGC handle, creation time, update time) entries. Its head is the
		/// download in progress.
		/// </summary>
		List<Tuple<SteamTypes.UGCHandle, uint, uint>> ugcTimes;
		List<SteamTypes.PublishedFileId> publishedFileIds;
		/// <summary>
		/// Index in publishedFileIds of the details request currently awaited.
		/// </summary>
		int publishedFileIdsIndex;
	}

	class NullSteamInterface : ISteamInterface
	{
		public void Dispose()
		{
		}

		public string Username
		{
			get { return null; }
		}

		public ulong SteamID
		{
			get { return 0; }
		}

		public bool OverlayActive
		{
			get { return false; }
		}

		public Steam SteamInstance
		{
			get { return null; }
		}

		public void Update(int ms)
		{
		}

		public void AwardAchievement(string id)
		{
		}

		public void IncrementStat(string id, int incr)
		{
		}

		public void SetStatBigger(string id, int val)
		{
		}

		public int GetStat(string id)
		{
			return -1;
		}

		public void ResetStats()
		{
		}

		public void SetJoinable(string ip, ulong steamId)
		{
		}

		public void RegisterWorkshopFetch(Action<string, byte[], uint, uint> gotMap, Func<uint, uint, int, bool> mapExists)
		{
		}

		public void ShowOverlayToURL(string url)
		{
		}
	}
}
