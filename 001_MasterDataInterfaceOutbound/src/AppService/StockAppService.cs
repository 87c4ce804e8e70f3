/*
 * Pulls stock data from the inventory database and from DCMStar servers and turns it into outbound
 * JSON and XML files or inventory postings. GetStockBalanceCrownX and GetStockChangeData each run
 * a stored procedure over a new connection from DapperConnInventory and write one JSON file per
 * store code through FileHelper. GetStockChangeData then totals unprocessed stock changes in SQL
 * and hands them to WriteStockChangeXml, which splits them into XML files of at most max_rows
 * rows. GetStockDCMStar visits each configured server in turn, saves its data in a staging
 * transaction, runs a configured procedure and posts the result to inventory row by row. Most
 * failures are logged and swallowed, but connection opening and some setting reads sit outside the
 * try blocks and throw to the caller.
 */
using Dapper;
using MasterData.Data.EF;
using MasterData.Data.Entities.Dtos.DCMStar;
using MasterData.Data.Entities.Inventory;
using MasterData.Interface.Outbound.AppServices;
using MasterData.Interface.Outbound.Models.Stock;
using MasterData.Utilities.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using File = System.IO.File;
using static Dapper.SqlMapper;

namespace MasterData.Interface.Outbound.AppService
{
    public class StockAppService
    {
        /// <summary>
        /// The configuration is the only state the service holds; every method reads its settings
        /// from it at call time.
        /// </summary>
        private readonly IConfigurationRoot _config;
        public StockAppService(IConfigurationRoot config){
            _config = config;
        }

        /// <summary>
        /// Each get builds a new, unopened connection, so callers must open and dispose it; both
        /// query methods do this with a using block.
        /// </summary>
        public IDbConnection DapperConnInventory
        {
            get
            {
                return new Microsoft.Data.SqlClient.SqlConnection(this._config["ConnectionStrings:InventoryConnectString"]);
            }
        }
              
        /// <summary>
        /// Runs SP_GetStockBalanceCrownX and writes one JSON file per distinct store code with the
        /// CROWNX settings; nothing is returned and failures only reach the log.
        /// </summary>
        public void GetStockBalanceCrownX()
        {
            using (IDbConnection cnn = DapperConnInventory)
            {
                // Open sits outside the try, so a bad connection string or unreachable server
                // throws to the caller instead of being logged.
                cnn.Open();
                try
                {

                    // Dapper's commandTimeout is in seconds, so this allows 300000 seconds.
                    List<StockOutboundXml> data = cnn.Query<StockOutboundXml>("EXEC [dbo].[SP_GetStockBalanceCrownX]", commandType: CommandType.Text, commandTimeout: 300000).ToList();

                    // The full result is serialized into the log, so the log entry grows with the
                    // row count.
                    LoggingHelper.Warn("Result SP_GetStockChanged = " + JsonConvert.SerializeObject(data) );

                    if (data == null) {
                        LoggingHelper.Warn("EXEC SP_GetStockChanged error...");
                    }

                    if (data.Count == 0)
                    {
                        LoggingHelper.Warn("==> Nothing");
                    }

                    // The grouping yields one entry per distinct StoreCode in ascending order;
                    // rows for stores B, A, B give A then B, and B's file holds two rows.
                    if (data.Count > 0)
                    {
                        //Group by StoreCode
                        var ListGroup = (from x in data.Select(x => (new { x.StoreCode }))
                                         group x by new { x.StoreCode } into groups
                                         select groups.OrderBy(o => o.StoreCode).FirstOrDefault()).OrderBy(x => x.StoreCode).ToList();

                        LoggingHelper.Warn("==> StockDaily: " + data.Count);

                        //------------------------------------
                        foreach (var rw in ListGroup)
                        {
                            //Create list per store/doc
                            var result = data.Where(x => x.StoreCode == rw.StoreCode).ToList();

                            // The same three CROWNX settings are passed for every store; only the
                            // JSON payload of that store's rows differs.
                            FileHelper.CreateFileMaster(_config["CROWNX:app_code"], _config["CROWNX:event"], _config["CROWNX:path_local_process"], JsonConvert.SerializeObject(result));
                        }
                    }
                    return;
                }

                catch (Exception ex)
                {
                    // Files already written for earlier stores stay in place when a later store
                    // throws.
                    LoggingHelper.Warn("==> Exception: " + ex.Message.ToString());
                    return;
                }
            }
        }

