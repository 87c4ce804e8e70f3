using MasterData.Utilities.Constants;
using Renci.SshNet;
using System.Collections.Generic;
using System.IO;
using System.IO.Enumeration;
using System.Linq;

namespace MasterData.Utilities.Helpers
{
    /// <summary>
    /// SFTP transfers with the host, port, user and password in CommonConstants. A Windows
    /// server takes the same '/' paths, so the WIN variants share the code.
    /// </summary>
    public static class SfptHelper
    {
        private static SftpClient Connect()
        {
            var client = new SftpClient(CommonConstants.Sftp_host, CommonConstants.Sftp_port, CommonConstants.Sftp_username, CommonConstants.Sftp_password);
            client.Connect();
            return client;
        }

        /// <summary>
        /// Downloads the files of remote that match CommonConstants.File_extension into local,
        /// moves each into CommonConstants.Path_sftp_archived when that is set, and returns their
        /// names.
        /// </summary>
        public static List<string> GetFileFromSFTP(string remote, string local)
        {
            var names = new List<string>();
            using (var client = Connect())
            {
                local = FileHelper.LocalPath(local);
                Directory.CreateDirectory(local);
                var pattern = string.IsNullOrEmpty(CommonConstants.File_extension) ? "*" : CommonConstants.File_extension;
                foreach (var file in client.ListDirectory(remote).Where(f => f.IsRegularFile && FileSystemName.MatchesSimpleExpression(pattern, f.Name)).ToList())
                {
                    using (var stream = File.Create(Path.Combine(local, file.Name)))
                        client.DownloadFile(file.FullName, stream);
                    if (!string.IsNullOrEmpty(CommonConstants.Path_sftp_archived))
                    {
                        var archived = CommonConstants.Path_sftp_archived.TrimEnd('/') + "/" + file.Name;
                        if (client.Exists(archived))
                            client.DeleteFile(archived);
                        client.RenameFile(file.FullName, archived);
                    }
                    LoggingHelper.Warn("Downloaded: " + file.FullName);
                    names.Add(file.Name);
                }
            }
            return names;
        }

        public static void DownloadSftp(string remote, string local)
        {
            GetFileFromSFTP(remote, local);
        }

        public static void DownloadSftpWIN(string remote, string local)
        {
            GetFileFromSFTP(remote, local);
        }

        /// <summary>
        /// Uploads the files of local that match ext into remote, sets
        /// CommonConstants.File_permissions on them when it is not 0, and moves each uploaded file
        /// into localArchive.
        /// </summary>
        public static void UploadSftpLinux(string local, string remote, string localArchive, string ext)
        {
            using (var client = Connect())
            {
                foreach (var name in FileHelper.GetFileFromDir(local, ext))
                {
                    var path = Path.Combine(FileHelper.LocalPath(local), name);
                    var target = remote.TrimEnd('/') + "/" + name;
                    using (var stream = File.OpenRead(path))
                        client.UploadFile(stream, target, true);
                    if (CommonConstants.File_permissions != 0)
                        client.ChangePermissions(target, (short)CommonConstants.File_permissions);
                    LoggingHelper.Warn("Uploaded: " + target);
                    FileHelper.MoveFileToFolder(localArchive, path);
                }
            }
        }

        public static void UploadSftpWIN(string local, string remote, string localArchive, string ext)
        {
            UploadSftpLinux(local, remote, localArchive, ext);
        }
    }
}
