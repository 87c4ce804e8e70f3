/*
 * Collects sales lines for unblocked item codes from each configured store server and stages them.
 * It then runs a configured stored procedure and writes its sell-out rows as one JSON file per
 * store and POS. It also builds offer XML files in batches and hands them to an SFTP upload
 * helper. The only state shared by the methods is the injected configuration, which is read again
 * on every call. In GetMCHSales, every server is staged in one transaction before the file step,
 * and only then is the transaction committed.
 */
using Dapper;
using MasterData.Data.EF;
using MasterData.Data.EF.CUD;
using MasterData.Data.Entities.Dtos.DCMStar;
using MasterData.Data.Entities.Staging.DCMStar;
using MasterData.Interface.Outbound.Models.ETON;
using MasterData.Utilities.Helpers;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Dapper.SqlMapper;

namespace MasterData.Interface.Outbound.AppServices
{
    /// <summary>
    /// Every path, connection string, procedure name and batch size comes from configuration keys
    /// read at call time, so a changed setting takes effect on the next run without a new instance.
    /// </summary>
    public class EtonAppService
    {
        private readonly IConfigurationRoot _config;
        public EtonAppService(IConfigurationRoot config)
        {
            _config = config;
        }

        #region method GetMCHSales
        /// <summary>
        /// Fetches the non-voided sales lines of one server from entryDate onward for the given
        /// item codes. It returns an empty list when the query fails, because the exception is
        /// logged rather than rethrown.
        /// </summary>
        private async Task<List<Sumd11>> GetSumd11ByItems(string srv, string entryDate, List<string> Items)
        {
            List<Sumd11> lstData = new List<Sumd11>();
            // The configured value is appended straight after "Server=" + srv, so it has to begin
            // with the separator and hold the rest of the settings.
            string sqlConnString = "Server=" + srv + _config["ConnectionStrings:DCMStarConnectString"];
            using (IDbConnection conn = new SqlConnection(sqlConnString))
            {
                conn.Open();
                try
                {
                    string query = @"SELECT [StoreCode],[EntryDate],[TranNo],[POSNo],[ReceiptNo],[TranDate],[TranTime],[BusinessDay],[StaffNo],[Returned],[TranID],[OpeName],[UnitPrice],[Qty],[Amount]
                                    ,[WeighedItemCode],[SalesUnit],[Scale Qty] AS ScaleQty,[ScaleName],[PLUCode],[PLUCodePadding],[ItemCode],[OldUnitPrice],[DeptCode],[LdCode],[MdCode],[SdCode],[Commission],[DscAmount],[TaxDivision]
                                    ,[Tax],[TaxRefType],[TaxCode1] FROM [dbo].[SUMD11] (NOLOCK) WHERE VoidFlg = 0 AND [EntryDate] >= @entryDate AND ItemCode IN @Items ";
                    // Dapper expands the Items list into one parameter per code for the IN clause;
                    // SQL Server takes at most 2100 parameters, so the codes go in batches of 2000.
                    // The timeout of 3600 is in seconds, which is one hour.
                    var result = new List<dynamic>();
                    foreach (var batch in Items.Chunk(2000))
                        result.AddRange(await conn.QueryAsync<dynamic>(query, new { entryDate = entryDate, Items = batch }, commandTimeout: 3600));

                    // The list is assigned only after every batch has returned. If the second
                    // batch throws, the rows from the first are dropped and the method returns an
                    // empty list. Each mapped row gets UpdateFlg "N", the local time and its own
                    // new Guid.
                    lstData = result.Select(x => new Sumd11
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
                        RowIndex = Guid.NewGuid()
                    }).ToList();
                }
                catch (Exception ex)
                {
                    // Only the message is logged. The caller cannot tell a failed query from a
                    // server with no matching rows, because both return an empty list.
                    LoggingHelper.Warn(ex.Message.ToString());
                }

                conn.Close();
                // The count is logged for each server, including zero, which gives one log line
                // per server in GetMCHSales.
                LoggingHelper.Warn("Server: " + srv + " ==> Selected: " + lstData.Count().ToString() + " rows");
            }

