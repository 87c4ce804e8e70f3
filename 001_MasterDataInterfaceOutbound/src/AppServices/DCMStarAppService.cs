/*
 * Copies transaction detail rows from point-of-sale database servers into the staging database,
 * and runs staging stored procedures by name. GetELDEVOSales drives the copy. It reads the
 * unblocked item codes, then for each configured server it takes the oldest pending housekeeping
 * date, pulls matching SUMD11 rows through GetSumd11ByItems, saves them with StagingService and
 * flags the date as done. All of that work happens inside one staging transaction.
 * GetSumd11ByStore is a separate entry point that also limits rows to the stores returned by
 * GetStoresOnline.
 */
using Dapper;
using Newtonsoft.Json;
using MasterData.Data.Entities.Staging.DCMStar;
using MasterData.Data.EF;
using MasterData.Data.EF.CUD;
using MasterData.Data.Entities.Dtos.DCMStar;
using MasterData.Interface.Outbound.Models;
using MasterData.Utilities.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MasterData.Interface.Outbound.AppServices
{
    /// <summary>
    /// Holds only the configuration; every query opens its own connection, so no other state is
    /// kept between calls.
    /// </summary>
    public class DCMStarAppService
    {
        private readonly IConfigurationRoot _config;
        /// <summary>
        /// Each access builds a new, unopened connection, and callers wrap it in a using block so
        /// it is disposed after one query.
        /// </summary>
        private IDbConnection DapperConnDCMStar => new Microsoft.Data.SqlClient.SqlConnection(_config["ConnectionStrings:DCMStarConnectString"]);
        private IDbConnection DapperConnInventory => new Microsoft.Data.SqlClient.SqlConnection(_config["ConnectionStrings:InventoryConnectString"]);
        private IDbConnection DapperConnStaging => new Microsoft.Data.SqlClient.SqlConnection(_config["ConnectionStrings:StagingConnectString"]);
        public DCMStarAppService(IConfigurationRoot config)
        {
            _config = config;
        }

        /// <summary>
        /// Reads SUMD11 rows for one entry date, limited to the given items and to unblocked
        /// stores, and stamps each row's UpdateFlg with SET. Unlike GetSumd11ByItems, it does not
        /// filter on VoidFlg.
        /// </summary>
        public async Task<List<Sumd11>> GetSumd11ByStore(string srv, string entryDate, List<string> Items, string SET)
        {
            List<Sumd11> lstData = new List<Sumd11>();
            List<string> storeItems = GetStoresOnline();
            // The configured DCMStar value is appended directly after the server name, so it has
            // to supply the rest of the connection string after "Server=srv".
            string serverConnectString = "Server=" + srv + _config["ConnectionStrings:DCMStarConnectString"];
            using (IDbConnection conn = new Microsoft.Data.SqlClient.SqlConnection(serverConnectString))
            {
                conn.Open();
                try
                {
                    string sql = @"SELECT [StoreCode],[EntryDate],[TranNo],[POSNo],[ReceiptNo],[TranDate],[TranTime],[BusinessDay],[StaffNo],[Returned],[TranID],[OpeName],[UnitPrice],[Qty],[Amount]
                                    ,[WeighedItemCode],[SalesUnit],[Scale Qty] AS ScaleQty,[ScaleName],[PLUCode],[PLUCodePadding],[ItemCode],[OldUnitPrice],[DeptCode],[LdCode],[MdCode],[SdCode],[Commission],[DscAmount],[TaxDivision]
                                    ,[Tax],[TaxRefType],[TaxCode1] FROM [dbo].[SUMD11] (NOLOCK) WHERE [EntryDate] = @entryDate AND StoreCode IN @store AND ItemCode IN @Items; ";

                    // Dapper expands each list into one parameter per element for the IN clauses.
                    // SQL Server takes at most 2100 parameters, so the items go in batches that
                    // leave room for the date and the stores. The store list comes from
                    // GetStoresOnline, so only rows of unblocked stores are returned.
                    var query = new List<dynamic>();
                    // Worked example: with 99 stores each batch holds 2000 items, so 1 date + 99
                    // stores + 2000 items = 2100 parameters. A list of 5000 items then runs three
                    // queries of 2000, 2000 and 1000 items.
                    foreach (var batch in Items.Chunk(2099 - storeItems.Count))
                        query.AddRange(await conn.QueryAsync(sql, new { entryDate = entryDate, store = storeItems, Items = batch }, commandTimeout: 3600));
                    // CreatedDate is local time and RowIndex is a fresh Guid, so every row read
                    // gets a new key even if the same source row was read before.
                    lstData = query.Select(x => new Sumd11()
                    {
                        StoreCode = x.StoreCode,
                        EntryDate = x.EntryDate,
                        TranNo = x.TranNo,
                        POSNo = x.POSNo,
                        ReceiptNo = x.ReceiptNo,
                        TranDate = x.TranDate,
                        TranTime = x.TranTime,
                        BusinessDay = x.BusinessDay,
                        StaffNo = x.StaffNo,
                        Returned = x.Returned,
                        TranID = x.TranID,
                        OpeName = x.OpeName,
                        UnitPrice = x.UnitPrice,
                        Qty = x.Qty,
                        Amount = x.Amount,
                        WeighedItemCode = x.WeighedItemCode,
                        SalesUnit = x.SalesUnit,
                        ScaleQty = x.ScaleQty,
                        ScaleName = x.ScaleName,
                        PLUCode = x.PLUCode,
                        PLUCodePadding = x.PLUCodePadding,
                        ItemCode = x.ItemCode,
                        OldUnitPrice = x.OldUnitPrice,
                        DeptCode = x.DeptCode,
                        LdCode = x.LdCode,
                        MdCode = x.MdCode,
                        SdCode = x.SdCode,
                        Commission = x.Commission,
                        DscAmount = x.DscAmount,
                        TaxDivision = x.TaxDivision,
                        Tax = x.Tax,
                        TaxRefType = x.TaxRefType,
                        TaxCode1 = x.TaxCode1,
                        UpdateFlg = SET,
                        CreatedDate = DateTime.Now,
                        RowIndex = Guid.NewGuid(),
                    }).ToList();
                }
                catch (Exception ex)
                {
                    // Errors are logged, not rethrown. lstData is only assigned after every batch
                    // succeeds, so a failure in any batch returns an empty list rather than a
                    // partial one.
                    LoggingHelper.Warn(ex.Message.ToString());
                }
                conn.Close();
            }
            // The count is logged on failure too, where it reads 0.
            LoggingHelper.Warn("==> Selected: " + lstData.Count().ToString() + " rows");
            return lstData;
        }

        /// <summary>
        /// Returns store codes of unblocked stores, reshaped to "00" plus the last four characters,
        /// e.g. "S0123" becomes "000123". Any failure is logged and returns null instead of a list.
        /// </summary>
        private List<string> GetStoresOnline()
        {
            try
            {
                using (IDbConnection dbContext = DapperConnInventory)
                {
                    string sql = "SELECT '00' + right(StoreCode,4) AS StoreCode, StoreName, PriceList FROM [M_Store] (NOLOCK) WHERE Blocked = 0; ";
                    // Dapper opens the closed connection for this query and closes it again
                    // afterwards.
                    var query = dbContext.Query<Store>(sql, commandTimeout: 3600).ToList();
                    return query.Select(x => x.StoreCode).ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.Warn("GetStoresOnline Exception: " + ex.Message.ToString());
                return null;
            }
        }
        /// <summary>
        /// Reads non-voided SUMD11 rows for one entry date and the given items across all stores on
        /// the server. Every row gets UpdateFlg "N".
        /// </summary>
        private async Task<List<Sumd11>> GetSumd11ByItems(string srv, string entryDate, List<string> Items)
        {
            List<Sumd11> lstData = new List<Sumd11>();
            string serverConnectString = "Server=" + srv + _config["ConnectionStrings:DCMStarConnectString"];

            using (IDbConnection conn = new Microsoft.Data.SqlClient.SqlConnection(serverConnectString))
            {               
                conn.Open();
                try
                {
                    string sql = @"SELECT [StoreCode],[EntryDate],[TranNo],[POSNo],[ReceiptNo],[TranDate],[TranTime],[BusinessDay],[StaffNo],[Returned],[TranID],[OpeName],[UnitPrice],[Qty],[Amount]
                                    ,[WeighedItemCode],[SalesUnit],[Scale Qty] AS ScaleQty,[ScaleName],[PLUCode],[PLUCodePadding],[ItemCode],[OldUnitPrice],[DeptCode],[LdCode],[MdCode],[SdCode],[Commission],[DscAmount],[TaxDivision]
                                    ,[Tax],[TaxRefType],[TaxCode1] FROM [dbo].[SUMD11] (NOLOCK) WHERE VoidFlg = 0 AND [EntryDate] = @entryDate AND ItemCode IN @Items ";

                    // SQL Server takes at most 2100 parameters, so the items go in batches of 2000.
                    var query = new List<dynamic>();
                    // Worked example: 4500 items run as 2000, 2000 and 500, and each query uses at
                    // most 2001 parameters including the date.
                    foreach (var batch in Items.Chunk(2000))
                        query.AddRange(await conn.QueryAsync(sql, new { entryDate = entryDate, Items = batch }, commandTimeout: 3600));
                    lstData = query.Select(x => new Sumd11()
                    {
                        StoreCode = x.StoreCode,
                        EntryDate = x.EntryDate,
                        TranNo = x.TranNo,
                        POSNo = x.POSNo,
                        ReceiptNo = x.ReceiptNo,
                        TranDate = x.TranDate,
                        TranTime = x.TranTime,
                        BusinessDay = x.BusinessDay,
                        StaffNo = x.StaffNo,
                        Returned = x.Returned,
                        TranID = x.TranID,
                        OpeName = x.OpeName,
                        UnitPrice = x.UnitPrice,
                        Qty = x.Qty,
                        Amount = x.Amount,
                        WeighedItemCode = x.WeighedItemCode,
                        SalesUnit = x.SalesUnit,
                        ScaleQty = x.ScaleQty,
                        ScaleName = x.ScaleName,
                        PLUCode = x.PLUCode,
                        PLUCodePadding = x.PLUCodePadding,
                        ItemCode = x.ItemCode,
                        OldUnitPrice = x.OldUnitPrice,
                        DeptCode = x.DeptCode,
                        LdCode = x.LdCode,
                        MdCode = x.MdCode,
                        SdCode = x.SdCode,
                        Commission = x.Commission,
                        DscAmount = x.DscAmount,
                        TaxDivision = x.TaxDivision,
                        Tax = x.Tax,
                        TaxRefType = x.TaxRefType,
                        TaxCode1 = x.TaxCode1,
                        UpdateFlg = "N",
                        CreatedDate = DateTime.Now,
                        RowIndex = Guid.NewGuid(),
                    }).ToList();
                }
                catch (Exception ex)
                {
                    // As in GetSumd11ByStore, a failure in any batch leaves the result empty, and
                    // the caller treats that as nothing to save.
                    LoggingHelper.Warn(ex.Message.ToString());
                }
                conn.Close();
            }
            LoggingHelper.Warn("Server: " + srv + " ==> Selected: " + lstData.Count().ToString() + " rows");
            return lstData;
        }

        /// <summary>
        /// Returns true once every server has been handled and the transaction is committed.
        /// Returns false after rolling back if anything throws.
        /// </summary>
        public async Task<bool> GetELDEVOSales()
        {
            using (StagingDbContext dbcontext  = new StagingDbContext ())
            {
                // The date flags are saved through this context inside the transaction, so they
                // persist only if the commit after the loop is reached.
                using (var transaction = dbcontext.Database.BeginTransaction())
                {
                    try
                    {
                        // GROUP BY returns each unblocked item code once, so the same code is not
                        // sent twice in the IN lists.
                        List<MItems> Items = dbcontext.MItems.FromSqlRaw("SELECT ItemCode FROM M_Items (NOLOCK) WHERE Blocked = 0 GROUP BY ItemCode").ToList();
                        // The config value lists servers separated by ";". Each entry is used both
                        // as a server name and as the VMPSET key.
                        string[] serverGet = _config["DCMStar:server"].Split(";");
                        if (serverGet.Count() > 0)
                        {
                            //Loop each server
                            foreach (var srv in serverGet)
                            {
                                // Picks only the oldest date still marked "N" for this server,
                                // matched on the trimmed name. A backlog of three pending dates
                                // therefore needs three calls to clear.
                                var dataDate = dbcontext.HouseKeepDate.Where(x => x.VMPSET == srv.Trim() && x.UpdateFlg == "N").OrderBy(x => x.EntryDate).Take(1).FirstOrDefault();
                                LoggingHelper.Warn(JsonConvert.SerializeObject(dataDate));
                                if (dataDate != null)
                                {
                                    List<Sumd11> dataSumd11 = await GetSumd11ByItems(srv, dataDate.EntryDate.ToString(), Items.Select(x => x.ItemCode).ToList());
                                    // The && short-circuits. If no rows came back, Sumd11Save is
                                    // not called and the date stays "N", so the same date is
                                    // picked again on the next call.
                                    if (dataSumd11.Count > 0 && StagingService.Sumd11Save(dbcontext, dataSumd11))
                                    {
                                        dataDate.UpdateFlg = "Y";
                                        // An exception at a later server rolls back this flag and
                                        // the saves made through this context for earlier servers
                                        // as well.
                                        await dbcontext.SaveChangesAsync();
                                    }
                                    // Blocks the thread for 150 ms, and only after a server that
                                    // had a pending date.
                                    Thread.Sleep(150);
                                }
                                dataDate = null;
                                //Next Other Server                    
                            }
                        }
                        // Commits once, after all servers, so every server's work in this call is
                        // kept or discarded together.
                        transaction.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.Warn("SaveSumd11 Exception: " + ex.Message.ToString());
                        transaction.Rollback();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the named procedure on the staging database and reports whether it returned exactly
        /// one row.
        /// </summary>
        public bool RunStoreProcuedure(string procedure)
        {
            using (IDbConnection db = DapperConnStaging)
            {
                db.Open();                
                try
                {
                    // SingleOrDefault gives null when there are no rows, which leads to false.
                    // More than one row throws and is caught as false. The timeout is in seconds.
                    var result = db.Query<TaskSuccess>("EXEC " + procedure, commandTimeout: 300000).SingleOrDefault();
                    LoggingHelper.Warn("RunStoreProcuedure EXEC " + procedure + " - Result: " + JsonConvert.SerializeObject(result));
                    if (result != null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }                    
                }
                catch (Exception ex)
                {
                    // Any exception is logged and reported as false, so callers cannot tell a
                    // failure from an empty result.
                    LoggingHelper.Warn("Exception RunStoreProcuedure: " + ex.Message.ToString());
                    return false;
                }
            }
        }
    }
}
