/*
 * Writes batches of incoming rows into the staging database through an EF context that the caller
 * supplies and owns. Every list method follows the same pattern: queue each element for insert on
 * the matching DbSet, commit with one SaveChanges call, and report success as a boolean.
 * Exceptions never propagate from these methods. The message is logged as a warning and the method
 * returns false, or 0 for the interface log. Because the context is shared with the caller, one
 * call commits whatever else that context already had pending, and a failed batch stays queued in
 * it.
 */
using MasterData.Data.Entities;
using MasterData.Data.Entities.Staging;
using MasterData.Utilities.Helpers;
using System;
using System.Collections.Generic;

namespace MasterData.Data.EF.CUD
{
    /// <summary>
    /// The class holds no state of its own, since everything lives in the context passed to each
    /// method. Whether calls can overlap therefore depends on how callers share contexts, and an EF
    /// DbContext is not built for concurrent use.
    /// </summary>
    public static class StagingService
    {
        #region CUD Data into staging DB
        /// <summary>
        /// This is the shared pattern for the list savers below. An empty list queues nothing, so
        /// the method returns true after committing only the context's earlier pending changes. A
        /// null list throws inside the try, and the method returns false.
        /// </summary>
        public static bool InSiteMasterSave(StagingDbContext context, List<InSiteMaster> obj)
        {
            try
            {
                // Add only marks each row as new and does no database work until SaveChanges. A
                // list of 500 rows is therefore written by one SaveChanges call rather than 500.
                obj.ForEach(n => context.InSiteMaster.Add(n));
                // Using one SaveChanges for the whole list means the batch either lands entirely
                // or not at all, because EF wraps the save in a single transaction unless an outer
                // one is already open.
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                // Only the message is logged and the exception is swallowed, so callers learn of a
                // failure solely from the false result.
                LoggingHelper.Warn("InSiteMasterSave Exception: " + e.Message.ToString());
                // Rows added above are not removed from the context here, so saving again with the
                // same context would try to insert them again.
                return false;
            }
        }
        public static bool InPurchasingPriceSave(StagingDbContext context, List<InPurchasingPrice> obj)
        {
            try
            {
                obj.ForEach(n => context.InPurchasingPrice.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("InPurchasingPriceSave Exception: " + e.Message.ToString());
                return false;
            }
        }
        /// <summary>
        /// The entity type comes from the DCMStar staging namespace and is written out in full
        /// because that namespace has no using directive.
        /// </summary>
        public static bool Sumd11Save(StagingDbContext context, List<Entities.Staging.DCMStar.Sumd11> obj)
        {
            try
            {
                obj.ForEach(n => context.Sumd11.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("Sumd11Save Exception: " + e.Message.ToString());
                return false;
            }
        }
        public static bool Sumd12Save(StagingDbContext context, List<Entities.Staging.DCMStar.Sumd12> obj)
        {
            try
            {
                obj.ForEach(n => context.Sumd12.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("Sumd12Save Exception: " + e.Message.ToString());
                return false;
            }
        }
        /// <summary>
        /// For the F_ savers the warning text names the entity, not the method, so a log search for
        /// the method name will not find these entries.
        /// </summary>
        public static bool F_CorrectedSaleSave(StagingDbContext context, List<CorrectedSale> obj)
        {
            try
            {
                obj.ForEach(n => context.CorrectedSale.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("CorrectedSale Exception: " + e.Message.ToString());
                return false;
            }
        }
        public static bool F_RepleinishmentSave(StagingDbContext context, List<Repleinishment> obj)
        {
            try
            {
                obj.ForEach(n => context.Repleinishment.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("Repleinishment Exception: " + e.Message.ToString());
                return false;
            }
        }
        public static bool F_ForecastSave(StagingDbContext context, List<Forecast> obj)
        {
            try
            {
                obj.ForEach(n => context.Forecast.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("Forecast Exception: " + e.Message.ToString());
                return false;
            }
        }
        public static bool F_AssortmentSave(StagingDbContext context, List<Assortment> obj)
        {
            try
            {
                obj.ForEach(n => context.Assortment.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("Assortment Exception: " + e.Message.ToString());
                return false;
            }
        }
        public static bool F_AssortArticleSave(StagingDbContext context, List<AssortArticle> obj)
        {
            try
            {
                obj.ForEach(n => context.AssortArticle.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("AssortArticle Exception: " + e.Message.ToString());
                return false;
            }
        }
        public static bool PriceOnlineSave(StagingDbContext context, List<InSalesPriceOnline> obj)
        {
            try
            {
                obj.ForEach(n => context.InSalesPriceOnline.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("PriceOnlineSave Exception: " + e.Message.ToString());
                return false;
            }
        }
        public static bool SalesPriceSave(StagingDbContext context, List<InSalesPrice> obj)
        {
            try
            {
                obj.ForEach(n => context.InSalesPrice.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("SalesPriceSave Exception: " + e.Message.ToString());
                return false;
            }
        }
        public static bool BarcodeSave(StagingDbContext context, List<InBarcode> obj)
        {
            try
            {
                obj.ForEach(n => context.InBarcode.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("BarcodeSave Exception: " + e.Message.ToString());
                return false;
            }
        }
        public static bool VendorSave(StagingDbContext context, List<InVendor> obj)
        {
            try
            {
                obj.ForEach(n => context.InVendor.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("VendorSave Exception: " + e.Message.ToString());
                return false;
            }
        }
        public static bool StoreSave(StagingDbContext context, List<InStore> obj)
        {
            try
            {
                obj.ForEach(n => context.InStore.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("StoreSave Exception: " + e.Message.ToString());
                return false;
            }
        }
        public static bool StockChangeSave(StagingDbContext context, List<InStockChange> obj)
        {
            try
            {
                obj.ForEach(n => context.InStockChange.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("StockChangeSave Exception: " + e.Message.ToString());
                return false;
            }
        }
        public static bool ItemUOMSave(StagingDbContext context, List<InItemUOM> obj)
        {
            try
            {
                obj.ForEach(n => context.InItemUOM.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("ItemUOMSave Exception: " + e.Message.ToString());
                return false;
            }
        }
        public static bool ItemSave(StagingDbContext context, List<InItem> obj)
        {
            try
            {
                obj.ForEach(n => context.InItem.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("ItemSave Exception: " + e.Message.ToString());
                return false;
            }
        }
        #region insert online assortment
        /// <summary>
        /// This method sits in its own region but uses the same add-all-then-commit path and the
        /// same true/false contract.
        /// </summary>
        public static bool InAssortmentOnlineSave(StagingDbContext context, List<InAssortmentOnline> obj)
        {
            try
            {
                obj.ForEach(n => context.InAssortmentOnline.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("InAssortmentOnlineSave Exception: " + e.Message.ToString());
                return false;
            }
        }
        #endregion
        #region log file history
        /// <summary>
        /// It behaves the same as the other list savers, and only the parameter name differs.
        /// </summary>
        public static bool LogFileHistorySave(StagingDbContext context, List<LogFileHistory> listData)
        {
            try
            {
                listData.ForEach(n => context.LogFileHistory.Add(n));
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("LogFileHistorySave Exception: " + e.Message.ToString());
                return false;
            }
        }
        #endregion
        #region log interface
        /// <summary>
        /// Writes one interface log row and returns the entry count reported by SaveChanges. That
        /// count is 1 for this single new row when nothing else is pending in the context. It is
        /// higher if the caller left other changes queued, and 0 when saving fails.
        /// </summary>
        public static int LogInterfaceSave(StagingDbContext context, string job_name, string message)
        {
            try
            {
                // Status starts at 0 for every entry, and this method never sets any other value.
                // CreationTime takes the local clock through DateTime.Now, not UTC, so stored
                // times follow the host's time zone.
                LogInterface logInterface = new LogInterface
                {
                    Job_Name = job_name,
                    Message = message,
                    CreationTime = DateTime.Now,
                    Status = 0
                };
                context.LogInterface.Add(logInterface);
                return context.SaveChanges();
            }
            catch (Exception e)
            {
                LoggingHelper.Warn("LogInterfaceSave Exception: " + e.Message.ToString());
                // There is no separate failure flag, so callers can tell failure from success only
                // by checking for a positive count.
                return 0;
            }
        }
        #endregion
        #endregion
    }
}
