namespace MasterData.Data.Entities.Staging
{
    /// <summary>
    /// One row of the Jobs table: what a batch job does (JobType) and where its files and SFTP
    /// server are.
    /// </summary>
    public class Jobs
    {
        public string AppCode { get; set; }
        public string JobName { get; set; }
        public int SortOrder { get; set; }
        public string JobType { get; set; }
        public string StoreProName { get; set; }
        public bool Blocked { get; set; }
        public int MaxFile { get; set; }
        public string LocalPath { get; set; }
        public string LocalPathArchived { get; set; }
        public string FileExtension { get; set; }
        public bool IsMoveFile { get; set; }
        public string SftpHost { get; set; }
        public int SftpPort { get; set; }
        public string SftpUser { get; set; }
        public string SftpPass { get; set; }
        public string SftpPath { get; set; }
        public string SftpPathArchived { get; set; }
        public string SftpOS { get; set; }
        public int SfptPermissions { get; set; }
    }
}
