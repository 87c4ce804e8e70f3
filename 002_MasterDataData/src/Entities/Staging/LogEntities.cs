using System;

namespace MasterData.Data.Entities.Staging
{
    /// <summary>
    /// One row per imported file name.
    /// </summary>
    public class LogFileHistory
    {
        public string IdocFile { get; set; }
        public int Status { get; set; }
        public DateTime CreationTime { get; set; }
    }

    /// <summary>
    /// Run log; the import procedures return their result as a row of this shape.
    /// </summary>
    public class LogInterface
    {
        public int Id { get; set; }
        public string Job_Name { get; set; }
        public string Message { get; set; }
        public DateTime CreationTime { get; set; }
        public int Status { get; set; }
    }
}
