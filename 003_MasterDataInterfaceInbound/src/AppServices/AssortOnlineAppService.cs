/*
 * Stages site product assortment records from XML files and then runs a stored procedure named by
 * the caller on them. InsertAssortmentOnline reads up to number_of_process files through
 * ReadXmlData, which turns each Items element into one InAssortmentOnline row. All rows of a run
 * get one random job id and are saved, with one history entry per file, in a single transaction.
 * After the commit the files move to the archive folder and the procedure given in procedures runs
 * with that job id.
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
using System.Xml;

namespace MasterData.Interface.Inbound.AppServices
{
    public class AssortOnlineAppService
    {
        public AssortOnlineAppService()
        {
        }
        /// <summary>
        /// Returns true only when the rows and history were committed and the procedure call did
        /// not throw. The procedures string is both the name written in the start log entry and the
        /// procedure executed.
        /// </summary>
        public bool InsertAssortmentOnline(string path, string archived, int number_of_process, string procedures)
        {
            bool result = false;

            try
            {
                List<InAssortmentOnline> lstData = new List<InAssortmentOnline>();
                var files = FileHelper.GetFileFromDir(path, "*.xml");
                // Every file tried counts toward number_of_process, including rejected ones; a
                // value of zero or less reads every file.
                int i = 0;
                foreach (var file in files)
                {
                    ReadXmlData(path + file, ref lstData);
                    i = i + 1;
                    if (i == number_of_process)
                    {
                        break;
                    }
                }
                // No rows means no database work and a false result.
                if (lstData.Count > 0)
                {
                    using (var context = new StagingDbContext())
                    {
                        var job_id = EncryptionHelper.RandomString(10);
                        using (var transaction = context.Database.BeginTransaction())
                        {
                            try
                            {
                                StagingService.LogInterfaceSave(context, procedures, "Start: " + job_id);
                                lstData.ForEach(z => z.Job_Id = job_id);
                                // If either save returns false, nothing is committed, result stays
                                // false and the files stay for the next run; disposing the
                                // uncommitted transaction rolls it back.
                                if (StagingService.InAssortmentOnlineSave(context, lstData))
                                {
                                    // Distinct file names become the history entries and the list
                                    // of files to archive, so several rows from one file give one
                                    // entry.
                                    var Hist = lstData.Select(x => x.IdocFile).GroupBy(x => x)
                                        .Select(x => new LogFileHistory
                                        {
                                            IdocFile = x.Key,
                                            Status = 0,
                                            CreationTime = DateTime.Now
                                        }).ToList();
                                    if (StagingService.LogFileHistorySave(context, Hist))
                                    {
                                        // Commits and returns true only when both saves succeed, so the
                                        // procedure runs only for a fully staged job id.
                                        transaction.Commit();
                                        LoggingHelper.Warn("==> Start processing: " + job_id + " - " + lstData.Count.ToString() + " rows");
                                        result = true;
                                        // The files move only after the commit, so a failed commit leaves them to be read again.
                                        foreach (var obj in Hist)
                                        {
                                            FileHelper.MoveFileToFolder(archived, path + "\\" + obj.IdocFile);
                                        }
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingHelper.Warn("AssortmentOnline Exception: " + ex.Message.ToString());
                                // The files have not moved yet, so after the rollback they are
                                // read again on the next run.
                                transaction.Rollback();
                                result = false;
                            }
                            if (result)
                            {
                                LoggingHelper.Warn("EXEC " + procedures + "  " + job_id);
                                // The procedure name is placed into the SQL text, while job_id is
                                // bound as a parameter through {0}. This runs after the commit, so
                                // an exception here reaches the outer catch and gives false while
                                // the rows stay committed.
                                var items = context.LogInterface.FromSqlRaw("EXEC " + procedures + "  {0}", job_id).ToList();
                                if (items.Count > 0)
                                {
                                    LoggingHelper.Warn("Processed: " + items.SingleOrDefault().Job_Name.ToString() + "|" + items.SingleOrDefault().Message.ToString());
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the inner transaction block, such as listing the folder,
                // opening the context or the procedure call.
                LoggingHelper.Warn("Processing AssortmentOnline Exception: " + ex.Message.ToString());
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Adds one row per item in the file. A file whose item list is empty or missing adds
        /// nothing and goes to the error folder.
        /// </summary>
        private void ReadXmlData(string fileName, ref List<InAssortmentOnline> lstData)
        {
            try
            {
                // lstData is shared across files, so comparing its count before and after shows
                // whether this file added rows.
                int before = lstData.Count;
                var fileInfo = new FileInfo(fileName);
                XmlDocument docXml = XmlHelper.ReadXml(fileName);
                // A lone Items element is marked as an array, so it binds to the list as several do.
                foreach (XmlElement items in docXml.GetElementsByTagName("Items"))
                    items.SetAttribute("Array", "http://james.newtonking.com/projects/json", "true");
                var obj = JsonConvert.DeserializeObject<AssortmentOnlineXml>(JsonConvert.SerializeXmlNode(docXml));
                // A null Items list throws here, and the catch below moves the file to the error
                // folder.
                if (obj.MT_SAP_SiteProduct.Items.Count > 0)
                {

                    foreach (var item in obj.MT_SAP_SiteProduct.Items)
                    {

                        // Desc1 and VMStatus fall back to empty strings and the other item fields
                        // are copied as given. SAPIDocNo is always empty and UpdateFlg starts as
                        // N. A file with three items adds three rows.
                        lstData.Add(new InAssortmentOnline
                        {
                            StoreNumber = item.StoreNumber,
                            PrroductID = item.PrroductID,
                            Applicability = item.Applicability,
                            DateCreated = item.DateCreated,
                            DateModified = item.DateModified,
                            Desc1 = item.Desc1 ?? "",
                            IntegInsDate = item.IntegInsDate,
                            IntegInsTime = item.IntegInsTime,
                            VMStatus = item.VMStatus ?? "",
                            UpdateFlg = "N",
                            SAPIDocNo = "",
                            IdocFile = fileInfo.Name.Trim(),
                            CreationTime = DateTime.Now
                        });
                    }

                }
                // A file that gives no row goes to the error folder, so it is not read again.
                if (lstData.Count == before) FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
            catch (Exception ex)
            {
                // Any failure logs the file name and message and leaves the file in the error
                // folder; the caller still counts it and goes on with the next file.
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
                LoggingHelper.Warn("ReadXmlData Exception" + fileName + " ==>" + ex.Message);
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
        }

    }
}
