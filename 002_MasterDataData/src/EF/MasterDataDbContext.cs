/*
 * Entity Framework Core context for the master data database named by MasterConnectString. It maps
 * items, units of measure, stores, vendors and stock changes, each with a single or composite key.
 */
using MasterData.Data.Entities.MasterData;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace MasterData.Data.EF
{
    public class MasterDataDbContext : DbContext
    {
        public MasterDataDbContext()
        {

            Database.SetCommandTimeout(150000);
        }
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            var configuration = new ConfigurationBuilder().SetBasePath(System.IO.Directory.GetCurrentDirectory()).AddJsonFile("appsettings.json").Build();
            optionsBuilder.UseSqlServer(configuration.GetConnectionString("MasterConnectString"));
        }

        public DbSet<Items> Items { get; set; }
        public DbSet<ItemUnitOfMeasure> ItemUnitOfMeasure { get; set; }
        public DbSet<UnitOfMeasure> UnitOfMeasure { get; set; }
        public DbSet<Store> Store { get; set; }
        public DbSet<Vendor> Vendor { get; set; }
        public DbSet<StockChange> StockChange { get; set; }


 

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            modelBuilder.Entity<Items>().HasKey(c => new { c.ItemNo });
            // ItemUnitOfMeasure is keyed by ItemNo and Code, so each item holds at most one row
            // per unit code.
            modelBuilder.Entity<ItemUnitOfMeasure>().HasKey(c => new { c.ItemNo, c.Code });
            modelBuilder.Entity<UnitOfMeasure>().HasKey(c => new { c.Code });
            modelBuilder.Entity<Store>().HasKey(c => new { c.StoreNo });
            modelBuilder.Entity<Vendor>().HasKey(c => new { c.MerchantCode });
            // StockChange keeps a single row per StoreNo, ItemNo and UnitOfMeasure, so adding a
            // second change for the same triple fails at SaveChanges.
            modelBuilder.Entity<StockChange>().HasKey(c => new { c.StoreNo, c.ItemNo, c.UnitOfMeasure });
        }
    }
}
