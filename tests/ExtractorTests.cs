/*
 * Runs the resource extractor on hand-built pack files and checks what it writes. Each test gets
 * its own temporary directory, which the constructor makes current. Dispose restores the old
 * current directory and deletes the temporary one. RunExtractor calls the extractor's non-public
 * static Main through reflection and returns what it printed. WriteEntries writes each pack entry
 * as a length-prefixed name, an Int32 byte count and the bytes. Binary supplies entry contents in
 * the binary SValue form.
 */
using System;
using System.IO;
using System.Reflection;
using DortaZa;
using ICSharpCode.SharpZipLib.GZip;
using Xunit;

namespace Tests
{
    public class ExtractorTests : IDisposable
    {
        /// <summary>
        /// This is read at construction, before the constructor changes the current directory.
        /// </summary>
        readonly string oldDir = Directory.GetCurrentDirectory();
        readonly string dir = Path.Combine(Path.GetTempPath(), "extract-" + Guid.NewGuid().ToString("N"));

        public ExtractorTests()
        {
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(dir, true);
        }

        static string RunExtractor(params string[] args)
        {
            var main = Assembly.Load("ARPGResourceExtractor").GetType("ARPGResourceExtractor.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var oldOut = Console.Out;
            var output = new StringWriter();
            // Console output is redirected for the call and restored in finally, even if Main
            // throws.
            Console.SetOut(output);
            try { main.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(oldOut); }
            return output.ToString();
        }

        static byte[] Binary(SValue value)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
                SValue.SaveStream(value, writer);
            return stream.ToArray();
        }

        static void WriteEntries(BinaryWriter writer, params Tuple<string, byte[]>[] entries)
        {
            foreach (var entry in entries)
            {
                writer.Write(entry.Item1);
                writer.Write(entry.Item2.Length);
                writer.Write(entry.Item2);
            }
        }

        static SValue Level()
        {
            var obj = new SObject();
            obj.Set("name", "level 1");
            obj.Set("size", 12);
            return new SValue(obj);
        }

        [Fact]
        public void AssetPackIsUnpackedWithBinEntriesAsXml()
        {
            using (var writer = new BinaryWriter(File.Create("assets.pack")))
            {
                writer.Write(new byte[] { 0x48, 0x57, 0x52, 0x41 });
                // This is the entry count, followed by exactly that many entries.
                writer.Write(2);
                WriteEntries(writer, Tuple.Create("levels/level1.xml.bin", Binary(Level())),
                    Tuple.Create("sprites/a.png", new byte[] { 1, 2, 3 }));
            }

            RunExtractor("assets.pack");

            var level = SValue.FromXMLString(File.ReadAllText("levels/level1.xml")).GetObject();
            Assert.Equal("level 1", level.Get("name").GetString());
            Assert.Equal(12, level.Get("size").GetInteger());
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes("sprites/a.png"));
            // The .bin entry is written as levels/level1.xml in XML text, and no file keeps the
            // .bin name. The png bytes are copied unchanged.
            Assert.False(File.Exists("levels/level1.xml.bin"));
        }

        [Fact]
        public void MapPackIsUnpackedIntoFolderNamedAfterMap()
        {
            using (var writer = new BinaryWriter(File.Create("castle.hwm")))
            {
                writer.Write(new byte[] { 0x48, 0x57, 0x52, 0x50 });
                // After the header come an Int32 of 1, two length-prefixed blocks of 3 and 2
                // bytes, and the entry count 2, all uncompressed.
                writer.Write(1);
                writer.Write(3);
                writer.Write(new byte[] { 9, 9, 9 });
                writer.Write(2);
                writer.Write(new byte[] { 8, 8 });
                writer.Write(2);
                // Only the entries after the count are gzip-compressed.
                var gzip = new GZipOutputStream(writer.BaseStream);
                using (var data = new BinaryWriter(gzip))
                    WriteEntries(data, Tuple.Create("../outside.png", new byte[] { 7 }),
                        Tuple.Create("maps/castle.png", new byte[] { 4, 5 }));
            }

            // The "map" argument unpacks into a folder named after the file, here castle.
            RunExtractor("map", "castle.hwm");

            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine("castle", "maps", "castle.png")));
            // The entry whose name climbs out with ".." is not written above the target folder.
            Assert.False(File.Exists("outside.png"));
        }

        [Fact]
        public void OtherFilesAreRejected()
        {
            File.WriteAllBytes("notes.txt", new byte[] { 0x48, 0x57, 0x52, 0x5A, 0, 0, 0, 0 });
            // This file has a map header followed by four zero bytes and nothing else.
            File.WriteAllBytes("map.hwm", new byte[] { 0x48, 0x57, 0x52, 0x50, 0, 0, 0, 0 });

            // Neither file is unpacked; each run prints this message.
            Assert.Contains("Invalid resource file.", RunExtractor("notes.txt"));
            Assert.Contains("Invalid resource file.", RunExtractor("map.hwm"));
        }
    }
}
