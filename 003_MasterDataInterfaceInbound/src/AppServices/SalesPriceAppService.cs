/*
 * Loads price records from XML files in a folder into staging tables, then hands them to a stored
 * procedure. Each public method reads up to number_of_process files through its private reader.
 * The reader turns each file into one or more entity rows and sends files that give no rows, or
 * fail, to the errors folder. All rows of one run share a random ten-character job id. They are
 * saved, with one LogFileHistory row per distinct file name, in a single transaction, and only
 * after the commit are the files archived and the procedure called with that job id.
 */
using MasterData.Data.EF;
using MasterData.Data.EF.CUD;
using MasterData.Data.Entities.Staging;
using MasterData.Interface.Inbound.Models;
using MasterData.Interface.Inbound.Models.RespXml;
using MasterData.Utilities.Constants;
using MasterData.Utilities.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MasterData.Interface.Inbound.AppServices
{
    /// <summary>
    /// Holds no state, so calls share no data. Each public call builds its own lists and its own
    /// StagingDbContext. The two public methods differ only in the entity type, the save call and
    /// the reader they use.
    /// </summary>
    public class SalesPriceAppService
    {
        public SalesPriceAppService()
        { }

        /// <summary>
        /// Returns true once the rows and the history rows were saved and committed. An exception
        /// from the later procedure call still reaches the outer catch and turns the result to
        /// false, although by then the rows are committed and the files moved.
        /// </summary>
        public bool InsertSalesPrice(string path, string archived, int number_of_process, string procedures)
        {
            var isSuccess = false;
            try
            {
                var lst = new List<InSalesPrice>();
                List<string> files = FileHelper.GetFileFromDir(path, "*.xml");
                // count counts files, not rows. With number_of_process 5 and eight files, the loop
                // stops after the fifth file. The count is raised before the check, so 0 or a
                // negative limit never matches and every file is read.
                var count = 0;
                foreach (var file in files)
                {
                    // The reader appends to lst and catches its own exceptions, so one bad file
                    // doesn't end the loop. A failed file still counts toward the limit.
                    ReadXmlData(path + file, ref lst);
                    count++;
                    if (count == number_of_process)
                        break;
                }
                // If no file yields a line item, the whole database step is skipped. Files with no
                // Lineitems element have gone to the errors folder.
                if (lst.Count > 0)
                {
                    using (StagingDbContext context = new StagingDbContext())
                    {
                        // job_id tags every row of this run and is the only argument given to the
                        // procedure, which is how the procedure finds these rows.
                        var job_id = EncryptionHelper.RandomString(10);
                        // Saves made through this context inside the try block belong to this
                        // transaction, so a rollback also undoes the start entry written by
                        // LogInterfaceSave.
                        using (var dbTransaction = context.Database.BeginTransaction())
                        {
                            try
                            {
                                #region Processing

                                StagingService.LogInterfaceSave(context, procedures, "Start: " + job_id);

                                lst.ForEach(z => z.Job_Id = job_id); // update job id
                                #region insert into InSalesPrice
                                // The job id must be on every row before this save, because the
                                // rows are written with it.
                                var isInsert = StagingService.SalesPriceSave(context, lst);
                                // If the save reports false, the block is left without commit. The
                                // transaction is disposed uncommitted, isSuccess stays false and
                                // no file is archived.
                                if (isInsert)
                                {
                                    // Builds one history row per file name, however many line
                                    // items that file gave. For example, rows from a.xml, a.xml
                                    // and b.xml give two entries, each with Status 0 and the
                                    // current local time.
                                    var lstLogFileHistory = lst.Select(x => new
                                    {
                                        x.IdocFile
                                    }
                                    ).GroupBy(x => new
                                    { x.IdocFile })
                                    .Select(x => new LogFileHistory
                                    {
                                        IdocFile = x.Key.IdocFile,
                                        Status = 0,
                                        CreationTime = DateTime.Now,
                                    }).ToList();

                                    bool res = StagingService.LogFileHistorySave(context, lstLogFileHistory);
                                    if (res)
                                    {
                                        // The commit comes before the archive moves, so the rows
                                        // and history stay stored even if a later move throws.
                                        dbTransaction.Commit();
                                        LoggingHelper.Warn("==> Start processing: " + job_id + " - " + lst.Count.ToString() + " rows");
                                        isSuccess = true;
                                        // A file is archived only after both the price rows and
                                        // the history rows were saved and committed.
                                        foreach (var item in lstLogFileHistory)
                                        {
                                            // IdocFile holds only the trimmed file name, so it is
                                            // joined back to path to find the source file in the
                                            // input folder.
                                            FileHelper.MoveFileToFolder(archived, path + "\\" + item.IdocFile);
                                        }
                                    }
                                }
                                #endregion
                                #endregion processing
                            }
                            catch (Exception ex)
                            {
                                // A failure in any save step is logged and the transaction rolled
                                // back. Files not yet moved stay in the input folder and are read
                                // again on the next call.
                                LoggingHelper.Warn("InSalesPrice Exception: " + ex.Message.ToString());
                                dbTransaction.Rollback();
                                isSuccess = false;
                            }

                            // The procedure runs only after a commit and outside the transaction,
                            // so it sees the committed rows under job_id.
                            if (isSuccess)
                            {
                                LoggingHelper.Warn("EXEC " + procedures + "  " + job_id);
                                // job_id is passed as parameter {0}, while procedures goes into
                                // the command text as given. The result rows are mapped to the
                                // LogInterface entity.
                                var result = context.LogInterface.FromSqlRaw("EXEC " + procedures + "  {0}", job_id).ToList();
                                // SingleOrDefault throws when the procedure returns more than one
                                // row, and that exception reaches the outer catch.
                                if (result.Count > 0)
                                {
                                    LoggingHelper.Warn("Processed: " + result.SingleOrDefault().Job_Name.ToString() + "|" + result.SingleOrDefault().Message.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the transaction, such as listing the folder, opening
                // the context or running the procedure, and reports false.
                LoggingHelper.Warn("Processing Barcode Exception: " + ex.Message.ToString());
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Same flow as InsertSalesPrice for InSalesPriceOnline rows, saved with PriceOnlineSave.
        /// The history rows, commit order, archive moves and procedure call work the same way.
        /// </summary>
        public bool InsSalesPriceOnline(string path, string archived, int number_of_process, string procedures)
        {
            var isSuccess = false;
            try
            {
                // As above, the limit counts files, and 0 or less reads every file.
                var count = 0;
                var lst = new List<InSalesPriceOnline>();
                List<string> files = FileHelper.GetFileFromDir(path, "*.xml");
                foreach (var file in files)
                {
                    // The online reader moves empty or failing files away itself, so the loop
                    // keeps going.
                    ReadXmlDataOnline(path + file, ref lst);
                    count++;
                    if (count == number_of_process)
                        break;
                }

                if (lst.Count > 0)
                {
                    using (StagingDbContext context = new StagingDbContext())
                    {
                        // The job id ties this run's online rows to the procedure call.
                        var job_id = EncryptionHelper.RandomString(10);
                        using (var dbTransaction = context.Database.BeginTransaction())
                        {
                            try
                            {
                                #region Processing

                                StagingService.LogInterfaceSave(context, procedures, "Start: " + job_id);

                                lst.ForEach(z => z.Job_Id = job_id); // update job id
                                #region insert into InSalesPriceOnline
                                // Rows carry the job id set just above.
                                var isInsert = StagingService.PriceOnlineSave(context, lst);
                                if (isInsert)
                                {
                                    // One history row per distinct file name, as in
                                    // InsertSalesPrice.
                                    var lstLogFileHistory = lst.Select(x => new
                                    {
                                        x.IdocFile
                                    }
                                    ).GroupBy(x => new
                                    { x.IdocFile })
                                    .Select(x => new LogFileHistory
                                    {
                                        IdocFile = x.Key.IdocFile,
                                        Status = 0,
                                        CreationTime = DateTime.Now,
                                    }).ToList();

                                    // The commit happens only when the history rows were saved
                                    // too.
                                    bool res = StagingService.LogFileHistorySave(context, lstLogFileHistory);
                                    if (res)
                                    {
                                        dbTransaction.Commit();
                                        LoggingHelper.Warn("==> Start processing: " + job_id + " - " + lst.Count.ToString() + " rows");
                                        isSuccess = true;
                                        foreach (var item in lstLogFileHistory)
                                        {
                                            // A file is archived only after both the price rows
                                            // and the history rows were saved and committed.
                                            FileHelper.MoveFileToFolder(archived, path + "\\" + item.IdocFile);
                                        }
                                    }
                                }
                                #endregion
                                #endregion processing
                            }
                            catch (Exception ex)
                            {
                                // On rollback, the unarchived files stay in the input folder for
                                // the next call.
                                LoggingHelper.Warn("InsSalesPriceOnline Exception: " + ex.Message.ToString());
                                dbTransaction.Rollback();
                                isSuccess = false;
                            }

                            // The procedure runs only after a commit.
                            if (isSuccess)
                            {
                                LoggingHelper.Warn("EXEC " + procedures + "  " + job_id);
                                // Only job_id is passed as a parameter. The procedure name is
                                // placed in the text.
                                var result = context.LogInterface.FromSqlRaw("EXEC " + procedures + "  {0}", job_id).ToList();
                                if (result.Count > 0)
                                {
                                    LoggingHelper.Warn("Processed: " + result.SingleOrDefault().Job_Name.ToString() + "|" + result.SingleOrDefault().Message.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.Warn("Processing InsSalesPriceOnline Exception: " + ex.Message.ToString());
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Reads one file and appends its line items to lstData. It never throws: every error is
        /// logged and the file moved to the errors folder.
        /// </summary>
        private void ReadXmlData(string fileName, ref List<InSalesPrice> lstData)
        {
            try
            {
                // before lets the method tell at the end whether this file added any row.
                int before = lstData.Count;
                // Create Instance to get the file attributes
                FileInfo file = new FileInfo(fileName);
                var xml = XmlHelper.ReadXml(fileName);
                // The count of Lineitems elements chooses the model. Json.NET turns a single
                // element into an object and repeated elements into an array, so one item needs
                // SalesPriceXml and several need SalesPriceXml2.
                var header = xml.GetElementsByTagName("Lineitems");
                // A file with zero Lineitems falls through both branches. It adds no rows and goes
                // to the errors folder at the end.
                if (header.Count == 1)
                {
                    //{MT_Price_Pnl_XML: {Lineitems: {SITE: 2000, ARTICLE: 0000000392787, PRICE: 1265000.00, Price_UOM: EA, 
                    //Valid_From: 1998-01-01, Valid_To: 9999-12-31, Status: N, ZMHDRZ: 0, ZMHDHB: 1265000.00, ArticleName: VITACEBELLAYMERAH}, SAPIDocNo: 10116818}}
                    var artXmlItem = JsonConvert.DeserializeObject<SalesPriceXml>(JsonConvert.SerializeXmlNode(xml));
                    // A file without the MT_Price_Pnl_XML root gives null here and adds no row, so
                    // the check at the end moves it to the errors folder.
                    if (artXmlItem.MT_Price_Pnl_XML != null)
                    {
                        // Base_UOM falls back to a fixed code when the element is absent.
                        // UpdateFlg starts as N. IdocFile keeps only the trimmed file name, which
                        // later groups the history rows and rebuilds the archive path.
                        lstData.Add(new InSalesPrice()
                        {
                            RowIndex = default(Guid),
                            SITE = artXmlItem.MT_Price_Pnl_XML.Lineitems.SITE,
                            ARTICLE = artXmlItem.MT_Price_Pnl_XML.Lineitems.ARTICLE,
                            PRICE = artXmlItem.MT_Price_Pnl_XML.Lineitems.PRICE,
                            Price_UOM = artXmlItem.MT_Price_Pnl_XML.Lineitems.Price_UOM,
                            Valid_From = artXmlItem.MT_Price_Pnl_XML.Lineitems.Valid_From,
                            Valid_To = artXmlItem.MT_Price_Pnl_XML.Lineitems.Valid_To,
                            Status = artXmlItem.MT_Price_Pnl_XML.Lineitems.Status,
                            ZMHDRZ = artXmlItem.MT_Price_Pnl_XML.Lineitems.ZMHDRZ,
                            ZMHDHB = artXmlItem.MT_Price_Pnl_XML.Lineitems.ZMHDHB,
                            ArticleName = artXmlItem.MT_Price_Pnl_XML.Lineitems.ArticleName,
                            Base_UOM = artXmlItem.MT_Price_Pnl_XML.Lineitems.Base_UOM ?? "WWW",
                            Denominator = artXmlItem.MT_Price_Pnl_XML.Lineitems.Denominator,
                            Numerator = artXmlItem.MT_Price_Pnl_XML.Lineitems.Numerator,

                            UpdateFlg = "N",
                            SAPIDocNo = artXmlItem.MT_Price_Pnl_XML.SAPIDocNo.ToString(),
                            IdocFile = file.Name.Trim(),
                            CreationTime = DateTime.Now,
                        });
                    }
                }
                else
                if (header.Count > 1)
                {
                    // Here Lineitems is a JSON array. Each element gives one row, and all of them
                    // share the file's SAPIDocNo and file name.
                    var artXmlItem = JsonConvert.DeserializeObject<SalesPriceXml2>(JsonConvert.SerializeXmlNode(xml));
                    if (artXmlItem.MT_Price_Pnl_XML.Lineitems.Count > 0)
                    {
                        foreach (var item in artXmlItem.MT_Price_Pnl_XML.Lineitems)
                        {
                            lstData.Add(new InSalesPrice()
                            {
                                RowIndex = default(Guid),
                                SITE = item.SITE,
                                ARTICLE = item.ARTICLE,
                                PRICE = item.PRICE,
                                Price_UOM = item.Price_UOM,
                                Valid_From = item.Valid_From,
                                Valid_To = item.Valid_To,
                                Status = item.Status,
                                ZMHDRZ = item.ZMHDRZ,
                                ZMHDHB = item.ZMHDHB,
                                ArticleName = item.ArticleName,
                                Base_UOM = item.Base_UOM ?? "WWW",
                                Denominator = item.Denominator,
                                Numerator = item.Numerator,

                                UpdateFlg = "N",
                                SAPIDocNo = artXmlItem.MT_Price_Pnl_XML.SAPIDocNo.ToString(),
                                IdocFile = file.Name.Trim(),
                                CreationTime = DateTime.Now,
                            });
                        }
                    }
                }
                // A file that gives no row goes to the error folder, so it is not read again.
                if (lstData.Count == before) FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
            catch (Exception ex)
            {
                // Any exception, such as unreadable XML or a missing element, sends the file to
                // the errors folder, so it is not read again. Rows this file added before the
                // exception are not removed from lstData.
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
                LoggingHelper.Warn("ReadXmlData Exception" + fileName + " ==>" + ex.Message);
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
        }


        /// <summary>
        /// Online counterpart of ReadXmlData. It reads the MT_GARTEVEL_SellingPrice root with its
        /// IDOCHeader, appends InSalesPriceOnline rows to lstData and also never throws.
        /// </summary>
        private void ReadXmlDataOnline(string fileName, ref List<InSalesPriceOnline> lstData)
        {
            try
            {
                int before = lstData.Count;
                // Create Instance to get the file attributes
                FileInfo file = new FileInfo(fileName);
                var xml = XmlHelper.ReadXml(fileName);
                // The number of SellingPrice elements chooses the object or the array model, as in
                // ReadXmlData. A file with zero SellingPrice elements adds nothing and goes to
                // the errors folder at the end.
                var header = xml.GetElementsByTagName("SellingPrice");
                if (header.Count == 1)
                {
                    // A single SellingPrice element becomes an object, so the object model
                    // SalesPriceOnlineXml is used.
                    var artXmlItem = JsonConvert.DeserializeObject<SalesPriceOnlineXml>(JsonConvert.SerializeXmlNode(xml));
                    // Without the root, no row is added and the file goes to the errors folder at
                    // the end.
                    if (artXmlItem.MT_GARTEVEL_SellingPrice != null)
                    {
                        // Each row gets a new Guid. WarehouseCode, MerchantCode and UoM fall back
                        // to fixed codes when absent, and most other optional text fields fall
                        // back to empty text. SAPIDocNo comes from the IDOCHeader DOCNUM.
                        lstData.Add(new InSalesPriceOnline()
                        {
                            RowIndex = Guid.NewGuid(),
                            WarehouseCode = artXmlItem.MT_GARTEVEL_SellingPrice.SellingPrice.WarehouseCode ?? "2000",
                            MerchantCode = artXmlItem.MT_GARTEVEL_SellingPrice.SellingPrice.MerchantCode ?? "20",
                            MerchantSku = artXmlItem.MT_GARTEVEL_SellingPrice.SellingPrice.MerchantSku,
                            SellPrice = artXmlItem.MT_GARTEVEL_SellingPrice.SellingPrice.SellPrice,
                            PriceFrom = artXmlItem.MT_GARTEVEL_SellingPrice.SellingPrice.PriceFrom,
                            PriceTo = artXmlItem.MT_GARTEVEL_SellingPrice.SellingPrice.PriceTo,
                            Delete_Indicator = artXmlItem.MT_GARTEVEL_SellingPrice.SellingPrice.Delete_Indicator ?? "",
                            OldMerchantSku = artXmlItem.MT_GARTEVEL_SellingPrice.SellingPrice.OldMerchantSku ?? "",
                            UoM = artXmlItem.MT_GARTEVEL_SellingPrice.SellingPrice.UoM ?? "WWW",
                            Barcode = artXmlItem.MT_GARTEVEL_SellingPrice.SellingPrice.Barcode ?? "",
                            ConditionType = artXmlItem.MT_GARTEVEL_SellingPrice.SellingPrice.ConditionType ?? "",
                            Promo_MD_Ind = artXmlItem.MT_GARTEVEL_SellingPrice.SellingPrice.Promo_MD_Ind ?? "",

                            UpdateFlg = "N",
                            SAPIDocNo = artXmlItem.MT_GARTEVEL_SellingPrice.IDOCHeader.DOCNUM,
                            IdocFile = file.Name.Trim(),
                            CreationTime = DateTime.Now,
                        });
                    }
                }
                else
                if (header.Count > 1)
                {
                    // Repeated SellingPrice elements become an array, so the list model
                    // SalesPriceOnlineXml2 is used.
                    var artXmlItem = JsonConvert.DeserializeObject<SalesPriceOnlineXml2>(JsonConvert.SerializeXmlNode(xml));
                    if (artXmlItem.MT_GARTEVEL_SellingPrice.SellingPrice.Count > 0)
                    {
                        foreach (var item in artXmlItem.MT_GARTEVEL_SellingPrice.SellingPrice)
                        {
                            // Every row of the file takes the same DOCNUM and file name, with the
                            // same defaults as the single-element branch.
                            lstData.Add(new InSalesPriceOnline()
                            {
                                RowIndex = Guid.NewGuid(),
                                WarehouseCode = item.WarehouseCode ?? "2000",
                                MerchantCode = item.MerchantCode ?? "20",
                                MerchantSku = item.MerchantSku,
                                SellPrice = item.SellPrice,
                                PriceFrom = item.PriceFrom,
                                PriceTo = item.PriceTo,
                                Delete_Indicator = item.Delete_Indicator ?? "",
                                OldMerchantSku = item.OldMerchantSku ?? "",
                                UoM = item.UoM ?? "WWW",
                                Barcode = item.Barcode ?? "",
                                ConditionType = item.ConditionType ?? "",
                                Promo_MD_Ind = item.Promo_MD_Ind ?? "",

                                UpdateFlg = "N",
                                SAPIDocNo = artXmlItem.MT_GARTEVEL_SellingPrice.IDOCHeader.DOCNUM ?? "",
                                IdocFile = file.Name.Trim(),
                                CreationTime = DateTime.Now,
                            });
                        }
                    }
                }
                // A file that gives no row goes to the error folder, so it is not read again.
                if (lstData.Count == before) FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
            catch (Exception ex)
            {
                // As in ReadXmlData, any exception sends the file to the errors folder and logs
                // the file name with the message.
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
                LoggingHelper.Warn("ReadXmlDataOnline Exception" + fileName + " ==>" + ex.Message);
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
        }
    }
}
