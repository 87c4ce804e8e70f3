/*
 * Entity Framework Core context that exposes only the Jobs table of the database named by
 * JobConnectString in appsettings.json.
 */
using MasterData.Data.Entities.Staging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;


namespace MasterData.Data.EF
{
    public class JobDbContext : DbContext
    {
        public JobDbContext()
        {

            Database.SetCommandTimeout(150000);
        }
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            var configuration = new ConfigurationBuilder().SetBasePath(System.IO.Directory.GetCurrentDirectory()).AddJsonFile("appsettings.json").Build();
            optionsBuilder.UseSqlServer(configuration.GetConnectionString("JobConnectString"));
        }

        public DbSet<Jobs> Jobs { get; set; }



        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // A job row is identified by AppCode, JobName and SortOrder together, so one job name
            // can appear more than once per application with different SortOrder values.
            modelBuilder.Entity<Jobs>().HasKey(c => new { c.AppCode, c.JobName, c.SortOrder });
        }
    }
}
