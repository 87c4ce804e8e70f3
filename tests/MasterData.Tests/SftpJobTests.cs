/*
 * Checks the inbound program's SFTP job types end to end: each test puts files in a fresh remote
 * folder or a temporary local one, adds Jobs rows through Support, runs the built inbound program,
 * then compares local folders, remote folders and Staging rows. The constructor opens one SFTP
 * connection and creates the remote folder and its _done sibling. xUnit builds a new instance for
 * every test, so each test gets its own pair of remote folders. Dispose closes the connection.
 * Local and Remote return sorted names so the assertions can compare whole arrays in order.
 */
using Dapper;
using Renci.SshNet;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace MasterData.Tests
{
    /// <summary>
    /// The inbound job types that move files through SFTP, against sshd on 127.0.0.1:2222.
    /// </summary>
    public class SftpJobTests : IDisposable
    {
        private readonly SftpClient sftp = new SftpClient("127.0.0.1", Support.SftpPort, Support.SftpUser, Support.SftpPass);
        /// <summary>
        /// Eight hex characters of a new GUID keep each test's remote folder apart from those of
        /// other tests and other runs.
        /// </summary>
        private readonly string remote = "in_" + Guid.NewGuid().ToString("N")[..8];

        public SftpJobTests()
        {
            sftp.Connect();
            sftp.CreateDirectory(remote);
            sftp.CreateDirectory(remote + "_done");
        }

        public void Dispose() => sftp.Dispose();

        /// <summary>
        /// Only regular files are kept, so the directory entries and subfolders that ListDirectory
        /// also returns never enter a comparison.
        /// </summary>
        private string[] Remote(string folder) => sftp.ListDirectory(folder).Where(f => f.IsRegularFile).Select(f => f.Name).OrderBy(x => x).ToArray();

        private static string[] Local(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(x => x).ToArray();

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DOWNLOAD_fetches_the_files_of_its_extension_and_archives_them_on_both_sides(bool isMoveFile)
        {
            // Only the Jobs rows this test adds are then found for the batch name.
            Support.Clear("Jobs");
            foreach (var name in new[] { "a.xml", "b.xml", "c.txt" })
                sftp.WriteAllText(remote + "/" + name, "data " + name);
            var dir = Support.TempDir();
            // The remote path ends with '/' here; the next test passes one without it, so both
            // forms are covered.
            Support.AddJob("FETCH", "DOWNLOAD", dir, isMoveFile: isMoveFile, sftpPath: remote + "/", sftpArchived: remote + "_done/");

            var output = Support.RunInbound(dir, "FETCH");

            Assert.Equal(new[] { "a.xml", "b.xml" }, Local(dir + "archive"));
            Assert.Equal("data b.xml", File.ReadAllText(dir + "archive/b.xml"));
            // With isMoveFile false the fetched files stay in the working folder as well as in
            // archive/; with true only the archive copies remain. The filter leaves out
            // appsettings.json, which Support.Run writes there.
            Assert.Equal(isMoveFile ? new string[0] : new[] { "a.xml", "b.xml" }, Local(dir).Where(f => f.EndsWith(".xml")));
            // c.txt does not match the job's *.xml, so it is neither fetched nor archived on the
            // server.
            Assert.Equal(new[] { "c.txt" }, Remote(remote));
            Assert.Equal(new[] { "a.xml", "b.xml" }, Remote(remote + "_done"));
            Assert.Contains("Copy file from sftp: " + dir, output);
        }

        [Fact]
        public void A_MOVE_after_a_DOWNLOAD_in_the_same_run_moves_the_names_the_download_fetched_and_a_local_DOWNLOAD_its_own_files()
        {
            Support.Clear("Jobs");
            sftp.WriteAllText(remote + "/d.xml", "d");
            var dir = Support.TempDir();
            Support.Write(dir + "archive/local.csv", "not downloaded");
            Support.AddJob("FETCH", "DOWNLOAD", dir, isMoveFile: true, sftpPath: remote, sortOrder: 1);
            Support.AddJob("FETCH", "MOVE", dir + "archive/", extension: "*.csv", sortOrder: 2);
            var other = Support.TempDir();
            Support.Write(other + "o.xml", "o");
            // No sftpPath, so AddJob leaves the host empty and this DOWNLOAD works only on the
            // local files of other.
            Support.AddJob("FETCH", "DOWNLOAD", other, isMoveFile: true, sortOrder: 3);

            Support.RunInbound(dir, "FETCH");

            // d.xml ends up in archive/archive because the MOVE job, whose own folder is archive/,
            // moves the name the DOWNLOAD fetched even though its extension is *.csv. local.csv
            // matches that extension yet stays in place.
            Assert.Equal(new[] { "d.xml" }, Local(dir + "archive/archive"));
            Assert.Equal(new[] { "local.csv" }, Local(dir + "archive"));
            Assert.Equal(new[] { "o.xml" }, Local(other + "archive"));
        }

        [Fact]
        public void INB_with_an_SFTP_host_imports_the_files_it_downloaded()
        {
            Support.Clear("Jobs", "InBarcode", "LogFileHistory", "LogInterface");
            // The upper-case name matches the job's *.xml too, on the server and in LocalPath.
            foreach (var (name, item) in new[] { ("barcode_sftp.xml", "1"), ("BARCODE_2.XML", "2") })
                sftp.WriteAllText(remote + "/" + name, InboundImportTests.Message("MT_PnLs_ItemBarcode", "",
                    "<Barcode><ItemNo>I" + item + "</ItemNo><BarcodeNo>89300" + item + "</BarcodeNo><UOMCode>EA</UOMCode></Barcode>"));
            var dir = Support.TempDir();
            Support.AddJob("IFI_Barcode", "INB", dir, "IFI_Barcode", sftpPath: remote, sftpArchived: remote + "_done");

            Support.RunInbound(dir, "IFI_Barcode");

            using var db = Support.Db("Staging");
            // Item numbers 1 and 2 give barcodes 893001 and 893002, one staged row from each
            // downloaded file.
            Assert.Equal(new[] { "893001", "893002" }, db.Query<string>("SELECT BarcodeNo FROM InBarcode ORDER BY BarcodeNo"));
            Assert.Equal(new[] { "BARCODE_2.XML", "barcode_sftp.xml" }, Local(dir + "archive"));
            // Both files left the remote folder for _done, so nothing remains to download on a
            // second run.
            Assert.Empty(Remote(remote));
            Assert.Equal(new[] { "BARCODE_2.XML", "barcode_sftp.xml" }, Remote(remote + "_done"));
        }

        [Fact]
        public void UPLOAD_sends_the_local_files_of_its_extension_with_their_permissions_and_archives_them()
        {
            Support.Clear("Jobs");
            var dir = Support.TempDir();
            foreach (var name in new[] { "x.xml", "y.xml", "z.txt" })
                Support.Write(dir + name, "out " + name);
            Support.AddJob("SEND", "UPLOAD", dir, sftpPath: remote + "/", permissions: 640);

            Support.RunInbound(dir, "SEND");

            Assert.Equal(new[] { "x.xml", "y.xml" }, Remote(remote));
            Assert.Equal("out y.xml", sftp.ReadAllText(remote + "/y.xml", Encoding.UTF8));
            // The job stores 640, and the uploaded file reads owner read-write and group read. The
            // three digits are therefore taken as owner, group and others modes.
            Assert.Equal("rw-r-----", Mode(sftp.GetAttributes(remote + "/x.xml")));
            Assert.Equal(new[] { "x.xml", "y.xml" }, Local(dir + "archive"));
            // z.txt does not match *.xml, so it stays unsent next to the appsettings.json that
            // Support.Run wrote.
            Assert.Equal(new[] { "appsettings.json", "z.txt" }, Local(dir));
        }

        private static string Mode(Renci.SshNet.Sftp.SftpFileAttributes a)
        {
            // Owner, group, others order, each as read, write, execute: index i % 3 picks r, w or
            // x. For example, index 3 (GroupCanRead) true gives 'r', and index 4 (GroupCanWrite)
            // false gives '-'.
            bool[] bits = { a.OwnerCanRead, a.OwnerCanWrite, a.OwnerCanExecute, a.GroupCanRead, a.GroupCanWrite, a.GroupCanExecute, a.OthersCanRead, a.OthersCanWrite, a.OthersCanExecute };
            return string.Concat(bits.Select((b, i) => b ? "rwx"[i % 3] : '-'));
        }
    }
}