            return lstData;
        }

        /// <summary>
        /// Stages the sales of every server and produces the sell-out files in a single EF
        /// transaction. entryDate is passed as a string and compared with &gt;= in SQL, so its
        /// format has to be one the server can convert.
        /// </summary>
        public async Task GetMCHSales(string entryDate)
        {
            using (var dbcontext = new StagingDbContext())
            {
                using (IDbContextTransaction transaction = dbcontext.Database.BeginTransaction())
                {
                    try
                    {
                        // GROUP BY makes each unblocked item code appear once, so no code is sent
                        // twice in the IN batches below.
                        List<MItems> Items = dbcontext.MItems.FromSqlRaw("SELECT ItemCode FROM M_Items (NOLOCK) WHERE Blocked = 0 GROUP BY ItemCode").ToList();

                        // The server names are separated by ";". A missing key makes Split throw,
                        // and that exception is caught below, where the transaction is rolled
                        // back.
                        string[] servers = _config["DCMStar:server"].Split(';');

                        // The batch id is the local time to milliseconds. For example, 5 Jan 2024
                        // 15:15:22.456 gives "240105151522456". It is passed to the stored
                        // procedure and prefixes each file name.
                        string batchJob = DateTime.Now.ToString("yyMMddHHmmssfff");
                        if (servers.Count() > 0)
                        {
                            //Query Sumd11 từng server Top
                            foreach (var srv in servers)
                            {
                                //GetSumd11 theo Item code tránh tải data ở server lớn
                                List<Sumd11> sumd11 = await GetSumd11ByItems(srv, entryDate, Items.Select(x => x.ItemCode).ToList());

                                // The files are generated once, after every server has been saved.
                                StagingService.Sumd11Save(dbcontext, sumd11);

                                // A fixed 150 ms pause between servers, so ten servers add 1.5
                                // seconds.
                                Thread.Sleep(150);
                            }
                            // This runs inside the open transaction on the same context, so the
                            // stored procedure can read the rows just staged even though they are
                            // not committed yet.
                            CreateFileSellOutEton(dbcontext, batchJob);
                        }
                        else
                        {
                            CreateFileSellOutEton(dbcontext,batchJob);
                        }

                        // The commit happens only after every server has been saved and the files
                        // written, so an exception on any server rolls back all staged rows before
                        // any file is written.
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Any exception from loading items, staging a server or creating files
                        // lands here. Files already written by CreateFileSellOutEton stay on disk
                        // even though the rows are rolled back.
                        LoggingHelper.Warn("SaveSumd11 Exception: " + ex.Message.ToString());
                        transaction.Rollback();
                    }
                }
            }
        }
        #endregion

