/*
 * Loads item master data from XML files into staging, then hands the batch to a database
 * procedure. InsertItem reads up to number_of_process files from path through ReadXmlData.
 * ReadXmlData turns each file into at most one InItem row, or moves the file to the error folder.
 * All rows share one random job id and are saved, with one history entry per source file, inside a
 * single transaction. After the commit the source files move to the archive folder, and the
 * procedure named by procedures runs with the job id; its single result row is logged.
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

namespace MasterData.Interface.Inbound.AppService
{
    public class ItemAppService
    {
        public ItemAppService() { }

        /// <summary>
        /// Returns true once the rows and history are committed. Returns false when no file gives a
        /// row, when ItemSave or LogFileHistorySave returns false, or when anything throws. An
        /// exception from the procedure call reaches the outer catch and yields false, even though
        /// the rows were already committed and the files already moved.
        /// </summary>
        public bool InsertItem(string path, string archived, int number_of_process, string procedures)
        {
            bool result = false;
            try
            {
                var data = new List<InItem>();
                var dir = FileHelper.GetFileFromDir(path, "*.xml");

                // num counts every file handed to ReadXmlData, even one that adds no row. Example:
                // with number_of_process 3 and five files, the first three from dir are read. With
                // 0 or less, num never equals the limit after its first increment, so all files
                // are read.
                var num = 0;
                foreach (string file in dir)
                {
                    ReadXmlData(path + file, ref data);
                    num++;
                    if (num == number_of_process) break;
                }

                // With no rows, no context or job is created and false is returned; files that
                // gave no row are already in the error folder.
                if (data.Count > 0)
                {
                    using (var c = new StagingDbContext())
                    {
                        // The job id tags every staged row and the start log entry, and it is the
                        // only argument the procedure gets, so it picks out this batch.
                        var job_id = EncryptionHelper.RandomString(10);
                        using var sqlTrans = c.Database.BeginTransaction();
                        try
                        {
                            StagingService.LogInterfaceSave(c, procedures, $"Start: {job_id}");

                            data.ForEach(z => z.Job_Id = job_id);

                            if (StagingService.ItemSave(c, data))
                            {
                                // Builds one history entry per distinct IdocFile, with Status 0;
                                // the same list later decides which files are archived.
                                var lstLogFileHistory = data.Select(x => new { x.IdocFile }).GroupBy(x => new { x.IdocFile }).Select(x =>
                                {
                                    return new LogFileHistory { IdocFile = x.Key.IdocFile, Status = 0, CreationTime = DateTime.Now };
                                }).ToList();
                                if (StagingService.LogFileHistorySave(c, lstLogFileHistory))
                                {
                                    // Commits only when ItemSave and LogFileHistorySave both succeed;
                                    // otherwise the transaction is dropped and the files stay.
                                    sqlTrans.Commit();
                                    LoggingHelper.Warn($"==> Start processing: {job_id} - {data.Count} rows");
                                    result=true;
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
                            LoggingHelper.Warn("InsertItem Exception: " + ex.Message.ToString());
                            // After a rollback the result is false, so the procedure is skipped
                            // and the files stay in path to be read on a later call.
                            sqlTrans.Rollback();
                            result = false;
                        }
                        if (result)
                        {
                            LoggingHelper.Warn($"EXEC {procedures} {job_id}");
                            // The job id is passed as parameter {0}, but the procedures text goes
                            // into the SQL as is, so it must be a bare procedure name.
                            var lstJob = c.LogInterface.FromSqlRaw($"EXEC {procedures} {{0}}", job_id).ToList();
                            if (lstJob.Count > 0)
                            {
                                // SingleOrDefault throws when the procedure returns more than one
                                // row, and that exception ends in the outer catch with false.
                                LoggingHelper.Warn($"Processed: {lstJob.SingleOrDefault().Job_Name.ToString()}|{lstJob.SingleOrDefault().Message.ToString()}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.Warn("InsertItem Exception: " + ex.Message.ToString());
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Adds at most one row per file. A file with no LineItem adds nothing and goes to the
        /// error folder.
        /// </summary>
        private void ReadXmlData(string fileName, ref List<InItem> lstData)
        {
            try
            {
                // before lets the final check see whether this file added a row.
                int before = lstData.Count;
                FileInfo fileInfo = new FileInfo(fileName);
                var xmlData = XmlHelper.ReadXml(fileName);
                // A lone BlockBySite element is marked as an array, so it binds to the list as several do.
                foreach (System.Xml.XmlElement block in xmlData.GetElementsByTagName("BlockBySite"))
                    block.SetAttribute("Array", "http://james.newtonking.com/projects/json", "true");
                string jsonText = JsonConvert.SerializeXmlNode(xmlData);
                // SerializeXmlNode keeps element names, including the root's namespace prefix, as
                // JSON keys, and DeserializeObject binds ItemXml by those keys. Without an
                // MT_PnLs_Item root the next line throws, and the catch moves the file to the
                // error folder.
                var docType = JsonConvert.DeserializeObject<ItemXml>(jsonText);
                if(docType.MT_PnLs_Item.LineItem != null)
                {
                    // SAPIDocNo.Trim() throws when the header number is missing, so the file goes
                    // to the error folder with no row added. UpdateFlg is N for every row built
                    // here.
                    lstData.Add(new InItem
                    {
                        MaterialNo = docType.MT_PnLs_Item.LineItem.MaterialNo,
                        ShortDescr = docType.MT_PnLs_Item.LineItem.ShortDescr,
                        FullDescr = docType.MT_PnLs_Item.LineItem.FullDescr,
                        BaseUOM = docType.MT_PnLs_Item.LineItem.BaseUOM,
                        BrandNo = docType.MT_PnLs_Item.LineItem.BrandNo,
                        Model = docType.MT_PnLs_Item.LineItem.Model,
                        Blocked = docType.MT_PnLs_Item.LineItem.Blocked,
                        SAL_STATUS = docType.MT_PnLs_Item.LineItem.SAL_STATUS,
                        PVALIDFROM = docType.MT_PnLs_Item.LineItem.PVALIDFROM,
                        SVALIDFROM = docType.MT_PnLs_Item.LineItem.SVALIDFROM,
                        VATGroup = docType.MT_PnLs_Item.LineItem.VATGroup,
                        SalesUOM = docType.MT_PnLs_Item.LineItem.SalesUOM,
                        Level5Code = docType.MT_PnLs_Item.LineItem.Level5Code,
                        SpecialAttributes = docType.MT_PnLs_Item.LineItem.SpecialAttributes,
                        NoStockPosting = docType.MT_PnLs_Item.LineItem.NoStockPosting,
                        SerialNumCheck = docType.MT_PnLs_Item.LineItem.SerialNumCheck,
                        BlockZENRIDEX = docType.MT_PnLs_Item.LineItem.BlockZENRIDEX,
                        ArticleType = docType.MT_PnLs_Item.LineItem.ArticleType,
                        UpdateFlg = "N",
                        SAPIDocNo = docType.MT_PnLs_Item.SAPIDocNo.Trim(),
                        IdocFile = fileInfo.Name.Trim(),
                        CreationTime = DateTime.Now
                    });
                }                
                // A file that gives no row goes to the error folder, so it is not read again.
                if (lstData.Count == before) FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
            catch (Exception ex)
            {
                // Any failure while reading, converting or building the row logs the file name and
                // the message, then moves the file to the error folder.
                LoggingHelper.Warn($"FileName:" + fileName);
                LoggingHelper.Warn("ReadXmlData" + ex.Message.ToString());
                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
        }

    }
}
