/*
 * Unpacks a resource pack into separate files on disk. Main picks the pack path and mode from the
 * arguments, and ExtractResources checks a four-byte header whose last byte selects one of two
 * layouts. In the plain layout, entries follow the header directly. In the map layout, two
 * length-prefixed blocks are skipped and the entries are read from a gzip stream. Each entry name
 * must pass IsInsideFolder before WriteFile stores it; WriteFile turns .bin entries that SValue
 * can parse into XML and writes other entries as raw bytes.
 */
using System;
using System.Text;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using DortaZa;

namespace ARPGResourceExtractor {
    class Program {
        static void Main(string[] args) {
            // If there are no arguments use assets.bin
            string packFile = null;
            bool allowMap = false;

            if (args.Length <= 0) {
                packFile = "assets.bin";
            } else if ((args.Length == 2) && (args[0] == "map")) {
                packFile = args[1];
                allowMap = true;
            } else {
                packFile = args[0];
            }

            // Check if the file exists
            if (!File.Exists(packFile)) {
                // A missing file ends the program without any message.
                return;
            }

            // Attempt to extract resources
            if (!ExtractResources(packFile, allowMap)) {
                Console.WriteLine("Invalid resource file.");
            }
        }

        private static bool ExtractResources(string packFile, bool allowMap) {
            using (FileStream fStream = new FileStream(packFile, FileMode.Open, FileAccess.Read)) {
                using (BinaryReader bReader = new BinaryReader(fStream)) {
                    // Read Header to check if file is valid
                    byte[] header = new byte[4]; header[0] = (byte)fStream.ReadByte(); header[1] = (byte)fStream.ReadByte();
                    header[2] = (byte)fStream.ReadByte(); header[3] = (byte)fStream.ReadByte();

                    // ReadByte returns -1 at end of stream, and the cast turns that into 255, so a
                    // file shorter than four bytes fails this check.
                    if ((header[0] != 0x48) || (header[1] != 0x57) || (header[2] != 0x52)) { return false; }

                    // Packed as Map
                    if ((header[3] == 0x50) && allowMap) {
                        int size = bReader.ReadInt32();

                        // Skip Meta
                        int size2 = bReader.ReadInt32();
                        // Each skipped block is a 32-bit length followed by that many bytes, so
                        // moving Position past them lands on the entry count.
                        bReader.BaseStream.Position += size2;

                        // Skip Objects
                        size2 = bReader.ReadInt32();
                        bReader.BaseStream.Position += size2;

                        // The count is stored uncompressed, so it must be read before the gzip
                        // stream wraps the same base stream.
                        int fileCount = bReader.ReadInt32();

                        // Attempt to decompress data
                        using (GZipInputStream stream = new GZipInputStream(bReader.BaseStream)) {
                            using (BinaryReader dataReader = new BinaryReader(stream)) {
                                for (int i = 0; i < fileCount; ++i) {
                                    // Read File Info
                                    string fileName = dataReader.ReadString();

                                    int dataSize = dataReader.ReadInt32();
                                    byte[] fileData = dataReader.ReadBytes(dataSize);

                                    // Entries go under a folder named after the pack, relative to
                                    // the working directory; for example, "maps/level1.bin" gives
                                    // "level1".
                                    string outDir = Path.GetFileNameWithoutExtension(packFile);
                                    if (!IsInsideFolder(outDir, fileName)) {
                                        // The entry's bytes have already been consumed, so
                                        // skipping it keeps the reader aligned with the next
                                        // entry.
                                        continue;
                                    }

                                    WriteFile(Path.Combine(outDir, fileName), fileData);
                                }
                            }
                        }
                    } else if (header[3] == 0x41) {
                        int fileCount = bReader.ReadInt32();
                        for (int i = 0; i < fileCount; ++i)
                        {
                            // Read File Info
                            string fileName = bReader.ReadString();

                            int dataSize = bReader.ReadInt32();
                            byte[] fileData = bReader.ReadBytes(dataSize);

                            string ext = Path.GetExtension(fileName);

                            // An empty base directory makes the check run against the current
                            // directory.
                            if (!IsInsideFolder("", fileName)) {
                                continue;
                            }

                            WriteFile(fileName, fileData);
                        }
                    } else {
                        return false;
                    }
                }
            }
            // True means only that the header was accepted; skipped entries and failed writes do
            // not change it.
            return true;
        }

        private static bool IsInsideFolder(string baseDir, string path) {
            try {
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
                // The trailing separator stops a sibling such as "/x/outside" from matching the
                // root "/x/out" as a prefix.
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(Path.Combine(root, path));
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            } catch (Exception) {
                // Paths that make GetFullPath or Combine throw, such as names with invalid
                // characters, count as outside.
                return false;
            }
        }

        private static void WriteFile(string name, byte[] data) {
            // Every error in this method is swallowed, so one failed entry does not stop the
            // extraction loop.
            try {
                // Make directory if needed
                string dirName = Path.GetDirectoryName(name);
                // GetDirectoryName yields an empty string for a bare file name, and then no
                // directory is created.
                if (!string.IsNullOrWhiteSpace(dirName) && !Directory.Exists(dirName)) {
                    Directory.CreateDirectory(dirName);
                }

                string ext = Path.GetExtension(name);

                // Check if the bin is valid
                if (ext == ".bin") {
                    SValue value;

                    using (MemoryStream fStream = new MemoryStream(data))
                    {
                        using (BinaryReader bRead = new BinaryReader(fStream))
                        {
                            value = SValue.LoadStream(bRead);
                        }
                    }

                    // If the data does not parse to a non-null value, nothing at all is written
                    // for this entry.
                    if ((value != null) && (value.Type != SValueType.Null)) {
                        // The four characters removed are ".bin", so "ui/menu.xml.bin" is saved as
                        // "ui/menu.xml".
                        name = name.Substring(0, name.Length - 4);

                        using (FileStream fStream = new FileStream(name, FileMode.Create, FileAccess.Write)) {
                            using (StreamWriter outFile = new StreamWriter(fStream, Encoding.UTF8)) {
                                SValue.SaveXML(value, outFile, "", null, false);
                            }
                        }
                    }
                }
                else
                {
                    using (FileStream fStream = new FileStream(name, FileMode.Create, FileAccess.Write))
                    {
                        using (BinaryWriter bWriter = new BinaryWriter(fStream))
                        {
                            bWriter.Write(data);
                        }
                    }
                }
            }
            catch (Exception) {
                // Ignore
            }
        }
    }
}
