/*
 * Appends timestamped lines to BrivaNex.log in the application's folder. Every writer goes
 * through one lock, so the refresh threads of many agents can log at once.
 */
using System;
using System.IO;

namespace BrivaNex.Utility
{
    public static class BrivaNexLogger
    {
        private static readonly object synObj = new object();

        /// <summary>
        /// 日志文件
        /// </summary>
        public static string LogFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrivaNex.log"); }
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Error(string format, params object[] args)
        {
            Write("ERROR", string.Format(format, args));
        }

        public static void Info(string format, params object[] args)
        {
            Write("INFO", string.Format(format, args));
        }

        private static void Write(string level, string message)
        {
            lock (synObj)
            {
                File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}
