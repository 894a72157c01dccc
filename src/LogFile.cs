using System;
using System.IO;

namespace AggregatorPingUtility
{
    internal class LogFile
    {
        // Appends one dated line to the log in the program's folder.
        public static void WriteLog(String message)
        {
            String path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
            File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
