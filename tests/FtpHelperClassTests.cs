/*
 * Checks each public job of FtpHelperClass against a live local FTP server. Tests set up or verify
 * the server side by touching files directly under the fixture's root, then assert on the status
 * prefix of the returned string, the events raised and the collections filled. xUnit builds one
 * FtpServerFixture for the whole class, so all tests share one server and one root folder. Each
 * test therefore works in its own folder or file names, and a new test must pick names no other
 * test uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace VelriLin.Tests
{
    public class FtpHelperClassTests : IClassFixture<FtpServerFixture>
    {
        private readonly FtpServerFixture ftp;

        public FtpHelperClassTests(FtpServerFixture ftp)
        {
            this.ftp = ftp;
        }

        /// <summary>
        /// Maps a server path such as made to its place on disk under the served root, so a test
        /// can check the server side without going through the client.
        /// </summary>
        private string OnServer(string path)
        {
            return Path.Combine(ftp.Root, path);
        }

        /// <summary>
        /// Seeding Random with the count gives the same content for the same size, which keeps a
        /// failing comparison reproducible.
        /// </summary>
        private static byte[] SomeBytes(int count)
        {
            byte[] bytes = new byte[count];
            new Random(count).NextBytes(bytes);
            return bytes;
        }

        [Fact]
        public void FtpMakeDirectory_MakesTheFolder_AndFailsWithErrorPrefixWhenItExists()
        {
            FtpHelperClass client = ftp.Client();

            Assert.StartsWith("257", client.FtpMakeDirectory("/made"));
            Assert.True(Directory.Exists(OnServer("made")));

            // A second call on the same folder must fail, and a failure comes back as a string
            // beginning error- rather than as an exception.
            Assert.StartsWith("error-", client.FtpMakeDirectory("/made"));
        }

        [Fact]
        public void FtpRemoveDirectory_RemovesTheFolder_AndFailsWithErrorPrefixWhenItIsMissing()
        {
            Directory.CreateDirectory(OnServer("doomed"));
            FtpHelperClass client = ftp.Client();

            Assert.StartsWith("250", client.FtpRemoveDirectory("/doomed"));
            Assert.False(Directory.Exists(OnServer("doomed")));

            Assert.StartsWith("error-", client.FtpRemoveDirectory("/doomed"));
        }

        [Fact]
        public void FtpDeleteFile_DeletesTheFile_AndFailsWithErrorPrefixWhenItIsMissing()
        {
            File.WriteAllText(OnServer("old.txt"), "old");
            FtpHelperClass client = ftp.Client();

            Assert.StartsWith("250", client.FtpDeleteFile("/old.txt"));
            Assert.False(File.Exists(OnServer("old.txt")));

            Assert.StartsWith("error-", client.FtpDeleteFile("/old.txt"));
        }

        [Fact]
        public void FtpFileUpload_SendsTheBytesCountingDown_AndGivesTheMessageForAMissingLocalFile()
        {
            Directory.CreateDirectory(OnServer("up"));
            byte[] bytes = SomeBytes(300050);
            string local = Path.Combine(ftp.Local, "up.bin");
            File.WriteAllBytes(local, bytes);
            List<long[]> events = new List<long[]>();
            FtpHelperClass client = ftp.Client();
            // Each event carries the file's total size and the bytes still left to send.
            client.uploadFile += (total, now) => events.Add(new[] { total, now });

            Assert.StartsWith("226", client.FtpFileUpload(local, "/up/"));

            Assert.Equal(bytes, File.ReadAllBytes(OnServer("up/up.bin")));
            // 3000-byte chunks: the bytes left after each one but the last.
            Assert.All(events, e => Assert.Equal(bytes.Length, e[0]));
            // 300050 bytes make 100 full chunks and one of 50 bytes, so the events run 297050,
            // 294050 and on down to 50: exactly 100 of them, none reporting zero.
            Assert.Equal(Enumerable.Range(1, 100).Select(k => bytes.Length - 3000L * k), events.Select(e => e[1]));

            string missing = Path.Combine(ftp.Local, "missing.bin");
            // A missing local file does not throw, and the returned message names the path.
            Assert.Contains(missing, client.FtpFileUpload(missing, "/up/"));
        }

        [Fact]
        public void FtpFileSize_GivesTheSizeInBytes_AndThrowsForAMissingFile()
        {
            File.WriteAllBytes(OnServer("sized.bin"), SomeBytes(4321));
            FtpHelperClass client = ftp.Client();

            Assert.Equal(4321, client.FtpFileSize("ftp://" + ftp.Server + "/sized.bin"));

            // Unlike the other jobs, a missing remote file surfaces here as a WebException and not
            // as a returned string.
            Assert.Throws<WebException>(() => client.FtpFileSize("ftp://" + ftp.Server + "/unsized.bin"));
        }

        [Fact]
        public void FtpFileDownload_FetchesTheBytesCountingDown_AndGivesTheMessageForAMissingFile()
        {
            byte[] bytes = SomeBytes(250000);
            Directory.CreateDirectory(OnServer("down"));
            File.WriteAllBytes(OnServer("down/down.bin"), bytes);
            List<long[]> events = new List<long[]>();
            FtpHelperClass client = ftp.Client();
            client.downloadFile += (total, now) => events.Add(new[] { total, now });

            Assert.StartsWith("226", client.FtpFileDownload("/down/down.bin", ftp.Local));

            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(ftp.Local, "down.bin")));
            Assert.NotEmpty(events);
            Assert.All(events, e => Assert.Equal(bytes.Length, e[0]));
            // Sorting descending and dropping duplicates must leave the sequence unchanged, so
            // bytes left strictly fall with each event, though no chunk size is fixed here.
            Assert.Equal(events.Select(e => e[1]).OrderByDescending(n => n).Distinct(), events.Select(e => e[1]));
            // The last event still reports bytes left, so no event reports zero.
            Assert.True(events.Last()[1] > 0);

            Assert.Contains("550", client.FtpFileDownload("/down/gone.bin", ftp.Local));
            // A failed download leaves no partial file behind in the local folder.
            Assert.False(File.Exists(Path.Combine(ftp.Local, "gone.bin")));
        }

        [Fact]
        public void listFiles_CollectsFilesInWholeKilobytesSkippingFolders_AndFailsForAMissingFolder()
        {
            Directory.CreateDirectory(OnServer("files/inner"));
            File.WriteAllBytes(OnServer("files/big.txt"), SomeBytes(2047));
            File.WriteAllBytes(OnServer("files/small.txt"), SomeBytes(500));
            using (FileStream huge = File.Create(OnServer("files/huge file.iso")))
                huge.SetLength(2048L * 1024 * 1024);
            List<string[]> events = new List<string[]>();
            FtpHelperClass client = ftp.Client();
            client.displayCollectFiles += (name, kb, date) => events.Add(new[] { name, kb, date });

            Assert.StartsWith("226", client.listFiles("/files/"));

            // Sizes are whole kilobytes rounded down: 2047 bytes give 1 and 500 give 0. The inner
            // folder is absent, so folders are skipped.
            Assert.Equal(new Dictionary<string, string> { ["big.txt"] = "1", ["huge file.iso"] = "2097152", ["small.txt"] = "0" }, client.listFileCollection);
            Assert.Equal(new[] { "big.txt:1", "huge file.iso:2097152", "small.txt:0" }, events.Select(e => e[0] + ":" + e[1]).OrderBy(s => s));
            // File dates are three two-digit fields and a 12-hour time with AM or PM, all joined
            // by dashes.
            Assert.All(events, e => Assert.Matches(@"^\d\d-\d\d-\d\d-\d\d:\d\d[AP]M$", e[2]));

            string missing = client.listFiles("/nofiles/");
            // On failure the result carries the server's 550 reply and not the 226 of a completed
            // listing.
            Assert.DoesNotContain("226", missing);
            Assert.Contains("550", missing);
        }

        [Fact]
        public void ListDirectories_CollectsFoldersWithTheirDates_AndFailsForAMissingFolder()
        {
            Directory.CreateDirectory(OnServer("dirs/one"));
            Directory.CreateDirectory(OnServer("dirs/two"));
            Directory.CreateDirectory(OnServer("dirs/two words"));
            File.WriteAllText(OnServer("dirs/note.txt"), "not a folder");
            List<string[]> events = new List<string[]>();
            FtpHelperClass client = ftp.Client();
            client.displayCollectDirectory += (name, date) => events.Add(new[] { name, date });

            // Success here is the plain word ok, not a status code as with listFiles.
            Assert.Equal("ok", client.ListDirectories("/dirs/"));

            Assert.Equal(new[] { "one", "two", "two words" }, client.listDirectoryCollection.Keys.OrderBy(k => k));
            // Folder dates have the time run straight onto the date: joining 12-13-26 and 03:02PM
            // gives 12-13-2603:02PM, which matches.
            Assert.All(client.listDirectoryCollection.Values, date => Assert.Matches(@"^\d\d-\d\d-\d\d\d\d:\d\d[AP]M$", date));
            // Every collected folder is also raised as an event with the same name and date, and
            // no event names anything else, such as note.txt.
            Assert.Equal(client.listDirectoryCollection.Select(p => p.Key + p.Value).OrderBy(s => s), events.Select(e => e[0] + e[1]).OrderBy(s => s));

            string missing = client.ListDirectories("/nodirs/");
            Assert.NotEqual("ok", missing);
            Assert.Contains("550", missing);
        }

        [Fact]
        public void ParsingRules_SplitOnSpaceRunsAndDropOnlySpaces()
        {
            FtpHelperClass client = ftp.Client();

            Assert.Equal(new[] { "12-13-26", "03:02PM", "3000", "a.txt" }, client.resolveFiles("12-13-26  03:02PM                 3000 a.txt"));
            // A leading space yields an empty first field, so callers must expect empty entries.
            Assert.Equal(new[] { "", "a", "b" }, client.resolveFiles(" a   b"));
            // Only space characters are removed, and the tab stays.
            Assert.Equal("ab\tc<DIR>d", client.removeWhiteSpaces(" a b\tc  <DIR> d "));
        }
    }
}
