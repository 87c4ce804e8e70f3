/*
 * Checks inbound jobs whose handling differs from the common import theory. The cases are
 * numbering of stock change records, JSON kept for repeated child elements, JSON array text files,
 * malformed files, the per-run file cap, job names with no import, and local copy or move jobs.
 * Each test writes its input into a fresh temp folder, registers a job on it and runs the inbound
 * program. It then checks staging rows, folder contents and console output.
 */
using Dapper;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MasterData.Tests
{
    public class InboundJobTests
    {
        /// <summary>
        /// Builds one stock change message with a record per SKU. All records share the warehouse,
        /// Mandt 800, UOM EA and a quantity padded with spaces on both sides.
        /// </summary>
        private static string StockChange(params string[] skus)
        {
            return InboundImportTests.Message("MT_ZENRIDEX_Stock_Change_In", "", string.Concat(skus.Select(s =>
                "<StockChange><Mandt>800</Mandt><WarehouseCode>W1</WarehouseCode><MerchantCode>20</MerchantCode><MerchantSku>" + s
                + "</MerchantSku><Quantity> 12.125 </Quantity><UOM>EA</UOM></StockChange>")));
        }

        [Fact]
        public void IFI_StockChange_numbers_the_records_of_a_many_element_file_and_keeps_a_single_record_Mandt()
        {
            Support.Clear("Jobs", "InStockChange", "LogFileHistory", "LogInterface");
            var dir = Support.TempDir();
            // The first file has three records and the second only one, so both the many-element
            // and the single-element paths run.
            Support.Write(dir + "change_1.xml", StockChange("A", "B", "C"));
            Support.Write(dir + "change_2.xml", StockChange("D"));
            Support.AddJob("IFI_StockChange", "INB", dir, "IFI_StockChange");

            var output = Support.RunInbound(dir, "IFI_StockChange");

            using var db = Support.Db("Staging");
            var rows = db.Query<(string MerchantSku, string Mandt, decimal Quantity, decimal Intransit, string PostingDate)>(
                "SELECT MerchantSku, Mandt, Quantity, Intransit, PostingDate FROM InStockChange ORDER BY MerchantSku").ToList();
            // In the three-record file Mandt is replaced by the record's position padded to eight
            // digits, A to 00000001 through C to 00000003. The lone record D keeps 800 from the
            // file.
            Assert.Equal(new[] { ("A", "00000001"), ("B", "00000002"), ("C", "00000003"), ("D", "800") }, rows.Select(r => (r.MerchantSku, r.Mandt)));
            // The padded quantity reads as 12.125. Intransit and PostingDate, absent from the XML,
            // come back as 0 and an empty string.
            Assert.All(rows, r => Assert.Equal((12.125m, 0m, ""), (r.Quantity, r.Intransit, r.PostingDate)));
            Assert.Contains("Processed: IFI_StockChange|", output);
        }

        [Fact]
        public void IFI_SiteMaster_keeps_every_SalesData_element_as_json()
        {
            Support.Clear("Jobs", "InSiteMaster", "LogFileHistory", "LogInterface");
            var dir = Support.TempDir();
            // C1 gets two SalesData elements and C2 gets one.
            foreach (var id in new[] { "C1", "C2" })
                Support.Write(dir + "site_" + id + ".xml", InboundImportTests.Message("MT_TMS_CustomerMaster", "",
                    "<CustomerMaster><Id>" + id + "</Id><Name>Shop " + id + "</Name><Type>Z1</Type>"
                    + "<SalesData><SalesOrg>1000</SalesOrg><Channel>10</Channel></SalesData>"
                    + (id == "C1" ? "<SalesData><SalesOrg>2000</SalesOrg><Channel>20</Channel></SalesData>" : "") + "</CustomerMaster>"));
            Support.AddJob("IFI_SiteMaster", "INB", dir, "IFI_SiteMaster");

            var output = Support.RunInbound(dir, "IFI_SiteMaster");

            using var db = Support.Db("Staging");
            var rows = db.Query<(string Id, string Name, string PhoneNo, string SalesData, string UpdateFlg)>(
                "SELECT Id, Name, PhoneNo, SalesData, UpdateFlg FROM InSiteMaster ORDER BY Id").ToList();
            Assert.Equal(new[] { "C1", "C2" }, rows.Select(r => r.Id));
            // C2 has no PhoneNo element and is stored with an empty string, not null, and flagged
            // Y.
            Assert.Equal(("Shop C2", "", "Y"), (rows[1].Name, rows[1].PhoneNo, rows[1].UpdateFlg));
            // Both sites store SalesData as a JSON array of objects with text values, even C2 with
            // its single element.
            Assert.Equal("[{\"SalesOrg\":\"1000\",\"Channel\":\"10\"},{\"SalesOrg\":\"2000\",\"Channel\":\"20\"}]", rows[0].SalesData);
            Assert.Equal("[{\"SalesOrg\":\"1000\",\"Channel\":\"10\"}]", rows[1].SalesData);
            Assert.Contains("Processed: IFI_SiteMaster|", output);
        }

        [Fact]
        public void IFI_Vendor_binds_one_or_several_MerchantContacts_and_keeps_them_as_json()
        {
            Support.Clear("Jobs", "InVendor", "LogFileHistory", "LogInterface");
            var dir = Support.TempDir();
            // Local helper. The header carries DOCNUM of 9 plus the code, and the record's DOCNO
            // has spaces around it.
            string Vendor(string code, string contacts) => InboundImportTests.Message("MT_GARTEVEL_VendorMaster", "<IDOCHeader><DOCNUM>9" + code + "</DOCNUM></IDOCHeader>",
                "<Vendor><MerchantCode>" + code + "</MerchantCode><MerchantName>Vendor " + code + "</MerchantName><DOCNO> D" + code + " </DOCNO>" + contacts + "</Vendor>");
            Support.Write(dir + "vendor_1.xml", Vendor("V1", "<MerchantContacts><Name>An</Name></MerchantContacts>"));
            Support.Write(dir + "vendor_2.xml", Vendor("V2", "<MerchantContacts><Name>Binh</Name></MerchantContacts><MerchantContacts><Name>Chi</Name></MerchantContacts>"));
            Support.AddJob("IFI_Vendor", "INB", dir, "IFI_Vendor");

            var output = Support.RunInbound(dir, "IFI_Vendor");

            using var db = Support.Db("Staging");
            var rows = db.Query<(string MerchantCode, string MerchantName, string MerchantContacts, string SAPIDocNo, string UpdateFlg)>(
                "SELECT MerchantCode, MerchantName, MerchantContacts, SAPIDocNo, UpdateFlg FROM InVendor ORDER BY MerchantCode").ToList();
            // A single MerchantContacts is stored as one JSON object, unlike SalesData above.
            // SAPIDocNo holds the trimmed record DOCNO, not the header DOCNUM.
            Assert.Equal(("V1", "Vendor V1", "{\"Name\":\"An\"}", "DV1", "Y"), rows[0]);
            // Two contacts become a JSON array.
            Assert.Equal(("V2", "[{\"Name\":\"Binh\"},{\"Name\":\"Chi\"}]", "DV2"), (rows[1].MerchantCode, rows[1].MerchantContacts, rows[1].SAPIDocNo));
            Assert.Contains("Processed: IFI_Vendor|", output);
            Assert.Contains("====> OK", output);
        }

        [Theory]
        [InlineData("DCMStar_SUMD11", "Sumd11", "[{\"StoreCode\":\"001001\",\"EntryDate\":\"2026-12-01\",\"TranNo\":\"7\",\"POSNo\":\"2\",\"ItemCode\":\"I1\",\"Qty\":0.375},"
            + "{\"StoreCode\":\"001001\",\"EntryDate\":\"2026-12-01\",\"TranNo\":\"8\",\"POSNo\":\"2\",\"ItemCode\":\"I2\",\"Qty\":1}]", "Qty")]
        [InlineData("DCMStar_SUMD12", "Sumd12", "[{\"StoreCode\":\"001001\",\"TranNo\":\"7\",\"POSNumber\":\"2\",\"Amount\":0.375},"
            + "{\"StoreCode\":\"001001\",\"TranNo\":\"8\",\"POSNumber\":\"2\",\"Amount\":1,\"RefNo\":null}]", "Amount")]
        public void DCMStar_import_stages_the_json_arrays_of_txt_files_archives_them_and_sends_files_without_records_to_Errors(string job, string table, string json, string quantity)
        {
            // Only Jobs and the target table are cleared, since this test reads no log tables.
            Support.Clear("Jobs", table);
            var dir = Support.TempDir();
            // The good file holds a JSON array of two rows. Quantities are JSON numbers such as
            // 0.375 and 1, and the second SUMD12 row carries a null RefNo.
            Support.Write(dir + "pos_1.txt", json);
            // Files with an empty list, null or malformed JSON go to the Errors folder, and the run goes on.
            Support.Write(dir + "bad_1.txt", "[]");
            Support.Write(dir + "bad_2.txt", "null");
            Support.Write(dir + "bad_3.txt", "[{");
            // The last argument here is none, not the job name the XML tests pass.
            Support.AddJob(job, "INB", dir, "none");

            var output = Support.RunInbound(dir, job);

            using var db = Support.Db("Staging");
            // The quantity column is named Qty or Amount depending on the table. It fills the
            // fourth tuple slot because Dapper maps value tuples by column position.
            var rows = db.Query<(string StoreCode, string TranNo, string UpdateFlg, decimal Quantity)>(
                "SELECT StoreCode, TranNo, UpdateFlg, " + quantity + " FROM " + table + " ORDER BY TranNo").ToList();
            // Rows from these text files are flagged N, whereas the XML imports flag Y.
            Assert.Equal(new[] { ("001001", "7", "N", 0.375m), ("001001", "8", "N", 1m) }, rows);
            Assert.True(File.Exists(dir + "archive/pos_1.txt") && !File.Exists(dir + "pos_1.txt"));
            Assert.Contains("Processed pos_1.txt", output);
            // All three bad files end up in Errors, so one failure does not stop the others.
            Assert.Equal(new[] { "bad_1.txt", "bad_2.txt", "bad_3.txt" }, Directory.GetFiles(dir + "Errors").Select(Path.GetFileName).OrderBy(x => x));
        }

        [Fact]
        public void A_malformed_file_goes_to_the_Errors_folder_while_the_others_import()
        {
            Support.Clear("Jobs", "InBarcode", "LogFileHistory", "LogInterface");
            var dir = Support.TempDir();
            Support.Write(dir + "barcode_1.xml", InboundImportTests.Message("MT_PnLs_ItemBarcode", "", "<Barcode><ItemNo>I1</ItemNo><BarcodeNo>893</BarcodeNo><UOMCode>EA</UOMCode></Barcode>"));
            // This file stops inside an open element, so it cannot be parsed.
            Support.Write(dir + "barcode_2.xml", "<ns0:MT_PnLs_ItemBarcode xmlns:ns0=\"urn:x\"><Barcode>");
            Support.AddJob("IFI_Barcode", "INB", dir, "IFI_Barcode");

            Support.RunInbound(dir, "IFI_Barcode");

            using var db = Support.Db("Staging");
            Assert.Equal("I1", db.QuerySingle<string>("SELECT ItemNo FROM InBarcode"));
            Assert.True(File.Exists(dir + "Errors/barcode_2.xml") && File.Exists(dir + "archive/barcode_1.xml"));
            // No XML file stays in the source folder: one was archived and the other moved to
            // Errors.
            Assert.Empty(Directory.GetFiles(dir, "*.xml"));
        }

        [Fact]
        public void MaxFile_caps_the_files_read_in_one_run()
        {
            Support.Clear("Jobs", "Forecast", "LogFileHistory", "LogInterface");
            var dir = Support.TempDir();
            foreach (var n in new[] { 1, 2, 3 })
                Support.Write(dir + "forecast_" + n + ".xml", InboundImportTests.Message("MT_FRE_Forecast", "", "<Items><Site>S" + n + "</Site><Article>A</Article></Items>"));
            // MaxFile 2 with three files in the folder, so only two are read in this run.
            Support.AddJob("FRE_Forecast", "INB", dir, "FRE_Forecast", maxFile: 2);

            Support.RunInbound(dir, "FRE_Forecast");

            using var db = Support.Db("Staging");
            // The first two files by name are the ones imported, giving S1 and S2.
            Assert.Equal(new[] { "S1", "S2" }, db.Query<string>("SELECT Site FROM Forecast ORDER BY Site"));
            // The third file stays in place for a later run.
            Assert.Equal(new[] { "forecast_3.xml" }, Directory.GetFiles(dir, "*.xml").Select(Path.GetFileName));
        }

        [Fact]
        public void Accepted_jobs_without_an_import_leave_the_files_and_an_unknown_name_prints_Default_case()
        {
            Support.Clear("Jobs");
            var dir = Support.TempDir();
            Support.Write(dir + "promo.xml", "<promotion/>");
            Support.AddJob("IFI_Promotion", "INB", dir, "IFI_Promotion");
            Support.AddJob("IFI_Unknown", "INB", dir, "IFI_Unknown");

            // Both jobs run against the same folder. The promotion run goes first and must leave
            // promo.xml where it is.
            var promotion = Support.RunInbound(dir, "IFI_Promotion");
            var unknown = Support.RunInbound(dir, "IFI_Unknown");

            // An accepted name reaches the END line without the Default case message, while an
            // unrecognised name prints it.
            Assert.Contains("===> END: IFI_Promotion", promotion);
            Assert.DoesNotContain("Default case", promotion);
            Assert.True(File.Exists(dir + "promo.xml"));
            Assert.Contains("Default case", unknown);
        }

        [Theory]
        [InlineData("DOWNLOAD", false)]
        [InlineData("DOWNLOAD", true)]
        [InlineData("COPY", false)]
        [InlineData("MOVE", true)]
        public void A_local_job_copies_or_moves_the_files_of_its_extension_into_LocalPathArchived(string jobType, bool moved)
        {
            Support.Clear("Jobs");
            var dir = Support.TempDir();
            Support.Write(dir + "a.csv", "1");
            Support.Write(dir + "b.csv", "2");
            Support.Write(dir + "c.xml", "3");
            // The job type is passed in lower case and only *.csv files match. isMoveFile decides
            // whether the sources are removed.
            Support.AddJob("LOCAL_" + jobType, jobType.ToLower(), dir, extension: "*.csv", isMoveFile: moved);

            Support.RunInbound(dir, "LOCAL_" + jobType);

            // Whatever the type, both csv files reach the archive and c.xml never does.
            Assert.Equal(new[] { "a.csv", "b.csv" }, Directory.GetFiles(dir + "archive").Select(Path.GetFileName).OrderBy(x => x));
            // Moving leaves only c.xml, and copying leaves all three. appsettings.json is filtered
            // out of the listing so only the written files are compared.
            Assert.Equal(moved ? new[] { "c.xml" } : new[] { "a.csv", "b.csv", "c.xml" },
                Directory.GetFiles(dir).Select(Path.GetFileName).Where(f => f != "appsettings.json").OrderBy(x => x));
        }
    }
}
