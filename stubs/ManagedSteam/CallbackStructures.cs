// Stand-in for the Steam client binding: the results its callbacks carry.
using ManagedSteam.SteamTypes;

namespace ManagedSteam.CallbackStructures
{
	/// <summary>
	/// Carries fewer fields than Steam's details result, which also holds the description, preview
	/// file handle and tags.
	/// </summary>
	public struct GameOverlayActivated
	{
		public bool Active;
	}

	public struct GameRichPresenceJoinRequested
	{
		public string Connect;
	}

	public struct P2PSessionRequest
	{
		public SteamID SteamIDRemote;
	}

	public struct P2PSessionConnectFail
	{
		public byte SessionError;
	}

	public struct UserStatsReceived
	{
		public Result Result;
	}

	public struct UserStatsStored
	{
		public Result Result;
	}

	public struct UserAchievementStored
	{
		public string Name;
	}

	public struct CloudPublishedFileSubscribed
	{
	}

	public struct CloudEnumerateUserSubscribedFilesResult
	{
		public Result Result;
		public int ResultsReturned;
		public int TotalResultCount;
		public PublishedFileId[] PublishedFileId;
	}

	public struct CloudEnumerateUserSharedWorkshopFilesResult
	{
		public Result Result;
		public int ResultsReturned;
		public int TotalResultCount;
		public PublishedFileId[] PublishedFileId;
	}

	public struct CloudGetPublishedFileDetailsResult
	{
		public Result Result;
		public PublishedFileId PublishedFileId;
		public AppID ConsumerAppID;
		public UGCHandle File;
		public string FileName;
		public int FileSize;
		public uint TimeCreated;
		public uint TimeUpdated;
		public string Title;
	}

	public struct CloudDownloadUGCResult
	{
		public Result Result;
		public UGCHandle Handle;
		public string FileName;
		public int Size;
	}

	public struct CloudPublishFileResult
	{
		public Result Result;
	}

	public struct CloudUpdatePublishedFileResult
	{
		public Result Result;
	}
}
