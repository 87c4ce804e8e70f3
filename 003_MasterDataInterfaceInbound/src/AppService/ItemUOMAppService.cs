/*
 * Loads item unit-of-measure data from XML files into staging, then runs the IFI_UnitOfMeasure
 * procedure on the batch. InsertItemUOM reads up to number_of_process files from path through
 * ReadXmlData. ReadXmlData adds one InItemUOM row for each ItemUOM element in a file, or moves the
 * file to the error folder when it yields none. The rows share one random job id and are saved,
 * with one history entry per file, inside one transaction. Only after the commit are the files
 * archived and the procedure called with the job id.
 */
using MasterData.Data.EF.CUD;
using MasterData.Data.EF;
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
using System.Runtime.Intrinsics.X86;
using MasterData.Data.Dtos;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;

namespace MasterData.Interface.Inbound.AppService
{
    public class ItemUOMAppService
    {
        public ItemUOMAppService() { }

        /// <summary>
        /// Chooses a binding model by how many ItemUOM elements the file holds. Json.NET turns one
        /// element into a JSON object and repeated ones into an array, and each shape needs its own
        /// class. Every row gets UpdateFlg N, an empty SAPIDocNo and the file name.
        /// </summary>
        private void ReadXmlData(string fileName, ref List<InItemUOM> lstData)
        {

            try
            {
                int before = lstData.Count;
                FileInfo fileInfo = new FileInfo(fileName);
                var xmlData = XmlHelper.ReadXml(fileName);
                // GetElementsByTagName counts ItemUOM elements at any depth, not only those under
                // MT_PnLs_ItemUOM.
                var listnode = xmlData.GetElementsByTagName("ItemUOM");
                // With zero ItemUOM elements neither branch runs, so the file adds nothing and
                // goes to the error folder at the end.
                if(listnode.Count==1)
                {
                    string jsonText = JsonConvert.SerializeXmlNode(xmlData);
                    var docType = JsonConvert.DeserializeObject<ItemUomXml>(jsonText);
                    // A null ItemUOM after binding adds no row, so the file ends in the error
                    // folder.
                    if (docType.MT_PnLs_ItemUOM.ItemUOM != null)
                    {
                        lstData.Add(new InItemUOM
                        {
                            ItemNo = docType.MT_PnLs_ItemUOM.ItemUOM.ItemNo,
                            Code = docType.MT_PnLs_ItemUOM.ItemUOM.Code,
                            NumeratorOfQtyUOM = docType.MT_PnLs_ItemUOM.ItemUOM.NumeratorOfQtyUOM,
                            DenominatorOfQtyUOM = docType.MT_PnLs_ItemUOM.ItemUOM.DenominatorOfQtyUOM,
                            Length = docType.MT_PnLs_ItemUOM.ItemUOM.Length,
                            Width = docType.MT_PnLs_ItemUOM.ItemUOM.Width,
                            Height = docType.MT_PnLs_ItemUOM.ItemUOM.Height,
                            Cubage = docType.MT_PnLs_ItemUOM.ItemUOM.Cubage,
                            Weight = docType.MT_PnLs_ItemUOM.ItemUOM.Weight,

                            UpdateFlg = "N",
                            SAPIDocNo = "",
                            IdocFile = fileInfo.Name.Trim(),
                            CreationTime = DateTime.Now
                        });
                    }
                }
                else if(listnode.Count>1)
                {
                    string jsonText = JsonConvert.SerializeXmlNode(xmlData);
                    var docType = JsonConvert.DeserializeObject<ItemUomXml2>(jsonText);
                    // Every entry becomes a row; for example, a file with three ItemUOM elements
                    // adds three rows sharing its IdocFile. A null list makes Count throw, and the
                    // catch handles the file.
                    if (0 < docType.MT_PnLs_ItemUOM.ItemUOM.Count)
                    {
                        foreach (var item in docType.MT_PnLs_ItemUOM.ItemUOM)
                        {
                            lstData.Add(new InItemUOM
                            {
                                ItemNo = item.ItemNo,
                                Code = item.Code,
                                NumeratorOfQtyUOM = item.NumeratorOfQtyUOM,
                                DenominatorOfQtyUOM = item.DenominatorOfQtyUOM,
                                Length = item.Length,
                                Width = item.Width,
                                Height = item.Height,
                                Cubage = item.Cubage,
                                Weight = item.Weight,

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
                // Any exception moves the file to the error folder, then logs its name with the
                // message.
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
                LoggingHelper.Warn("ReadXmlData Exception" + fileName + " ==>" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Returns true once the rows and history are committed. The procedures argument only names
        /// the start log entry; the procedure that runs is always IFI_UnitOfMeasure. Returns false
        /// when no file gives a row, when a save returns false, or when anything throws, including
        /// the procedure call after the commit.
        /// </summary>
        public bool InsertItemUOM(string path, string archived, int number_of_process, string procedures)
        {
            bool result = false;
            try
            {
                var data = new List<InItemUOM>();
                var dir = FileHelper.GetFileFromDir(path, "*.xml");

                // Counts files read, not rows added; a limit of 0 or less never matches after the
                // first increment, so every file is read.
                var num = 0;
                foreach (string file in dir)
                {
                    ReadXmlData(path + file, ref data);
                    num++;
                    if (num == number_of_process) break;
                }

                // No rows means no context, no job and a false result.
                if (data.Count > 0)
                {
                    using (var c = new StagingDbContext())
                    {
                        // The job id tags every row and the start entry, and it is the procedure's
                        // only argument.
                        var job_id = EncryptionHelper.RandomString(10);
                        using var sqlTrans = c.Database.BeginTransaction();
                        try
                        {
                            StagingService.LogInterfaceSave(c, procedures, $"Start: {job_id}");

                            data.ForEach(z => z.Job_Id = job_id);

                            if (StagingService.ItemUOMSave(c, data))
                            {
                                // Grouping matters here because one file can give many rows. For
                                // example, a.xml with three ItemUOM elements and b.xml with one
                                // give four staged rows but only two history entries, so each file
                                // is moved once.
                                var lstLogFileHistory = data.Select(x => new { x.IdocFile }).GroupBy(x => new { x.IdocFile }).Select(x =>
                                {
                                    return new LogFileHistory { IdocFile = x.Key.IdocFile, Status = 0, CreationTime = DateTime.Now };
                                }).ToList();
                                if (StagingService.LogFileHistorySave(c, lstLogFileHistory))
                                {
                                    // Commits only when both saves succeed, so the procedure below runs
                                    // only for a fully staged job id.
                                    sqlTrans.Commit();
                                    LoggingHelper.Warn($"==> Start processing: {job_id} - {data.Count} rows");
                                    result = true;
                                    // The files move only after the commit, so a failed commit leaves them to be read again.
                                    foreach (var log in lstLogFileHistory)
                                    {
                                        FileHelper.MoveFileToFolder(@archived, path + @"\" + log.IdocFile);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggingHelper.Warn("StockChangeSave Exception: " + ex.Message.ToString());
                            // A rollback leaves result false, so the procedure is skipped and the
                            // files stay in path for a later call.
                            sqlTrans.Rollback();
                            result = false;
                        }
                        if (result)
                        {
                            LoggingHelper.Warn($"EXEC IFI_UnitOfMeasure {job_id}");
                            // FromSqlInterpolated sends job_id as a SQL parameter, not as text in
                            // the command.
                            var lstJob = c.LogInterface.FromSqlInterpolated($"EXEC IFI_UnitOfMeasure {job_id}").ToList();                            
                            if (lstJob.Count > 0)
                            {
                                // SingleOrDefault throws if more than one row comes back; the
                                // outer catch then returns false even though the commit already
                                // happened.
                                LoggingHelper.Warn($"Processed: {lstJob.SingleOrDefault().Job_Name.ToString()}|{lstJob.SingleOrDefault().Message.ToString()}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.Warn("InsertItemUOM Exception: " + ex.Message.ToString());
                result = false;
            }
            return result;
        }

        

    }
}
