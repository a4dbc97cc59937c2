using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using DortaZa;
using DortaZa.Drawing;
using DortaZa.Networking;

namespace ARPGGame
{
    /// <summary>
    /// The default campaign (the base assets) and the mods in "../mods": folders holding an
    /// info.xml, and map packs (.hwm), which hold the same info and the icon ahead of their files.
    /// Mods fetched from the workshop or from the host are written there too.
    /// </summary>
    public class ModificationList
    {
        // Mods are sent to clients in parts of this many bytes.
        const int PartSize = 102400;
        static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        List<ModificationInfo> mods = new List<ModificationInfo>();
        string modsPath;

        string downloadId;
        string downloadFile;
        byte[] downloadData;

        public ModificationInfo DefaultMod { get; private set; }
        public ModificationInfo CurrentMod { get; private set; }

        /// <summary>
        /// A mod given here (a folder or pack path) is added and becomes the default.
        /// </summary>
        public void Load(string mod)
        {
            modsPath = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "..", "mods")).FullName;

            DefaultMod = LoadModFile(GameBase.Instance.resources.Context.GetAssetPath(), null, null);
            Add(DefaultMod);

            if (Directory.Exists(modsPath))
            {
                foreach (string dir in Directory.GetDirectories(modsPath))
                    if (File.Exists(Path.Combine(dir, "info.xml")))
                        Add(LoadModFile(dir, null, null));
                foreach (string file in Directory.GetFiles(modsPath, "*.hwm", SearchOption.AllDirectories))
                    Add(LoadModFile(file, null, null));
            }

