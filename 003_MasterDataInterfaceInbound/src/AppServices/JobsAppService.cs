/*
 * Reads the unblocked Jobs rows whose JobName matches the trimmed AppSetting:batch_job setting,
 * ordered by SortOrder, through a JobDbContext that is disposed before the list is returned.
 */
using MasterData.Data.EF;
using MasterData.Data.Entities.Staging;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MasterData.Interface.Inbound.AppServices
{
    public class JobsAppService
    {
        private readonly IConfigurationRoot _config;
        public JobsAppService(IConfigurationRoot config)
        {
            _config = config;
        }
        public List<Jobs> GetJobs()
        {
            var lstJob = new List<Jobs>();
            using (var stagingDb = new JobDbContext())
            {
                lstJob = stagingDb.Jobs.Where(x => x.JobName == _config["AppSetting:batch_job"].Trim() && x.Blocked == false).OrderBy(x => x.SortOrder).ToList();
            }
            return lstJob;
        }
    }
}
