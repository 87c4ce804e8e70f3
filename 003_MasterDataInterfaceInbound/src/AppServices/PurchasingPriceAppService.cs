/*
 * Loads selling-price rows from XML files in a folder into the staging database, then runs a named
 * stored procedure over them. InsPurchasingPrice reads up to number_of_process files through
 * ReadXmlData, which appends at most one row per file to a shared list. The batch is stamped with
 * one job id and saved in a single transaction, together with one file-history row per source
 * file. Only after the commit are the files archived and the procedure run with the job id.
 */
using MasterData.Data.EF;
using MasterData.Data.EF.CUD;
using MasterData.Data.Entities.Staging;
using MasterData.Interface.Inbound.Models.RespXml;
using MasterData.Utilities;
using MasterData.Utilities.Constants;
using MasterData.Utilities.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace MasterData.Interface.Inbound.AppServices
{
    public class PurchasingPriceAppService
    {
        public PurchasingPriceAppService() { }
        /// <summary>
        /// Gives true only after a commit with no later exception; no readable rows means false and
        /// no database work. A failure inside the transaction rolls it back and leaves the files
        /// unarchived. A throw from the procedure call is caught by the outer handler and also
        /// gives false, though the data is committed by then.
        /// </summary>
        public bool InsPurchasingPrice(string path, string archived, int number_of_process, string procedures)
        {
            bool s = false;
            try
            {
                // The limit check follows the increment, so number_of_process 3 stops after the
                // third file. A value of 0 or less never matches and the whole folder is read.
                // Files that yield nothing still count toward the limit.
                int count = 0;
                List<InPurchasingPrice> lst_idt = new List<InPurchasingPrice>();
                List<string> lstFile = FileHelper.GetFileFromDir(path, "*.xml");
                
                foreach (var file in lstFile)
                {
                    // ReadXmlData swallows its own errors, so a bad file never ends this loop
                    // early.
                    ReadXmlData(path + file, ref lst_idt);
                    count++;

                    if (count == number_of_process)
                    {
                        break;
                    }
                }
                if (lst_idt.Count > 0)
                {
                    using (var stagingDb = new StagingDbContext())
                    {
                        // This id goes on the start log entry, on each row and into the procedure
                        // call, so all three share it.
                        var job_id = EncryptionHelper.RandomString(10);
                        using (IDbContextTransaction transaction = stagingDb.Database.BeginTransaction())
                        {

                            try
                            {
                                StagingService.LogInterfaceSave(stagingDb, procedures, "Start: " + job_id);
                                lst_idt.ForEach(z => z.Job_Id = job_id);
                                // A false save result commits nothing, leaving the files unarchived
                                // for the next run.
                                if (StagingService.InPurchasingPriceSave(stagingDb, lst_idt))
                                {
                                    // Grouping by IdocFile gives one history row per distinct
                                    // file. Since each file adds at most one row here, rows from
                                    // a.xml and b.xml give two history rows, each with Status 0.
                                    // The archive loop below walks this same list.
                                    var lstFileName = lst_idt.Select(x => new { x.IdocFile }).GroupBy(x => new { x.IdocFile }).Select(x => new LogFileHistory()
                                    {
                                        IdocFile = x.Key.IdocFile,
                                        Status = 0,
                                        CreationTime = DateTime.Now
                                    }).ToList();
                                    if (StagingService.LogFileHistorySave(stagingDb, lstFileName))
                                    {
                                        transaction.Commit();
                                        LoggingHelper.Warn("==> Start processing: " + job_id + " - " + lst_idt.Count + " rows");
                                        s = true;
                                        // The files move only after the commit, so a failed commit leaves them to be read again.
                                        foreach (var logfile in lstFileName)
                                        {
                                            FileHelper.MoveFileToFolder(archived, path + "\\" + logfile.IdocFile);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingHelper.Warn("InsSalesPriceOnline Exception: " + ex.Message.ToString());
                                // Undoes what was saved through this context since
                                // BeginTransaction, and clearing s skips the procedure call.
                                transaction.Rollback();
                                s = false;
                            }
                            if (s)
                            {
                                LoggingHelper.Warn("EXEC " + procedures + "  " + job_id);
                                // {0} is sent as a database parameter holding job_id, and the
                                // result rows are read as LogInterface entities. This happens
                                // after the commit has closed the transaction.
                                List<LogInterface> job_logs = stagingDb.LogInterface.FromSqlRaw("EXEC " + procedures + "  {0}", job_id).ToList();
                                if (job_logs.Count > 0)
                                    LoggingHelper.Warn("Processed: " + job_logs.SingleOrDefault().Job_Name.ToString() + "|" + job_logs.SingleOrDefault().Message.ToString());
                            }
                        }
                    }
                }
                
            }

            catch (Exception ex)
            {
                LoggingHelper.Warn("Processing InPurchasingPrice Exception: " + ex.Message.ToString());s = false;
            }
            return s;
        }
        /// <summary>
        /// Adds at most one row per file. Files failing to read or giving no row go to the error
        /// folder.
        /// </summary>
        private void ReadXmlData(string fileName, ref List<InPurchasingPrice> lstData)
        {
            try
            {
                int before = lstData.Count;
                // The bare file name from fi is stored as IdocFile, which the caller joins back to
                // path when archiving.
                FileInfo fi = new FileInfo(fileName);
                XmlDocument xmlDoc = XmlHelper.ReadXml(fileName);
                XmlNodeList SellingPrice = xmlDoc.GetElementsByTagName("SellingPrice");
                // Only the single-element shape is mapped. Files with zero or several SellingPrice
                // elements add no rows and go to the error folder at the end.
                if(SellingPrice.Count == 1) 
                {
                    var content = JsonConvert.SerializeXmlNode(xmlDoc);
                    var ListItem = JsonConvert.DeserializeObject<PurchasingPriceXml>(content);
                    // If SellingPrice deserializes to null, no row is added and the file goes to
                    // the error folder below.
                    if (ListItem.MT_GARTEVEL_SellingPrice.SellingPrice != null)
                    {
                        // The first five data fields are copied exactly as deserialized. The
                        // optional strings fall back to an empty string, so a missing Vendor is
                        // stored as "" and not null. Every row starts with UpdateFlg "N", an empty
                        // SAPIDocNo and the local time of reading.
                        lstData.Add(new InPurchasingPrice
                        {
                            RowIndex = default(Guid),
                            WarehouseCode = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.WarehouseCode,
                            MerchantSku = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.MerchantSku,
                            SellPrice = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.SellPrice,
                            PriceFrom = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.PriceFrom,
                            PriceTo = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.PriceTo,
                            Delete_Indicator = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.Delete_Indicator ?? "",
                            OldMerchantSku = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.OldMerchantSku ?? "",
                            Barcode = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.Barcode ?? "",
                            ConditionType = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.ConditionType ?? "",
                            Promo_MD_Ind = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.Promo_MD_Ind ?? "",
                            PurchasingGroup = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.PurchasingGroup ?? "",
                            SupplyRegion = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.SupplyRegion ?? "",
                            CondTable = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.CondTable ?? "",
                            Vendor = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.Vendor ?? "",
                            VendorSubrange = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.VendorSubrange ?? "",
                            SiteRegion = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.SiteRegion ?? "",
                            InfoType = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.InfoType ?? "",
                            PurchasingOrg = ListItem.MT_GARTEVEL_SellingPrice.SellingPrice.PurchasingOrg ?? "",
                            UpdateFlg = "N",
                            SAPIDocNo = "",
                            IdocFile = fi.Name.Trim(),
                            CreationTime = DateTime.Now
                        });
                    }
                }
                // A file that gives no row goes to the error folder, so it is not read again.
                if (lstData.Count == before) FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
            catch (Exception ex)
            {
                // A read or mapping failure moves the file to the error folder and logs it without
                // rethrowing, so the caller's loop goes on to the next file.
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
                LoggingHelper.Warn("ReadXmlData Exception" + fileName + " ==>" + ex.Message);
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
        }
    }
}
