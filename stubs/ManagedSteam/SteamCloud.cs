// Stand-in for the Steam client binding: remote storage and workshop files kept in a local folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;

namespace ManagedSteam
{
	/// <summary>
	/// The user's files live in cloud/&lt;steam id&gt;/. A published file is workshop/&lt;id&gt;.txt
	/// (owner, app, file, preview, created, updated, title, description) with copies of its files in
	/// workshop/&lt;id&gt;/. Every published file counts as subscribed.
	/// </summary>
	public class SteamCloud
	{
		/// <summary>
		/// A fixed quota of 100 MiB, where Steam uses the quota configured for the app.
		/// </summary>
		const int Quota = 100 * 1024 * 1024;

		internal SteamCloud(Steam steam, string dir, SteamID user)
		{
			this.steam = steam;
			this.user = user;
			cloudDir = Path.Combine(dir, "cloud", user.AsUInt64.ToString());
			workshopDir = Path.Combine(dir, "workshop");
			Directory.CreateDirectory(cloudDir);
			Directory.CreateDirectory(workshopDir);
		}

		public event Action<CloudEnumerateUserSubscribedFilesResult, bool> CloudEnumerateUserSubscribedFilesResult;
		public event Action<CloudEnumerateUserSharedWorkshopFilesResult, bool> CloudEnumerateUserSharedWorkshopFilesResult;
		public event Action<CloudGetPublishedFileDetailsResult, bool> CloudGetPublishedFileDetailsResult;
		public event Action<CloudDownloadUGCResult, bool> CloudDownloadUGCResult;
		public event Action<CloudPublishFileResult, bool> CloudPublishFileResult;
		public event Action<CloudUpdatePublishedFileResult, bool> CloudUpdatePublishedFileResult;
		/// <summary>
		/// Handlers are dropped, so this event never fires here, unlike Steam.
		/// </summary>
		public event Action<CloudPublishedFileSubscribed> CloudPublishedFileSubscribed { add { } remove { } }

		public bool GetQuota(out int totalBytes, out int availableBytes)
		{
			totalBytes = Quota;
			availableBytes = Quota;
			foreach (var file in new DirectoryInfo(cloudDir).GetFiles())
				availableBytes -= (int)file.Length;
			return true;
		}

		public bool Write(string fileName, IntPtr data, int size)
		{
			int total, available;
			GetQuota(out total, out available);
			if (size > available)
				return false;
			byte[] bytes = new byte[size];
			Marshal.Copy(data, bytes, 0, size);
			File.WriteAllBytes(Path.Combine(cloudDir, fileName), bytes);
			return true;
		}

		/// <summary>
		/// Visibility, tags and file type are ignored here, whereas Steam keeps them with the
		/// published file.
		/// </summary>
		public void PublishWorkshopFile(string file, string previewFile, AppID consumerApp, string title, string description,
			RemoteStoragePublishedFileVisibility visibility, string[] tags, WorkshopFileType type)
		{
			ulong id = 1;
			foreach (var published in Published(d => true))
				id = Math.Max(id, published.AsUInt64 + 1);
			string now = Now().ToString();
			string[] details = { user.AsUInt64.ToString(), consumerApp.AsUInt32.ToString(), file, previewFile ?? "", now, now, title,
				description.Replace("\r", "").Replace("\n", "\\n") };
			Result result = Store(id, details, file, previewFile);
			steam.Post(() => CloudPublishFileResult?.Invoke(new CloudPublishFileResult { Result = result }, false));
		}

		public PublishedFileUpdateHandle CreatePublishedFileUpdateRequest(PublishedFileId id)
		{
			updates[id.AsUInt64] = new string[2];
			return new PublishedFileUpdateHandle(id.AsUInt64);
		}

		public bool UpdatePublishedFileFile(PublishedFileUpdateHandle handle, string file)
		{
			updates[handle.AsUInt64][0] = file;
			return true;
		}

		public bool UpdatePublishedFilePreviewFile(PublishedFileUpdateHandle handle, string previewFile)
		{
			updates[handle.AsUInt64][1] = previewFile;
			return true;
		}

		public void CommitPublishedFileUpdate(PublishedFileUpdateHandle handle)
		{
			ulong id = handle.AsUInt64;
			string[] change = updates[id];
			updates.Remove(id);
			string[] details = ReadDetails(id);
			Result result = Result.FileNotFound;
			if (details != null)
			{
				details[2] = change[0] ?? details[2];
				details[3] = change[1] ?? details[3];
				details[5] = Now().ToString();
				result = Store(id, details, change[0], change[1]);
			}
			steam.Post(() => CloudUpdatePublishedFileResult?.Invoke(new CloudUpdatePublishedFileResult { Result = result }, false));
		}

