/*
 * Loads game resources into memory as maps from resource name to raw bytes, then serves them as
 * streams, shaders, textures and XML. Base assets come from a pack file and a directory tree, and
 * an optional modification comes from either a directory or a single pack. Callers set the
 * modification with SetModification and then call FlushResources, or the two Load methods, before
 * doing any lookups. LoadCustom looks in the mod data first, then the base data, then a file on
 * disk under the asset path. Resource names are relative paths with '/' separators. Static helpers
 * also run a shared log writer, log OpenGL errors and append reports to an error file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using OpenTK.Audio;
using OpenTK.Graphics.OpenGL;

using System.Xml.Linq;

using System.Drawing;
using System.Drawing.Imaging;

using DortaZa;

using ICSharpCode.SharpZipLib.GZip;

namespace DortaZa.Drawing
{
    public class ResourceContext
    {
        /// <summary>
        /// Written into the header of every error report by OutputError.
        /// </summary>
        public static readonly string Version = "1.23 DEBUG";
        public static readonly int NetworkVersion = 100123;
        public static readonly int SaveVersion = 100101;

        public static readonly int ModificationVersion = 100;
        public static readonly byte NetVersion = 7;

        /// <summary>
        /// Both maps key on the resource name, a relative path with '/', and hold the raw file
        /// bytes. LoadCustom checks the mod map first, so a mod entry overrides a base entry with
        /// the same name.
        /// </summary>
        Dictionary<string, byte[]> baseFiles;
        Dictionary<string, byte[]> modFiles;

        string assetPath;
        /// <summary>
        /// Absolute path set by SetModification. Null means there is no modification, and
        /// LoadModResources then returns null.
        /// </summary>
        string modPath;

        /// <summary>
        /// 1x1 textures created on first use by EmptyTexture and TransparentTexture and cached per
        /// instance.
        /// </summary>
        Texture2D emptyTex;
        Texture2D transTex;

        /// <summary>
        /// Shared by all instances. It stays null until InitializeLog succeeds, and Log does
        /// nothing while it is null.
        /// </summary>
        static StreamWriter logWriter;

        public ResourceContext(string assetPath)
        {
            this.assetPath = assetPath;
            baseFiles = new Dictionary<string, byte[]>();
            modFiles = new Dictionary<string, byte[]>();
        }

        /// <summary>
        /// Drops every cached entry and reloads the base data first, then the mod data, so no
        /// entries from a previous modification survive a switch.
        /// </summary>
        public void FlushResources()
        {
            baseFiles.Clear();
            modFiles.Clear();
            LoadBaseResources();
            LoadModResources();
        }

        public string GetModificationPath()
        {
            return modPath;
        }
        public string GetAssetPath()
        {
            return this.assetPath;
        }
        /// <summary>
        /// A relative modPath is resolved against the current working directory, not the asset
        /// path: "mods/x" run from /game becomes /game/mods/x. Passing null turns modification off,
        /// but entries already loaded stay in place until the next load.
        /// </summary>
        public void SetModification(string modPath)
        {
            if (modPath == null)
            {
                this.modPath = null;
                return;
            }
            this.modPath = new DirectoryInfo(Path.Combine(@Directory.GetCurrentDirectory(), modPath)).FullName;
        }

        public bool IsModData(string name)
        {
            return modFiles.ContainsKey(name);
        }

        /// <summary>
        /// The pack named assetPath + ".bin" is read first and the loose files under assetPath
        /// second, so a loose file replaces a packed entry with the same name.
        /// </summary>
        public IEnumerable<string> LoadBaseResources()
        {
            baseFiles.Clear();

            LoadResourcePack(assetPath + ".bin", false);

            WalkDirectoryTree(assetPath, new DirectoryInfo(assetPath), false);

            return baseFiles.Keys;
        }
        /// <summary>
        /// The mod path may be a directory, which is walked like the base tree but without shaders,
        /// or a single pack file. If it is neither, the mod map ends up empty.
        /// </summary>
        public IEnumerable<string> LoadModResources()
        {
            if (modPath == null)
                return null;
            modFiles.Clear();
            if (Directory.Exists(modPath))
            {
                WalkDirectoryTree(modPath, new DirectoryInfo(modPath), true);
            }
            else if (File.Exists(modPath))
            {
                LoadResourcePack(modPath, true);
            }
            return modFiles.Keys;
        }

        /// <summary>
        /// The first three bytes of the pack must match a fixed signature, and the fourth byte
        /// picks the layout: one value means a gzip-compressed entry list, another a plain one. A
        /// missing file or an unknown signature loads nothing and reports no error. Each entry is a
        /// BinaryReader length-prefixed name, an Int32 byte count and that many bytes. When a name
        /// repeats, the last copy wins.
        /// </summary>
        private void LoadResourcePack(string packFile, bool mod)
        {
            if (!File.Exists(packFile))
                return;
            using (FileStream fs = new FileStream(packFile, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    byte[] buf = new byte[4];
                    // At end of file ReadByte returns -1, which casts to 255 and fails the
                    // signature check below, so a file that is too short is rejected.
                    buf[0] = (byte)fs.ReadByte();
                    buf[1] = (byte)fs.ReadByte();
                    buf[2] = (byte)fs.ReadByte();
                    buf[3] = (byte)fs.ReadByte();

                    if (buf[0] != (byte)'H' || buf[1] != (byte)'W' || buf[2] != (byte)'R')
                        return; //invalid header

                    if (buf[3] == (byte)'P') //compressed pack
                    {
                        // In the compressed layout, a version number and two length-prefixed
                        // blocks are skipped without being read, and the entry count comes just
                        // before the gzip data.
                        br.ReadInt32(); //version
                        int dirLength = br.ReadInt32();
                        br.BaseStream.Position += dirLength;
                        dirLength = br.ReadInt32();
                        br.BaseStream.Position += dirLength;
                        int numFiles = br.ReadInt32();

                        // The gzip stream starts exactly where the plain header ends and contains
                        // only the entries.
                        using (GZipInputStream gzipFs = new GZipInputStream(br.BaseStream))
                        {
                            using (BinaryReader gzipBr = new BinaryReader(gzipFs))
                            {
                                for (int i = 0; i < numFiles; i++)
                                {
                                    string name = gzipBr.ReadString();
                                    int fileLength = gzipBr.ReadInt32();
                                    byte[] data = gzipBr.ReadBytes(fileLength);

                                    if (mod) modFiles[name] = data;
                                    else baseFiles[name] = data;
                                }
                            }
                        }
                    }
                    else if (buf[3] == (byte)'A') //uncompressed
                    {
                        // In the uncompressed layout, the entry count follows the 4-byte signature
                        // directly.
                        int numFiles = br.ReadInt32();
                        for (int i = 0; i < numFiles; i++)
                        {
                            string name = br.ReadString();
                            int fileLength = br.ReadInt32();
                            byte[] data = br.ReadBytes(fileLength);

                            if (mod) modFiles[name] = data;
                            else baseFiles[name] = data;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursively copies files with the listed extensions into the chosen map, handling a
        /// folder's files before its subfolders. Extensions are matched case-sensitively, so a file
        /// ending in ".PNG" is skipped. Keys are built from each file's path relative to basePath.
        /// </summary>
        private void WalkDirectoryTree(string basePath, DirectoryInfo root, bool mod)
        {
            FileInfo[] files = null;

            if (!root.Exists)
                return;
            files = root.GetFiles("*.*");

            foreach (FileInfo fi in files)
            {
                string ext = Path.GetExtension(fi.FullName);
                switch (ext) {
                    case ".xml":
                    case ".wav":
                    case ".ogg":
                    case ".glsl":
                    case ".png":
                        {
                            // Shader sources are never taken from a modification, so a mod cannot
                            // replace .glsl files.
                            if (mod && ext == ".glsl")
                                continue;
                            string relativePath = RelativePath(basePath, fi.FullName).Replace('\\', '/');
                            using (FileStream fs = new FileStream(fi.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                            {
                                byte[] data = new byte[fs.Length];
                                fs.Read(data, 0, data.Length);
                                if (mod) modFiles[ResourceNameFromPath(relativePath)] = data;
                                else baseFiles[ResourceNameFromPath(relativePath)] = data;
                                // This break leaves the switch statement, not the loop over files.
                                break;
                            }
                        }
                }
            }

            DirectoryInfo[] subDirs = null;
            subDirs = root.GetDirectories();
            foreach (DirectoryInfo dirInfo in subDirs)
            {
                WalkDirectoryTree(basePath, dirInfo, mod);
            }
        }

        /// <summary>
        /// Turns an absolute file path into a resource name relative to the asset path. If that
        /// result starts with '.', which happens when the path lies outside the asset tree and
        /// begins with "..", and a mod is set, the name is made relative to the mod path instead.
        /// Backslashes are replaced with '/'.
        /// </summary>
        public string ResourceNameFromPath(string path)
        {
            string result = RelativePath(assetPath, path);
            if (result[0] == '.' && modPath != null)
                result = RelativePath(modPath, path);
            return result.Replace('\\', '/');
        }
        /// <summary>
        /// The reverse of ResourceNameFromPath, for base assets only. LoadCustom uses it to fall
        /// back to a file on disk.
        /// </summary>
        public string PathFromResourceName(string name)
        {
            string path = Path.Combine(assetPath, name);
            return path.Replace('\\', '/');
        }

        /// <summary>
        /// Splits both paths on either separator and compares segments from the start, ignoring
        /// case. With '/' as the separator, relativeTo "/g/assets" and absolutePath "/g/mods/x.png"
        /// share "" and "g" (lastCommonRoot 1). One "../" is added for "assets", then "mods/" and
        /// "x.png", giving "../mods/x.png". If even the first segment differs, absolutePath is
        /// returned unchanged.
        /// </summary>
        public static string RelativePath(string relativeTo, string absolutePath)
        {
            var separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string[] relativeDirs = relativeTo.Split(separators);
            string[] absoluteDirs = absolutePath.Split(separators);
            //Get the shortest of the two paths
            int len = relativeDirs.Length < absoluteDirs.Length ? relativeDirs.Length : absoluteDirs.Length;
            //Use to determine where in the loop we exited
            int lastCommonRoot = -1;
            int index;

            //Find common root
            for (index = 0; index < len; index++)
            {
                if (!relativeDirs[index].Equals(absoluteDirs[index], StringComparison.OrdinalIgnoreCase))
                    break;
                lastCommonRoot = index;
            }

            //If we didn't find a common prefix then return the path unchanged
            if (lastCommonRoot == -1)
            {
                return absolutePath;
            }

            //Build up the relative path
            StringBuilder relativePath = new StringBuilder();
            //Add on the ..
            for (index = lastCommonRoot + 1; index < relativeDirs.Length; index++)
            {
                // Empty segments, such as those from a trailing separator, add no ".." step.
                if (relativeDirs[index].Length > 0)
                {
                    relativePath.Append("..");
                    relativePath.Append(Path.DirectorySeparatorChar);
                }
            }
            //Add on the folders
            for (index = lastCommonRoot + 1; index < absoluteDirs.Length - 1; index++)
            {
                relativePath.Append(absoluteDirs[index]);
                relativePath.Append(Path.DirectorySeparatorChar);
            }
            // The last segment, the file name, is appended without a trailing separator.
            relativePath.Append(absoluteDirs[absoluteDirs.Length - 1]);

            return relativePath.ToString();
        }


        /// <summary>
        /// Any failure, including a read or parse error inside Shader, is recorded in loadErrors
        /// and the method returns null.
        /// </summary>
        public Shader LoadShader(string name, ErrorLogger loadErrors)
        {
            try
            {
                using (Stream strm = LoadCustom(name, loadErrors))
                {
                    using (StreamReader reader = new StreamReader(strm))
                    {
                        return new Shader(name, reader);
                    }
                }
            }
            catch (Exception e)
            {
                loadErrors.Add(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Opaque white 1x1 RGBA texture with owner 0, built on the first call and reused
        /// afterwards; TransparentTexture does the same with all-zero pixels.
        /// </summary>
        public Texture2D EmptyTexture()
        {
            if (emptyTex == null)
                emptyTex = new Texture2D(0, 1, 1, new byte[] { 255, 255, 255, 255 }, "Empty");
            return emptyTex;
        }
        public Texture2D TransparentTexture()
        {
            if (transTex == null)
                transTex = new Texture2D(0, 1, 1, new byte[] { 0, 0, 0, 0 }, "Transparent");
            return transTex;
        }

        /// <summary>
        /// Reads through LoadCustom, so a mod texture overrides the base one. Exceptions are logged
        /// and the method returns null.
        /// </summary>
        internal Texture2D LoadTexture(int owner, string name, ErrorLogger loadErrors)
        {
            try
            {
                using (Stream strm = LoadCustom(name, loadErrors))
                {
                    return LoadPNG(strm, owner, name, loadErrors);
                }
            }
            catch (Exception e)
            {
                loadErrors.Add(e.Message);
                return null;
            }
        }
        /// <summary>
        /// Decodes a PNG into a tightly packed byte buffer, 3 bytes per pixel for RGB or 4 for
        /// RGBA, with rows in file order. Images with fewer than 3 channels are rejected.
        /// loadErrors may be null here, in which case problems go unreported.
        /// </summary>
        public static Texture2D LoadPNG(Stream fs, int owner, string name, ErrorLogger loadErrors)
        {
            var png = new Hjg.Pngcs.PngReader(fs);
            if (png.ImgInfo.Channels < 3)
            {
                if (loadErrors != null)
                    loadErrors.Add("Can only read RGB or RGBA textures");
                return null;
            }
            int width = png.ImgInfo.Cols;
            int height = png.ImgInfo.Rows;
            // n & (n - 1) is zero only when n is a power of two (or zero): 64 & 63 = 0 passes,
            // while 48 & 47 = 32 triggers the warning. The warning does not stop loading.
            if ((width & (width - 1)) != 0 || (height & (height - 1)) != 0)
            {
                if (loadErrors != null)
                    loadErrors.Add("Texture sizes should be powers of two");
            }
            byte[] buffer;
            if (png.ImgInfo.Alpha)
            {
                buffer = new byte[width * height * 4];
            }
            else
            {
                buffer = new byte[width * height * 3];
            }
            for (int row = 0; row < height; row++)
            {
                var line = png.ReadRowByte(row);
                // Each row is copied to offset Channels * width * row; for a 4-pixel-wide RGBA
                // image, row 2 starts at offset 32.
                line.ScanlineB.CopyTo(buffer, png.ImgInfo.Channels * width * row);
            }
            return new Texture2D(owner, width, height, buffer, name);
        }



        /// <summary>
        /// Exceptions are added to loadErrors and the method returns null.
        /// </summary>
        public XDocument LoadXML(string name, ErrorLogger loadErrors)
        {
            try
            {
                using (Stream strm = LoadCustom(name, loadErrors))
                {
                    return XDocument.Load(strm);
                }
            }
            catch (Exception e)
            {
                loadErrors.Add(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Checks only the in-memory maps, so it returns false for a file that LoadCustom would
        /// still find on disk.
        /// </summary>
        public bool FileExists(string name)
        {
            if (baseFiles.ContainsKey(name))
                return true;
            if (modFiles.ContainsKey(name))
                return true;
            return false;
        }

        /// <summary>
        /// Looks in the mod map, then the base map, then the disk path from PathFromResourceName. A
        /// memory hit returns a MemoryStream over the cached array. A disk hit returns an open
        /// FileStream that the caller must dispose. A missing file logs "Could not find file" with
        /// the path and returns null.
        /// </summary>
        public Stream LoadCustom(string name, ErrorLogger loadErrors)
        {
            try
            {
                byte[] bytes = null;
                if (!modFiles.TryGetValue(name, out bytes))
                {
                    baseFiles.TryGetValue(name, out bytes);
                }
                if (bytes == null)
                {
                    string path = PathFromResourceName(name);
                    if (!File.Exists(path))
                    {
                        loadErrors.Add("Could not find file: " + path);
                        return null;
                    }
                    return new FileStream(path, FileMode.Open);
                }
                else
                {
                    return new MemoryStream(bytes);
                }
            }
            catch (Exception e)
            {
                loadErrors.Add(e.Message);
            }
            return null;
        }

        public static void OutputError(string errName, string error)
        {
            // Appends to error.txt in the working directory. Each report is a header line with the
            // name, the current time and Version, then the error text, then a closing rule.
            using (FileStream fs = File.Open("error.txt", FileMode.Append, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("--- " + errName + " - " + DateTime.Now + " - HMW " + Version + " ---");
                    sw.WriteLine(error);
                    sw.WriteLine("------");
                }
            }
        }
        /// <summary>
        /// Creates or truncates the file, then shares one writer between Log and OpenTK's logger.
        /// Any failure is swallowed, which leaves logging switched off.
        /// </summary>
        public static void InitializeLog(string file)
        {
            try
            {
                var l = System.IO.File.Open(file,System.IO.FileMode.OpenOrCreate, FileAccess.Write);
                l.SetLength(0);
                logWriter = new System.IO.StreamWriter(l);
                OpenTK.Logger.Initialize(logWriter);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// GL.GetError returns and clears one pending OpenGL error flag, so these calls also
        /// consume the error they report. This overload logs even when the state is NoError.
        /// </summary>
        public static void LogGlErrorState(string context)
        {
            Log(context + ": GLState: " + GL.GetError());
        }
        public static void LogGlErrorState()
        {
            Log("GLState: " + GL.GetError());
        }
        /// <summary>
        /// Logs only when an error is pending.
        /// </summary>
        public static void LogIfGlError(string context)
        {
            OpenTK.Graphics.OpenGL.ErrorCode error = GL.GetError();
            if (error != ErrorCode.NoError)
            {
                Log(context + ": GLState: " + error);
            }
        }
        public static void LogIfGlError()
        {
            OpenTK.Graphics.OpenGL.ErrorCode error = GL.GetError();
            if (error != ErrorCode.NoError)
            {
                Log("GLState: " + error);
            }
        }

        /// <summary>
        /// Flushes after every line so each line reaches the file at once.
        /// </summary>
        public static void Log(string text)
        {
            if (logWriter == null)
                return;
            logWriter.WriteLine(text);
            logWriter.Flush();
        }
        public static void CloseLog()
        {
            if (logWriter == null)
                return;
            logWriter.Close();
            logWriter.Dispose();
        }
    }

}
