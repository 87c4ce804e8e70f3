/*
 * Loads FRE forecast XML files into the staging database as one batch per call, then hands the
 * batch to a stored procedure. ForecastService has ReadXmlData append the rows of up to
 * number_of_process files to a single list, and stamps them with a random job id. Inside one
 * transaction it saves the rows and one LogFileHistory entry per source file. Only after the
 * commit are the source files archived and the procedure named in procedures run with the job id.
 * Files that give no rows are moved to the error folder while they are being read.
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
    public class ForecastAppService
    {
        public ForecastAppService()
        {
        }

        #region Forecast
        /// <summary>
        /// Returns true only when the batch was committed; an empty batch, a failed save or an
        /// exception gives false. All files share one transaction, so one failing save keeps every
        /// file of the batch in the input folder, not only the bad one.
        /// </summary>
        public bool ForecastService(string path, string archived, int number_of_process, string procedures)
        {
            bool result = false;
            try
            {
                List<Forecast> lstForecast = new List<Forecast>();

                var lstFile = FileHelper.GetFileFromDir(path, "*.xml");
                // The counter also counts files that ReadXmlData sent to the error folder, so
                // those use up part of the limit. A limit of 0 or below never matches, and all
                // files are read.
                int number = 0;
                foreach (var file in lstFile)
                {
                    ReadXmlData(path + file, ref lstForecast);
                    number++;
                    
                    if (number == number_of_process)
                        break;

                }

                // When no rows were collected, no context is opened and false is returned.
                if (lstForecast.Count > 0)
                {
                    
                    using (var db = new StagingDbContext())
                    {                      
                        // This one id tags the start log entry, every row of the batch and the
                        // procedure call below, which lets the procedure pick out this batch's
                        // rows.
                        string job_id = EncryptionHelper.RandomString(10);
                        using (var transaction = db.Database.BeginTransaction())
                        {
                            try
                            {
                                StagingService.LogInterfaceSave(db, procedures, "Start: " + job_id);
                                lstForecast.ForEach(z => z.Job_Id = job_id);

                                if (StagingService.F_ForecastSave(db, lstForecast))
                                {
                                    // Reduces the rows to one history entry per distinct file
                                    // name, so 3 rows from A.xml and 2 from B.xml give 2 entries,
                                    // each with Status 0.
                                    var lstFileHis = lstForecast.Select(x => new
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
                                        // Commit runs only when both saves succeeded; otherwise the
                                        // files stay in the input folder to be read again next run.
                                        transaction.Commit(); // COMMIT DB
                                        LoggingHelper.Warn("==> Start processing: " + job_id + " - " + lstForecast.Count.ToString() + " rows");
                                        result = true;
                                        // The files move only after the commit, so a failed commit leaves them to be read again.
                                        foreach (var i in lstFileHis)
                                        {
                                            // IdocFile holds only the bare file name, so it is
                                            // joined back to the input folder to find the file.
                                            FileHelper.MoveFileToFolder(archived, path + "\\" + i.IdocFile);
                                        }
                                    }
                                    
                                }
                            }
                            catch (Exception e)
                            {
                                LoggingHelper.Warn("FRE_Forecast Exception: " + e.Message.ToString());

                                transaction.Rollback(); // rollback neu co su kien roi
                                result = false;
                            }

                            // This runs after the commit, so the procedure reads rows that are
                            // already stored.
                            if (result == true)
                            {
                                LoggingHelper.Warn("EXEC " + procedures + "  " + job_id);

                                // The job id goes in through the {0} placeholder, which EF Core
                                // sends as a parameter, while the procedure name is joined into
                                // the SQL text itself.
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
                LoggingHelper.Warn("Processing FRE_Forecast Exception: " + e.Message.ToString());
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Appends the rows of one XML file to lstData. Each row is tagged with the file's trimmed
        /// name in IdocFile, UpdateFlg "N" and an empty SAPIDocNo. A file that yields no row, or
        /// that throws while being read, is moved to the error folder. Only files that produced
        /// rows are left for the archive step.
        /// </summary>
        private void ReadXmlData(string fileName, ref List<Forecast> lstData)
        {
            try
            {
                int before = lstData.Count;
                FileInfo fileInfo = new FileInfo(fileName);
                var xmlDoc = XmlHelper.ReadXml(fileName);
                // Json.NET turns a single Items element into a JSON object and repeated ones into
                // an array, so this count decides the shape to deserialize. One element uses
                // ForecastXml with a single Items object; two or more use ForecastXml2 with a
                // list.
                var xnList = xmlDoc.GetElementsByTagName("Items");
                // Zero Items elements adds nothing and sends the file to the error folder.
                if (xnList.Count == 1)
                {
                    var jsonResult = JsonConvert.SerializeXmlNode(xmlDoc);
                    var data = JsonConvert.DeserializeObject<ForecastXml>(jsonResult);
                    if (data.MT_FRE_Forecast.Items != null)
                    {
                        lstData.Add(new Forecast
                        {
                            Site = data.MT_FRE_Forecast.Items.Site,
                            Article = data.MT_FRE_Forecast.Items.Article,
                            PeriodIndicator = data.MT_FRE_Forecast.Items.PeriodIndicator,
                            Period = data.MT_FRE_Forecast.Items.Period,
                            ForecastValue = data.MT_FRE_Forecast.Items.ForecastValue,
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
                    var data = JsonConvert.DeserializeObject<ForecastXml2>(jsonResult);
                    if (data.MT_FRE_Forecast.Items.Count > 0)
                    {
                        // Each array element becomes one row, so a file with 4 Items elements adds
                        // 4 rows that share the same IdocFile.
                        foreach (var row in data.MT_FRE_Forecast.Items)
                        {
                            lstData.Add(new Forecast
                            {
                                Site = row.Site,
                                Article = row.Article,
                                PeriodIndicator = row.PeriodIndicator,
                                Period = row.Period,
                                ForecastValue = row.ForecastValue,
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
                // After the move and the log entry the caller goes on with the next file, and rows
                // already added from earlier files stay in the list.
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
                LoggingHelper.Warn("ReadXmlData Exception" + fileName + " ==>" + ex.Message);
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
        }
        #endregion
    }
}
