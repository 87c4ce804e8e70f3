/*
 * Stages vendor master records from XML files in the staging database, then hands them to a stored
 * procedure. InVendorSave reads up to number_of_process files through ReadXmlData. ReadXmlData
 * adds at most one InVendor row per file and moves a file that gives no row, or fails to parse, to
 * the error folder. All rows of one run share a random job id. The rows and one history entry per
 * file are saved in a single transaction, and only after the commit are the files archived and
 * IFI_Vendor run for that job id.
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
namespace MasterData.Interface.Inbound.AppService
{
    public class VendorAppService
    {
        public VendorAppService()
        {
        }

        /// <summary>
        /// Returns true only when the rows and file history were committed and the procedure call
        /// did not throw. A number_of_process of zero or less never equals the counter, so every
        /// file in the folder is read.
        /// </summary>
        public bool InVendorSave(string path,string archived,int number_of_process, string procedures)
        {
            bool result = false;

            try
            {
                List<InVendor> lstData = new List<InVendor>();
                var files = FileHelper.GetFileFromDir(path, "*.xml");
                // Counts every file tried, including ones ReadXmlData sends to the error folder,
                // so with number_of_process 5 the loop stops after five files even if only three
                // of them gave rows.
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
                // With no rows, no context is opened, nothing is logged to the database and the
                // method returns false.
                if (lstData.Count > 0)
                {
                    // The ten-character random id ties the start log entry, every staged row and
                    // the procedure call to this run.
                    var job_id = EncryptionHelper.RandomString(10);
                    using (var context = new StagingDbContext())
                    {
                        using (var transaction = context.Database.BeginTransaction())
                        {
                            try
                            {
                                // The start entry goes through the same context as the staged rows
                                // and is written before them.
                                StagingService.LogInterfaceSave(context, procedures, "Start: " + job_id);
                                lstData.ForEach(z => z.Job_Id = job_id);
                                if (StagingService.VendorSave(context, lstData))
                                {
                                    // Builds one history entry per distinct file name: rows from
                                    // a.xml, a.xml and b.xml give two entries. The same list also
                                    // drives the archive moves.
                                    var Hist = lstData.Select(x => x.IdocFile).GroupBy(x => x)
                                       .Select(x => new LogFileHistory
                                       {
                                           IdocFile = x.Key,
                                           Status = 0,
                                           CreationTime = DateTime.Now
                                       }).ToList();
                                    if (StagingService.LogFileHistorySave(context, Hist))
                                    {
                                        // Commit is reached only when VendorSave and the history save
                                        // both succeeded.
                                        transaction.Commit();
                                        result = true;
                                        // The files move only after the commit, so a failed commit leaves them to be read again.
                                        foreach (var obj in Hist)
                                        {
                                            FileHelper.MoveFileToFolder(archived, path + "\\" + obj.IdocFile);
                                        }
                                    }
                                    // Runs whenever VendorSave succeeded, also when the history
                                    // save failed. In that case the transaction is never
                                    // committed, disposing it rolls the work back, and result
                                    // stays false.
                                    LoggingHelper.Warn("Processed: " + job_id + " == " + lstData.Count.ToString() + " rows");
                                }
                                else
                                {
                                    // A failed VendorSave leaves the transaction uncommitted and
                                    // the files in place, so they are read again on the next run.
                                    result = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingHelper.Warn("InVendorSave Exception: " + ex.Message.ToString());
                                // Rollback drops the work done in this transaction. The files have
                                // not been moved yet, so they are read again next time.
                                transaction.Rollback();
                                result = false;
                            }
                            if (result)
                            {
                                LoggingHelper.Warn("EXEC IFI_Vendor " + job_id);
                                // Runs after the commit, outside the transaction, and binds job_id
                                // as a parameter through the {0} placeholder; the result rows map
                                // to LogInterface. An exception here reaches the outer catch, so
                                // the method returns false although the rows were committed and
                                // the files archived.
                                var items = context.LogInterface.FromSqlRaw("EXEC IFI_Vendor {0}", job_id).ToList();
                                if (items.Count > 0)
                                {
                                    var error = items.FirstOrDefault().Status;
                                    // A Status of 1 is logged as ERROR and any other status as OK.
                                    LoggingHelper.Warn("Processed: " + items.SingleOrDefault().Job_Name.ToString() + "|" + items.SingleOrDefault().Message.ToString()
                                        + "====> " + (items.SingleOrDefault().Status == 1 ? "ERROR" : "OK"));
                                }


                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner transaction block, such as listing the
                // folder, opening the context or the procedure call.
                LoggingHelper.Warn("InVendorSave Exception: " + ex.Message.ToString());
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Reads one file and appends at most one InVendor row to lstData. The list is shared
        /// across all files of the run, so comparing its count before and after shows whether this
        /// file contributed a row.
        /// </summary>
        private void ReadXmlData(string fileName, ref List<InVendor> lstData)
        {
            try
            {
                int before = lstData.Count;
                var fileInfo = new FileInfo(fileName);
                XmlDocument docXml = XmlHelper.ReadXml(fileName);
                XmlNodeList items = docXml.GetElementsByTagName("MerchantContacts");
                // The number of MerchantContacts elements picks the model: exactly one goes to
                // VendorXml, more than one to VendorXml2, since the JSON from SerializeXmlNode
                // makes a lone element an object and repeated ones an array. With none, the file
                // adds no row and goes to the error folder at the end.
                if (items.Count == 1)
                {
                    // The whole document is turned into JSON and then into the typed model. A
                    // missing Vendor element leaves Vendor null, and the file adds nothing.
                    var obj = JsonConvert.DeserializeObject<VendorXml>(JsonConvert.SerializeXmlNode(docXml));
                    if (obj.MT_GARTEVEL_VendorMaster.Vendor != null)
                    {
                        // Optional text fields fall back to an empty string, while the code, name,
                        // company and description are copied as given. MerchantContacts is stored
                        // as JSON text, UpdateFlg starts as N, and SAPIDocNo is the trimmed DOCNO
                        // or empty.
                        lstData.Add(new InVendor
                        {
                            MerchantCode = obj.MT_GARTEVEL_VendorMaster.Vendor.MerchantCode,
                            MerchantName = obj.MT_GARTEVEL_VendorMaster.Vendor.MerchantName,
                            CompanyName = obj.MT_GARTEVEL_VendorMaster.Vendor.CompanyName,
                            MerchantDescription = obj.MT_GARTEVEL_VendorMaster.Vendor.MerchantDescription,
                            PhoneNumber = obj.MT_GARTEVEL_VendorMaster.Vendor.PhoneNumber ?? "",
                            Fax = obj.MT_GARTEVEL_VendorMaster.Vendor.Fax ?? "",
                            Email = obj.MT_GARTEVEL_VendorMaster.Vendor.Email ?? "",
                            Website = obj.MT_GARTEVEL_VendorMaster.Vendor.Website ?? "",
                            BankOwner = obj.MT_GARTEVEL_VendorMaster.Vendor.BankOwner ?? "",
                            BankName = obj.MT_GARTEVEL_VendorMaster.Vendor.BankName ?? "",
                            BankNumber = obj.MT_GARTEVEL_VendorMaster.Vendor.BankNumber ?? "",
                            BankBranch = obj.MT_GARTEVEL_VendorMaster.Vendor.BankBranch ?? "",
                            TaxCode = obj.MT_GARTEVEL_VendorMaster.Vendor.TaxCode ?? "",
                            MerchantStatus = obj.MT_GARTEVEL_VendorMaster.Vendor.MerchantStatus ?? "",
                            MerchantType = obj.MT_GARTEVEL_VendorMaster.Vendor.MerchantType ?? "",
                            ParentMerchantId = obj.MT_GARTEVEL_VendorMaster.Vendor.ParentMerchantId ?? "",
                            MerchantAddress = obj.MT_GARTEVEL_VendorMaster.Vendor.MerchantAddress ?? "",
                            MerchantContacts = JsonConvert.SerializeObject(obj.MT_GARTEVEL_VendorMaster.Vendor.MerchantContacts),
                            DOCNO = obj.MT_GARTEVEL_VendorMaster.Vendor.DOCNO ?? "",
                            UpdateFlg = "N",
                            SAPIDocNo = (obj.MT_GARTEVEL_VendorMaster.Vendor.DOCNO ?? "").Trim(),
                            IdocFile = fileInfo.Name.Trim(),
                            CreationTime = DateTime.Now

                        });
                    }

                }
                else if (items.Count > 1)
                {
                    var obj = JsonConvert.DeserializeObject<VendorXml2>(JsonConvert.SerializeXmlNode(docXml));
                    if (obj.MT_GARTEVEL_VendorMaster.Vendor != null)
                    {
                        // Same mapping as the single-contact case, except that DOCNO is copied as
                        // given and may stay null; SAPIDocNo still falls back to empty.
                        lstData.Add(new InVendor
                        {
                            MerchantCode = obj.MT_GARTEVEL_VendorMaster.Vendor.MerchantCode,
                            MerchantName = obj.MT_GARTEVEL_VendorMaster.Vendor.MerchantName,
                            CompanyName = obj.MT_GARTEVEL_VendorMaster.Vendor.CompanyName,
                            MerchantDescription = obj.MT_GARTEVEL_VendorMaster.Vendor.MerchantDescription,
                            PhoneNumber = obj.MT_GARTEVEL_VendorMaster.Vendor.PhoneNumber ?? "",
                            Fax = obj.MT_GARTEVEL_VendorMaster.Vendor.Fax ?? "",
                            Email = obj.MT_GARTEVEL_VendorMaster.Vendor.Email ?? "",
                            Website = obj.MT_GARTEVEL_VendorMaster.Vendor.Website ?? "",
                            BankOwner = obj.MT_GARTEVEL_VendorMaster.Vendor.BankOwner ?? "",
                            BankName = obj.MT_GARTEVEL_VendorMaster.Vendor.BankName ?? "",
                            BankNumber = obj.MT_GARTEVEL_VendorMaster.Vendor.BankNumber ?? "",
                            BankBranch = obj.MT_GARTEVEL_VendorMaster.Vendor.BankBranch ?? "",
                            TaxCode = obj.MT_GARTEVEL_VendorMaster.Vendor.TaxCode ?? "",
                            MerchantStatus = obj.MT_GARTEVEL_VendorMaster.Vendor.MerchantStatus ?? "",
                            MerchantType = obj.MT_GARTEVEL_VendorMaster.Vendor.MerchantType ?? "",
                            ParentMerchantId = obj.MT_GARTEVEL_VendorMaster.Vendor.ParentMerchantId ?? "",
                            MerchantAddress = obj.MT_GARTEVEL_VendorMaster.Vendor.MerchantAddress ?? "",
                            MerchantContacts = JsonConvert.SerializeObject(obj.MT_GARTEVEL_VendorMaster.Vendor.MerchantContacts),
                            DOCNO = obj.MT_GARTEVEL_VendorMaster.Vendor.DOCNO,
                            UpdateFlg = "N",
                            SAPIDocNo = (obj.MT_GARTEVEL_VendorMaster.Vendor.DOCNO ?? "").Trim(),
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
                // Any parse or mapping failure logs the file name and message, then moves the file
                // to the error folder. InVendorSave still counts this file and goes on with the
                // next one.
                LoggingHelper.Warn("FileName:" + fileName);
                LoggingHelper.Warn("ReadXmlData" + ex.Message.ToString());

                FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
            }
        }
    }
}
