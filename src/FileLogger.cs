using System;
using System.IO;

namespace VelbeMex
{
    enum LogLevel
    {
        Log_Debug = 4
    }

    /// <summary>
    /// Appends timestamped trace lines to ObdeVo.log in the user's temp folder. Called from
    /// several threads and from catch blocks, so it serializes the writes and never throws.
    /// </summary>
    static class FileLogger
    {
        private static readonly Object logLock = new Object();

        public static void WriteTraceInfo(int level, String message, String function)
        {
            try
            {
                lock (logLock)
                {
                    File.AppendAllText(Path.Combine(Path.GetTempPath(), "ObdeVo.log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + function + ": " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void WriteTraceInfo(LogLevel level, String message)
        {
            WriteTraceInfo((int)level, message, "");
        }
    }
}