		/// <summary>
		/// startIndex is ignored and every file comes back in one result, where Steam returns the
		/// list a page at a time.
		/// </summary>
		public void EnumerateUserSubscribedFiles(uint startIndex)
		{
			var ids = Published(d => true);
			steam.Post(() => CloudEnumerateUserSubscribedFilesResult?.Invoke(new CloudEnumerateUserSubscribedFilesResult
			{
				Result = Result.OK, ResultsReturned = ids.Length, TotalResultCount = ids.Length, PublishedFileId = ids
			}, false));
		}

		/// <summary>
		/// Required and excluded tags are ignored here, whereas Steam filters the list by them.
		/// </summary>
		public void EnumerateUserSharedWorkshopFiles(SteamID steamId, uint startIndex, string[] requiredTags, string[] excludedTags)
		{
			var ids = Published(d => d[0] == steamId.AsUInt64.ToString());
			steam.Post(() => CloudEnumerateUserSharedWorkshopFilesResult?.Invoke(new CloudEnumerateUserSharedWorkshopFilesResult
			{
				Result = Result.OK, ResultsReturned = ids.Length, TotalResultCount = ids.Length, PublishedFileId = ids
			}, false));
		}

		/// <summary>
		/// maxSecondsOld is ignored, and the details are always read fresh from disk.
		/// </summary>
		public void GetPublishedFileDetails(PublishedFileId id, uint maxSecondsOld)
		{
			string[] details = ReadDetails(id.AsUInt64);
			var result = new CloudGetPublishedFileDetailsResult { Result = Result.FileNotFound, PublishedFileId = id };
			if (details != null)
			{
				result.Result = Result.OK;
				result.ConsumerAppID = new AppID(uint.Parse(details[1]));
				result.File = new UGCHandle(id.AsUInt64);
				result.FileName = details[2];
				result.FileSize = (int)new FileInfo(ContentPath(id.AsUInt64, details[2])).Length;
				result.TimeCreated = uint.Parse(details[4]);
				result.TimeUpdated = uint.Parse(details[5]);
				result.Title = details[6];
			}
			steam.Post(() => CloudGetPublishedFileDetailsResult?.Invoke(result, false));
		}

		/// <summary>
		/// A handle names a published file; downloading keeps its current file in memory for UGCRead.
		/// </summary>
		public void UGCDownload(UGCHandle handle, uint priority)
		{
			string[] details = ReadDetails(handle.AsUInt64);
			var result = new CloudDownloadUGCResult { Result = Result.FileNotFound, Handle = handle };
			if (details != null)
			{
				byte[] content = File.ReadAllBytes(ContentPath(handle.AsUInt64, details[2]));
				downloads[handle.AsUInt64] = content;
				result.Result = Result.OK;
				result.FileName = details[2];
				result.Size = content.Length;
			}
			steam.Post(() => CloudDownloadUGCResult?.Invoke(result, false));
		}

		/// <summary>
		/// The read action is ignored here, unlike Steam, which uses it to keep reading or to close
		/// the download.
		/// </summary>
		public int UGCRead(UGCHandle handle, byte[] data, int offset, UGCReadAction action)
		{
			byte[] content;
			if (!downloads.TryGetValue(handle.AsUInt64, out content))
				return 0;
			int count = Math.Max(0, Math.Min(data.Length, content.Length - offset));
			Array.Copy(content, offset, data, 0, count);
			return count;
		}

		PublishedFileId[] Published(Func<string[], bool> match)
		{
			var ids = new List<PublishedFileId>();
			foreach (string path in Directory.GetFiles(workshopDir, "*.txt"))
			{
				ulong id;
				if (ulong.TryParse(Path.GetFileNameWithoutExtension(path), out id) && match(File.ReadAllLines(path)))
					ids.Add(new PublishedFileId(id));
			}
			ids.Sort((a, b) => a.AsUInt64.CompareTo(b.AsUInt64));
			return ids.ToArray();
		}

		string[] ReadDetails(ulong id)
		{
			string path = Path.Combine(workshopDir, id + ".txt");
			return File.Exists(path) ? File.ReadAllLines(path) : null;
		}

		Result Store(ulong id, string[] details, params string[] files)
		{
			foreach (string file in files)
				if (file != null && !File.Exists(Path.Combine(cloudDir, file)))
					return Result.FileNotFound;
			Directory.CreateDirectory(Path.Combine(workshopDir, id.ToString()));
			foreach (string file in files)
				if (file != null)
					File.Copy(Path.Combine(cloudDir, file), ContentPath(id, file), true);
			File.WriteAllLines(Path.Combine(workshopDir, id + ".txt"), details);
			return Result.OK;
		}

		string ContentPath(ulong id, string file)
		{
			return Path.Combine(workshopDir, id.ToString(), file);
		}

		static uint Now()
		{
			return (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		Steam steam;
		SteamID user;
		string cloudDir;
		string workshopDir;
		Dictionary<ulong, string[]> updates = new Dictionary<ulong, string[]>();
		Dictionary<ulong, byte[]> downloads = new Dictionary<ulong, byte[]>();
	}
}
