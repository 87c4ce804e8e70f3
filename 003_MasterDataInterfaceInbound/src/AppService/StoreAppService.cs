/*
 * Loads two kinds of master-data XML from a drop folder into staging tables: store records through
 * InStoreSave and ReadXmlData, and site master records through InSiteMasterSave and
 * ReadXmlDataSiteMaster. Each save method reads up to number_of_process files, letting its reader
 * append rows to one shared list and move failing or empty files to the error folder. The
 * collected rows get one job id and are saved together with one file-history entry per source file
 * in a single transaction. After the commit the source files are archived, a stored procedure is
 * run for the job id and its result row is logged.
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
    public class StoreAppService
    {
        public StoreAppService() { }

        /// <summary>
        /// Returns true only when the rows and the file history were committed and the IFI_Store
        /// call afterwards did not throw. Files that fail still count toward number_of_process; the
        /// counter is at least 1 when compared, so a value of 0 or less never matches and every
        /// file in the folder is read.
        /// </summary>
        public bool InStoreSave(string path, string archived, int number_of_process, string procedures)
        {
            var rs = false;

            try
            {
                var lstData = new List<InStore>();
                var lst = FileHelper.GetFileFromDir(path, "*.xml");

                int _index = 0;
                foreach (var item in lst)
                {
                    ReadXmlData(path + item, ref lstData);
                    _index++;
                    if (_index == number_of_process)
                        break;
                }
                if (lstData.Count > 0)
                {
                    // One job id is stamped on every row of this run and later passed to
                    // IFI_Store, so the procedure works on this batch alone.
                    var job_id = EncryptionHelper.RandomString(10);
                    using (StagingDbContext db = new StagingDbContext())
                    {
                        using (IDbContextTransaction tran = db.Database.BeginTransaction())
                        {
                            try
                            {
                                StagingService.LogInterfaceSave(db, procedures, "Start: " + job_id);

                                lstData.ForEach(z => z.Job_Id = job_id);

                                if (StagingService.StoreSave(db, lstData))
                                {
                                    // Groups rows by source file so each file gets a single
                                    // history entry with Status 0, however many Items it held; the
                                    // same list names the files to archive after the commit.
                                    var _lstfile = lstData.Select(x => new { IdocFile = x.IdocFile }).GroupBy(x => new { x.IdocFile }).Select(x => new LogFileHistory()
                                    {
                                        IdocFile = x.Key.IdocFile,
                                        Status = 0,
                                        CreationTime = DateTime.Now
                                    }).ToList();

                                    if (StagingService.LogFileHistorySave(db, _lstfile))
                                    {
                                        // Commits and archives the files only when the save and the
                                        // history write both succeed.
                                        tran.Commit();
                                        LoggingHelper.Warn("==> Start processing: " + job_id + " - " + lstData.Count + " rows");
                                        rs = true;
                                        // The files move only after the commit, so a failed commit leaves them to be read again.
                                        foreach (var item in _lstfile)
                                        {
                                            FileHelper.MoveFileToFolder(archived, path + "\\" + item.IdocFile);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure in either save rolls back the rows and the history
                                // entries together, and the files stay in the drop folder.
                                LoggingHelper.Warn("InStoreSave Exception: " + ex.Message.ToString());
                                tran.Rollback();
                                rs = false;
                            }

                            // If a save returned false instead of throwing, rs stays false and the
                            // transaction is disposed without a commit, which discards the batch;
                            // the procedure then does not run. Otherwise it runs on the same
                            // context with job_id bound to the {0} parameter.
                            if (rs)
                            {
                                LoggingHelper.Warn("EXEC IFI_Store " + job_id);
                                var lst_log = db.LogInterface.FromSqlRaw("EXEC IFI_Store {0}", job_id).ToList();
                                if (lst_log.Count > 0)
                                {
                                    // Logs the procedure's result row; Status 1 is shown as ERROR
                                    // and any other value as OK.
                                    LoggingHelper.Warn("Processed: " + lst_log.SingleOrDefault().Job_Name.ToString() + "|" + lst_log.SingleOrDefault().Message.ToString() + "====> " + (lst_log.SingleOrDefault().Status == 1 ? "ERROR" : "OK"));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Also catches a failure of the IFI_Store call, which happens after the commit and
                // archiving, so false here does not mean the rows were left unsaved.
                LoggingHelper.Warn("InStoreSave Exception: " + ex.Message.ToString());
                rs = false;
            }

            return rs;
        }

        /// <summary>
        /// Every Items element under MT_PnL_MasterData becomes one InStore row, with values copied
        /// as they are and no defaults for missing ones, unlike the site-master reader. The count
        /// taken first lets the method spot a file that added nothing; any exception while reading
        /// or mapping logs the file name and moves the file to the error folder.
        /// </summary>
        private void ReadXmlData(string fileName, ref List<InStore> lstData)
        {
            try
            {
                int before = lstData.Count;
                var file = new FileInfo(fileName);

                var doc = XmlHelper.ReadXml(fileName);
                // A lone Items element is marked as an array, so it binds to the list as several do.
                foreach (System.Xml.XmlElement items in doc.GetElementsByTagName("Items"))
                    items.SetAttribute("Array", "http://james.newtonking.com/projects/json", "true");
                // The XML is turned into JSON text and then bound to StoreXml through Json.NET,
                // which is why the Array marker set above decides whether Items arrives as a list.
                var stockChangeXml = JsonConvert.DeserializeObject<StoreXml>(JsonConvert.SerializeXmlNode(doc));

                if (stockChangeXml.MT_PnL_MasterData.Items.Count > 0)
                {
                    foreach (var item in stockChangeXml.MT_PnL_MasterData.Items)
                    {
                        // Each row is stamped UpdateFlg N and an empty SAPIDocNo, and keeps the
                        // bare file name in IdocFile, which the file-history and archive steps
                        // depend on.
                        lstData.Add(new InStore()
                        {
                            COMP_CODE = item.COMP_CODE,
                            COUNTRY = item.COUNTRY,
                            DISTR_CHAN = item.DISTR_CHAN,
                            LOC_CURRCY = item.LOC_CURRCY,
                            PURCH_ORG = item.PURCH_ORG,
                            REGION = item.REGION,
                            RT_LBLDATF = item.RT_LBLDATF,
                            RT_LBLDATT = item.RT_LBLDATT,
                            RT_LCLDAT = item.RT_LCLDAT,
                            RT_LOPDAT = item.RT_LOPDAT,
                            SALESORG = item.SALESORG,
                            SALES_DIST = item.SALES_DIST,
                            SEGMENT = item.SEGMENT,
                            TEL_NUMBER = item.TEL_NUMBER,
                            ZC_CATSIZ = item.ZC_CATSIZ,
                            Plant = item.Plant,
                            ALTITUDE = item.ALTITUDE,
                            LATITUDE = item.LATITUDE,
                            LONGITUDE = item.LONGITUDE,
                            Street = item.Street,
                            NAME = item.NAME,
                            NAME2 = item.NAME2,
                            CITY = item.CITY,
                            ZC_REGION = item.ZC_REGION,
                            UpdateFlg = "N",
                            SAPIDocNo = "",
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

        //Master data site inbound
        public bool InSiteMasterSave(string path, string archived, int number_of_process, string procedures)
        {
            // Follows the same flow as InStoreSave, except that the procedures argument names both
            // the start entry and the stored procedure run after the commit; that name is joined
            // into the EXEC text while job_id stays a bound parameter.
            var rs = false;

            try
            {
                var lstData = new List<InSiteMaster>();
                var lst = FileHelper.GetFileFromDir(path, "*.xml");

                int _index = 0;
                foreach (var item in lst)
                {
                    // Each file adds at most one site master row to the shared list, and failing
                    // files still count toward number_of_process.
                    ReadXmlDataSiteMaster(path + item, ref lstData);
                    _index++;
                    if (_index == number_of_process)
                        break;
                }
                if (lstData.Count > 0)
                {
                    var job_id = EncryptionHelper.RandomString(10);
                    using (StagingDbContext db = new StagingDbContext())
                    {
                        using (IDbContextTransaction tran = db.Database.BeginTransaction())
                        {
                            try
                            {
                                StagingService.LogInterfaceSave(db, procedures, "Start: " + job_id);

                                lstData.ForEach(z => z.Job_Id = job_id);

                                if (StagingService.InSiteMasterSave(db, lstData))
                                {
                                    // Since each file gives at most one row and file names in one
                                    // folder differ, this yields exactly one history entry per
                                    // row.
                                    var _lstfile = lstData.Select(x => new { IdocFile = x.IdocFile }).GroupBy(x => new { x.IdocFile }).Select(x => new LogFileHistory()
                                    {
                                        IdocFile = x.Key.IdocFile,
                                        Status = 0,
                                        CreationTime = DateTime.Now
                                    }).ToList();

                                    if (StagingService.LogFileHistorySave(db, _lstfile))
                                    {
                                        tran.Commit();
                                        LoggingHelper.Warn("==> Start processing: " + job_id + " - " + lstData.Count + " rows");
                                        rs = true;
                                        // The files move only after the commit, so a failed commit leaves them to be read again.
                                        foreach (var item in _lstfile)
                                        {
                                            FileHelper.MoveFileToFolder(archived, path + "\\" + item.IdocFile);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingHelper.Warn("IFI_SiteMaster Exception: " + ex.Message.ToString());
                                tran.Rollback();
                                rs = false;
                            }

                            // Runs only after a commit; a save that returned false leaves rs
                            // false, and the transaction disposed without a commit discards the
                            // batch.
                            if (rs)
                            {
                                LoggingHelper.Warn("EXEC " + procedures + " " + job_id);
                                var lst_log = db.LogInterface.FromSqlRaw("EXEC " + procedures + " {0}", job_id).ToList();
                                if (lst_log.Count > 0)
                                {
                                    // Logs the procedure's result row; Status 1 is shown as ERROR
                                    // and any other value as OK.
                                    LoggingHelper.Warn("Processed: " + lst_log.SingleOrDefault().Job_Name.ToString() + "|" + lst_log.SingleOrDefault().Message.ToString() + "====> " + (lst_log.SingleOrDefault().Status == 1 ? "ERROR" : "OK"));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Also reached when the stored procedure call fails after the commit and
                // archiving, so a false result here does not mean the batch was left unsaved.
                LoggingHelper.Warn("IFI_SiteMaster Exception: " + ex.Message.ToString());
                rs = false;
            }

            return rs;
        }

        /// <summary>
        /// Produces at most one row per file, taken from the single CustomerMaster element.
        /// Optional text fields that are missing are stored as empty strings, while Id, Name and
        /// Type are copied as they are. As in the other readers, a file that adds no row or throws
        /// goes to the error folder.
        /// </summary>
        private void ReadXmlDataSiteMaster(string fileName, ref List<InSiteMaster> lstData)
        {
            try
            {
                int before = lstData.Count;
                var file = new FileInfo(fileName);

                var doc = XmlHelper.ReadXml(fileName);
                // A lone SalesData element is marked as an array, so it binds to the list as several do.
                foreach (System.Xml.XmlElement salesData in doc.GetElementsByTagName("SalesData"))
                    salesData.SetAttribute("Array", "http://james.newtonking.com/projects/json", "true");
                var siteMasterXml = JsonConvert.DeserializeObject<SiteMasterXml>(JsonConvert.SerializeXmlNode(doc));

                // A file whose CustomerMaster element is absent adds no row and goes to the error
                // folder at the end.
                if (siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster != null)
                {
                    // The sales data list is not split into rows of its own: it is serialized back
                    // to JSON text and stored in this row's SalesData field, so one file's sales
                    // entries stay together.
                    lstData.Add(new InSiteMaster()
                    {
                        Id = siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster.Id,
                        Name = siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster.Name,
                        Type = siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster.Type,
                        PhoneNo = siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster.PhoneNo ?? "",
                        Mobile = siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster.Mobile ?? "",
                        ProvinceId = siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster.ProvinceId ?? "",
                        DistrictId = siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster.DistrictId ?? "",
                        WardId = siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster.WardId ?? "",
                        StreetId = siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster.StreetId ?? "",
                        SupplyRegion = siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster.SupplyRegion ?? "",
                        HouseN0 = siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster.HouseN0 ?? "",
                        Region = siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster.Region ?? "",
                        ContactName = siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster.ContactName ?? "",
                        Address = siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster.Address ?? "",
                        SalesData = JsonConvert.SerializeObject(siteMasterXml.MT_TMS_CustomerMaster.CustomerMaster.ListSalesData) ?? "",

                        UpdateFlg = "N",
                        SAPIDocNo = "",
                        IdocFile = file.Name.Trim(),
                        CreationTime = DateTime.Now
                    }); ;
                }
                // A file that gives no row goes to the error folder, so it is not read again.
                if (lstData.Count == before) FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
            catch (Exception ex)
            {
                // The exception is logged with the file name and not passed on, so one bad file
                // does not stop the other files in the run from being read.
                LoggingHelper.Warn("FileName:" + fileName);
                LoggingHelper.Warn("ReadXmlData" + ex.Message.ToString());

                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
        }

    }
}
