/*
 * Loads JSON record files from a local folder into the SUMD12 staging table and then moves each
 * file to an archive or error folder. Each .txt file is parsed as a list of Sumd12Dto records,
 * which are mapped to Sumd12 rows. The rows are saved through StagingService inside a per-file
 * transaction. A file is archived only after its commit, and unparseable or empty files go to the
 * error folder. Processing stops once the given number of files has been handled.
 */
using MasterData.Data.EF;
using MasterData.Data.EF.CUD;
using MasterData.Data.Entities.Dtos.DCMStar;
using MasterData.Data.Entities.Staging.DCMStar;
using MasterData.Utilities.Constants;
using MasterData.Utilities.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace MasterData.Interface.Inbound.AppServices.DCMStar
{
    public class Sumd12AppService
    {
        #region Constructors

        public Sumd12AppService()
        {
        }

        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// local_path is joined to each file name by plain concatenation, so it must end with a
        /// directory separator. A number_of_process of zero or less never equals the counter, so
        /// every file is processed.
        /// </summary>
        public void InsertSUMD12(string local_path, string archived, int number_of_process, string procedures)
        {
            try
            {
                List<string> fileReads = FileHelper.GetFileFromDir(local_path, "*.txt");
                int i = 0;
                foreach (var fileItem in fileReads)
                {
                    string fileName = local_path + fileItem;
                    string json = File.ReadAllText(fileName);
                    // An empty, "null" or malformed file body gives no list; such a file, like one
                    // with an empty list, goes to the error folder below.
                    List<Sumd12Dto> sumd12s = null;
                    try { sumd12s = JsonConvert.DeserializeObject<List<Sumd12Dto>>(json); }
                    catch (Exception ex) { LoggingHelper.Warn("FileName: " + fileName + " ==> " + ex.Message); }
                    if (sumd12s != null && sumd12s.Count > 0)
                    {
                        // Each file gets its own context and transaction, so a failure on one file
                        // does not undo files already committed.
                        using (var db = new StagingDbContext())
                        using (var transaction = db.Database.BeginTransaction())
                        {
                            try
                            {
                                List<Sumd12> headers = new List<Sumd12>();
                                foreach (var dto in sumd12s)
                                {
                                    // Each row gets a fresh Guid as RowIndex. Null RefNo and
                                    // InvoiceNo become empty strings, while the other DTO fields
                                    // are copied unchanged.
                                    headers.Add(new Sumd12
                                    {
                                        RowIndex = Guid.NewGuid(),
                                        TranNo = dto.TranNo,
                                        StoreCode = dto.StoreCode,
                                        POSNumber = dto.POSNumber,
                                        ReceiptNo = dto.ReceiptNo,
                                        BusinessDay = dto.BusinessDay,
                                        TranTime = dto.TranTime,
                                        ZenriDex_Number = dto.ZenriDex_Number,
                                        Amount = dto.Amount,
                                        BankName = dto.BankName,
                                        CardNumber = dto.CardNumber,
                                        CreditCardName = dto.CreditCardName,
                                        Tid = dto.Tid,
                                        RefNo = dto.RefNo ?? "",
                                        InvoiceNo = dto.InvoiceNo ?? "",
                                        UpdateFlg = "N",
                                        CreatedDate = DateTime.Now
                                    });
                                }
                                
                                // The file is archived only after the commit, so a failed save or
                                // commit leaves it in place to be read again.
                                if(StagingService.Sumd12Save(db, headers))
                                {
                                    // If Sumd12Save returns false, nothing is committed, the
                                    // transaction is disposed uncommitted, and the file stays in
                                    // local_path.
                                    transaction.Commit();
                                    FileHelper.MoveFileToFolder(archived, fileName);
                                    LoggingHelper.Warn("Processed " + fileItem);
                                }
                            }
                            catch (Exception error2)
                            {
                                LoggingHelper.Warn("BeginTransaction Exception: " + error2.Message.ToString());
                                // After a rollback the file is left in place, but it still counts
                                // toward number_of_process.
                                transaction.Rollback();
                            }
                            
                        }
                    }
                    else
                    {
                        FileHelper.MoveFileToFolder(CommonConstants.Path_local_errors, fileName);
                    }

                    // The counter also rises for files with no records, which have left the folder.
                    ++i;
                    // With five files and number_of_process 2, the loop handles the first two
                    // files and leaves the rest for a later call.
                    if (i == number_of_process)
                    {
                        break;
                    }
                }
            }
            catch (Exception error)
            {
                // An exception outside the inner try, such as one from reading a file or moving it
                // to the error folder, ends the loop for all remaining files.
                LoggingHelper.Warn("Processing SUMD12 Exception: " + error.Message.ToString());
            }
        }
        #endregion Public Methods
    }
}
