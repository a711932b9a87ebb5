// Stand-in for the RIS log writer library (Velneto.RISr2.Lib.LogWriter): hands each logger on to log4net,
// configured from ConfigFile, the log configuration that the client library writes, and following it when it changes.
using System;
using System.IO;
using log4net;
using log4net.Config;

namespace Velneto.RISr2.Lib.LogWriter
{
    public static class LogManager
    {
        public static readonly string ConfigFile = Path.Combine(AppContext.BaseDirectory, "LogWriter.config");

        private const string Repository = "LogWriter";

        static LogManager()
        {
            XmlConfigurator.ConfigureAndWatch(log4net.LogManager.CreateRepository(Repository), new FileInfo(ConfigFile));
        }

        public static ILog GetCachedLogger(string name)
        {
            return log4net.LogManager.GetLogger(Repository, name);
        }
    }
}
