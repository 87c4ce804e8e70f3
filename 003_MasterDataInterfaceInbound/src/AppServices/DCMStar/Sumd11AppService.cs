/*
 * Loads SUMD11 text files that hold JSON arrays into the staging database, one file per
 * transaction. InsertSUMD11 lists the *.txt files in the input folder and parses each one into
 * Sumd11Dto records. AddDataList turns those records into Sumd11 entities, which go to
 * StagingService.Sumd11Save through a context opened for that file alone. A committed file moves
 * to the archive folder, and an unreadable or empty file moves to the error folder.
 */
using MasterData.Data.EF;
using MasterData.Data.EF.CUD;
using MasterData.Data.Entities.Dtos.DCMStar;
using MasterData.Data.Entities.Staging.DCMStar;
using MasterData.Utilities.Constants;
using MasterData.Utilities.Helpers;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace MasterData.Interface.Inbound.AppServices.DCMStar
{
    public class Sumd11AppService
    {
        public Sumd11AppService()
        {
        }
        
        /// <summary>
        /// Reads at most number_of_process files per call. The counter is already 1 when it is
        /// first compared, so a limit of 0 or below never matches and every listed file is read. A
        /// failure in one file's save is logged inside the loop and the loop goes on. An exception
        /// outside that block, such as from listing or moving files, ends the whole run in the
        /// outer catch.
        /// </summary>
        public void InsertSUMD11(string local_path, string archived, int number_of_process, string procedures)
        {
            try
            {
                // Each listed entry is appended to local_path as it stands, so local_path must
                // already end with any separator the entries lack.
                var lstFile = FileHelper.GetFileFromDir(local_path, "*.txt");
                int number = 0;
                foreach (var file in lstFile)
                {
                    // A malformed file gives no list, and a file with no list or an empty one goes
                    // to the error folder below, so it is not read again.
                    List<Sumd11Dto> sumd11Dtos = null;
                    try { sumd11Dtos = JsonConvert.DeserializeObject<List<Sumd11Dto>>(File.ReadAllText(local_path + file)); }
                    catch (Exception e) { LoggingHelper.Warn("FileName: " + file + " ==> " + e.Message); }
                    if (sumd11Dtos != null && sumd11Dtos.Count > 0)
                    {
                        // A new context and transaction for each file means one file's failure
                        // cannot undo rows already committed from earlier files.
                        using (var db = new StagingDbContext())
                        {                            
                            using (var transaction = db.Database.BeginTransaction())
                            {
                                try
                                {
                                    if (StagingService.Sumd11Save(db, AddDataList(sumd11Dtos)))
                                    {
                                        // Commit runs only when the save succeeded, and the file is
                                        // archived after it; otherwise it stays in the input folder.
                                        transaction.Commit(); // COMMIT DB
                                        FileHelper.MoveFileToFolder(archived, local_path + file);
                                        LoggingHelper.Warn("Processed " + file);                                       
                                    }
                                }
                                catch (Exception e)
                                {
                                    LoggingHelper.Warn("BeginTransaction Exception: " + e.Message.ToString());                                   
                                    // This discards only the current file's rows, and the file is
                                    // left in the input folder.
                                    transaction.Rollback(); //Rollback
                                }
                            }
                        }
                    }
                    else
                    {
                        FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, local_path + file);
                    }
                    // Skipped files still count towards the limit; they have left the folder.
                    number++;

                    if (number == number_of_process) //so luong thuc hien
                        break;

                }
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("Processing SUMD11 Exception: " + e.Message.ToString());
            }
        }

        /// <summary>
        /// Maps each record one to one onto a new Sumd11 entity, keeping input order; an empty
        /// input gives an empty list. Besides the copied fields, every row gets its own random
        /// RowIndex Guid and UpdateFlg "N". It also gets a CreatedDate in local time, read per row,
        /// so rows from one file can differ by a few ticks.
        /// </summary>
        private List<Sumd11> AddDataList(List<Sumd11Dto> sumd11Dtos)
        {
            List<Sumd11> dataList = new List<Sumd11>();
            foreach (var row in sumd11Dtos)
            {
                dataList.Add(new Sumd11
                {
                    StoreCode = row.StoreCode,
                    EntryDate = row.EntryDate,
                    TranNo = row.TranNo,
                    POSNo = row.POSNo,
                    ReceiptNo = row.ReceiptNo,
                    TranDate = row.TranDate,
                    TranTime = row.TranTime,
                    BusinessDay = row.BusinessDay,
                    StaffNo = row.StaffNo,
                    Returned = row.Returned,
                    TranID = row.TranID,
                    OpeName = row.OpeName,
                    UnitPrice = row.UnitPrice,
                    Qty = row.Qty,
                    Amount = row.Amount,
                    WeighedItemCode = row.WeighedItemCode,
                    SalesUnit = row.SalesUnit,
                    ScaleQty = row.ScaleQty,
                    ScaleName = row.ScaleName,
                    PLUCode = row.PLUCode,
                    PLUCodePadding = row.PLUCodePadding,
                    ItemCode = row.ItemCode,
                    OldUnitPrice = row.OldUnitPrice,
                    DeptCode = row.DeptCode,
                    LdCode = row.LdCode,
                    MdCode = row.MdCode,
                    SdCode = row.SdCode,
                    Commission = row.Commission,
                    DscAmount = row.DscAmount,
                    TaxDivision = row.TaxDivision,
                    Tax = row.Tax,
                    TaxRefType = row.TaxRefType,
                    TaxCode1 = row.TaxCode1,
                    RowIndex = Guid.NewGuid(),
                    UpdateFlg = "N",
                    CreatedDate = DateTime.Now
                });               
            }
            return dataList;
        }

    }
}