        /// <summary>
        /// Returns 0 when the first query gives no rows, the XML cannot be written or anything
        /// throws, otherwise 1. It returns 1 even when the aggregate query gives no rows and no XML
        /// is written.
        /// </summary>
        public int GetStockChangeData()
        {
            using (IDbConnection cnn = DapperConnInventory)
            {
                // As above, a failure to open is thrown rather than turned into 0.
                cnn.Open();
                try
                {

                    List<StockOutboundXml> list = cnn.Query<StockOutboundXml>("EXEC [dbo].[SP_GetStockChanged]", commandType: CommandType.Text, commandTimeout: 300000).ToList();

                    LoggingHelper.Warn("Result SP_GetStockChanged = " + JsonConvert.SerializeObject(list));

                    if (list == null) {
                        LoggingHelper.Warn("EXEC SP_GetStockChanged error...");
                        return 0;
                    }

                    if (list.Count == 0)
                    {
                        LoggingHelper.Warn("==> Nothing");
                        // An empty procedure result returns before the aggregate query, so no XML
                        // is produced on that run either.
                        return 0;
                    }

                    if (list.Count > 0)
                    {
                        //Group by StoreCode
                        var ListStoreGroup = (from x in list.Select(x => (new { x.StoreCode }))
                                         group x by new { x.StoreCode } into groups
                                         select groups.OrderBy(o => o.StoreCode).FirstOrDefault()).OrderBy(x => x.StoreCode).ToList();

                        LoggingHelper.Warn("==> StockDaily: " + list.Count);

                        //------------------------------------
                        foreach (var rw in ListStoreGroup)
                        {
                            //Create list per store/doc
                            var result = list.Where(x => x.StoreCode == rw.StoreCode).ToList();

                            FileHelper.CreateFileMaster(_config["CROWNX:app_code"], _config["CROWNX:event"], _config["CROWNX:path_local_process"], JsonConvert.SerializeObject(result));
                        }
                    }

                    // Works only on M_StockChange rows with Status 0. CommitQtty is summed per
                    // store, item and UOM, separately for TypeInOut 'N' into IntQtty and 'X' into
                    // OutQtty, each sum becoming its own row with a fresh GUID; other types are
                    // dropped. Because RowIndex is unique, the middle GROUP BY keeps every row,
                    // and the last SELECT adds IntQtty + OutQtty per key. Example: 'N' quantities
                    // 5 and 3 and an 'X' quantity of 2 for one key give rows 8 and 2, so Qtty is
                    // 10; the X sum is added as stored.
                    var sql = $@"   SELECT [StoreCode],[ItemCode],[UOM],[OnRemQtty],[CommitQtty],[OnSaleQtty],[LotNo],[TypeInOut],[ChgeDate],[Status]
                                        INTO #TEMP_TONKO
                                        FROM M_StockChange (NOLOCK) WHERE [Status] = 0

                                        CREATE TABLE #TON_KHO_TAM(
	                                        [StoreCode] [varchar](6) NULL,
	                                        [ItemCode] [varchar](18) NULL,
	                                        [UOM] [varchar](10) NULL,
	                                        [IntQtty] [decimal](18, 3) NULL,
	                                        [OutQtty] [decimal](18, 3) NULL,
	                                        [RowIndex] [uniqueidentifier] ROWGUIDCOL  NOT NULL,
                                         CONSTRAINT [PK_TON_KHO_TAM] PRIMARY KEY CLUSTERED 
                                        (
	                                        [RowIndex] ASC
                                        )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                        ) ON [PRIMARY]

                                        INSERT INTO #TON_KHO_TAM (StoreCode, ItemCode, UOM, IntQtty, OutQtty, [RowIndex])
                                        SELECT StoreCode, ItemCode, UOM, SUM(CommitQtty), 0, newid()
                                        FROM #TEMP_TONKO
                                        WHERE [TypeInOut] = 'N'
                                        GROUP BY StoreCode, ItemCode, UOM

                                        INSERT INTO #TON_KHO_TAM (StoreCode, ItemCode, UOM, IntQtty, OutQtty, [RowIndex])
                                        SELECT  StoreCode, ItemCode, UOM, 0, SUM(CommitQtty), newid()
                                        FROM #TEMP_TONKO 
                                        WHERE [TypeInOut] = 'X'
                                        GROUP BY StoreCode, ItemCode, UOM
                                        
                                        SELECT StoreCode, ItemCode, UOM, IntQtty + OutQtty as Qtty
                                        INTO #TEMP_RESULT
                                        FROM #TON_KHO_TAM 
                                        GROUP BY StoreCode, ItemCode, UOM, IntQtty + OutQtty, RowIndex

                                        SELECT StoreCode, ItemCode, UOM, sum(Qtty) Qtty
                                        FROM #TEMP_RESULT
                                        GROUP BY StoreCode, ItemCode, UOM;
                                        
                                        DROP TABLE #TEMP_RESULT;
                                        DROP TABLE #TON_KHO_TAM;
                                        DROP TABLE #TEMP_TONKO;
                                        ";

                    // This batch has its own timeout of 36000 seconds; its rows fill only
                    // StoreCode, ItemCode, UOM and Qtty.
                    List<StockOutboundXml> data = cnn.Query<StockOutboundXml>(sql, commandType: CommandType.Text, commandTimeout: 36000).ToList();

                    // For a non-empty list WriteStockChangeXml returns 0 only when it throws, so
                    // this branch is the failure path.
                    if (data.Count > 0 && WriteStockChangeXml(data) == 0)
                    {
                        return 0;
                    }

                    return 1;
                }

                catch (Exception ex)
                {
                    // A missing or non-numeric max_rows thrown out of WriteStockChangeXml also
                    // ends up here as 0.
                    LoggingHelper.Warn("Exception GetStockChange: " + ex.Message.ToString());
                    return 0;
                }
            }
        }

