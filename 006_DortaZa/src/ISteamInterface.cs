/*
 * Describes the Steam connection the game talks through: the player's identity, achievements and
 * stats, advertising a joinable game, workshop map fetching and the overlay. It is updated with
 * elapsed milliseconds and disposed when done.
 */
using System;
using ManagedSteam;

namespace DortaZa
{
	public interface ISteamInterface : IDisposable
	{
		string Username { get; }
		ulong SteamID { get; }
		bool OverlayActive { get; }
		Steam SteamInstance { get; }

		void Update(int ms);
		void AwardAchievement(string id);
		void IncrementStat(string id, int incr);
		void SetStatBigger(string id, int val);
		int GetStat(string id);
		void ResetStats();
		void SetJoinable(string ip, ulong steamId);
		void RegisterWorkshopFetch(Action<string, byte[], uint, uint> gotMap, Func<uint, uint, int, bool> mapExists);
		void ShowOverlayToURL(string url);
	}
}
