/*
 * Checks how FileSystem loads Config.ini from the current directory, both when the file is missing
 * and when it already exists. Each test gets a fresh random temp folder that becomes the current
 * directory, and Dispose restores the old directory and deletes the folder. Test parallelization
 * is turned off for the assembly because the current directory is shared by the whole process.
 */
using System;
using System.IO;
using System.Net;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zone_Fix.Tests
{
    public class FileSystemTests : IDisposable
    {
        private readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string Previous = Environment.CurrentDirectory;

        public FileSystemTests()
        {
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            Program.Writer = new ConsoleWriter();
        }

        public void Dispose()
        {
            // The directory must be restored before the delete, because Windows refuses to delete
            // a folder that is the current directory.
            Environment.CurrentDirectory = Previous;
            Directory.Delete(Folder, true);
        }

        [Fact]
        public void FirstStartWritesBuiltInConfigWithEveryKeyMainReads()
        {
            FileSystem Loaded = new FileSystem();

            // With no Config.ini in the folder, the built-in resource is written out byte for
            // byte.
            Assert.Equal(Properties.Resources.Config, File.ReadAllBytes("Config.ini"));
            Assert.Equal("127.0.0.1", Loaded.Settings["Connect_IP"]);
            Assert.Equal(1024, Convert.ToInt32(Loaded.Settings["Byte_Size"]));
            // These two lines only check that the values parse; a bad value makes Convert or
            // IPAddress.Parse throw, which fails the test.
            Convert.ToInt32(Loaded.Settings["IP_Last_Time"]);
            IPAddress.Parse(Loaded.Settings["Bind_IP"]);
            for (int Zone = 1; Zone <= 6; Zone++)
            {
                // By default only zone 1 is enabled, and in every zone the bind port differs from
                // the connect port.
                Assert.Equal(Zone == 1, Convert.ToBoolean(Loaded.Settings["Zone" + Zone + "_Enabled"]));
                Assert.NotEqual(Loaded.Settings["Zone" + Zone + "_Bind_Port"], Loaded.Settings["Zone" + Zone + "_Connect_Port"]);
            }
        }

        [Fact]
        public void ExistingConfigIsKeptAndCommentsAndBlankLinesAreSkipped()
        {
            // Lines starting with //, # or ; and the empty line are skipped, so only two keys
            // remain. The leading spaces stay in the key, as "  Indented" shows.
            string Edited = "// first\n# second\n; third\n\nByte_Size: 512\n  Indented: Kept\n";
            File.WriteAllText("Config.ini", Edited);

            FileSystem Loaded = new FileSystem();

            // An existing file is read as it is and never rewritten.
            Assert.Equal(Edited, File.ReadAllText("Config.ini"));
            Assert.Equal(2, Loaded.Settings.Count);
            Assert.Equal("512", Loaded.Settings["Byte_Size"]);
            Assert.Equal("Kept", Loaded.Settings["  Indented"]);
        }
    }
}