            if (mod != null)
            {
                ModificationInfo given = LoadModFile(mod, null, null);
                if (given != null)
                {
                    Add(given);
                    DefaultMod = given;
                }
            }
            CurrentMod = DefaultMod;
        }

        void Add(ModificationInfo mod)
        {
            if (mod == null)
                return;
            mods.RemoveAll(m => m.ID == mod.ID);
            mods.Add(mod);
        }

        public IList<ModificationInfo> GetModifications()
        {
            return mods;
        }

        public ModificationInfo GetModification(string id)
        {
            return mods.Find(m => m.ID == id);
        }

        /// <summary>
        /// An unknown id selects the default mod.
        /// </summary>
        public void SetModification(string id)
        {
            CurrentMod = GetModification(id) ?? DefaultMod;
        }

        /// <summary>
        /// The size of a pack mod in bytes; -1 for a folder or an unknown mod, which cannot be sent.
        /// </summary>
        public int GetModSize(string id)
        {
            ModificationInfo mod = GetModification(id);
            if (mod == null || !File.Exists(mod.Path))
                return -1;
            return (int)new FileInfo(mod.Path).Length;
        }

        public void SendModPart(int peerId, string id, int part)
        {
            ModificationInfo mod = GetModification(id);
            if (mod == null || !File.Exists(mod.Path))
                return;

            byte[] file = File.ReadAllBytes(mod.Path);
            int offset = part * PartSize;
            if (offset >= file.Length)
                return;
            byte[] data = new byte[Math.Min(PartSize, file.Length - offset)];
            Buffer.BlockCopy(file, offset, data, 0, data.Length);
            Network.SendToPeer(peerId, "SupplyCampaignData", id, part, file.Length, data);
        }

        /// <summary>
        /// Begins receiving a mod pack from the host; returns the first part to ask for.
        /// </summary>
        public int StartDownload(string id, string fileName)
        {
            downloadId = id;
            downloadFile = Path.GetFileName(fileName);
            downloadData = null;
            return 0;
        }

        /// <summary>
        /// Returns 0 while parts are missing, 1 once the mod is complete, written and listed, and -1
        /// for data of a mod not being downloaded or that fails to load.
        /// </summary>
        public int SetModificationData(string id, int part, int totSize, byte[] data)
        {
            if (id != downloadId)
                return -1;
            if (downloadData == null)
                downloadData = new byte[totSize];
            Buffer.BlockCopy(data, 0, downloadData, part * PartSize, data.Length);
            if (part * PartSize + data.Length < totSize)
                return 0;

            Directory.CreateDirectory(modsPath);
            string file = Path.Combine(modsPath, downloadFile);
            File.WriteAllBytes(file, downloadData);
            downloadId = null;
            downloadData = null;

            ModificationInfo mod = LoadModFile(file, null, null);
            Add(mod);
            return mod != null ? 1 : -1;
        }

        /// <summary>
        /// Workshop maps are kept in "workshop" as "created-name", with the update time as the
        /// file's write time.
        /// </summary>
        public void SetWorkshopModificationData(string fileName, byte[] data, uint timeCreated, uint timeModified)
        {
            string dir = Path.Combine(modsPath, "workshop");
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, timeCreated + "-" + Path.GetFileName(fileName));
            File.WriteAllBytes(file, data);
            File.SetLastWriteTimeUtc(file, UnixEpoch.AddSeconds(timeModified));
            Add(LoadModFile(file, null, null));
        }

        public bool WorkshopMapExists(uint timeCreated, uint timeModified, int size)
        {
            string dir = Path.Combine(modsPath, "workshop");
            if (!Directory.Exists(dir))
                return false;
            foreach (string file in Directory.GetFiles(dir, timeCreated + "-*"))
            {
                FileInfo fi = new FileInfo(file);
                if (fi.Length == size && fi.LastWriteTimeUtc == UnixEpoch.AddSeconds(timeModified))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads a mod folder or pack; null when it cannot be read. The icon's PNG bytes are also
        /// copied to icon when one is given.
        /// </summary>
        public static ModificationInfo LoadModFile(string path, ErrorLogger errors, MemoryStream icon)
        {
            try
            {
                byte[] info = null;
                byte[] iconData = null;
                SObject o = null;

                if (Directory.Exists(path))
                {
                    string infoFile = Path.Combine(path, "info.xml");
                    if (File.Exists(infoFile))
                        info = File.ReadAllBytes(infoFile);
                }
                else
                {
                    // HWR P, a version, then the info and the icon, each after its length.
                    using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
                    {
                        byte[] magic = reader.ReadBytes(4);
                        if (magic.Length < 4 || magic[0] != 'H' || magic[1] != 'W' || magic[2] != 'R' || magic[3] != 'P')
                            return null;
                        reader.ReadInt32();
                        info = reader.ReadBytes(reader.ReadInt32());
                        iconData = reader.ReadBytes(reader.ReadInt32());
                    }
                }

                if (info != null && info.Length > 0)
                    o = SValue.FromXMLDocument(XDocument.Load(new MemoryStream(info)).Root).GetObject();
                if (o == null)
                    o = new SObject();

                ModificationInfo mod = new ModificationInfo();
                mod.Path = path;
                mod.ID = o.Get("id").GetString() ?? Path.GetFileNameWithoutExtension(path.TrimEnd('/', '\\'));
                mod.Name = o.Get("name").GetString() ?? mod.ID;
                mod.Description = o.Get("description").GetString() ?? "";
                mod.StartLives = o.Get("start-lives").GetInteger();
                mod.NoSave = o.Get("no-save").GetBoolean();

                string iconFile = o.Get("icon").GetString();
                if (iconData == null && iconFile != null && File.Exists(Path.Combine(path, iconFile)))
                    iconData = File.ReadAllBytes(Path.Combine(path, iconFile));
                if (iconData != null && iconData.Length > 0)
                {
                    if (icon != null)
                        icon.Write(iconData, 0, iconData.Length);
                    mod.Icon = ResourceContext.LoadPNG(new MemoryStream(iconData), 0, mod.ID + ":icon", errors);
                }
                return mod;
            }
            catch (Exception e)
            {
                if (errors != null)
                    errors.Add(e.Message);
                return null;
            }
        }
    }
}
