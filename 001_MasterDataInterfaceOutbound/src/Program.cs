/*
 * Read appsettings.json from the working directory, copy the SFTP settings into CommonConstants,
 * and pick the entry date. Then run one export, chosen by the trimmed batch_job name, through a
 * new service built on the same configuration. Every failure, from a missing setting to an error
 * inside a job, lands in the single catch, which logs only the message.
 */
using MasterData.Interface.Outbound.AppService;
using MasterData.Interface.Outbound.AppServices;
using MasterData.Utilities.Constants;
using MasterData.Utilities.Helpers;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Threading.Tasks;

namespace MasterData.Interface.Outbound
{
    /// <summary>
    /// Console batch entry point: runs the export named by AppSetting:batch_job. The entry date is
    /// the first argument, else today.
    /// </summary>
    class Program
    {
        private static IConfigurationRoot configuration;

        static async Task Main(string[] args)
        {
            try
            {
                // The file is optional, so a missing file does not stop the build; later lookups
                // then return null.
                configuration = new ConfigurationBuilder()
                           .SetBasePath(Directory.GetCurrentDirectory())
                        .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true).Build();

                CommonConstants.Sftp_host = configuration["SftpConfig:host"];
                // A missing or non-numeric port makes int.Parse throw here, before any job runs.
                CommonConstants.Sftp_port = int.Parse(configuration["SftpConfig:port"]);
                CommonConstants.Sftp_username = configuration["SftpConfig:username"];
                CommonConstants.Sftp_password = configuration["SftpConfig:password"];

                // The argument is passed on unchecked; only GetStockDCMStar and GetMCHSales
                // receive it, and without an argument the local date is formatted as yyyy-MM-dd.
                string entryDate = args.Length > 0 ? args[0] : DateTime.Now.ToString("yyyy-MM-dd");
                // A missing batch_job key makes Trim throw on null, which the catch logs.
                string batchJob = configuration["AppSetting:batch_job"].Trim();
                LoggingHelper.Warn("*** START: " + batchJob + " ***");
                // Names must match exactly, including case; an unknown name only prints to the
                // console, and START and END are still logged.
                switch (batchJob)
                {
                    case "GetStockBalanceCrownX":
                        new StockAppService(configuration).GetStockBalanceCrownX();
                        break;
                    case "GetStockChangeData":
                        new StockAppService(configuration).GetStockChangeData();
                        break;
                    case "GetStockDCMStar":
                        await new StockAppService(configuration).GetStockDCMStar(entryDate);
                        break;
                    case "GetELDEVOSales":
                        await new DCMStarAppService(configuration).GetELDEVOSales();
                        break;
                    case "RunStoreProcuedure":
                        new DCMStarAppService(configuration).RunStoreProcuedure(configuration["AppSetting:stored_procedure"]);
                        break;
                    case "GetMCHSales":
                        await new EtonAppService(configuration).GetMCHSales(entryDate);
                        break;
                    case "GetSellOutEton":
                        new EtonAppService(configuration).GetSellOutEton();
                        break;
                    case "GetOfferEton":
                        await new EtonAppService(configuration).GetOfferEton();
                        break;
                    default:
                        Console.WriteLine("Default case");
                        break;
                }
                LoggingHelper.Warn("*** END: " + batchJob + " ***");
            }
            catch (Exception ex)
            {
                // END is not logged on this path, and Main returns normally afterward, so the
                // failure shows only in this log line.
                LoggingHelper.Warn("Main Exception: " + ex.Message.ToString());
            }
        }
    }
}
