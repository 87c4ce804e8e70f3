/*
 * Loads corrected-sale XML files into staging CorrectedSale rows, one batch per call.
 * CorrectedSaleService reads up to number_of_process files through ReadXmlData, which appends one
 * row per Items element and sends files with no rows to the error folder. The batch gets a random
 * job id and is saved with an interface log entry and one history row per file in a single
 * transaction. Files are archived only after the commit, and then the procedure named in
 * procedures runs for that job id.
 */
using MasterData.Data.EF;
using MasterData.Data.EF.CUD;
using MasterData.Data.Entities.Staging;
using MasterData.Interface.Inbound.Models.RespXml;
using MasterData.Utilities;
using MasterData.Utilities.Constants;
using MasterData.Utilities.Helpers;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace MasterData.Interface.Inbound.AppServices.FRE
{
    /// <summary>
    /// Keeps no fields; every call creates its own list, context and job id.
    /// </summary>
    public class CorrectedSaleAppService
    {
        #region Constructor
        public CorrectedSaleAppService() { }

        /// <summary>
        /// Returns true only once the batch is committed; an exception from the later procedure
        /// call sets it back to false through the outer catch.
        /// </summary>
        public bool CorrectedSaleService(string path, string archived, int number_of_process, string procedures)
        {
            bool result = false;
            try
            {
                #region Import Xml File
                var lstXml = new List<CorrectedSale>();
                var lstFile = FileHelper.GetFileFromDir(@path, "*.xml");
                // Counts files read, not rows: with 10 files and number_of_process 4, 4 are read;
                // 0 or a negative value reads every file.
                int count = 0;
                foreach (var file in lstFile)
                {
                    // Appends this file's rows to the shared list.
                    ReadXmlData(path + file, ref lstXml);
                    count++;
                    if (count == number_of_process) break;//Max record/job
                }
                #endregion

                #region Insert and execute SP
                if (lstXml.Count > 0)
                {
                    using (var context = new StagingDbContext())
                    {
                        // One random id marks every row, the log entry and the procedure call for
                        // this batch.
                        string job_id = EncryptionHelper.RandomString(10);
                        using (var trans = context.Database.BeginTransaction())
                        {
                            try
                            {
                                // Logged through the same context while the transaction is open.
                                StagingService.LogInterfaceSave(context, procedures, "Start: " + job_id);
                                lstXml.ForEach(x =>
                                {
                                    x.Job_Id = job_id;
                                });
                                // Commit, history and archiving all depend on this save's result.
                                if (StagingService.F_CorrectedSaleSave(context, lstXml))
                                {
                                    // Makes one history row with Status 0 for each distinct file
                                    // name; 4 rows from two files give 2 history rows.
                                    var lstFile1 = lstXml.Select(x => new { x.IdocFile })
                                        .GroupBy(x => new { x.IdocFile })
                                        .Select(x => new LogFileHistory
                                        {
                                            IdocFile = x.Key.IdocFile
                                            ,
                                            Status = 0
                                            ,
                                            CreationTime = DateTime.Now
                                        }).ToList();
                                    if (StagingService.LogFileHistorySave(context, lstFile1))
                                    {
                                        // Runs only when the row save and the history save both
                                        // return true.
                                        trans.Commit();
                                        LoggingHelper.Warn("==> Start processing: " + job_id + " - " + lstXml.Count.ToString() + @" rows");
                                        result = true;
                                        // The files move only after the commit, so a failed commit leaves them to be read again.
                                        foreach (var f in lstFile1)
                                        {
                                            // IdocFile holds the bare name, so the input folder
                                            // and a separator are added to form the full path.
                                            FileHelper.MoveFileToFolder(archived, path + "\\" + f.IdocFile);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingHelper.Warn("CorrectedSale Exception: " + ex.Message.ToString());
                                // Rolls back the whole batch; the files are not archived by this
                                // step.
                                trans.Rollback();
                                result = false;
                            }
                            #region View process
                            if (result)
                            {
                                LoggingHelper.Warn("EXEC " + procedures + "  " + job_id);
                                // The job id is bound through {0} as a parameter; the procedure
                                // name is part of the SQL text.
                                var logInterface = context.LogInterface.FromSqlRaw("EXEC " + procedures + "  {0}", job_id).ToList();
                                if (logInterface.Count > 0)
                                {
                                    // Logs the name and message of the single row the procedure is
                                    // expected to return.
                                    LoggingHelper.Warn("Processed: " + logInterface.SingleOrDefault().Job_Name.ToString() + "|" + logInterface.SingleOrDefault().Message.ToString());
                                }
                            }
                            #endregion
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Covers failures outside the transaction block, such as listing files or running
                // the procedure, and returns false.
                LoggingHelper.Warn("Processing CorrectedSale Exception: " + ex.Message.ToString());
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Appends the rows of one corrected-sale file to lstData. A file that throws or has
        /// no Items is moved to the error folder.
        /// </summary>
        private void ReadXmlData(string fileName, ref List<CorrectedSale> lstData)
        {
            try
            {
                // Lets the final check tell whether this file added any row.
                int before = lstData.Count;
                FileInfo fileInfo = new FileInfo(fileName);
                XmlDocument xmlDocument = XmlHelper.ReadXml(fileName);
                var check = xmlDocument.GetElementsByTagName("Items");
                // One Items element becomes a JSON object under SerializeXmlNode and several
                // become an array, so each case needs its own model type.
                if (check.Count == 1)
                {
                    CorrectedSaleXml myXmlModal = JsonConvert.DeserializeObject<CorrectedSaleXml>(JsonConvert.SerializeXmlNode(xmlDocument));
                    if (myXmlModal.MT_FRE_CorrectedSale.Items != null)
                    {
                        // Each row gets UpdateFlg "N", an empty SAPIDocNo, the bare file name and
                        // the read time.
                        lstData.Add(new CorrectedSale
                        {
                            Site = myXmlModal.MT_FRE_CorrectedSale.Items.Site,
                            Article = myXmlModal.MT_FRE_CorrectedSale.Items.Article,
                            Week = myXmlModal.MT_FRE_CorrectedSale.Items.Week,
                            AvgSale = myXmlModal.MT_FRE_CorrectedSale.Items.AvgSale,
                            BaseUnit = myXmlModal.MT_FRE_CorrectedSale.Items.BaseUnit,
                            UpdateFlg = "N",
                            SAPIDocNo = "",
                            IdocFile = fileInfo.Name.Trim(),
                            CreationTime = DateTime.Now
                        });
                    }
                }
                else if (check.Count > 1)
                {
                    // Several Items give one row each; for example, 3 elements add 3 rows with the
                    // same IdocFile.
                    CorrectedSaleXml2 myXmlModal = JsonConvert.DeserializeObject<CorrectedSaleXml2>(JsonConvert.SerializeXmlNode(xmlDocument));
                    if (myXmlModal.MT_FRE_CorrectedSale.Items.Count > 0)
                    {
                        foreach (var item in myXmlModal.MT_FRE_CorrectedSale.Items)
                        {
                            lstData.Add(new CorrectedSale
                            {
                                Site = item.Site,
                                Article = item.Article,
                                Week = item.Week,
                                AvgSale = item.AvgSale,
                                BaseUnit = item.BaseUnit,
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
                // A read or deserialize failure sends the file to the error folder and logs its
                // name; the caller goes on with the next file.
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
                LoggingHelper.Warn("ReadXmlData Exception" + fileName + " ==>" + ex.Message);
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
        }
        #endregion
    }
}
