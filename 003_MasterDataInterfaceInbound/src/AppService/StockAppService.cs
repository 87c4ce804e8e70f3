/*
 * Picks up stock-change XML files from a drop folder, turns each StockChange element into an
 * InStockChange row and saves the whole run as one batch in the staging database.
 * InStockChangeSave reads up to number_of_process files through ReadXmlData, which appends rows to
 * one shared list and moves unreadable or empty files to the error folder. The batch gets one job
 * id, and its rows plus one file-history entry per source file are written in a single
 * transaction. Only after the commit are the source files archived and a stored procedure, chosen
 * by status, run for that job id.
 */
using MasterData.Data.Dtos;
using MasterData.Data.Entities.Staging;
using MasterData.Data.EF;
using MasterData.Data.EF.CUD;
using MasterData.Interface.Inbound.Models.RespXml;
using MasterData.Utilities.Constants;
using MasterData.Utilities.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MasterData.Interface.Inbound.AppService
{
    public class StockAppService
    {
        public StockAppService() { }

        /// <summary>
        /// Appends this file's rows to the caller's list instead of returning them, so the count
        /// taken first tells whether the file added anything. Any exception, for example a Quantity
        /// that decimal.Parse rejects, logs the file name and message and moves the file to the
        /// error folder; the exception is not passed on to the caller.
        /// </summary>
        private void ReadXmlData(string fileName, ref List<InStockChange> lstData)
        {
            try
            {
                int before = lstData.Count;
                var file = new FileInfo(fileName);

                var doc = XmlHelper.ReadXml(fileName);

                var node_list = doc.GetElementsByTagName("StockChange");

                // More than one StockChange element makes the XML-to-JSON conversion emit an
                // array, so the list model is used; a single element becomes a plain object and
                // needs the StockChangeXml1 model in the branch below. A file with no StockChange
                // element adds nothing and goes to the error folder at the end.
                if (node_list.Count > 1)
                {
                    var stockChangeXml = JsonConvert.DeserializeObject<StockChangeXml>(JsonConvert.SerializeXmlNode(doc));
                    if (stockChangeXml.MT_ZENRIDEX_Stock_Change_In.StockChange.Count > 0)
                    {
                        var _index = 0;
                        foreach (var item in stockChangeXml.MT_ZENRIDEX_Stock_Change_In.StockChange)
                        {
                            _index++;
                            // In this branch Mandt is not read from the file: it is the element's
                            // 1-based position padded to eight digits, so the third element gets
                            // 00000003. Quantity must be present and numeric, while a missing
                            // Intransit counts as 0.
                            lstData.Add(new InStockChange
                            {
                                Mandt = _index.ToString().PadLeft(8, '0'),
                                WarehouseCode = item.WarehouseCode,
                                MerchantCode = item.MerchantCode,
                                Quantity = decimal.Parse(item.Quantity.Trim()),
                                MerchantSku = item.MerchantSku,
                                UOM = item.UOM,
                                MovementType = item.MovementType ?? "",
                                PostingDate = item.PostingDate ?? "",
                                Intransit = decimal.Parse((item.Intransit ?? "0").Trim()),
                                UpdateFlg = "N",
                                IdocFile = file.Name.Trim(),
                                CreationTime = DateTime.Now
                            });
                        }
                    }
                }
                else if (node_list.Count == 1)
                {
                    // Here Mandt and every other field come from the one element, with the same
                    // defaults for MovementType, PostingDate and Intransit as in the branch above.
                    var stockChangeXml = JsonConvert.DeserializeObject<StockChangeXml1>(JsonConvert.SerializeXmlNode(doc));
                    if (stockChangeXml.MT_ZENRIDEX_Stock_Change_In != null)
                    {
                        lstData.Add(new InStockChange
                        {
                            Mandt = stockChangeXml.MT_ZENRIDEX_Stock_Change_In.StockChange.Mandt,
                            WarehouseCode = stockChangeXml.MT_ZENRIDEX_Stock_Change_In.StockChange.WarehouseCode,
                            MerchantCode = stockChangeXml.MT_ZENRIDEX_Stock_Change_In.StockChange.MerchantCode,
                            Quantity = decimal.Parse(stockChangeXml.MT_ZENRIDEX_Stock_Change_In.StockChange.Quantity.Trim()),
                            MerchantSku = stockChangeXml.MT_ZENRIDEX_Stock_Change_In.StockChange.MerchantSku,
                            UOM = stockChangeXml.MT_ZENRIDEX_Stock_Change_In.StockChange.UOM,
                            MovementType = stockChangeXml.MT_ZENRIDEX_Stock_Change_In.StockChange.MovementType ?? "",
                            PostingDate = stockChangeXml.MT_ZENRIDEX_Stock_Change_In.StockChange.PostingDate ?? "",
                            Intransit = decimal.Parse((stockChangeXml.MT_ZENRIDEX_Stock_Change_In.StockChange.Intransit ?? "0").Trim()),
                            UpdateFlg = "N",
                            IdocFile = file.Name.Trim(),
                            CreationTime = DateTime.Now
                        });
                    }
                }
                // A file that gives no row goes to the error folder, so it is not read again.
                if (lstData.Count == before) FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
            catch (Exception ex)
            {
                LoggingHelper.Warn("FileName:" + fileName);
                LoggingHelper.Warn("ReadXmlData" + ex.Message.ToString());

                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
        }

        /// <summary>
        /// Returns true only when the batch was committed and no later step threw. Files that fail
        /// still count toward number_of_process, and since the counter is at least 1 when compared,
        /// a value of 0 or less never matches and every file is read. status picks the procedure
        /// run after the commit: 0 runs IFI_StockBalance, 1 runs IFI_StockChange, and any other
        /// value runs none.
        /// </summary>
        public bool InStockChangeSave(string path, string archived, int number_of_process, string procedures, int status)
        {
            var rs = false;
            try
            {
                var lstData = new List<InStockChange>();
                var lst = FileHelper.GetFileFromDir(path, "*.xml");

                var _index = 0;
                foreach (var item in lst)
                {
                    ReadXmlData(path + item, ref lstData);
                    _index++;
                    if (_index == number_of_process)
                        break;
                }

                if (lstData.Count > 0)
                {
                    // One job id is stamped on every row of this run, so the stored procedure
                    // afterwards can pick out exactly this batch.
                    var job_id = EncryptionHelper.RandomString(10);
                    using (StagingDbContext db = new StagingDbContext())
                    {
                        using (IDbContextTransaction tran = db.Database.BeginTransaction())
                        {
                            try
                            {

                                StagingService.LogInterfaceSave(db, procedures, "Start: " + job_id);

                                lstData.ForEach(z => z.Job_Id = job_id);
                                if (StagingService.StockChangeSave(db, lstData))
                                {
                                    // Groups rows by source file so each file gets one history
                                    // entry with Status 0; a file that gave 40 rows still yields
                                    // one entry. The same list drives the archive step below.
                                    var _lstfile = lstData.Select(x => new { IdocFile = x.IdocFile }).GroupBy(x => new { x.IdocFile }).Select(x => new LogFileHistory()
                                    {
                                        IdocFile = x.Key.IdocFile,
                                        Status = 0,
                                        CreationTime = DateTime.Now
                                    }).ToList();

                                    if (StagingService.LogFileHistorySave(db, _lstfile))
                                    {
                                        tran.Commit();

                                        rs = true;
                                        LoggingHelper.Warn("Processed: " + job_id + " == " + lstData.Count + " rows");
                                        // Files are moved only after their rows are committed. A
                                        // file whose rows were not saved stays in the drop folder.
                                        foreach (var item in _lstfile)
                                        {
                                            FileHelper.MoveFileToFolder(archived, path + "\\" + item.IdocFile);
                                        }
                                    }
                                }
                                else
                                {
                                    // When the save reports failure, neither Commit nor Rollback
                                    // is called; disposing the uncommitted transaction at the end
                                    // of its using block discards the work, and the files stay in
                                    // the drop folder for the next run.
                                    rs = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingHelper.Warn("InStockChangeSave1 Exception: " + ex.Message.ToString());
                                tran.Rollback();
                                rs = false;
                            }

                            // rs is true only after a commit, so the procedure never runs for a
                            // discarded batch; it runs on the same context, with job_id bound
                            // through the {0} placeholder rather than joined into the SQL text.
                            if (rs)
                            {
                                List<LogInterface> lst_log = new List<LogInterface>();
                                if (status == 0)
                                {
                                    LoggingHelper.Warn("EXEC IFI_StockBalance " + job_id);
                                    lst_log = db.LogInterface.FromSqlRaw("EXEC IFI_StockBalance {0}", job_id).ToList();
                                }
                                else if (status == 1)
                                {
                                    LoggingHelper.Warn("EXEC IFI_StockChange " + job_id);
                                    lst_log = db.LogInterface.FromSqlRaw("EXEC IFI_StockChange {0}", job_id).ToList();
                                }

                                if (lst_log.Count > 0)
                                {
                                    // The procedure's log row is reported with its job name and
                                    // message; Status 1 is shown as ERROR and any other value as
                                    // OK.
                                    LoggingHelper.Warn("Processed: " + lst_log.SingleOrDefault().Job_Name.ToString() + "|" + lst_log.SingleOrDefault().Message.ToString() + "====> " + (lst_log.SingleOrDefault().Status == 1 ? "ERROR" : "OK"));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner try, including one from the stored procedure
                // call; in that case the rows are already committed and the files archived, yet
                // the method returns false.
                LoggingHelper.Warn("InStockChangeSave2 Exception: " + ex.Message.ToString());
                rs = false;
            }

            return rs;
        }

    }
}
