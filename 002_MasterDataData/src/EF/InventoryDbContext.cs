/*
 * Entity Framework Core context for the inventory SQL Server database. It maps TON_KHO, XUAT_KHO
 * and NHAP_KHO, and all three are keyed on StoreCode, ItemCode, UOM and LotNo.
 */
using MasterData.Data.Entities.Inventory;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace MasterData.Data.EF
{
    public class InventoryDbContext : DbContext
    {
        public InventoryDbContext()
        {

            // EF Core counts this value in seconds, so 150000 lets a single command run for about
            // 41.7 hours.
            Database.SetCommandTimeout(150000);
        }
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The file is looked up in the process's current directory, not the assembly folder,
            // and Build throws if the file is absent.
            var configuration = new ConfigurationBuilder().SetBasePath(System.IO.Directory.GetCurrentDirectory()).AddJsonFile("appsettings.json").Build();
            optionsBuilder.UseSqlServer(configuration.GetConnectionString("InventoryConnectString"));
        }

        public DbSet<TON_KHO> TON_KHO { get; set; }
        public DbSet<XUAT_KHO> XUAT_KHO { get; set; }
        public DbSet<NHAP_KHO> NHAP_KHO { get; set; }


        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            modelBuilder.Entity<TON_KHO>().HasKey(c => new { c.StoreCode, c.ItemCode, c.UOM, c.LotNo });
            modelBuilder.Entity<NHAP_KHO>().HasKey(c => new { c.StoreCode, c.ItemCode, c.UOM, c.LotNo });
            modelBuilder.Entity<XUAT_KHO>().HasKey(c => new { c.StoreCode, c.ItemCode, c.UOM, c.LotNo });
        }
    }
}
