/*
 * Checks outbound jobs against SQL Server databases, sales servers on separate ports and an SFTP
 * folder. Shared helpers open a connection per statement, insert sales rows, and reset stores,
 * items and staged sales before the sales tests. Each test runs the outbound program with a job
 * name, procedure, ports or arguments, then inspects staged rows, issue rows and the JSON or XML
 * files written. One test feeds its stock change XML into the inbound stock change job, linking
 * the outbound and inbound sides.
 */
using Dapper;
using Newtonsoft.Json.Linq;
using Renci.SshNet;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace MasterData.Tests
{
    public class OutboundJobTests
    {
        /// <summary>
        /// Today's date as yyyy-MM-dd, taken once when the class is first used, for offers that
        /// start or end today.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>
        /// Opens a new connection for each statement and disposes it afterwards. The port defaults
        /// to the main SQL port, and the sales helpers pass a sales server's port instead.
        /// </summary>
        private static void Execute(string database, string sql, object param = null, int port = Support.SqlPort)
        {
            using var db = Support.Db(database, port);
            db.Execute(sql, param);
        }

        /// <summary>
        /// Inserts one SUMD11 sale on the given server. ReceiptNo reuses the transaction number,
        /// and Amount is qty times the fixed unit price of 10, so qty 1.5 gives 15. voidFlg 1 marks
        /// a voided sale.
        /// </summary>
        private static void Sale(int port, string store, string date, string tran, string pos, string item, decimal qty, int voidFlg = 0)
        {
            Execute("DCMStar", @"INSERT INTO SUMD11 (StoreCode, EntryDate, TranNo, POSNo, ReceiptNo, TranTime, ItemCode, SalesUnit, UnitPrice, Qty, Amount,
                [Scale Qty], OldUnitPrice, Commission, DscAmount, Tax, VoidFlg) VALUES (@store, @date, @tran, @pos, @tran, '10:00', @item, 'EA', 10, @qty, @amount, 0, 0, 0, 0, 0, @voidFlg)",
                new { store, date, tran, pos, item, qty, amount = qty * 10, voidFlg }, port);
        }

        /// <summary>
        /// Empties the sales tables and makes stores 1001 (open) and 1002 (closed), items I1 (open) and I2 (blocked),
        /// and 2200 more open items F0000 to F2199, more than one request's 2100 parameters hold.
        /// </summary>
        private static void SalesSetup()
        {
            // Sales rows are removed from every configured sales server, not only the ones a test
            // writes to.
            foreach (var port in Support.DcmStarPorts)
                Execute("DCMStar", "DELETE FROM SUMD11", port: port);
            Support.Clear("Sumd11", "HouseKeepDate", "M_Items");
            Execute("Staging", "INSERT INTO M_Items (ItemCode, ItemName, Brand, Barcode, Blocked) VALUES ('I1', 'Rice', 'B1', '893001', 0), ('I2', 'Salt', 'B2', '893002', 1)");
            // Inserts F0000 to F2199 in batches of 1000, 1000 and 200, since one SQL Server VALUES
            // list holds at most 1000 rows. The 0000 format pads n, so 7 becomes F0007.
            for (int i = 0; i < 2200; i += 1000)
                Execute("Staging", "INSERT INTO M_Items (ItemCode, Blocked) VALUES " + string.Join(", ", Enumerable.Range(i, Math.Min(1000, 2200 - i)).Select(n => $"('F{n:0000}', 0)")));
            // XUAT_KHO is emptied too, so the issue rows checked later come only from the current
            // test.
            Execute("Inventory", "DELETE FROM M_Store; DELETE FROM XUAT_KHO; INSERT INTO M_Store (StoreCode, StoreName, PriceList, Blocked) VALUES ('1001', 'Open', 'P1', 0), ('1002', 'Closed', 'P1', 1)");
        }

        private static JArray[] JsonFiles(string dir)
        {
            // Reads every JSON file of the folder in name order, each parsed as an array of rows.
            return Directory.GetFiles(dir, "*.json").OrderBy(x => x).Select(f => JArray.Parse(File.ReadAllText(f))).ToArray();
        }

        [Fact]
        public void GetStockBalanceCrownX_writes_one_json_file_per_store()
        {
            // Store 1001 holds I1 in two lots, 5 and 2, plus I2. Store 1002 holds one row.
            Execute("Inventory", @"DELETE FROM TON_KHO; INSERT INTO TON_KHO (StoreCode, ItemCode, UOM, LotNo, Qtty) VALUES
                ('1001', 'I1', 'EA', 'L1', 5), ('1001', 'I1', 'EA', 'L2', 2), ('1001', 'I2', 'KG', 'L1', 1.5), ('1002', 'I1', 'EA', 'L1', 7)");
            var dir = Support.TempDir();

            Support.RunOutbound(dir, "GetStockBalanceCrownX");

            var files = Directory.GetFiles(dir + "crownx").Select(Path.GetFileName).ToArray();
            // One file per store, each named with the CROWNX_STOCK_ prefix.
            Assert.Equal(2, files.Length);
            Assert.All(files, f => Assert.StartsWith("CROWNX_STOCK_", f));
            // Files are sorted by the store code of their first row, so store 1001 comes first.
            var stores = JsonFiles(dir + "crownx").OrderBy(a => (string)a[0]["StoreCode"]).ToArray();
            // Lots are summed per item: I1's 5 and 2 come out as 7, and I2 keeps 1.5.
            Assert.Equal(new[] { ("I1", 7m), ("I2", 1.5m) }, stores[0].Select(r => ((string)r["ItemCode"], (decimal)r["Qtty"])).OrderBy(x => x));
            Assert.Equal("1002", (string)Assert.Single(stores[1])["StoreCode"]);
        }

        [Fact]
        public void GetStockChangeData_writes_xml_files_of_max_rows_that_the_inbound_stock_change_job_imports()
        {
            Execute("Inventory", "DELETE FROM M_StockChange");
            // Every row has status 0 except I6, which has status 1 and is not exported.
            foreach (var (store, item, type, qty, status) in new[] { ("1001", "I1", "N", 5m, 0), ("1001", "I1", "X", 2m, 0), ("1001", "I2", "N", 1m, 0),
                ("1002", "I3", "N", 4m, 0), ("1002", "I3", "X", 4m, 0), ("1002", "I4", "N", 3m, 0), ("1002", "I5", "N", 9m, 0), ("1002", "I6", "N", 8m, 1) })
                Execute("Inventory", "INSERT INTO M_StockChange (RowIndex, StoreCode, ItemCode, UOM, CommitQtty, TypeInOut, ChgeDate, Status) VALUES (@id, @store, @item, 'EA', @qty, @type, GETDATE(), @status)",
                    new { id = Guid.NewGuid(), store, item, qty, type, status });
            var dir = Support.TempDir();
            // A folder that cannot be made (a file named out) is reported, not passed over.
            var failed = Support.TempDir();
            // A file named out sits where the output folder has to be created.
            File.WriteAllText(failed + "out", "");
            // Only the reported exception is checked for this folder.
            Assert.Contains("Exception WriteStockChangeXml", Support.RunOutbound(failed, "GetStockChangeData", maxRows: 2));

            Support.RunOutbound(dir, "GetStockChangeData", maxRows: 2);

            // Two crownx files are written alongside the XML output.
            Assert.Equal(2, Directory.GetFiles(dir + "crownx").Length);
            var files = Directory.GetFiles(dir + "out", "StockChange_*.xml").OrderBy(x => x).ToArray();
            var rows = files.Select(f => XDocument.Load(f).Root.Elements("StockChange").ToArray()).ToArray();
            // Five exported rows with maxRows 2 split into files of 2, 2 and 1.
            Assert.Equal(new[] { 2, 2, 1 }, rows.Select(r => r.Length));
            // Quantities per item are summed whatever TypeInOut is: I1's 5 and 2 give 7, and I3's
            // 4 and 4 give 8. Formatting with 0.### drops trailing zeros, so 7.000 compares as 7.
            Assert.Equal(new[] { "I1:7", "I2:1", "I3:8", "I4:3", "I5:9" },
                rows.SelectMany(r => r).Select(e => (string)e.Element("MerchantSku") + ":" + decimal.Parse((string)e.Element("Quantity")).ToString("0.###")));

            Support.Clear("Jobs", "InStockChange", "LogFileHistory", "LogInterface");
            // The inbound job's path is the out folder the export just filled, so the same files
            // pass through the stock change import.
            Support.AddJob("IFI_StockChange", "INB", dir + "out/", "IFI_StockChange");
            Support.RunInbound(dir, "IFI_StockChange");
            using var db = Support.Db("Staging");
            // All five SKUs arrive in InStockChange.
            Assert.Equal(new[] { "I1", "I2", "I3", "I4", "I5" }, db.Query<string>("SELECT MerchantSku FROM InStockChange ORDER BY MerchantSku"));
        }

        [Fact]
        public void GetStockDCMStar_stages_the_days_sales_of_open_stores_and_items_and_issues_them_from_stock()
        {
            SalesSetup();
            // Sales 1 and 2 are the open store and open item on the requested date. Sale 3 is at
            // store 001002, 4 sells the blocked I2, 5 is on the next day, and 6 comes from the
            // second server.
            Sale(14331, "001001", "2026-12-01", "1", "1", "I1", 2);
            Sale(14331, "001001", "2026-12-01", "2", "1", "I1", 3);
            Sale(14331, "001002", "2026-12-01", "3", "1", "I1", 4);
            Sale(14331, "001001", "2026-12-01", "4", "1", "I2", 5);
            Sale(14331, "001001", "2026-12-02", "5", "1", "I1", 6);
            Sale(14332, "001001", "2026-12-01", "6", "2", "I1", 1.5m);
            var dir = Support.TempDir();

            // The date argument selects the day whose sales are staged.
            Support.RunOutbound(dir, "GetStockDCMStar", storedProcedure: "SP_GET_SALES_ETON", args: "2026-12-01");

            using var staging = Support.Db("Staging");
            // Only transactions 1, 2 and 6 are staged: the other store, the blocked item and the
            // later date are dropped.
            Assert.Equal(new[] { "1", "2", "6" }, staging.Query<string>("SELECT TranNo FROM Sumd11 ORDER BY TranNo"));
            Assert.All(staging.Query<string>("SELECT UpdateFlg FROM Sumd11"), f => Assert.Equal("Y", f));
            using var inventory = Support.Db("Inventory");
            var issues = inventory.Query<(string StoreCode, string ItemCode, string UOM, string LotNo, decimal Qtty)>(
                "SELECT StoreCode, ItemCode, UOM, LotNo, Qtty FROM XUAT_KHO ORDER BY Qtty").ToList();
            // Transactions 1 and 2 (2 plus 3) come out as one issue of 5, and transaction 6 as one
            // of 1.5. All are for 001001 and I1 in EA.
            Assert.Equal(new[] { 1.5m, 5m }, issues.Select(i => i.Qtty));
            Assert.All(issues, i => Assert.Equal(("001001", "I1", "EA"), (i.StoreCode, i.ItemCode, i.UOM)));
            // Each issue gets a lot number of NEC followed by fifteen digits.
            Assert.All(issues, i => Assert.Matches("^NEC[0-9]{15}$", i.LotNo));
        }

        [Fact]
        public void GetELDEVOSales_copies_each_servers_oldest_open_date_and_leaves_a_date_without_sales_open()
        {
            SalesSetup();
            // Dates are kept per server. The first server has two open dates and an older one
            // already marked Y, and the second server has one open date with no sales.
            Execute("Staging", @"INSERT INTO HouseKeepDate (EntryDate, VMPSET, UpdateFlg) VALUES
                ('2026-12-01', '127.0.0.1,14331', 'N'), ('2026-12-02', '127.0.0.1,14331', 'N'), ('2026-11-30', '127.0.0.1,14331', 'Y'), ('2026-12-05', '127.0.0.1,14332', 'N')");
            Sale(14331, "001001", "2026-12-01", "1", "1", "I1", 2);
            Sale(14331, "001002", "2026-12-01", "2", "1", "I1", 2);
            // A voided sale on the open date, which is not copied.
            Sale(14331, "001001", "2026-12-01", "3", "1", "I1", 2, voidFlg: 1);
            Sale(14331, "001001", "2026-12-02", "4", "1", "I1", 2);
            // This sale is on the second server, but on a date that server does not have open.
            Sale(14332, "001001", "2026-12-01", "5", "1", "I1", 2);
            var dir = Support.TempDir();

            Support.RunOutbound(dir, "GetELDEVOSales");

            using var db = Support.Db("Staging");
            // Transactions 1 and 2 are copied, including the one at store 001002, which
            // GetStockDCMStar drops. The void, the later date and the second server's sale are not
            // copied.
            Assert.Equal(new[] { "1", "2" }, db.Query<string>("SELECT TranNo FROM Sumd11 ORDER BY TranNo"));
            // Only the first server's oldest open date turns Y and its next open date stays N. The
            // second server's date also stays N, since it had no sales.
            Assert.Equal(new[] { "2026-11-30:Y", "2026-12-01:Y", "2026-12-02:N", "2026-12-05:N" },
                db.Query<string>("SELECT EntryDate + ':' + UpdateFlg FROM HouseKeepDate ORDER BY EntryDate"));
        }

        [Fact]
        public void RunStoreProcuedure_is_true_for_a_procedure_that_returns_a_row_and_false_for_none()
        {
            Support.Clear("M_Offer", "M_OfferSite");
            var dir = Support.TempDir();
            // With both offer tables empty, the procedure returns no row.
            var none = Support.RunOutbound(dir, "RunStoreProcuedure", storedProcedure: "SP_GET_OFFER_ETON");
            Execute("Staging", "INSERT INTO M_Offer (OfferNo, OfferName, OfferType, FromDate, ToDate, LimitQty) VALUES ('O1', 'Offer', 'T', '2020-01-01', '2099-01-01', 1)");
            Execute("Staging", "INSERT INTO M_OfferSite (OfferNo, StoreNo) VALUES ('O1', '1998')");
            var one = Support.RunOutbound(dir, "RunStoreProcuedure", storedProcedure: "SP_GET_OFFER_ETON");

            // No row prints null, while a returned row prints as an object beginning with a brace.
            Assert.Contains("EXEC SP_GET_OFFER_ETON - Result: null", none);
            Assert.Contains("EXEC SP_GET_OFFER_ETON - Result: {", one);
        }

        [Fact]
        public void GetMCHSales_stages_sales_from_the_entry_date_on_and_writes_a_sell_out_file_per_store_and_register()
        {
            SalesSetup();
            Sale(14331, "001001", "2026-12-01", "1", "1", "I1", 2);
            Sale(14331, "001001", "2026-12-03", "2", "2", "I1", 3);
            Sale(14331, "001002", "2026-12-02", "3", "1", "I1", 4);
            Sale(14331, "001001", "2026-11-30", "4", "1", "I1", 5);
            Sale(14331, "001001", "2026-12-01", "5", "1", "I2", 6);
            Sale(14331, "001001", "2026-12-01", "6", "1", "I1", 7, voidFlg: 1);
            var dir = Support.TempDir();
            // The out folder is created before either run.
            Directory.CreateDirectory(dir + "out");
            // A server that cannot be reached after one that answered: nothing is staged and no file is written.
            Support.RunOutbound(dir, "GetMCHSales", storedProcedure: "SP_GET_SELLOUT_ETON", dcmStarPorts: new[] { 14331, 14339 }, args: "2026-12-01");
            Assert.Empty(Directory.GetFiles(dir + "out", "*.json"));

            // With only the reachable server, the job stages sales and writes files.
            Support.RunOutbound(dir, "GetMCHSales", storedProcedure: "SP_GET_SELLOUT_ETON", dcmStarPorts: new[] { 14331 }, args: "2026-12-01");

            var files = Directory.GetFiles(dir + "out", "*.json").Select(Path.GetFileName).OrderBy(x => x).ToArray();
            // File names carry the store code and POS number joined after the first underscore:
            // 001001 with POS 1 gives 0010011.
            Assert.Equal(new[] { "0010011", "0010012", "0010021" }, files.Select(f => f.Split('_')[1]));
            var lines = JsonFiles(dir + "out");
            // Each file holds one line, for transactions 1, 2 and 3. Transaction 4 falls before
            // the entry date, 5 sells the blocked I2 and 6 is void.
            Assert.Equal(new[] { "1", "2", "3" }, lines.Select(l => (string)Assert.Single(l)["TranNo"]));
            // CalendarDay is written day/month/year, name and barcode come from M_Items, and
            // Amount is 2 times 10.
            Assert.Equal(("01/12/2026", "I1", "Rice", "893001", 2m, 20m), ((string)lines[0][0]["CalendarDay"], (string)lines[0][0]["Article"],
                (string)lines[0][0]["Name"], (string)lines[0][0]["Barcode"], (decimal)lines[0][0]["POSQuantity"], (decimal)lines[0][0]["Amount"]));
            using var db = Support.Db("Staging");
            // The staged rows end up flagged Y.
            Assert.Equal(new[] { "1:Y", "2:Y", "3:Y" }, db.Query<string>("SELECT TranNo + ':' + UpdateFlg FROM Sumd11 ORDER BY TranNo"));
        }

        [Fact]
        public void GetSellOutEton_writes_the_sell_out_files_of_rows_already_staged()
        {
            SalesSetup();
            // Three staged rows: two flagged N and one already Y. The N rows share store, date,
            // transaction and POS, and one of them sells I2, which SalesSetup marks blocked.
            Execute("Staging", @"INSERT INTO Sumd11 (RowIndex, StoreCode, EntryDate, TranNo, POSNo, ReceiptNo, ItemCode, SalesUnit, UnitPrice, Qty, Amount, UpdateFlg) VALUES
                (@a, '001001', '2026-12-01', '1', '1', 'R1', 'I1', 'EA', 10, 1, 10, 'N'), (@b, '001001', '2026-12-01', '2', '1', 'R2', 'I1', 'EA', 10, 2, 20, 'Y'),
                (@c, '001001', '2026-12-01', '1', '1', 'R1', 'I2', 'EA', 5, 3, 15, 'N')",
                new { a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid() });
            var dir = Support.TempDir();

            Support.RunOutbound(dir, "GetSellOutEton", storedProcedure: "SP_GET_SELLOUT_ETON");

            // Both N rows land in a single file.
            var lines = Assert.Single(JsonFiles(dir + "out"));
            // The Y row is not exported, while the blocked item I2 is included.
            Assert.Equal(new[] { ("1", "R1", "I1", 1m), ("1", "R1", "I2", 3m) },
                lines.Select(l => ((string)l["TranNo"], (string)l["ReceiptNo"], (string)l["Article"], (decimal)l["POSQuantity"])).OrderBy(l => l.Item3));
            using var db = Support.Db("Staging");
            // No row is left flagged N after the run.
            Assert.Empty(db.Query<string>("SELECT TranNo FROM Sumd11 WHERE UpdateFlg = 'N'"));
        }

        [Fact]
        public void GetOfferEton_uploads_todays_offers_number_of_processed_to_a_file_and_archives_them()
        {
            Support.Clear("M_Offer", "M_OfferBuy", "M_OfferSite");
            // O1X is valid today but for store 1001 alone, which the offer export does not send.
            foreach (var (no, from, to) in new[] { ("O1", "2020-01-01", "2099-01-01"), ("O1X", "2020-01-01", "2099-01-01"), ("O2", "2020-01-01", Today), ("O3", Today, "2099-01-01"), ("O4", "2020-01-01", "2021-01-01") })
            {
                // Every offer gets the same two buy lines, and every offer except O1X gets stores
                // 1998, 1999 and 2001. O2 ends today, O3 starts today and O4 has already ended.
                Execute("Staging", "INSERT INTO M_Offer (OfferNo, OfferName, OfferType, FromDate, ToDate, LimitQty) VALUES (@no, 'Offer ' + @no, 'B', @from, @to, 3)", new { no, from, to });
                Execute("Staging", @"INSERT INTO M_OfferBuy (OfferNo, OfferType, [LineNo], ItemNo, UnitOfMeasure, Quantity, DiscountType, DiscountValue, StepAmount)
                    VALUES (@no, 'B', 1, 'I1', 'EA', 2, 'P', 10, 0), (@no, 'B', 2, 'I2', 'EA', 1, 'A', 5000, 0)", new { no });
                Execute("Staging", no == "O1X" ? "INSERT INTO M_OfferSite (OfferNo, StoreNo) VALUES (@no, '1001')"
                    : "INSERT INTO M_OfferSite (OfferNo, StoreNo) VALUES (@no, '1998'), (@no, '1999'), (@no, '2001')", new { no });
            }
            // Connects to the test SFTP server and empties or creates the upload folder, so only
            // this run's files are listed.
            using var sftp = new SftpClient("127.0.0.1", Support.SftpPort, Support.SftpUser, Support.SftpPass);
            sftp.Connect();
            if (sftp.Exists("upload"))
                foreach (var f in sftp.ListDirectory("upload").Where(f => f.IsRegularFile))
                    sftp.DeleteFile(f.FullName);
            else
                sftp.CreateDirectory("upload");
            var dir = Support.TempDir();
            Directory.CreateDirectory(dir + "out");

            // numberOfProcessed 2 caps the number of offers per file.
            Support.RunOutbound(dir, "GetOfferEton", numberOfProcessed: 2);

            var remote = sftp.ListDirectory("upload").Where(f => f.IsRegularFile).OrderBy(f => f.Name).ToList();
            var offers = remote.Select(f => XDocument.Parse(sftp.ReadAllText(f.FullName)).Root.Elements("Offer").ToArray()).ToArray();
            // The three current offers O1, O2 and O3 go out as a file of two and a file of one. O4
            // and O1X are left out.
            Assert.Equal(new[] { "O1,O2", "O3" }, offers.Select(o => string.Join(",", o.Select(e => (string)e.Element("OfferNo")))));
            // Store numbers are padded to six digits and joined with semicolons. Store 2001 does
            // not appear in the list.
            Assert.Equal("001998;001999", (string)offers[0][0].Element("OfferStore"));
            Assert.Equal(new[] { "I1", "I2" }, offers[0][0].Element("OfferBuy").Elements("Items").Select(e => (string)e.Element("ItemNo")));
            // Local copies are moved to out/archive under the same names as the uploaded files.
            Assert.Empty(Directory.GetFiles(dir + "out", "*.xml"));
            Assert.Equal(remote.Select(f => f.Name), Directory.GetFiles(dir + "out/archive").Select(Path.GetFileName).OrderBy(x => x));
        }
    }
}
