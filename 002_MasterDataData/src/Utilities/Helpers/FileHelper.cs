using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Enumeration;
using System.Linq;

namespace MasterData.Utilities.Helpers
{
    /// <summary>
    /// Callers join paths Windows-style (path + "\\" + file); every method turns '\' into the
    /// platform's separator before it touches the disk.
    /// </summary>
    public static class FileHelper
    {
        public static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Names (not paths) of the files in dir that match pattern, such as "*.xml", ignoring case
        /// as the SFTP side does; empty when dir does not exist.
        /// </summary>
        public static List<string> GetFileFromDir(string dir, string pattern)
        {
            dir = LocalPath(dir);
            if (!Directory.Exists(dir))
                return new List<string>();
            return Directory.GetFiles(dir).Select(Path.GetFileName).Where(f => FileSystemName.MatchesSimpleExpression(pattern, f)).OrderBy(x => x, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Moves file into folder, creating the folder and replacing a file of that name there.
        /// A file that is no longer there is left alone.
        /// </summary>
        public static void MoveFileToFolder(string folder, string file)
        {
            file = LocalPath(file);
            if (!File.Exists(file))
                return;
            folder = LocalPath(folder);
            Directory.CreateDirectory(folder);
            File.Move(file, Path.Combine(folder, Path.GetFileName(file)), true);
        }

        /// <summary>
        /// Copies file into folder, creating the folder and replacing a file of that name there.
        /// </summary>
        public static void CopyFileToFolder(string folder, string file)
        {
            file = LocalPath(file);
            folder = LocalPath(folder);
            Directory.CreateDirectory(folder);
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
        }

        /// <summary>
        /// Writes json to a new file appCode_evt_timestamp.json in folder, never over another
        /// file; true when it was written.
        /// </summary>
        public static bool CreateFileMaster(string appCode, string evt, string folder, string json)
        {
            try
            {
                folder = LocalPath(folder);
                Directory.CreateDirectory(folder);
                var name = appCode + "_" + evt + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                for (int i = 0; ; i++)
                {
                    var path = Path.Combine(folder, name + (i == 0 ? "" : "_" + i) + ".json");
                    try
                    {
                        using (var writer = new StreamWriter(new FileStream(path, FileMode.CreateNew)))
                            writer.Write(json);
                        return true;
                    }
                    catch (IOException) when (File.Exists(path))
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.Warn("CreateFileMaster Exception: " + ex.Message);
                return false;
            }
        }
    }
}
