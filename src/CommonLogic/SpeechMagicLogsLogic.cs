using CentralManagement.Common.Enums;
using System;
using System.IO;
using Velneto.RISr2.Lib.LogWriter;
using Velneto.RISr2.Lib.util;

namespace CentralManagement.CommonLogic
{
    public class SpeechMagicLogsLogic
    {
        /// <summary>
        /// The SpeechMagic client's log folder: the setting SpeechMagicLogDirectory, else SpeechMagicLogs beside the application.
        /// </summary>
        public static string LogDirectory => Environment.GetEnvironmentVariable("SpeechMagicLogDirectory") ?? Path.Combine(AppContext.BaseDirectory, "SpeechMagicLogs");

        /// <summary>
        /// The settings file where the SpeechMagic client reads its log level.
        /// </summary>
        public static string SettingsFile => Path.Combine(LogDirectory, "LogLevel.ini");

        public void UpdateSMLogs(LogLevelsEnum level)
        {
            Directory.CreateDirectory(LogDirectory);
            File.WriteAllText(SettingsFile, "LogLevel=" + level + Environment.NewLine);
            LogManager.GetCachedLogger(CMLoggers.EnterpriseManager.DisplayName()).Info("SpeechMagic log level set to " + level);
        }
    }
}
