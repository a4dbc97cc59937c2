// Stand-in for the Steam client binding: the plain value types it hands out.
namespace ManagedSteam.SteamTypes
{
	public enum Result
	{
		OK = 1,
		Fail = 2,
		FileNotFound = 9,
	}

	public enum UGCReadAction
	{
		ContinueReadingUntilFinished,
	}

	public enum RemoteStoragePublishedFileVisibility
	{
		Public,
	}

	public enum WorkshopFileType
	{
		Community,
	}

	public struct AppID
	{
		public readonly uint AsUInt32;

		public AppID(uint value)
		{
			AsUInt32 = value;
		}

		public static bool operator ==(AppID a, AppID b) { return a.AsUInt32 == b.AsUInt32; }
		public static bool operator !=(AppID a, AppID b) { return a.AsUInt32 != b.AsUInt32; }
		public override bool Equals(object obj) { return obj is AppID && (AppID)obj == this; }
		public override int GetHashCode() { return AsUInt32.GetHashCode(); }
	}

	public struct SteamID
	{
		public readonly ulong AsUInt64;

		public SteamID(ulong value)
		{
			AsUInt64 = value;
		}
	}

	public struct PublishedFileId
	{
		public readonly ulong AsUInt64;

		public PublishedFileId(ulong value)
		{
			AsUInt64 = value;
		}
	}

	public struct UGCHandle
	{
		public readonly ulong AsUInt64;

		public UGCHandle(ulong value)
		{
			AsUInt64 = value;
		}

		public static bool operator ==(UGCHandle a, UGCHandle b) { return a.AsUInt64 == b.AsUInt64; }
		public static bool operator !=(UGCHandle a, UGCHandle b) { return a.AsUInt64 != b.AsUInt64; }
		public override bool Equals(object obj) { return obj is UGCHandle && (UGCHandle)obj == this; }
		public override int GetHashCode() { return AsUInt64.GetHashCode(); }
	}

	public struct PublishedFileUpdateHandle
	{
		public readonly ulong AsUInt64;

		public PublishedFileUpdateHandle(ulong value)
		{
			AsUInt64 = value;
		}
	}
}