        /// <summary>
        /// Writes the totals as XML files of at most max_rows rows each and returns a non-zero
        /// count when at least one file is written, 0 for an empty list or on an exception.
        /// </summary>
        private int WriteStockChangeXml(List<StockOutboundXml> lstObj)
        {
            
            int rs = 0;

            // This parse runs before the try, so a missing or non-numeric setting escapes this
            // method instead of returning 0.
            int maxrows = int.Parse(_config["XmlConfig:max_rows"].ToString());

            // Columns are added without a type, so every column holds strings.
            DataTable dt = new DataTable("StockChange");
            dt.Columns.Add("Mandt");
            dt.Columns.Add("WarehouseCode");
            dt.Columns.Add("MerchantCode");
            dt.Columns.Add("MerchantSku");
            dt.Columns.Add("Quantity");
            dt.Columns.Add("UOM");

            try
            {
                
                if (lstObj.Count > 0)
                {   
                    int cnt = 0;
                    string file_name = _config["XmlConfig:file_name"];

                    // Ordering by StoreCode keeps a store's rows together, though one batch can
                    // span two stores.
                    foreach (var x in lstObj.OrderBy(x => x.StoreCode))
                    {
                        DataRow dr = dt.NewRow();
                        // Mandt and MerchantCode are the same constants on every row.
                        dr["Mandt"] = "800_C";
                        dr["WarehouseCode"] = x.StoreCode.ToString();
                        dr["MerchantCode"] = "20";
                        // A null ItemCode or UOM throws here and the method returns 0, after any
                        // earlier batches were already written.
                        dr["MerchantSku"] = x.ItemCode.Trim();
                        dr["Quantity"] = x.Qtty;
                        dr["UOM"] = x.UOM.Trim();
                        dt.Rows.Add(dr);

                        // cnt counts the rows before the one just added, so a file is written when
                        // that row makes max_rows rows. With max_rows = 2, row 1 raises cnt to 1,
                        // and row 2 triggers a file of 2 rows.
                        if(cnt + 1 == maxrows && dt.Rows.Count > 0){
		                    // Full batches go to the SftpConfig local process path with the
		                    // XmlConfig naming settings.
		                    Console.WriteLine("Created: " + XmlHelper.WriteXmlFromObject(file_name, _config["SftpConfig:path_local_process"], dt, _config["XmlConfig:name"], _config["XmlConfig:namespace"], _config["XmlConfig:table_name"], _config["XmlConfig:prefix"]));

		                    // Clear removes only the rows, keeping the columns for the next batch.
		                    dt.Clear();
		                    cnt = 0;
                            rs = rs + 1;
                            Thread.Sleep(100);
	                    }
                        else {
		                    cnt = cnt + 1;
	                    }
                    }
                    // Rows left after the last full batch go to one final file. With max_rows = 2
                    // and 7 rows, the files hold 2, 2, 2 and 1 rows.
                    if (dt.Rows.Count > 0)
	                {
		                Console.WriteLine("Created: " + XmlHelper.WriteXmlFromObject(file_name, _config["SftpConfig:path_local_process"], dt, _config["XmlConfig:name"], _config["XmlConfig:namespace"], _config["XmlConfig:table_name"], _config["XmlConfig:prefix"]));
		                // The final file sets rs to 1 rather than adding to it, so the result is
		                // not a file count; the caller only tests it against 0.
		                rs = 1;
	                }
                    // The logged number is the input row count, not the number of files.
                    LoggingHelper.Warn("Updated Status Xml: " + lstObj.Count + " rows");
                }

                return rs;
            }
            catch (Exception ex) {
                LoggingHelper.Warn("Exception WriteStockChangeXml: " + ex.Message.ToString());
                return 0;
            }

        }

