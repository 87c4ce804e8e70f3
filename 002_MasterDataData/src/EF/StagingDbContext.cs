/*
 * Entity Framework Core context for the staging database named by StagingConnectString. It exposes
 * interface, sales, planning, job and log tables. Many interface tables include IdocFile in their
 * keys, and several also include Job_Id, so the same record loaded from two files or runs stays as
 * separate rows. Tables keyed only on RowIndex have no business key, so the model does not block
 * duplicates of their content.
 */
using MasterData.Data.Entities.Staging;
using MasterData.Data.Entities.Staging.DCMStar;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace MasterData.Data.EF
{
    public class StagingDbContext : DbContext
    {
        public StagingDbContext()
        {

            Database.SetCommandTimeout(150000);
        }
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            var configuration = new ConfigurationBuilder().SetBasePath(System.IO.Directory.GetCurrentDirectory()).AddJsonFile("appsettings.json").Build();
            optionsBuilder.UseSqlServer(configuration.GetConnectionString("StagingConnectString"));
        }

        /// <summary>
        /// Jobs is also mapped by JobDbContext with the same key; this copy reads the staging
        /// database instead.
        /// </summary>
        public DbSet<Jobs> Jobs { get; set; }

        public DbSet<MItems> MItems { get; set; }
        public DbSet<SalesEton> SalesEton { get; set; }
        public DbSet<SellOutEton> SellOutEton { get; set; }
        public DbSet<MeatDeliSalesEton> MeatDeliSalesEton { get; set; }
        public DbSet<Sumd12> Sumd12 { get; set; }
        public DbSet<Sumd11> Sumd11 { get; set; }

        public DbSet<InStore> InStore { get; set; }
        public DbSet<InSiteMaster> InSiteMaster { get; set; }
        public DbSet<InAssortmentOnline> InAssortmentOnline { get; set; }
        public DbSet<InBarcode> InBarcode { get; set; }
        public DbSet<InSalesPrice> InSalesPrice { get; set; }
        public DbSet<InSalesPriceOnline> InSalesPriceOnline { get; set; }
        public DbSet<InPurchasingPrice> InPurchasingPrice { get; set; }
        public DbSet<InStockChange> InStockChange { get; set; }
        public DbSet<InItem> InItem { get; set; }
        public DbSet<InItemUOM> InItemUOM { get; set; }
        public DbSet<InVendor> InVendor { get; set; }
        public DbSet<LogFileHistory> LogFileHistory { get; set; }
        public DbSet<LogInterface> LogInterface { get; set; }

        public DbSet<Assortment> Assortment { get; set; }
        public DbSet<AssortArticle> AssortArticle { get; set; }

        public DbSet<Forecast> Forecast { get; set; }
        public DbSet<Repleinishment> Repleinishment { get; set; }
        public DbSet<CorrectedSale> CorrectedSale { get; set; }
        public DbSet<HouseKeepDate> HouseKeepDate { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Mandt is part of the key, so the same warehouse, SKU and UOM from one file and job
            // can appear once per Mandt value.
            modelBuilder.Entity<InStockChange>().HasKey(c => new { c.WarehouseCode, c.MerchantSku, c.UOM, c.IdocFile, c.Job_Id, c.Mandt });
            // InItem has no Job_Id in its key, so reloading the same file under another job
            // collides on MaterialNo and IdocFile.
            modelBuilder.Entity<InItem>().HasKey(c => new { c.MaterialNo, c.IdocFile });
            modelBuilder.Entity<InAssortmentOnline>().HasKey(c => new { c.IdocFile, c.PrroductID, c.StoreNumber });
            modelBuilder.Entity<InItemUOM>().HasKey(c => new { c.ItemNo, c.IdocFile, c.Code });
            modelBuilder.Entity<InVendor>().HasKey(c => new { c.IdocFile, c.MerchantCode, c.Job_Id });
            // There is one history row per IdocFile, so adding a second row for an already
            // recorded file fails at SaveChanges.
            modelBuilder.Entity<LogFileHistory>().HasKey(c => new { c.IdocFile });
            modelBuilder.Entity<LogInterface>().HasKey(c => new {c.Id });
            modelBuilder.Entity<InStore>().HasKey(c => new { c.IdocFile, c.Job_Id, c.Plant, c.COMP_CODE });
            modelBuilder.Entity<InSiteMaster>().HasKey(c => new { c.IdocFile, c.Job_Id, c.Id });
            modelBuilder.Entity<InBarcode>().HasKey(c => new { c.IdocFile, c.Job_Id, c.ItemNo, c.BarcodeNo, c.UOMCode});
            // RowIndex is the only key for this entity and the following nine, so their identity
            // comes from the row number, not from the content.
            modelBuilder.Entity<InSalesPrice>().HasKey(c => new { c.RowIndex });
            modelBuilder.Entity<InSalesPriceOnline>().HasKey(c => new { c.RowIndex });
            modelBuilder.Entity<InPurchasingPrice>().HasKey(c => new { c.RowIndex });
            modelBuilder.Entity<Assortment>().HasKey(c => new { c.RowIndex });
            modelBuilder.Entity<AssortArticle>().HasKey(c => new { c.RowIndex });
            modelBuilder.Entity<Forecast>().HasKey(c => new { c.RowIndex });
            modelBuilder.Entity<Repleinishment>().HasKey(c => new { c.RowIndex });
            modelBuilder.Entity<CorrectedSale>().HasKey(c => new { c.RowIndex });
            modelBuilder.Entity<Sumd12>().HasKey(c => new { c.RowIndex });
            modelBuilder.Entity<Sumd11>().HasKey(c => new { c.RowIndex });
            modelBuilder.Entity<MItems>().HasKey(c => new { c.ItemCode });
            // SalesEton rows are unique per Batch, StoreCode, EntryDate, ItemCode and Uom, so the
            // same item sale in another Batch is a separate row.
            modelBuilder.Entity<SalesEton>().HasKey(c => new { c.Batch, c.StoreCode, c.EntryDate, c.ItemCode, c.Uom });
            modelBuilder.Entity<Jobs>().HasKey(c => new { c.AppCode, c.JobName, c.SortOrder });
            // MeatDeliSalesEton is keyed per receipt together with Batch. SellOutEton below uses
            // the same receipt columns without Batch, so it allows only one row per receipt across
            // batches.
            modelBuilder.Entity<MeatDeliSalesEton>().HasKey(c => new { c.Batch, c.StoreCode, c.EntryDate, c.TranNo, c.PosNo, c.ReceiptNo });
            modelBuilder.Entity<SellOutEton>().HasKey(c => new { c.StoreCode, c.EntryDate, c.TranNo, c.PosNo, c.ReceiptNo });
            // HouseKeepDate holds one row per EntryDate and VMPSET pair.
            modelBuilder.Entity<HouseKeepDate>().HasKey(c => new { c.EntryDate, c.VMPSET });
        }
    }
}
