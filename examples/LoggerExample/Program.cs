using System;
using System.IO;

namespace LoggerExample
{
    /// <summary>
    /// Logs at each level through Logger.Logger, first letting every level through, then only up to
    /// Warning, and prints the day's log file.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            Logger.Logger logger = Logger.Logger.Instance;
            logger.LogDebug("debug, kept: the level is Debug");
            logger.SevirityLevel = Logger.Logger.SevirityLevelEnum.Warning;
            logger.LogFatal("fatal, kept");
            logger.LogError("error, kept, ", 42, " joined");
            logger.LogWarning("warning, kept");
            logger.LogInfo("info, filtered out: the level is now Warning");
            logger.LogDebug("debug, filtered out");

            string file = Path.Combine(Environment.CurrentDirectory, string.Format(logger.SetLOG_FILE_FORMAT, DateTime.Now.ToString("yyyyMMdd")));
            Console.WriteLine(file + ":");
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Console.Write(reader.ReadToEnd());
        }
    }
}
