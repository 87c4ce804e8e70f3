/*
 * Loads FRE replenishment XML files into the staging database as one batch per call, then passes
 * the batch to a stored procedure. RepleinishmentService uses ReadXmlData to collect the rows of
 * up to number_of_process files into one list and gives every row the same random job id. It saves
 * the rows and a LogFileHistory entry per distinct file inside a single transaction. Only a
 * committed batch has its files moved to the archive folder, followed by a call to the procedure
 * named in procedures with that job id.
 */
using MasterData.Data.EF;
using MasterData.Data.EF.CUD;
using MasterData.Data.Entities.Staging;
using MasterData.Interface.Inbound.Models.RespXml;
using MasterData.Utilities.Constants;
using MasterData.Utilities.Helpers;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MasterData.Interface.Inbound.AppServices.FRE
{
    public class RepleinishmentAppService
    {
        public RepleinishmentAppService()
        {
        }

        #region Repleinishment
        /// <summary>
        /// Returns true only once the batch is committed. It returns false when no rows were read,
        /// when either save reports failure, or when an exception is caught. Because all files
        /// share one transaction, a single failing save keeps every file of this batch in the input
        /// folder.
        /// </summary>
        public bool RepleinishmentService(string path, string archived, int number_of_process, string procedures)
        {
            bool result = false;
            try
            {
                List<Repleinishment> lstRepleinishment = new List<Repleinishment>();

                var lstFile = FileHelper.GetFileFromDir(path, "*.xml");
                // Files sent to the error folder by ReadXmlData still count toward
                // number_of_process. Because the counter is at least 1 when it is compared, a
                // limit of 0 or less never stops the loop.
                int number = 0;
                foreach (var file in lstFile)
                {
                    ReadXmlData(path + file, ref lstRepleinishment);
                    number++;
                    
                    if (number == number_of_process)
                        break;

                }

                // With an empty list no context is opened, and the method returns false.
                if (lstRepleinishment.Count > 0)
                {
                    
                    using (var db = new StagingDbContext())
                    {
                        // The id ties the start log entry, the rows and the later procedure call
                        // together, so the procedure can select just this batch's rows.
                        string job_id = EncryptionHelper.RandomString(10);
                        using (var transaction = db.Database.BeginTransaction())
                        {
                            try
                            {
                                // The start entry goes through the same context while the
                                // transaction is open.
                                StagingService.LogInterfaceSave(db, procedures, "Start: " + job_id);
                                // Stamping happens after all files are read, so rows from
                                // different files carry the same id.
                                lstRepleinishment.ForEach(z => z.Job_Id = job_id);

                                if (StagingService.F_RepleinishmentSave(db, lstRepleinishment))
                                {
                                    // Groups the rows by file name into one history entry each
                                    // with Status 0: 5 rows from X.xml and 1 from Y.xml give 2
                                    // entries.
                                    var lstFileHis = lstRepleinishment.Select(x => new
                                    {
                                        x.IdocFile
                                    }).GroupBy(x => new { x.IdocFile }).Select(
                                        x => new LogFileHistory
                                        {
                                            IdocFile = x.Key.IdocFile,
                                            Status = 0,
                                            CreationTime = DateTime.Now
                                        }).ToList();

                                    if (StagingService.LogFileHistorySave(db, lstFileHis))
                                    {                                        
                                        // Reached only when both saves succeed; otherwise nothing is
                                        // committed and the unarchived files are picked up again next
                                        // run.
                                        transaction.Commit(); // COMMIT DB
                                        LoggingHelper.Warn("==> Start processing: " + job_id + " - " + lstRepleinishment.Count.ToString() + " rows");
                                        result = true;
                                        // The files move only after the commit, so a failed commit leaves them to be read again.
                                        foreach (var i in lstFileHis)
                                        {
                                            // IdocFile is only the file's name, so it is joined
                                            // back onto the input folder.
                                            FileHelper.MoveFileToFolder(archived, path + "\\" + i.IdocFile);
                                        }
                                    }
                                    
                                }
                            }
                            catch (Exception e)
                            {
                                LoggingHelper.Warn("Repleinishment Exception: " + e.Message.ToString());

                                transaction.Rollback(); // Rollback neu co su kien roi
                                result = false;
                            }

                            // The procedure is called only after the commit, so it works on rows
                            // that are already stored.
                            if (result == true)
                            {
                                LoggingHelper.Warn("EXEC " + procedures + "  " + job_id);

                                // EF Core sends the job id, filled into {0}, as a parameter, while
                                // the procedure name is part of the SQL text.
                                List<LogInterface> lstLogInterface = db.LogInterface.FromSqlRaw("EXEC " + procedures + "  {0}", job_id).ToList();
                                if (lstLogInterface.Count > 0)
                                {
                                    LoggingHelper.Warn("Processed: " + lstLogInterface.SingleOrDefault().Job_Name.ToString() + "|" + lstLogInterface.SingleOrDefault().Message.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("Processing Repleinishment Exception: " + e.Message.ToString());
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Adds the rows of one XML file to the caller's list. Every row gets the file's trimmed
        /// name in IdocFile, UpdateFlg "N", an empty SAPIDocNo and the local creation time. A file
        /// that adds nothing or throws while being read is moved to the error folder, so only files
        /// that produced rows are left for the caller to archive.
        /// </summary>
        private void ReadXmlData(string fileName, ref List<Repleinishment> lstData)
        {
            try
            {
                int before = lstData.Count;
                FileInfo fileInfo = new FileInfo(fileName);
                var xmlDoc = XmlHelper.ReadXml(fileName);
                // GetElementsByTagName counts every element named Items in the document. Json.NET
                // writes one such element as an object and several as an array. So one element is
                // read with RepleinishmentXml, which has a single Items, and two or more with
                // RepleinishmentXml2, which has a list. Zero elements adds no row.
                var xnList = xmlDoc.GetElementsByTagName("Items");
                if (xnList.Count == 1)
                {
                    var jsonResult = JsonConvert.SerializeXmlNode(xmlDoc);
                    var data = JsonConvert.DeserializeObject<RepleinishmentXml>(jsonResult);
                    if (data.MT_FRE_Repleinishment.Items != null)
                    {
                        // The single Items object maps to exactly one row, field for field.
                        lstData.Add(new Repleinishment
                        {
                            Article = data.MT_FRE_Repleinishment.Items.Article,
                            Site = data.MT_FRE_Repleinishment.Items.Site,
                            RPType = data.MT_FRE_Repleinishment.Items.RPType,
                            SafetyStock = data.MT_FRE_Repleinishment.Items.SafetyStock,
                            SupplySource = data.MT_FRE_Repleinishment.Items.SupplySource,
                            LeadTime = data.MT_FRE_Repleinishment.Items.LeadTime,
                            PlanningCal = data.MT_FRE_Repleinishment.Items.PlanningCal,
                            DeliveryCal = data.MT_FRE_Repleinishment.Items.DeliveryCal,
                            LotSize = data.MT_FRE_Repleinishment.Items.LotSize,
                            MinLotSize = data.MT_FRE_Repleinishment.Items.MinLotSize,
                            RoundingValue = data.MT_FRE_Repleinishment.Items.RoundingValue,
                            ReOrderPoint = data.MT_FRE_Repleinishment.Items.ReOrderPoint,
                            StockPlanner = data.MT_FRE_Repleinishment.Items.StockPlanner,
                            ProcurementType = data.MT_FRE_Repleinishment.Items.ProcurementType,
                            MinTargetStock = data.MT_FRE_Repleinishment.Items.MinTargetStock,
                            MaxTargetStock = data.MT_FRE_Repleinishment.Items.MaxTargetStock,
                            TargetCoverage = data.MT_FRE_Repleinishment.Items.TargetCoverage,
                            TargetStock = data.MT_FRE_Repleinishment.Items.TargetStock,
                            UpdateFlg = "N",
                            SAPIDocNo = "",
                            IdocFile = fileInfo.Name.Trim(),
                            CreationTime = DateTime.Now
                        });
                    }
                }
                else if (xnList.Count > 1)
                {
                    var jsonResult = JsonConvert.SerializeXmlNode(xmlDoc);
                    var data = JsonConvert.DeserializeObject<RepleinishmentXml2>(jsonResult);
                    if (data.MT_FRE_Repleinishment.Items.Count > 0)
                    {
                        // One row per array element; a file with 3 Items elements adds 3 rows that
                        // share its IdocFile.
                        foreach (var row in data.MT_FRE_Repleinishment.Items)
                        {
                            lstData.Add(new Repleinishment
                            {
                                Article = row.Article,
                                Site = row.Site,
                                RPType = row.RPType,
                                SafetyStock = row.SafetyStock,
                                SupplySource = row.SupplySource,
                                LeadTime = row.LeadTime,
                                PlanningCal = row.PlanningCal,
                                DeliveryCal = row.DeliveryCal,
                                LotSize = row.LotSize,
                                MinLotSize = row.MinLotSize,
                                RoundingValue = row.RoundingValue,
                                ReOrderPoint = row.ReOrderPoint,
                                StockPlanner = row.StockPlanner,
                                ProcurementType = row.ProcurementType,
                                MinTargetStock = row.MinTargetStock,
                                MaxTargetStock = row.MaxTargetStock,
                                TargetCoverage = row.TargetCoverage,
                                TargetStock = row.TargetStock,
                                UpdateFlg = "N",
                                SAPIDocNo = "",
                                IdocFile = fileInfo.Name.Trim(),
                                CreationTime = DateTime.Now
                            });
                        }
                    }
                }
                // A file that gives no row goes to the error folder, so it is not read again.
                if (lstData.Count == before) FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
            catch (Exception ex)
            {
                // The exception is logged and the caller moves on to the next file, keeping the
                // rows collected from earlier files.
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
                LoggingHelper.Warn("ReadXmlData Exception" + fileName + " ==>" + ex.Message);
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
        }
        #endregion

    }
}
