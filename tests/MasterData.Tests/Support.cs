/*
 * Shared helpers for the end-to-end tests: fixed ports and credentials for the test servers,
 * database connections, temporary working folders, Jobs rows, and a runner that starts a built
 * program as a separate dotnet process. RunInbound and RunOutbound each build an anonymous
 * settings object. Run serialises that object to appsettings.json in the working folder and starts
 * the program there, so the folder must exist first and the Jobs rows must be added before the
 * run. Test parallelisation is turned off because the tests share the same Staging tables, which
 * Clear empties.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MasterData.Tests
{
    /// <summary>
    /// Runs the built programs as their users do: from a temporary working folder that holds its
    /// own appsettings.json, against the servers that tests/run.sh started.
    /// </summary>
    public static class Support
    {
        public const int SqlPort = 14330;
        public static readonly int[] DcmStarPorts = { 14331, 14332 };
        public const int SftpPort = 2222;
        public const string SftpUser = "mdsftp";
        public const string SftpPass = "mdsftp-pass";

        /// <summary>
        /// Found once, when the type is first used; Run builds every program path from it.
        /// </summary>
        public static readonly string Root = FindRoot();

        /// <summary>
        /// Walks up from the test's build output until a folder holds MasterData.slnx. If no
        /// ancestor holds it, GetDirectoryName reaches null past the filesystem root and
        /// Path.Combine throws ArgumentNullException.
        /// </summary>
        private static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "MasterData.slnx")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static string Connection(string database, int port = SqlPort)
        {
            // A SQL Server connection string for one database on the test server. Encryption is
            // off, so no certificate is needed.
            return "Server=127.0.0.1," + port + ";Database=" + database + ";User Id=sa;Password=MasterData1;Encrypt=False";
        }

        public static SqlConnection Db(string database, int port = SqlPort)
        {
            var conn = new SqlConnection(Connection(database, port));
            conn.Open();
            return conn;
        }

        /// <summary>A new empty folder; its path ends with '/', as the Jobs paths do.</summary>
        public static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "mdtest-" + Guid.NewGuid().ToString("N")[..8]);
            Directory.CreateDirectory(dir);
            // The trailing '/' lets callers append names directly, as in dir + "archive/", and
            // matches the form of the Jobs paths.
            return dir + "/";
        }

        public static void Write(string path, string text)
        {
            // Creates any missing parent folders first, so a test can write to dir +
            // "archive/local.csv" before archive/ exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>Empties the Staging tables a test reads.</summary>
        public static void Clear(params string[] tables)
        {
            using var db = Db("Staging");
            foreach (var table in tables)
                db.Execute("DELETE FROM " + table);
        }

        /// <summary>Runs a program's built dll in workDir with the given settings; returns its output.</summary>
        public static string Run(string part, string assembly, string workDir, object settings, params string[] args)
        {
            // Written on every run, replacing the settings of any earlier run in the same folder.
            File.WriteAllText(Path.Combine(workDir, "appsettings.json"), JsonConvert.SerializeObject(settings));
            // Points at the Debug build output under Root, so the program must be built before the
            // tests run.
            var dll = Path.Combine(Root, part, "bin", "Debug", "net10.0", assembly + ".dll");
            var info = new ProcessStartInfo("dotnet") { WorkingDirectory = workDir, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(dll);
            foreach (var arg in args)
                info.ArgumentList.Add(arg);
            using var process = Process.Start(info);
            // stderr is read asynchronously while stdout is read to the end, so neither pipe can
            // fill up and block the child process.
            var stderr = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Standard output comes first, then standard error, in one string the tests search
            // with Assert.Contains.
            return output + stderr.Result;
        }

        /// <summary>Runs the inbound program for the Jobs rows named batchJob.</summary>
        public static string RunInbound(string workDir, string batchJob)
        {
            // The job and staging connections both use the Staging database, where AddJob writes
            // the Jobs rows.
            var settings = new
            {
                ConnectionStrings = new
                {
                    JobConnectString = Connection("Staging"),
                    StagingConnectString = Connection("Staging"),
                    InventoryConnectString = Connection("Inventory"),
                    MasterConnectString = Connection("MasterData")
                },
                AppSetting = new { batch_job = batchJob }
            };
            return Run("003_MasterDataInterfaceInbound", "MasterData.Interface.Inbound", workDir, settings);
        }

        /// <summary>
        /// Runs the outbound program for batchJob, with the DCMStar servers given as ports and its
        /// folders relative to workDir: crownx/, out/ and out/archive/, and upload/ on the SFTP server.
        /// </summary>
        public static string RunOutbound(string workDir, string batchJob, string storedProcedure = "", int maxRows = 500, int numberOfProcessed = 50,
            int[] dcmStarPorts = null, params string[] args)
        {
            var settings = new
            {
                ConnectionStrings = new
                {
                    StagingConnectString = Connection("Staging"),
                    InventoryConnectString = Connection("Inventory"),
                    DCMStarConnectString = ";Database=DCMStar;User Id=sa;Password=MasterData1;Encrypt=False"
                },
                AppSetting = new { batch_job = batchJob, stored_procedure = storedProcedure, SET = "N", number_of_processed = numberOfProcessed.ToString() },
                CROWNX = new { app_code = "CROWNX", @event = "STOCK", path_local_process = "crownx/" },
                DCMStar = new { server = string.Join(";", (dcmStarPorts ?? DcmStarPorts).Select(p => "127.0.0.1," + p)) },
                SftpConfig = new
                {
                    host = "127.0.0.1", port = SftpPort.ToString(), username = SftpUser, password = SftpPass, os = "LINUX",
                    path_local_process = "out/", path_local_archive = "out/archive/", path_sftp_process = "upload/", file_extension = "*.xml"
                },
                XmlConfig = new
                {
                    file_name = "StockChange_", max_rows = maxRows.ToString(), name = "MT_ZENRIDEX_Stock_Change_In",
                    @namespace = "urn:masterdata:stockchange", table_name = "StockChange", prefix = "ns0"
                }
            };
            return Run("001_MasterDataInterfaceOutbound", "MasterData.Interface.Outbound", workDir, settings, args);
        }

        /// <summary>Adds an enabled Jobs row; its local folders are in, archive/ under dir.</summary>
        public static void AddJob(string jobName, string jobType, string dir, string procedure = "", int maxFile = 0, string extension = "*.xml",
            bool isMoveFile = false, string sftpPath = null, string sftpArchived = null, int sortOrder = 1, int permissions = 0)
        {
            using var db = Db("Staging");
            // The column names, SfptPermissions included, must match the Jobs table exactly.
            // Blocked is 0, so the row always runs.
            db.Execute(@"INSERT INTO Jobs (AppCode, JobName, SortOrder, JobType, StoreProName, Blocked, MaxFile, LocalPath, LocalPathArchived, FileExtension,
                IsMoveFile, SftpHost, SftpPort, SftpUser, SftpPass, SftpPath, SftpPathArchived, SftpOS, SfptPermissions)
                VALUES ('TEST', @jobName, @sortOrder, @jobType, @procedure, 0, @maxFile, @local, @archived, @extension,
                @isMoveFile, @host, @port, @user, @pass, @sftpPath, @sftpArchived, 'LINUX', @permissions)",
                new
                {
                    jobName, sortOrder, jobType, procedure, maxFile, local = dir, archived = dir + "archive/", extension, isMoveFile,
                    host = sftpPath == null ? "" : "127.0.0.1", port = SftpPort, user = SftpUser, pass = SftpPass, sftpPath, sftpArchived, permissions
                });
        }
    }
}
