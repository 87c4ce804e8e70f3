using System;
using System.IO;

namespace MasterData.Utilities.Helpers
{
    public static class LoggingHelper
    {
        /// <summary>
        /// Writes a timestamped line to the console and appends it to Logs/yyyyMMdd.log under the
        /// working directory.
        /// </summary>
        public static void Warn(string message)
        {
            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message;
            Console.WriteLine(line);
            Directory.CreateDirectory("Logs");
            File.AppendAllText(Path.Combine("Logs", DateTime.Now.ToString("yyyyMMdd") + ".log"), line + Environment.NewLine);
        }
    }
}
