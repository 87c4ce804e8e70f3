/*
 * Runs every inbound XML import through one theory. For each case it writes files of generated
 * records in the case's message shape, registers an INB job on a temp folder and runs the inbound
 * program. It then checks the staged rows, the shared job id, UpdateFlg, file history, archive
 * moves, the log row and the console output. A second run in the same folder resends one archived
 * file and adds a file with no records, then checks that the row count stays and where each file
 * ends up.
 */
using Dapper;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MasterData.Tests
{
    /// <summary>
    /// The INB imports: each reads the XML files of LocalPath in the shape its models bind, stages
    /// their records under one job id, logs and archives the files and runs its procedure.
    /// </summary>
    public class InboundImportTests
    {
        /// <summary>
        /// An import case: the message root, an optional header, the record element, the fields
        /// written and compared, fields every record needs, and how many records each file holds
        /// (1 and 3 where the code has a one-element and a many-element branch).
        /// </summary>
        public record Import(string Job, string Table, string Root, string Header, string Element, string[] Fields, string Fixed, int[] Files);

        /// <summary>
        /// Each entry runs the theory once. Files {1, 3} writes one file of one record and one of
        /// three, four expected rows in all, while {1, 1} writes two single-record files. Fixed
        /// holds extra XML appended to every record but never compared. A non-empty Header goes
        /// before the records inside the root.
        /// </summary>
        public static TheoryData<Import> Imports => new TheoryData<Import>
        {
            new Import("IFI_PurchasingPrice", "InPurchasingPrice", "MT_GARTEVEL_SellingPrice", "", "SellingPrice",
                new[] { "WarehouseCode", "MerchantSku", "SellPrice", "Vendor" }, "", new[] { 1, 1 }),
            new Import("IFI_AssortmentOnline", "InAssortmentOnline", "MT_SAP_SiteProduct", "", "Items",
                new[] { "StoreNumber", "PrroductID", "Applicability", "Desc1" }, "", new[] { 1, 3 }),
            new Import("IFI_StockBalance", "InStockChange", "MT_ZENRIDEX_Stock_Change_In", "", "StockChange",
                new[] { "WarehouseCode", "MerchantSku", "UOM", "MovementType" }, "<Mandt>800</Mandt><Quantity>4.5</Quantity>", new[] { 1, 3 }),
            new Import("IFI_Item", "InItem", "MT_PnLs_Item", "<SAPIDocNo>DOC1</SAPIDocNo>", "LineItem",
                new[] { "MaterialNo", "ShortDescr", "BaseUOM", "Blocked" }, "<BlockBySite><PLANT>P1</PLANT><SPPROCTYPE>X</SPPROCTYPE></BlockBySite>", new[] { 1, 1 }),
            new Import("IFI_UnitOfMeasure", "InItemUOM", "MT_PnLs_ItemUOM", "", "ItemUOM",
                new[] { "ItemNo", "Code", "NumeratorOfQtyUOM", "Weight" }, "", new[] { 1, 3 }),
            new Import("IFI_Barcode", "InBarcode", "MT_PnLs_ItemBarcode", "", "Barcode",
                new[] { "ItemNo", "BarcodeNo", "UOMCode" }, "", new[] { 1, 3 }),
            new Import("IFI_SalesPrice", "InSalesPrice", "MT_Price_Pnl_XML", "<SAPIDocNo>DOC2</SAPIDocNo>", "Lineitems",
                new[] { "SITE", "ARTICLE", "PRICE", "Base_UOM" }, "", new[] { 1, 3 }),
            new Import("IFI_SalesPriceOnline", "InSalesPriceOnline", "MT_GARTEVEL_SellingPrice", "<IDOCHeader><DOCNUM>DOC3</DOCNUM></IDOCHeader>", "SellingPrice",
                new[] { "WarehouseCode", "MerchantSku", "SellPrice", "UoM" }, "", new[] { 1, 3 }),
            new Import("FRE_AssortmentSite", "Assortment", "MT_FRE_AssortmentSite", "", "Items",
                new[] { "Assortment", "Site", "ValidFrom", "IsActive" }, "", new[] { 1, 3 }),
            new Import("FRE_AssortmentArticle", "AssortArticle", "MT_FRE_AssortmentArticle", "", "Items",
                new[] { "Assortment", "Article", "RackJobber" }, "", new[] { 1, 3 }),
            new Import("FRE_Forecast", "Forecast", "MT_FRE_Forecast", "", "Items",
                new[] { "Site", "Article", "Period", "ForecastValue" }, "", new[] { 1, 3 }),
            new Import("FRE_Repleinishment", "Repleinishment", "MT_FRE_Repleinishment", "", "Items",
                new[] { "Article", "Site", "RPType", "TargetStock" }, "", new[] { 1, 3 }),
            new Import("FRE_CorrectedSale", "CorrectedSale", "MT_FRE_CorrectedSale", "", "Items",
                new[] { "Site", "Article", "Week", "AvgSale" }, "", new[] { 1, 3 }),
        };

        public static string Message(string root, string header, string body)
        {
            // Wraps header and body in a prefixed root whose namespace is urn:erp: plus the root
            // name. For root R, an empty header and body <a/>, the result is the XML declaration,
            // then <ns0:R xmlns:ns0="urn:erp:R"><a/></ns0:R> and a newline. The job tests also
            // build their messages through it.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<ns0:" + root + " xmlns:ns0=\"urn:erp:" + root + "\">" + header + body + "</ns0:" + root + ">\n";
        }

        private static string Record(string element, IEnumerable<(string field, string value)> values, string fixedFields)
        {
            // Writes each field as its own element in the given order, then appends the fixed XML,
            // all inside one record element. Values are inserted as they stand, with no escaping.
            return "<" + element + ">" + string.Concat(values.Select(v => "<" + v.field + ">" + v.value + "</" + v.field + ">")) + fixedFields + "</" + element + ">";
        }

        [Theory]
        [MemberData(nameof(Imports))]
        public void Import_stages_each_record_under_one_job_logs_archives_and_runs_the_procedure(Import c)
        {
            // Empties the job, staging and log tables first, so the later counts and single-row
            // queries see only this run.
            Support.Clear("Jobs", c.Table, "LogFileHistory", "LogInterface");
            var dir = Support.TempDir();
            var expected = new List<string[]>();
            for (int f = 0; f < c.Files.Length; f++)
            {
                // Each value is the field name, a dash, then the file index and the record index
                // as text. Field WarehouseCode in file 0, record 2 gives WarehouseCode-02, so
                // every value within a case is distinct.
                var records = Enumerable.Range(0, c.Files[f]).Select(r => c.Fields.Select(x => x + "-" + f + r).ToArray()).ToList();
                expected.AddRange(records);
                // Files are named job_index.xml in the temp folder, which is also the path given
                // to the job below.
                Support.Write(dir + c.Job + "_" + f + ".xml", Message(c.Root, c.Header,
                    string.Concat(records.Select(r => Record(c.Element, c.Fields.Zip(r), c.Fixed)))));
            }
            Support.AddJob(c.Job, "INB", dir, c.Job);

            // The console output is kept for the Processed check at the end.
            var output = Support.RunInbound(dir, c.Job);

            using var db = Support.Db("Staging");
            // Column names are bracketed and used as written. Job_Id and UpdateFlg are read
            // alongside them for the checks that follow.
            var rows = db.Query("SELECT " + string.Join(", ", c.Fields.Select(x => "[" + x + "]")) + ", Job_Id, UpdateFlg FROM [" + c.Table + "]")
                .Cast<IDictionary<string, object>>().ToList();
            // Both sides become pipe-joined rows sorted as text. The comparison therefore ignores
            // the order rows were staged in, but every field of every row must match.
            Assert.Equal(expected.Select(r => string.Join("|", r)).OrderBy(x => x),
                rows.Select(r => string.Join("|", c.Fields.Select(x => r[x]))).OrderBy(x => x));
            // Distinct over Job_Id must leave exactly one value, so all files of the run share one
            // job id. That id is reused in the log message check.
            var jobId = Assert.Single(rows.Select(r => (string)r["Job_Id"]).Distinct());
            Assert.All(rows, r => Assert.Equal("Y", r["UpdateFlg"]));
            var files = Enumerable.Range(0, c.Files.Length).Select(f => c.Job + "_" + f + ".xml").ToList();
            // History must hold one row per file, compared in name order. With fewer than ten
            // files, text order equals index order.
            Assert.Equal(files, db.Query<string>("SELECT IdocFile FROM LogFileHistory ORDER BY IdocFile"));
            Assert.All(files, f => Assert.True(File.Exists(dir + "archive/" + f) && !File.Exists(dir + f)));
            // QuerySingle needs exactly one log row whose message starts with Job and a space. For
            // a {1, 3} case the expected message is Job, the id, then ': 4 rows', with status 0.
            var log = db.QuerySingle<(string, string, int)>("SELECT Job_Name, Message, Status FROM LogInterface WHERE Message LIKE 'Job %'");
            Assert.Equal((c.Job, "Job " + jobId + ": " + expected.Count + " rows", 0), log);
            Assert.Contains("Processed: " + c.Job + "|Job " + jobId, output);

            // Sent again under a logged name, a file's history cannot be saved: nothing commits and it stays.
            // A file with no record goes to the Errors folder.
            File.Copy(dir + "archive/" + files[0], dir + files[0]);
            // An empty body leaves only the header inside the root.
            Support.Write(dir + c.Job + "_none.xml", Message(c.Root, c.Header, ""));
            Support.RunInbound(dir, c.Job);
            // The count still equals the first run's, so neither the resent file nor the empty one
            // added rows.
            Assert.Equal(expected.Count, db.QuerySingle<int>("SELECT COUNT(*) FROM [" + c.Table + "]"));
            Assert.True(File.Exists(dir + files[0]) && File.Exists(dir + "Errors/" + c.Job + "_none.xml"));
        }
    }
}
