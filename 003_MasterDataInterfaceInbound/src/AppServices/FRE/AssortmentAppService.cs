/*
 * Loads assortment-article and assortment-site XML files from an input folder into staging tables,
 * one batch per call. Each public service method reads up to number_of_process files through its
 * private reader. The reader turns each file's Items element or elements into rows, appends them
 * to one shared list, and sends a file that gives no rows to the error folder. The batch then gets
 * a random job id and is saved in one transaction, together with an interface log entry and one
 * history row per source file. Only after the commit are the files moved to the archive folder,
 * and then the stored procedure named by procedures runs with the job id.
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
    /// Keeps no fields, so each call builds its own list, database context and job id, and two
    /// calls share no data.
    /// </summary>
    public class AssortmentAppService
    {
        #region Constructor
        public AssortmentAppService() { }
        #endregion Constructor

        #region FRE ASSORTMENT
        /// <summary>
        /// Returns true only after the rows and history rows are saved and the transaction is
        /// committed. An exception from the later procedure call reaches the outer catch, which
        /// sets the result back to false even though the data is already committed.
        /// </summary>
        public bool AsstArticleService(string path, string archived, int number_of_process, string procedures)
        {
            bool result = false;
            try
            {
                #region Import Xml File
                var lstXml = new List<AssortArticle>();
                var lstFile = FileHelper.GetFileFromDir(path, "*.xml");
                // Counts files, not rows. With number_of_process 5 and 8 files, 5 are read. With 0
                // or a negative value the count never equals it, so every file is read.
                int count = 0;
                foreach (var file in lstFile)
                {
                    // Files that throw or give no rows still count toward the cap, so one run can
                    // read fewer good files than the cap allows.
                    ReadXmlAsstArticle(path + file, ref lstXml);
                    count++;
                    if (count == number_of_process) break;//Max record/job
                }
                #endregion

                #region Insert and execute SP
                // If no file gave a row, nothing is opened or logged. Files with no Items element
                // have gone to the error folder.
                if (lstXml.Count > 0)
                {
                    // One context serves the log entry, the row save, the history rows and the
                    // procedure call.
                    using (var context = new StagingDbContext())
                    {
                        // The same id is written on every row, in the log entry and as the
                        // procedure's parameter, which ties the three together for this batch.
                        string job_id = EncryptionHelper.RandomString(10);
                        using (var trans = context.Database.BeginTransaction())
                        {
                            try
                            {
                                // Written through the context while the transaction is open,
                                // before any row is saved.
                                StagingService.LogInterfaceSave(context, procedures, "Start: " + job_id);
                                lstXml.ForEach(x =>
                                {
                                    // Set before the save so that every stored row carries this
                                    // batch's id.
                                    x.Job_Id = job_id;
                                });
                                // The commit runs only when the save and the history rows succeed. A
                                // false result skips the commit and archiving, and the run reports
                                // failure.
                                if (StagingService.F_AssortArticleSave(context, lstXml))
                                {
                                    // Builds one history row per distinct file name, with Status
                                    // 0. For example, 3 rows from a.xml and 2 from b.xml give 2
                                    // history rows. Grouping on the anonymous type compares the
                                    // names by value.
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
                                        // The commit is reached only when both saves return true;
                                        // otherwise the transaction is left uncommitted and result
                                        // stays false.
                                        trans.Commit();
                                        LoggingHelper.Warn("==> Start processing: " + job_id + " - " + lstXml.Count.ToString() + @" rows");
                                        result = true;
                                        // The files move only after the commit, so a failed commit leaves them to be read again.
                                        foreach (var f in lstFile1)
                                        {
                                            // IdocFile holds only the file name taken from
                                            // FileInfo.Name, so the input folder and a separator
                                            // are added back to build the full path.
                                            FileHelper.MoveFileToFolder(archived, path + "\\" + f.IdocFile);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingHelper.Warn("AssortArticle Exception: " + ex.Message.ToString());
                                // On an exception the work is rolled back, result becomes false
                                // and nothing is archived by this step.
                                trans.Rollback();
                                result = false;
                            }
                            #region View process
                            // The procedure runs only for a committed batch, so it never sees rows
                            // from a rolled-back job.
                            if (result)
                            {
                                LoggingHelper.Warn("EXEC " + procedures + "  " + job_id);
                                // The procedure name is placed into the SQL text, while the job id
                                // goes through the {0} placeholder, which FromSqlRaw sends as a
                                // parameter. The returned rows are read as LogInterface entities.
                                var logInterface = context.LogInterface.FromSqlRaw("EXEC " + procedures + "  {0}", job_id).ToList();
                                if (logInterface.Count > 0)
                                {
                                    // Reads Job_Name and Message from the returned log row; the
                                    // procedure is expected to return one row.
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
                // Catches anything outside the inner catch, such as failures while listing or
                // reading files or from the procedure call, so the method returns false instead of
                // throwing.
                LoggingHelper.Warn("Processing AssortArticle Exception: " + ex.Message.ToString());
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Picks the model by the number of Items elements. Json.NET's SerializeXmlNode writes a
        /// single element as a JSON object and repeated ones as an array. So exactly one Items maps
        /// to AsstArticleXml with one Items object, and more than one maps to AsstArticleXml2 with
        /// a list. Zero Items adds nothing.
        /// </summary>
        private void ReadXmlAsstArticle(string fileName, ref List<AssortArticle> lstData)
        {
            try
            {
                // Remembers the list size so the final check can tell whether this file added any
                // row.
                int before = lstData.Count;
                // Used only for its Name, which is stored on each row so the archive step can find
                // the file again.
                FileInfo fileInfo = new FileInfo(fileName);
                XmlDocument xmlDocument = XmlHelper.ReadXml(fileName);
                var check = xmlDocument.GetElementsByTagName("Items");
                if (check.Count == 1)
                {
                    // The XML is converted to JSON and then deserialized into the typed model.
                    AsstArticleXml myXmlModal = JsonConvert.DeserializeObject<AsstArticleXml>(JsonConvert.SerializeXmlNode(xmlDocument));
                    if (myXmlModal.MT_FRE_AssortmentArticle.Items != null)
                    {
                        // Every row gets UpdateFlg "N", an empty SAPIDocNo and the read time as
                        // CreationTime, whatever the file holds.
                        lstData.Add(new AssortArticle
                        {
                            Assortment = myXmlModal.MT_FRE_AssortmentArticle.Items.Assortment,
                            Article = myXmlModal.MT_FRE_AssortmentArticle.Items.Article,
                            ValidFrom = myXmlModal.MT_FRE_AssortmentArticle.Items.ValidFrom,
                            ValidTo = myXmlModal.MT_FRE_AssortmentArticle.Items.ValidTo,
                            RackJobber = myXmlModal.MT_FRE_AssortmentArticle.Items.RackJobber,
                            UpdateFlg = "N",
                            SAPIDocNo = "",
                            IdocFile = fileInfo.Name.Trim(),
                            CreationTime = DateTime.Now
                        });
                    }
                }
                else if (check.Count > 1)
                {
                    // For example, a file with 3 Items elements adds 3 rows, all with the same
                    // IdocFile.
                    AsstArticleXml2 myXmlModal = JsonConvert.DeserializeObject<AsstArticleXml2>(JsonConvert.SerializeXmlNode(xmlDocument));
                    if (myXmlModal.MT_FRE_AssortmentArticle.Items.Count > 0)
                    {
                        foreach (var item in myXmlModal.MT_FRE_AssortmentArticle.Items)
                        {
                            lstData.Add(new AssortArticle
                            {
                                Assortment = item.Assortment,
                                Article = item.Article,
                                ValidFrom = item.ValidFrom,
                                ValidTo = item.ValidTo,
                                RackJobber = item.RackJobber,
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
                // A failure while reading or deserializing moves the file to the error folder and
                // logs its name. Rows from earlier files stay in the list, and the caller goes on
                // with the next file.
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
                LoggingHelper.Warn("ReadXmlData Exception" + fileName + " ==>" + ex.Message);
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
        }
        #endregion ASSORTMENT ARTICLE

        #region FRE ASSORTMENT SITE
        /// <summary>
        /// Same batch flow as AsstArticleService, but for assortment-site rows, read by ReadXmlData
        /// and saved by F_AssortmentSave. It returns true only after the commit.
        /// </summary>
        public bool AsstSiteService(string path, string archived, int number_of_process, string procedures)
        {
            bool result = false;
            try
            {
                #region Import Xml File
                var lstXml = new List<Assortment>();
                var lstFile = FileHelper.GetFileFromDir(path, "*.xml");
                // Caps files, not rows: for example, 8 files with number_of_process 3 means 3
                // files are read; 0 or a negative value reads them all.
                int count = 0;
                foreach (var file in lstFile)
                {
                    // Appends into the shared list; a file that fails or gives no rows is already
                    // in the error folder when this returns.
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
                        // Stamped on every row, in the log entry and passed to the procedure, so
                        // they all refer to this one batch.
                        string job_id = EncryptionHelper.RandomString(10);
                        using (var trans = context.Database.BeginTransaction())
                        {
                            try
                            {
                                StagingService.LogInterfaceSave(context, procedures, "Start: " + job_id);
                                lstXml.ForEach(x =>
                                {
                                    x.Job_Id = job_id;
                                });
                                // The commit, the history rows and archiving all depend on this
                                // save.
                                if (StagingService.F_AssortmentSave(context, lstXml))
                                {
                                    // One history row per distinct source file, with Status 0,
                                    // however many rows that file gave.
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
                                        // Reached only when both saves succeed; otherwise nothing
                                        // is committed and result stays false.
                                        trans.Commit();
                                        LoggingHelper.Warn("==> Start processing: " + job_id + " - " + lstXml.Count.ToString() + @" rows");
                                        result = true;
                                        // The files move only after the commit, so a failed commit leaves them to be read again.
                                        foreach (var f in lstFile1)
                                        {
                                            // Rebuilds the full path from the input folder and the
                                            // bare file name stored in IdocFile.
                                            FileHelper.MoveFileToFolder(archived, path + "\\" + f.IdocFile);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingHelper.Warn("InsertBarcode Exception: " + ex.Message.ToString());
                                // Rolls back the whole batch; the files are not archived by this
                                // step.
                                trans.Rollback();
                                result = false;
                            }
                            #region View process
                            if (result)
                            {
                                LoggingHelper.Warn("EXEC " + procedures + "  " + job_id);
                                // The job id is sent as a parameter through {0}; the procedure
                                // name is part of the SQL text.
                                var logInterface = context.LogInterface.FromSqlRaw("EXEC " + procedures + "  {0}", job_id).ToList();
                                if (logInterface.Count > 0)
                                {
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
                // Any exception outside the inner catch, including one from the procedure call,
                // makes the method return false.
                LoggingHelper.Warn("Processing Barcode Exception: " + ex.Message.ToString());
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Same rule as ReadXmlAsstArticle: one Items element maps to AssortmentXml with a single
        /// object, more than one maps to AssortmentXml2 with a list. Each row is tagged with the
        /// file name and fixed flag values.
        /// </summary>
        private void ReadXmlData(string fileName, ref List<Assortment> lstData)
        {
            try
            {
                // Used by the final check to see whether this file added rows.
                int before = lstData.Count;
                FileInfo fileInfo = new FileInfo(fileName);
                XmlDocument xmlDocument = XmlHelper.ReadXml(fileName);
                var check = xmlDocument.GetElementsByTagName("Items");
                if (check.Count == 1)
                {
                    AssortmentXml myXmlModal = JsonConvert.DeserializeObject<AssortmentXml>(JsonConvert.SerializeXmlNode(xmlDocument));
                    if (myXmlModal.MT_FRE_AssortmentSite.Items != null)
                    {
                        lstData.Add(new Assortment
                        {
                            Assortment = myXmlModal.MT_FRE_AssortmentSite.Items.Assortment,
                            SeqNo = myXmlModal.MT_FRE_AssortmentSite.Items.SeqNo,
                            Site = myXmlModal.MT_FRE_AssortmentSite.Items.Site,
                            SaleOrg = myXmlModal.MT_FRE_AssortmentSite.Items.SaleOrg,
                            Channel = myXmlModal.MT_FRE_AssortmentSite.Items.Channel,
                            AstCat = myXmlModal.MT_FRE_AssortmentSite.Items.AstCat,
                            ValidFrom = myXmlModal.MT_FRE_AssortmentSite.Items.ValidFrom,
                            ValidTo = myXmlModal.MT_FRE_AssortmentSite.Items.ValidTo,
                            IsActive = myXmlModal.MT_FRE_AssortmentSite.Items.IsActive,
                            UpdateFlg = "N",
                            SAPIDocNo = "",
                            IdocFile = fileInfo.Name.Trim(),
                            CreationTime = DateTime.Now
                        });
                    }
                }
                else if (check.Count > 1)
                {
                    // A file with several Items elements adds one row per element, in file order.
                    AssortmentXml2 myXmlModal = JsonConvert.DeserializeObject<AssortmentXml2>(JsonConvert.SerializeXmlNode(xmlDocument));
                    if (myXmlModal.MT_FRE_AssortmentSite.Items.Count > 0)
                    {
                        foreach (var item in myXmlModal.MT_FRE_AssortmentSite.Items)
                        {
                            lstData.Add(new Assortment
                            {
                                Assortment = item.Assortment,
                                SeqNo = item.SeqNo,
                                Site = item.Site,
                                SaleOrg = item.SaleOrg,
                                Channel = item.Channel,
                                AstCat = item.AstCat,
                                ValidFrom = item.ValidFrom,
                                ValidTo = item.ValidTo,
                                IsActive = item.IsActive,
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
                // A file that fails to read or deserialize goes to the error folder and is logged;
                // rows already gathered from other files remain.
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
                LoggingHelper.Warn("ReadXmlData Exception" + fileName + " ==>" + ex.Message);
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
        }
        #endregion
    }
}