        /// <summary>
        /// Fetches data for entryDate from each configured DCMStar server, stores it in staging,
        /// runs the configured procedure and posts its rows to inventory.
        /// </summary>
        public async Task GetStockDCMStar(string entryDate)
        {
           
            // Read before the try, so a missing stored_procedure setting throws to the caller.
            string stored =  _config["AppSetting:stored_procedure"].ToString();

            List<MasterData.Data.Entities.Staging.DCMStar.SalesEton> SalesOutLst = new List<MasterData.Data.Entities.Staging.DCMStar.SalesEton>();

            try
            {

                DCMStarAppService DCMStarApp = new DCMStarAppService(_config);

                // One staging context serves the whole run; each server's transaction begins on it
                // in turn.
                using (var stagingContext = new StagingDbContext()){
                
                    // Every blocked-free item code is sent, each once.
                    List<MasterData.Data.Entities.Staging.DCMStar.MItems> Items = stagingContext.MItems.FromSqlRaw("SELECT ItemCode FROM M_Items (Nolock) WHERE Blocked = 0 GROUP BY ItemCode").ToList();
  
                    //Group by store code
                    string[] servers = _config["DCMStar:server"].ToString().Split(";");

                    foreach (string srv in servers)
                    {
                        // Servers are fetched one after another, each with the same item code list
                        // and SET value; this await sits outside the inner try, so its failure
                        // ends the loop for all remaining servers.
                        var sumd11 = await DCMStarApp.GetSumd11ByStore(srv, entryDate, Items.Select(x => x.ItemCode).ToList(), _config["AppSetting:SET"]);
                       
                        // A server that returns no rows gets no transaction and nothing is written
                        // for it.
                        if(sumd11.Count > 0)
                        {
                            using (var transaction = stagingContext.Database.BeginTransaction())
                            {
                                try
                                {
                                    // When Sumd11Save returns false the procedure is skipped, yet
                                    // the transaction is still committed below.
                                    if(MasterData.Data.EF.CUD.StagingService.Sumd11Save(stagingContext, sumd11))
                                    {
                                        //Sales Out
                                        var batchJob =  DateTime.Now.ToString("yyMMddHHmmssfff");
                                
                                        // The procedure name is concatenated into the SQL while
                                        // batchJob is bound through the {0} placeholder.
                                        SalesOutLst = stagingContext.SalesEton
                                                .FromSqlRaw("EXEC " + stored + " {0}", batchJob).ToList();
                                     
                                        LoggingHelper.Warn("==> " + srv + " EXEC " + stored + " ==> " + SalesOutLst.Count().ToString() + " result");
                                       
                                        //Insert into Inventory
                                        
                                        if (SalesOutLst.Count > 0)
                                        {
                                            //Group by StoreCode
                                            var ListStoreGroup = (from x in SalesOutLst.Select(x => (new { x.StoreCode }))
                                                                group x by new { x.StoreCode } into groups
                                                                select groups.OrderBy(o => o.StoreCode).FirstOrDefault()).OrderBy(x => x.StoreCode).ToList();

                                            // Same distinct, ascending store grouping as in the
                                            // query methods, applied to the procedure's rows.
                                            foreach (var rw in ListStoreGroup)
                                            {
                                                    //Create list per store/doc
                                                    var resultstoreByH = SalesOutLst.Where(x => x.StoreCode == rw.StoreCode).Select(x => new  XUAT_KHO {
                                                        LotNo = "NEC" + x.Batch, 
                                                        StoreCode = rw.StoreCode, 
                                                        ItemCode = x.ItemCode, 
                                                        UOM = x.Uom, 
                                                        Qtty = x.Quantity, 
                                                        ChgeDate = DateTime.Now
                                                    }).ToList();

                                                    //end list
                                                    if(resultstoreByH.Count > 0)
                                                    {
                                                        foreach(var hr in resultstoreByH)
                                                        {
                                                            // Rows are saved one at a time; a false result only
                                                            // skips the log line and the loop goes on.
                                                            if(MasterData.Data.EF.CUD.InventoryService.Xuat_Kho_Save(hr)) {
                                                            LoggingHelper.Warn("==> Processed: " + JsonConvert.SerializeObject(hr));}
                                                            // The pause runs after every row, so 50 rows add
                                                            // about 5 seconds.
                                                            Thread.Sleep(100);
                                                        }
                                                    
                                                    }
                                            }
                                        }

                                    }

                                    // Commits whatever ran on stagingContext for this server
                                    // before moving to the next one.
                                    transaction.Commit();

                                    LoggingHelper.Warn("==> Commit");

                                }
                                catch (Exception ex)
                                {
                                    LoggingHelper.Warn("GetStockDCMStar Exception: " + ex.Message.ToString());

                                    // The rollback covers only this server's transaction; the loop
                                    // continues with the next server.
                                    transaction.Rollback();
                                } 
                            }     
                        }
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-server transactions, such as the item query,
                // the server fetch or a missing DCMStar:server setting; the method then simply
                // returns.
                LoggingHelper.Warn("GetStockDCMStar Exception" + ex.Message.ToString());
        
            }

        }
    }
}
