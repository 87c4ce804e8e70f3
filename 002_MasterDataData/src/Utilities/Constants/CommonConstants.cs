namespace MasterData.Utilities.Constants
{
    /// <summary>
    /// Settings of the job that runs now: Program.Init sets them from its Jobs row (the outbound
    /// start sets the SFTP ones from SftpConfig) and Program.Dispose clears them.
    /// </summary>
    public static class CommonConstants
    {
        public static string AppRun = "";
        public static string Procedure = "";
        public static string Storage_location = "";
        public static int Number_of_processed = 1;
        public static string Path_local_process = "";
        public static string Path_local_archived = "";
        public static string Path_local_errors = "";
        public static string Path_sftp_process = "";
        public static string Path_sftp_archived = "";
        public static string Sftp_host = "";
        public static int Sftp_port = 22;
        public static string Sftp_username = "";
        public static string Sftp_password = "";
        public static int File_permissions = 0;
        public static string File_extension = "";
        public static bool IsMove = false;
    }
}
