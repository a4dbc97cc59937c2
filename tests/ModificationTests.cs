/*
 * Checks ModificationList.LoadModFile on both forms a mod can take: a folder holding info.xml, and
 * a map pack file. Both tests use the same info dictionary, and each works in its own temporary
 * directory, which Dispose deletes.
 */
using System;
using System.IO;
using System.Text;
using ARPGGame;
using Xunit;

namespace Tests
{
    public class ModificationTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "mods-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The keys id, name, description, start-lives and no-save map to ID, Name, Description,
        /// StartLives and NoSave.
        /// </summary>
        const string Info = "<dictionary><string name=\"id\">crypt</string><string name=\"name\">The Crypt</string>" +
            "<string name=\"description\">Three floors down</string><int name=\"start-lives\">5</int>" +
            "<bool name=\"no-save\">true</bool></dictionary>";

        public ModificationTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ModFolderIsDescribedByItsInfoFile()
        {
            string mod = Path.Combine(dir, "crypt-folder");
            Directory.CreateDirectory(mod);
            File.WriteAllText(Path.Combine(mod, "info.xml"), Info);

            // No icon stream is passed for a folder mod. The result keeps the folder as Path and
            // has no Icon.
            ModificationInfo info = ModificationList.LoadModFile(mod, null, null);

            Assert.Equal("crypt", info.ID);
            Assert.Equal("The Crypt", info.Name);
            Assert.Equal("Three floors down", info.Description);
            Assert.Equal(5, info.StartLives);
            Assert.True(info.NoSave);
            Assert.Equal(mod, info.Path);
            Assert.Null(info.Icon);
        }

        [Fact]
        public void MapPackGivesItsInfoAndIcon()
        {
            var png = new MemoryStream();
            // This is one row of one pixel with 8-bit channels and alpha, so the row is four
            // bytes.
            var pngWriter = new Hjg.Pngcs.PngWriter(png, new Hjg.Pngcs.ImageInfo(1, 1, 8, true));
            pngWriter.WriteRowByte(new byte[] { 1, 2, 3, 4 }, 0);
            pngWriter.End();
            byte[] icon = png.ToArray();

            string file = Path.Combine(dir, "crypt.hwm");
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                byte[] info = Encoding.UTF8.GetBytes(Info);
                writer.Write(new byte[] { 0x48, 0x57, 0x52, 0x50 });
                // After the header come an Int32 of 100, the info XML with its byte length, the
                // icon PNG with its byte length, and a final 0 with nothing after it.
                writer.Write(100);
                writer.Write(info.Length);
                writer.Write(info);
                writer.Write(icon.Length);
                writer.Write(icon);
                writer.Write(0);
            }

            var iconOut = new MemoryStream();
            // The icon bytes go to iconOut exactly as stored, and Icon reports the image's width
            // of 1.
            ModificationInfo mod = ModificationList.LoadModFile(file, null, iconOut);

            Assert.Equal("crypt", mod.ID);
            Assert.Equal(1, mod.Icon.Width);
            Assert.Equal(icon, iconOut.ToArray());
        }
    }
}