        #region method GetSellOutEton
        /// <summary>
        /// Recreates the sell-out files from whatever the stored procedure returns, with a fresh
        /// batch id. Nothing is staged, no transaction is opened, and failures are only logged.
        /// </summary>
        public void GetSellOutEton()
        {
            try
            {
                using (var dbcontext = new StagingDbContext())
                {
                    CreateFileSellOutEton(dbcontext, DateTime.Now.ToString("yyMMddHHmmssfff"));
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.Warn("GetSellOutEton Exception: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Runs the configured stored procedure for batchJob, groups its rows by store and then by
        /// POS, each in ascending order, and writes one JSON file per pair. It returns how many
        /// files FileHelper reported as created.
        /// </summary>
        private int CreateFileSellOutEton(StagingDbContext stagingContext, string batchJob)
        {
            // A missing key makes ToString throw a NullReferenceException, which reaches the
            // caller's catch.
            var stored = _config["AppSetting:stored_procedure"].ToString();
            var path_process = _config["SftpConfig:path_local_process"].ToString();

            int total_file = 0;

            // batchJob is bound through the {0} placeholder as a parameter, but the procedure name
            // is concatenated into the SQL text. AsNoTracking keeps the result rows out of the
            // change tracker of the shared context.
            var lstSellOut = stagingContext.SellOutEton.FromSqlRaw("EXEC " + stored + " {0}", batchJob).AsNoTracking().ToList();

            LoggingHelper.Warn("==> EXEC " + stored + " ==> " + lstSellOut.Count().ToString() + " result");
            if (lstSellOut.Count > 0)
            {
                // Yields each distinct store code once, sorted, so the files are produced store by
                // store in a stable order.
                var lstStore = lstSellOut.Select(x => new
                {
                    StoreCode = x.StoreCode

                })
                .GroupBy(x => new { StoreCode = x.StoreCode })
                .Select(x =>
                {
                    return new
                    {
                        StoreCode = x.Key.StoreCode
                    };

                }).OrderBy(x => x.StoreCode).ToList();

                foreach (var s in lstStore)
                {
                    // The rows of one store are filtered again for each POS below, so each row is
                    // scanned once per store and once per POS.
                    List<SellOutEton> sells = lstSellOut.Where(x => x.StoreCode == s.StoreCode).ToList();

                    var lstPos = sells.Select(x => new
                    {
                        PosNo = x.PosNo

                    })
                         .GroupBy(x => new { PosNo = x.PosNo })
                         .Select(x =>
                         {
                             return new
                             {
                                 PosNo = x.Key.PosNo
                             };
                         }).OrderBy(x => x.PosNo).ToList();

                    foreach (var p in lstPos)
                    {
                        // CalendarDay uses day/month/year. For example, an EntryDate of 5 Jan 2024
                        // becomes "05/01/2024".
                        var itemSelect = sells.Where(x => x.PosNo == p.PosNo).Select(x => new RalneNiaEtonModel
                        {
                            CalendarDay = x.EntryDate.ToString("dd/MM/yyyy"),
                            TranNo = x.TranNo,
                            TranTime = x.TranTime,
                            ReceiptNo = x.ReceiptNo,
                            Brand = x.Brand,
                            Article = x.ItemCode,
                            Uom = x.Uom,
                            Name = x.ItemName,
                            Barcode = x.Barcode,
                            POSQuantity = x.Quantity,
                            Price = x.UnitPrice,
                            Amount = x.TotalAmount
                        }).ToList();

                        // The file key is the store code followed directly by the POS number, with
                        // no separator. The counter rises only when the helper returns true, so
                        // files that failed are not counted.
                        if (itemSelect.Count > 0 && FileHelper.CreateFileMaster(batchJob, s.StoreCode.ToString() + p.PosNo.ToString(), path_process, JsonConvert.SerializeObject(itemSelect)))
                        {
                            total_file = total_file + 1;
                        }

                        // A 50 ms pause after each POS file, so 40 files add two seconds.
                        Thread.Sleep(50);
                    }
                }
            }

            // The total is logged even when the procedure returned no rows, in which case it is 0.
            LoggingHelper.Warn("==> Created " + total_file.ToString() + " file");

            return total_file;
        }
        #endregion

        #region method GetOfferEton
        /// <summary>
        /// Reads the offer headers, and for each distinct offer number and type loads its buy lines
        /// and its sites among the two listed store numbers. It collects the offers into lists of
        /// number_of_processed entries and writes each list through CreateXmlOfferEton. One
        /// connection is shared by all queries, and any exception ends the whole run after logging.
        /// </summary>
        public async Task GetOfferEton()
        {
            using (IDbConnection conn = new SqlConnection(_config["ConnectionStrings:StagingConnectString"]))
            {
                conn.Open();
                try
                {
                    int total_file = 0;

                    List<OfferEton> lstData = new List<OfferEton>();

                    string query = @"EXEC SP_GET_OFFER_ETON ";
                    // The empty anonymous object sends no parameters. The rows are dynamic, so a
                    // column the procedure does not return only fails when it is read.
                    var result = await conn.QueryAsync(query, new { }, commandTimeout: 3600);

                    // One header is built per result row, and the offer loop below looks these up
                    // by OfferNo.
                    var offerHeader = result.Select(x => new OfferHeader
                    {
                        OfferNo = x.OfferNo,
                        OfferName = x.OfferName,
                        OfferType = x.OfferType,
                        FromDate = x.FromDate,
                        ToDate = x.ToDate,
                        LimitQty = x.LimitQty
                    }).ToList();

                    // Each distinct OfferNo/OfferType pair is kept once and sorted by OfferNo, so
                    // offers reach the files in that order.
                    var lstOffer = result
                    .Select(x => new
                    {
                        OfferNo = x.OfferNo,
                        OfferType = x.OfferType,

                    })
                    .GroupBy(x => new { OfferNo = x.OfferNo, OfferType = x.OfferType })
                    .Select(x =>
                    {
                        return new
                        {
                            OfferNo = x.Key.OfferNo,
                            OfferType = x.Key.OfferType,
                        };

                    }).OrderBy(x => x.OfferNo).ToList();

                    if (lstOffer.Count > 0)
                    {
                        int total_offer = 0;

                        foreach (var row in lstOffer)
                        {
                            var offerNo = row.OfferNo;
                            // The buy lines are fetched per offer, which means one round trip per
                            // offer plus one more for its stores.
                            var offerBuy = await conn.QueryAsync(@"EXEC SP_GET_OFFERBUY_ETON @OfferNo, @OfferType", new { OfferNo = offerNo, OfferType = row.OfferType }, commandTimeout: 3600);

                            query = @" SELECT [OfferNo], [StoreNo] FROM [dbo].[M_OfferSite] (NOLOCK) WHERE [StoreNo] IN ('1998','1999') AND [OfferNo] = @offerNo ";
                            var stores = await conn.QueryAsync<dynamic>(query, new { offerNo = offerNo }, commandTimeout: 3600);

                            var offerStores = stores.Select(x => new OfferSite
                            {
                                StoreNo = x.StoreNo
                            }).ToList();

                            var storeEton = new List<string>();
                            foreach (var s in offerStores)
                            {
                                // The two-character "00" prefix is added to the store number as
                                // stored, with no other padding.
                                storeEton.Add("00" + s.StoreNo);
                            }

                            string formatStore = "";
                            // Several stores are joined with ";", for example "001998;001999". An
                            // offer with neither store is not exported.
                            if (storeEton.Count == 0)
                            {
                                continue;
                            }
                            if (storeEton.Count > 1)
                            {
                                formatStore = string.Join(";", storeEton);
                            }
                            else
                            {
                                formatStore = storeEton[0].ToString();
                            }

                            // SingleOrDefault throws when two header rows share an OfferNo, for
                            // example one offer listed with two types. That sends the run to the
                            // catch below and stops the remaining offers. If no header matches,
                            // offerH is null and the reads below throw.
                            var offerH = offerHeader.Where(x => x.OfferNo == offerNo).SingleOrDefault();
                            OfferBuy offerB = new OfferBuy
                            {
                                Items = offerBuy.Select(x => new OfferItems
                                {
                                    LineNo = x.LineNo,
                                    ItemNo = x.ItemNo,
                                    UnitOfMeasure = x.UnitOfMeasure,
                                    Quantity = x.Quantity,
                                    DiscountType = x.DiscountType,
                                    DiscountValue = x.DiscountValue,
                                    StepAmount = x.StepAmount,
                                }).ToList()
                            };

                            lstData.Add(new OfferEton()
                            {
                                OfferNo = offerH.OfferNo,
                                OfferName = offerH.OfferName,
                                OfferType = offerH.OfferType,
                                FromDate = offerH.FromDate,
                                ToDate = offerH.ToDate,
                                LimitQty = offerH.LimitQty,
                                OfferBuy = offerB,
                                OfferStore = formatStore
                            });

                            // The counter holds the offers before this one, so each file holds
                            // number_of_processed offers. With 100, the flush happens on the
                            // 100th offer. Only a file that CreateXmlOfferEton wrote is counted.
                            if (total_offer + 1 == int.Parse(_config["AppSetting:number_of_processed"].ToString()))
                            {
                                // The full list is written, and then the list and the counter are
                                // reset whatever the outcome, so a failed file drops its offers
                                // from the run.
                                if (CreateXmlOfferEton(lstData))
                                {
                                    total_file = total_file + 1;
                                }
                                total_offer = 0;
                                lstData.Clear();

                                // A 500 ms pause after each full file, so a run of 1,000 offers in
                                // lists of 100 pauses for five seconds.
                                Thread.Sleep(500);
                            }
                            else
                            {
                                total_offer = total_offer + 1;
                            }
                        }

                        // The remaining offers are written after the loop; an empty list is no file.
                        if (lstData.Count > 0 && CreateXmlOfferEton(lstData))
                        {
                            total_file = total_file + 1;
                        }

                        LoggingHelper.Warn("Created " + total_file.ToString() + " file");
                    }
                }
                catch (Exception ex)
                {
                    // Files flushed before the exception stay written. Offers still in lstData are
                    // not written.
                    LoggingHelper.Warn("GetOffer Exception" + ex.Message.ToString());
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Wraps the offers under an "Offer" property so that the XML conversion turns each one
        /// into a repeated Offer element under the root named by XmlConfig:name. It saves the
        /// document and calls the upload helper for the host OS. It returns false only when
        /// something throws, and true for an empty list, in which case nothing is written.
        /// </summary>
        public bool CreateXmlOfferEton(List<OfferEton> lstData)
        {
            try
            {
                if (lstData.Count > 0)
                {
                    string node = "Offer";
                    int YYMMDDHHMMSS = 0;

                    string path_file_name = _config["SftpConfig:path_local_process"].ToString()
                    + _config["XmlConfig:file_name"].ToString() + DateTime.Now.ToString("yyyyMMdd");

                    // Without the wrapping object, DeserializeXmlNode would have no property name
                    // for the array items, so the wrapper supplies one element name for every
                    // offer.
                    string json = "{\"" + node + "\":" + Newtonsoft.Json.JsonConvert.SerializeObject(lstData) + "}";
                  
                     var xd = Newtonsoft.Json.JsonConvert.DeserializeXmlNode(json, _config["XmlConfig:name"].ToString());
                    // The name has the form file_name + yyyyMMdd + "_" + HHmmssfff + "0.xml", for
                    // example "..._20240105_1515224560.xml".
                    xd.Save(path_file_name + "_" + DateTime.Now.ToString("HHmmssfff") + YYMMDDHHMMSS.ToString() + ".xml");
                  

                    // The comparison is case-insensitive, so "win", "Win" and "WIN" choose the
                    // Windows upload, and any other value, including an empty one, chooses Linux.
                    if (_config["SftpConfig:os"].ToString().ToUpper() != "WIN")
                    {
                        SfptHelper.UploadSftpLinux(_config["SftpConfig:path_local_process"].ToString(), _config["SftpConfig:path_sftp_process"].ToString(),
                        _config["SftpConfig:path_local_archive"].ToString(), _config["SftpConfig:file_extension"].ToString());
                    }
                    else
                    {
                        SfptHelper.UploadSftpWIN(_config["SftpConfig:path_local_process"].ToString(), _config["SftpConfig:path_sftp_process"].ToString(),
                        _config["SftpConfig:path_local_archive"].ToString(), _config["SftpConfig:file_extension"].ToString());
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LoggingHelper.Warn("CreateXmlOfferEton Exception: " + ex.Message.ToString());
                // A failed upload also returns false, even though the XML file has already been
                // saved locally.
                return false;
            }
        }
        #endregion
    }
}
