/*
 * Runs the inbound program on one IFI_Store job over two store files and checks the result. There
 * must be one staged row per store, all under a single job id, and one file-history row per file.
 * Both files must move to archive/, and one summary log line must count all rows. Stores builds
 * the XML message the job reads, with one Items element per plant and name pair.
 */
using Dapper;
using System.IO;
using System.Linq;
using Xunit;

namespace MasterData.Tests
{
    public class StoreImportTests
    {
        private static string Stores(params (string plant, string name)[] stores)
        {
            // Every store gets COMP_CODE 1000 and CITY Hanoi; only Plant and NAME vary. Values go
            // into the XML as they are, without escaping.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<ns0:MT_PnL_MasterData xmlns:ns0=\"urn:pnl:store\">\n"
                + string.Concat(stores.Select(s => "  <Items><COMP_CODE>1000</COMP_CODE><Plant>" + s.plant + "</Plant><NAME>" + s.name + "</NAME><CITY>Hanoi</CITY></Items>\n"))
                + "</ns0:MT_PnL_MasterData>\n";
        }

        [Fact]
        public void IFI_Store_stages_every_store_of_every_file_under_one_job_and_archives_the_files()
        {
            Support.Clear("Jobs", "InStore", "LogFileHistory", "LogInterface");
            var dir = Support.TempDir();
            Support.Write(dir + "store_a.xml", Stores(("S001", "Store One")));
            // 41 stores: EF Core's batch of them is longer than 4000 characters, so it comes as an NTEXT parameter.
            Support.Write(dir + "store_b.xml", Stores(Enumerable.Range(2, 41).Select(i => ("S" + i.ToString("000"), "Store " + i)).ToArray()));
            Support.AddJob("IFI_Store", "INB", dir, "IFI_Store");

            var output = Support.RunInbound(dir, "IFI_Store");

            using var db = Support.Db("Staging");
            var rows = db.Query<(string Plant, string NAME, string IdocFile, string Job_Id, string UpdateFlg)>(
                "SELECT Plant, NAME, IdocFile, Job_Id, UpdateFlg FROM InStore ORDER BY Plant").ToList();
            // S001 from store_a plus S002 to S042 from Range(2, 41) make 42 plants, sorted by the
            // query.
            Assert.Equal(Enumerable.Range(1, 42).Select(i => "S" + i.ToString("000")), rows.Select(r => r.Plant));
            Assert.Equal("Store 3", rows[2].NAME);
            // rows[2] is S003, the second store of store_b.xml, so IdocFile records the source
            // file per row.
            Assert.Equal("store_b.xml", rows[2].IdocFile);
            // Both files were staged under one job id, not one id per file.
            var jobId = Assert.Single(rows.Select(r => r.Job_Id).Distinct());
            Assert.Equal(10, jobId.Length);
            Assert.All(rows, r => Assert.Equal("Y", r.UpdateFlg));
            Assert.Equal(new[] { "store_a.xml", "store_b.xml" }, db.Query<string>("SELECT IdocFile FROM LogFileHistory ORDER BY IdocFile"));
            Assert.True(File.Exists(dir + "archive/store_a.xml") && File.Exists(dir + "archive/store_b.xml"));
            Assert.False(File.Exists(dir + "store_a.xml") || File.Exists(dir + "store_b.xml"));
            var log = db.QuerySingle<(string Job_Name, string Message, int Status)>(
                "SELECT Job_Name, Message, Status FROM LogInterface WHERE Message LIKE 'Job %'");
            // Status 0 and the row count 42 tie the log line to the same job id as the staged
            // rows.
            Assert.Equal(("IFI_Store", "Job " + jobId + ": 42 rows", 0), log);
            Assert.Contains("Processed: IFI_Store|Job " + jobId + ": 42 rows====> OK", output);
        }
    }
}
