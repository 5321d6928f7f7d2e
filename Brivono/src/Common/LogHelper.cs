using System;
using System.IO;

namespace Brivono.Common
{
    /// <summary>
    /// Appends lines to Log/yyyyMMdd.log beside the program; safe to call from several threads.
    /// </summary>
    public static class LogHelper
    {
        private static readonly object _Lock = new object();

        public static void WriteLogs(string level, string message)
        {
            lock (_Lock)
            {
                try
                {
                    string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        DateTime.Now.ToString("HH:mm:ss.fff") + " " + level + message + Environment.NewLine);
                }
                catch (Exception)
                {
                    // A log that cannot be written must not stop the caller.
                }
            }
        }
    }
}
