/*
 * Loads barcode rows from XML files in a folder into the staging database, then runs a named
 * stored procedure over them. InsertBarcode reads up to number_of_process files through
 * ReadXmlData, which appends rows to one shared list and moves files that give no rows to the
 * error folder. All rows get one job id and are saved in a single transaction, together with one
 * file-history row per source file. After the commit the source files move to the archive folder
 * and the procedure is run with the job id.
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
    public class BarcodeAppService
    {
        public BarcodeAppService() { }
        /// <summary>
        /// Returns true only when the rows and the file history were committed and nothing
        /// afterwards threw. A folder with no readable rows returns false without opening a
        /// database context. An exception from the procedure call reaches the outer catch, so the
        /// method can return false after the commit and the file moves have already happened.
        /// </summary>
        public bool InsertBarcode(string path, string archived, int number_of_process, string procedures)
        {
            bool s = false;
            try
            {
                List<InBarcode> lst_idt = new List<InBarcode>();
                List<string> lstFile = FileHelper.GetFileFromDir(path, "*.xml");
                // count rises before the check, so it is 1 after the first file. With
                // number_of_process 5 and 8 files, only the first 5 in listed order are read; with
                // 0 or a negative number every file is read. A file that fails still counts toward
                // the limit.
                int count = 0;
                foreach (var file in lstFile)
                {
                    // ReadXmlData catches its own exceptions, so one bad file does not stop this
                    // loop.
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
                        // The one job id goes into the start log entry, onto every row and into
                        // the procedure call, so all three share it.
                        var job_id = EncryptionHelper.RandomString(10);
                        using (IDbContextTransaction transaction = stagingDb.Database.BeginTransaction())
                        {

                            try
                            {
                                StagingService.LogInterfaceSave(stagingDb, procedures, "Start: " + job_id);
                                lst_idt.ForEach(z => z.Job_Id = job_id);
                                // If either save returns false nothing is committed and the files
                                // stay in place to be read again on the next run.
                                if (StagingService.BarcodeSave(stagingDb, lst_idt))
                                {
                                    // Rows are grouped by source file name to give one history row
                                    // per file: 3 rows from a.xml and 1 from b.xml give 2 history
                                    // rows, each with Status 0. The same list drives the archive
                                    // moves below.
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
                                LoggingHelper.Warn("InsertBarcode Exception: " + ex.Message.ToString());
                                // Rolling back drops what was saved through this context, and
                                // clearing s keeps the procedure below from running.
                                transaction.Rollback();
                                s = false;
                            }
                            if (s)
                            {
                                LoggingHelper.Warn("EXEC " + procedures + "  " + job_id);
                                // FromSqlRaw sends job_id as a parameter for {0} and maps the
                                // result rows onto LogInterface. This runs after the commit has
                                // ended the transaction.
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
                LoggingHelper.Warn("Processing Barcode Exception: " + ex.Message.ToString()); s = false;
            }
            return s;
        }
        /// <summary>
        /// Appends the rows of one file to lstData and tags each with the file's bare name, so the
        /// caller can group and archive by it. Nothing is thrown back to the caller.
        /// </summary>
        private void ReadXmlData(string fileName, ref List<InBarcode> lstData)
        {
            try
            {
                int before = lstData.Count;
                FileInfo fi = new FileInfo(fileName);
                XmlDocument xmlDoc = XmlHelper.ReadXml(fileName);
                XmlNodeList barcode = xmlDoc.GetElementsByTagName("Barcode");
                // A single Barcode element serializes to a JSON object and several to an array, so
                // each count needs its own model. Zero matches adds nothing and sends the file to
                // the error folder at the end.
                if (barcode.Count == 1)
                {
                    var content = JsonConvert.SerializeXmlNode(xmlDoc);
                    var ListItem = JsonConvert.DeserializeObject<BarcodeXml>(content);
                    if (ListItem.MT_PnLs_ItemBarcode.Barcode != null)
                    {
                        // Each new row starts with UpdateFlg "N" and an empty SAPIDocNo, and
                        // CreationTime is the local time of reading.
                        lstData.Add(new InBarcode
                        {
                            ItemNo = ListItem.MT_PnLs_ItemBarcode.Barcode.ItemNo,
                            BarcodeNo = ListItem.MT_PnLs_ItemBarcode.Barcode.BarcodeNo,
                            UOMCode = ListItem.MT_PnLs_ItemBarcode.Barcode.UOMCode,
                            UpdateFlg = "N",
                            SAPIDocNo = "",
                            IdocFile = fi.Name.Trim(),
                            CreationTime = DateTime.Now
                        });
                    }
                }
                else if (barcode.Count > 1)
                {
                    var content = JsonConvert.SerializeXmlNode(xmlDoc);
                    var ListItem = JsonConvert.DeserializeObject<BarcodeXml2>(content);
                    if (ListItem.MT_PnLs_ItemBarcode.Barcode.Count > 0)
                    {
                        foreach (var item in ListItem.MT_PnLs_ItemBarcode.Barcode)
                        {
                            lstData.Add(new InBarcode
                            {
                                ItemNo = item.ItemNo,
                                BarcodeNo = item.BarcodeNo,
                                UOMCode = item.UOMCode,
                                UpdateFlg = "N",
                                SAPIDocNo = "",
                                IdocFile = fi.Name.Trim(),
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
                // Any failure in reading or mapping lands here. The file goes to the error folder
                // and is logged, and the exception is not rethrown.
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
                LoggingHelper.Warn("ReadXmlData Exception" + fileName + " ==>" + ex.Message);
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
        }
    }
}
