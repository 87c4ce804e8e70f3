/*
 * Runs a batch of file jobs fetched through JobsAppService, one after another, in the order they
 * are returned. Each job's settings are copied into the static CommonConstants fields, and its
 * JobType picks a file step: archive after download, copy, move, inbound import, or upload. The
 * fields are then reset before the next job. Inbound imports go through RunInbound, which reads
 * those same static fields, so Init must run before and Dispose after each job. The list nameSFTP
 * lives across the whole loop, so file names fetched by one DOWNLOAD job steer later COPY and MOVE
 * jobs. A single catch around everything means one failing job ends the run.
 */
using MasterData.Interface.Inbound.AppService;
using MasterData.Interface.Inbound.AppServices;
using MasterData.Interface.Inbound.AppServices.DCMStar;
using MasterData.Interface.Inbound.AppServices.FRE;
using MasterData.Utilities.Constants;
using MasterData.Utilities.Helpers;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace MasterData.Interface.Inbound
{
    class Program
    {
        #region Instance
        /// <summary>
        /// Built once in Main and handed to JobsAppService. Main also reads AppSetting:batch_job
        /// from it for the START and END log lines.
        /// </summary>
        private static IConfigurationRoot configuration;
        #endregion Instance

        static void Main(string[] args)
        {
            try
            {
                
                // The base path is the process working directory, not the executable folder, so
                // the run must start where appsettings.json sits. Because the file is optional, a
                // missing file yields an empty configuration instead of failing here.
                configuration = new ConfigurationBuilder()
                           .SetBasePath(Directory.GetCurrentDirectory())
                        .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true).Build();


                JobsAppService service = new JobsAppService(configuration);
                // The order of this list matters because nameSFTP carries over from job to job. A
                // DOWNLOAD placed before a COPY or MOVE changes what that later job handles.
                List<Data.Entities.Staging.Jobs> list = service.GetJobs();
                // AppSetting:batch_job is trimmed with no null check, so the key must exist. If it
                // is absent, the exception reaches the outer catch and no job runs.
                LoggingHelper.Warn("*** START: " + configuration["AppSetting:batch_job"].Trim() + " ***");

                // Declared outside the loop and never cleared. Only a DOWNLOAD job with a SftpHost
                // reassigns it. For example, a DOWNLOAD that fetched a.xml makes a following COPY
                // job copy its own LocalPath + "a.xml" and skip its local folder scan.
                List<string> nameSFTP = new List<string>();
                if (list.Count > 0)
                {
                    //Loop in array
                    foreach (Data.Entities.Staging.Jobs job in list)
                    {
                        #region Init
                        // Must come before the JobType branches. The INB branch tests
                        // CommonConstants.Procedure, and RunInbound builds its service calls from
                        // the paths and counts that Init sets.
                        Init(job);
                        #endregion Init

                        LoggingHelper.Warn("JobName:" + job.JobName);
                        LoggingHelper.Warn("JobType:" + job.JobType);
                        #region JobType DOWNLOAD
                        // DOWNLOAD, COPY and MOVE are matched case-insensitively, while INB and
                        // UPLOAD below need exact upper case. A null JobType throws at this first
                        // ToUpper and ends the whole run.
                        if (job.JobType.ToUpper() == "DOWNLOAD")
                        {
                            // Download from SFPT

                            if (!string.IsNullOrEmpty(job.SftpHost))
                            {
                                LoggingHelper.Warn("Host:" + job.SftpHost);
                                LoggingHelper.Warn("Sftp_Path:" + job.SftpPath);
                                //Find all file in sftp
                                nameSFTP = SfptHelper.GetFileFromSFTP(job.SftpPath, job.LocalPath);
                            }

                            // A fixed 50 ms pause between the fetch and the archive step, taken
                            // whether or not a host was set.
                            System.Threading.Thread.Sleep(50);

                            // Archives only the names this fetch returned, when there were any.
                            // With no host, or a host whose fetch returned an empty list, it takes
                            // the else branch and archives every matching file already in
                            // LocalPath.
                            if (!string.IsNullOrEmpty(job.SftpHost) && nameSFTP.Count > 0)
                            {
                                LoggingHelper.Warn("Copy file from sftp: " + job.LocalPath);
                                LoggingHelper.Warn("To: " + job.LocalPathArchived);
                                //Copy downloaded files from Local to Archived
                                foreach (string item in nameSFTP)
                                {
                                    // IsMoveFile chooses between moving and copying. Either way
                                    // the source path is the name appended straight to LocalPath
                                    // with no separator, so LocalPath must end with one: D:\in\
                                    // plus a.xml gives D:\in\a.xml.
                                    if (job.IsMoveFile)
                                    {
                                        // Move  file
                                        FileHelper.MoveFileToFolder(job.LocalPathArchived, job.LocalPath + item);
                                    }
                                    else
                                    {
                                        // copy file
                                        FileHelper.CopyFileToFolder(job.LocalPathArchived, job.LocalPath + item);
                                    }
                                }
                            }
                            else
                            {
                                //Find all file in local
                                List<string> nameLocal = FileHelper.GetFileFromDir(job.LocalPath, job.FileExtension);
                                LoggingHelper.Warn("Copy file from local: " + job.LocalPath);
                                LoggingHelper.Warn("To: " + job.LocalPathArchived);
                                // Copy file from Local to Archived
                                foreach (string item in nameLocal)
                                {
                                    // The same move-or-copy choice, applied to the local scan, so
                                    // a DOWNLOAD job without a host acts as a plain archive of its
                                    // LocalPath files matching FileExtension.
                                    if (job.IsMoveFile)
                                    {
                                        // Move  file
                                        FileHelper.MoveFileToFolder(job.LocalPathArchived, job.LocalPath + item);
                                    }
                                    else
                                    {
                                        // copy file
                                        FileHelper.CopyFileToFolder(job.LocalPathArchived, job.LocalPath + item);
                                    }
                                }

                            }

                        }
                        #endregion JobType DOWNLOAD

                        #region JobType COPY
                        // COPY always copies, whatever IsMoveFile says. If an earlier DOWNLOAD
                        // left names in nameSFTP it copies those names; otherwise it copies the
                        // files in LocalPath that match FileExtension.
                        if (job.JobType.ToUpper() == "COPY")
                        {
                            
                            if (nameSFTP.Count > 0)
                            {
                                LoggingHelper.Warn("Copy file from sftp: " + job.LocalPath);
                                LoggingHelper.Warn("To: " + job.LocalPathArchived);
                                //Copy downloaded files from Local to Archived
                                foreach (string item in nameSFTP)
                                {
                                    // Names from an earlier job are joined to this job's
                                    // LocalPath, so the file is looked for in this job's folder,
                                    // not the folder the earlier job downloaded into if the two
                                    // differ.
                                    FileHelper.CopyFileToFolder(job.LocalPathArchived, job.LocalPath + item);
                                }
                            }
                            else
                            {
                                //Find all file in local
                                List<string> nameLocal = FileHelper.GetFileFromDir(job.LocalPath, job.FileExtension);
                                LoggingHelper.Warn("Copy file from: " + job.LocalPath);
                                LoggingHelper.Warn("To: " + job.LocalPathArchived);
                                // Copy file from Local to Archived
                                foreach (string item in nameLocal)
                                {
                                    FileHelper.CopyFileToFolder(job.LocalPathArchived, job.LocalPath + item);
                                }

                            }
                            System.Threading.Thread.Sleep(50);
                        }
                        #endregion

                        #region JobType MOVE
                        // MOVE mirrors COPY, including the reuse of names fetched by an earlier
                        // DOWNLOAD, but it always moves rather than copies.
                        if (job.JobType.ToUpper() == "MOVE")
                        {
                            if (nameSFTP.Count > 0)
                            {
                                LoggingHelper.Warn("Move file from sftp: " + job.LocalPath);
                                LoggingHelper.Warn("To: " + job.LocalPathArchived);
                                //Move downloaded files from Local to Archived
                                foreach (string item in nameSFTP)
                                {
                                    FileHelper.MoveFileToFolder(job.LocalPathArchived, job.LocalPath + item);
                                }
                            }
                            else
                            {
                                LoggingHelper.Warn("Move file from: " + job.LocalPath);

                                //Find all file in local
                                List<string> nameLocal = FileHelper.GetFileFromDir(job.LocalPath, job.FileExtension);
                                // Move file from Local to Archived
                                foreach (string item in nameLocal)
                                {
                                    FileHelper.MoveFileToFolder(job.LocalPathArchived, job.LocalPath + item);
                                }

                            }
                            System.Threading.Thread.Sleep(50);
                        }
                        #endregion


                        #region JobType INB
                        // INB downloads if a host is set, then imports. It neither reads nor
                        // updates nameSFTP, so its downloads never steer later COPY or MOVE jobs.
                        if (job.JobType == "INB")
                        {
                            if (!string.IsNullOrEmpty(job.SftpHost))
                            {
                                LoggingHelper.Warn("Start download file from sftp: " + job.SftpPath);

                                // SftpOS is compared case-insensitively to WINDOWS, and any other
                                // value uses DownloadSftp. A null SftpOS on a job with a host
                                // throws and ends the run.
                                if (job.SftpOS.ToUpper() == "WINDOWS")
                                {
                                    SfptHelper.DownloadSftpWIN(job.SftpPath, job.LocalPath);
                                }
                                else
                                {
                                    SfptHelper.DownloadSftp(job.SftpPath, job.LocalPath);
                                }
                            }

                            // A 100 ms pause between download and import, also taken when no host
                            // was set and nothing was downloaded.
                            System.Threading.Thread.Sleep(100);
                            // Init has copied StoreProName into CommonConstants.Procedure, so a
                            // job with no procedure (empty or null) downloads files but never
                            // imports them.
                            if (!string.IsNullOrEmpty(CommonConstants.Procedure))
                            {
                                // JobName is trimmed because RunInbound matches it exactly against
                                // its case labels. A name with different casing falls to the
                                // default case and imports nothing.
                                RunInbound(job.JobName.Trim());
                            }

                        }
                        #endregion JobType INB

                        #region JobType Upload
                        // UPLOAD does not check SftpHost. It always calls an upload helper, chosen
                        // by SftpOS the same way as INB's download, and passes LocalPathArchived
                        // and FileExtension along with both paths.
                        if (job.JobType == "UPLOAD")
                        {
                            LoggingHelper.Warn("Upload file to sftp: " + job.SftpPath);

                            if (job.SftpOS.ToUpper() == "WINDOWS")
                            {
                                SfptHelper.UploadSftpWIN(job.LocalPath, job.SftpPath, job.LocalPathArchived, job.FileExtension);
                            }
                            else
                            {
                                SfptHelper.UploadSftpLinux(job.LocalPath, job.SftpPath, job.LocalPathArchived, job.FileExtension);
                            }
                        }
                        #endregion JobType UPLOAD
                        #region Dispose
                        // Clears the shared fields so a value from this job cannot leak into the
                        // next one. Sftp_port and IsMove are left as they are, since the next Init
                        // overwrites them before any branch reads them.
                        Dispose();
                        System.Threading.Thread.Sleep(50);
                        LoggingHelper.Warn(">>>>>>>>>>>>>");
                        #endregion Dispose
                    }
                }

                LoggingHelper.Warn("*** END: " + configuration["AppSetting:batch_job"].Trim() + " ***");
                
                
            }
            catch (Exception ex)
            {
                // Logs only the message. The last JobName and JobType lines logged before it show
                // which job failed, and the jobs after it in the list do not run.
                LoggingHelper.Warn("Main Exception: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Copies one job row into the static CommonConstants fields, which RunInbound reads to
        /// build its service calls. Nothing here validates the row, so empty paths or a missing
        /// procedure pass through unchanged.
        /// </summary>
        private static void Init(Data.Entities.Staging.Jobs jobs)
        {
            #region Init
            CommonConstants.AppRun = jobs.JobName;
            CommonConstants.Procedure = jobs.StoreProName;
            // Storage_location is "SFPT" when the job has a host and empty otherwise, the same
            // test Main uses to decide whether to touch SFTP.
            CommonConstants.Storage_location = string.IsNullOrEmpty(jobs.SftpHost) ? "" : "SFPT";
            // The job's MaxFile becomes Number_of_processed, which RunInbound passes to every
            // service as number_of_process.
            CommonConstants.Number_of_processed = jobs.MaxFile;
            CommonConstants.Path_local_process = jobs.LocalPath;
            CommonConstants.Path_local_archived = jobs.LocalPathArchived;
            // The errors folder is built by appending the text \Errors to LocalPath as given.
            CommonConstants.Path_local_errors = jobs.LocalPath + @"\Errors";
            CommonConstants.Path_sftp_process = jobs.SftpPath;
            CommonConstants.Path_sftp_archived = jobs.SftpPathArchived;
            CommonConstants.Sftp_host = jobs.SftpHost;
            CommonConstants.Sftp_port = jobs.SftpPort;
            CommonConstants.Sftp_username = jobs.SftpUser;
            // The SFTP credentials stay in static fields for the length of the job; Dispose blanks
            // them afterwards.
            CommonConstants.Sftp_password = jobs.SftpPass;
            CommonConstants.File_permissions = jobs.SfptPermissions;
            CommonConstants.File_extension = jobs.FileExtension;
            CommonConstants.IsMove = jobs.IsMoveFile;
            #endregion Init

        }
        /// <summary>
        /// Resets every field Init set except Sftp_port and IsMove. Strings go to empty,
        /// Number_of_processed to 1 and File_permissions to 0. It runs only after a job finishes
        /// without throwing.
        /// </summary>
        private static void Dispose()
        {
            #region Dispose
            CommonConstants.AppRun = "";
            CommonConstants.Procedure = "";
            CommonConstants.Storage_location = "";
            CommonConstants.Number_of_processed = 1;
            CommonConstants.Path_local_process = "";
            CommonConstants.Path_local_archived = "";
            CommonConstants.Path_local_errors = "";
            CommonConstants.Path_sftp_process = "";
            CommonConstants.Path_sftp_archived = "";
            CommonConstants.Sftp_host = "";
            CommonConstants.Sftp_username = "";
            CommonConstants.Sftp_password = "";
            CommonConstants.File_permissions = 0;
            CommonConstants.File_extension = "";
            #endregion Dispose
        }


        /// <summary>
        /// Maps a job name to one service call. Each case creates a fresh service and passes the
        /// process path, archive path, file count and procedure from CommonConstants, so it depends
        /// on Init having run for the current job. It writes its RUN and END markers to the
        /// console, not through LoggingHelper as Main does.
        /// </summary>
        private static void RunInbound(string JobName)
        {
            Console.WriteLine("===> RUN: " + JobName);
            // The match is exact and case-sensitive. Each case body is wrapped in braces so the
            // same local names, appService and StockAppService, can be declared in several cases
            // without clashing in the shared switch scope.
            switch (JobName)
            {
                #region PurchasingPrice
                // IFI_PurchasingPrice calls PurchasingPriceAppService.InsPurchasingPrice. The
                // cases below follow the same shape, each with its own service class and method.
                case "IFI_PurchasingPrice":
                    {
                        PurchasingPriceAppService appService = new PurchasingPriceAppService();
                        appService.InsPurchasingPrice(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;
                    }
                #endregion PurchasingPrice


                #region Assortment
                // IFI_AssortmentOnline uses AssortOnlineAppService, which is separate from the
                // AssortmentAppService that the FRE_ assortment cases use further down.
                case "IFI_AssortmentOnline":
                    {
                        AssortOnlineAppService appService = new AssortOnlineAppService();
                        appService.InsertAssortmentOnline(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;
                    }
                #endregion Assortment


                #region StockBalance
                // Balance passes status 0 and change passes 1: the status picks the procedure
                // that InStockChangeSave runs; keep these two as they are.
                case "IFI_StockBalance":
                    {
                        StockAppService StockAppService = new StockAppService();
                        StockAppService.InStockChangeSave(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure,
                            status: 0
                            );
                        break;
                    }
                #endregion StockBalance

                #region StockChange
                case "IFI_StockChange":
                    {
                        StockAppService StockAppService = new StockAppService();
                        StockAppService.InStockChangeSave(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure,
                            status: 1);
                        break;
                    }
                #endregion StockChange

                #region Item
                // IFI_Item calls ItemAppService.InsertItem with the same four arguments.
                case "IFI_Item":
                    {
                        ItemAppService ItemAppService = new ItemAppService();
                        ItemAppService.InsertItem(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;
                    }
                #endregion Item
                #region ItemUom
                // The job name IFI_UnitOfMeasure selects ItemUOMAppService.InsertItemUOM.
                case "IFI_UnitOfMeasure":
                    {
                        ItemUOMAppService ItemUomAppService = new ItemUOMAppService();
                        ItemUomAppService.InsertItemUOM(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;
                    }
                #endregion ItemUom

                #region Store
                // IFI_Store and IFI_SiteMaster share StoreAppService but call different methods,
                // InStoreSave and InSiteMasterSave.
                case "IFI_Store":
                    {
                        StoreAppService StoreAppService = new StoreAppService();
                        StoreAppService.InStoreSave(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;

                    }
                case "IFI_SiteMaster":
                    {
                        StoreAppService StoreAppService = new StoreAppService();
                        StoreAppService.InSiteMasterSave(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;
                    }
                #endregion Store

                #region Vendor
                // IFI_Vendor calls VendorAppService.InVendorSave.
                case "IFI_Vendor":
                    {
                        VendorAppService VendorAppService = new VendorAppService();
                        VendorAppService.InVendorSave(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;
                    }
                #endregion Vendor

                #region Barcode
                // IFI_Barcode calls BarcodeAppService.InsertBarcode.
                case "IFI_Barcode":
                    {
                        BarcodeAppService appService = new BarcodeAppService();
                        appService.InsertBarcode(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;
                    }
                #endregion Barcode

                #region SalesPrice
                // IFI_SalesPrice and IFI_SalesPriceOnline share SalesPriceAppService but call
                // InsertSalesPrice and InsSalesPriceOnline respectively.
                case "IFI_SalesPrice":
                    {
                        SalesPriceAppService appService = new SalesPriceAppService();
                        appService.InsertSalesPrice(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;
                    }
                case "IFI_SalesPriceOnline":
                    {
                        SalesPriceAppService appService = new SalesPriceAppService();
                        appService.InsSalesPriceOnline(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;
                    }

                #endregion SalesPrice
                #region Assortment
                // FRE_AssortmentSite and FRE_AssortmentArticle use one AssortmentAppService class,
                // calling AsstSiteService and AsstArticleService respectively.
                case "FRE_AssortmentSite":
                    {	
                        AssortmentAppService appService = new AssortmentAppService();
                        appService.AsstSiteService(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;
                    }
                case "FRE_AssortmentArticle":
                    {
                        AssortmentAppService appService = new AssortmentAppService();
                        appService.AsstArticleService(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;
                    }
                #endregion Assortment

                #region Forecast
                // FRE_Forecast, FRE_Repleinishment and FRE_CorrectedSale each create their own
                // service and call its Service-suffixed method with the usual four arguments.
                case "FRE_Forecast":
                    {
                        ForecastAppService appService = new ForecastAppService();
                        appService.ForecastService(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;

                    }
                #endregion Forecast

                #region Repleinishment
                case "FRE_Repleinishment":
                    {
                        RepleinishmentAppService appService = new RepleinishmentAppService();
                        appService.RepleinishmentService(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;
                    }
                #endregion Repleinishment

                #region CorrectedSale
                case "FRE_CorrectedSale":
                    {
                        CorrectedSaleAppService appService = new CorrectedSaleAppService();
                        appService.CorrectedSaleService(path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;
                    }
                #endregion CorrectedSale

                #region DCMStar
                // The DCMStar cases pass the process path under the parameter name local_path
                // instead of path. The value is still Path_local_process.
                case "DCMStar_SUMD12":
                    {
                        Sumd12AppService appService = new Sumd12AppService();
                        appService.InsertSUMD12(local_path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;
                    }

                case "DCMStar_SUMD11":
                    {
                        Sumd11AppService appService = new Sumd11AppService();
                        appService.InsertSUMD11(local_path: CommonConstants.Path_local_process,
                            archived: CommonConstants.Path_local_archived,
                            number_of_process: CommonConstants.Number_of_processed,
                            procedures: CommonConstants.Procedure);
                        break;
                    }
                #endregion DCMStar

                #region Promotion
                case "IFI_Promotion":
                    {
                        break;
                    }
                #endregion Promotion

                #region Voucher
                case "IFI_Voucher":
                    {
                        break;
                    }
                #endregion Voucher

                #region MCH
                case "IFI_MCH":
                    {
                        break;
                    }
                #endregion MCH

                #region Characteristic
                case "IFI_Characteristic":
                    {
                        break;
                    }
                #endregion Characteristic


                // Any name without a case, including one that differs only in letter case, just
                // prints Default case. No service runs and no error is raised.
                default:
                    Console.WriteLine("Default case");
                    break;
            }
            // END is printed for matched and unmatched names alike, so the console shows RUN and
            // END even when nothing ran. It is skipped only when a service throws.
            Console.WriteLine("===> END: " + JobName);
        }
      // End Program
    }
}
