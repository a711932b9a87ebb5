/*
 * Turns EM's logger list into a log4net XML configuration and overwrites the log writer's
 * configuration file with it, replacing whatever it held.
 */
using CentralManagement.Models.LoggerConfiguration;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Velneto.RISr2.Lib.LogWriter;

namespace CentralManagement.CommonLogic
{
    public static class LoggerConfigurationLogic
    {
        /// <summary>
        /// Gives the date, the level padded to five characters, the logger name and the message, as
        /// in "ERROR ErrorLogger - text" after the date.
        /// </summary>
        private const string FlatLayout = "%date %-5level %logger - %message%newline";

        /// <summary>
        /// Saves the loggers as the log writer's configuration: each logger at its level, writing to its own file
        /// in the component's log folder in the flat layout.
        /// </summary>
        public static void BuildandSaveLogFile(List<LoggerDTO> loggers)
        {
            XElement configuration = new XElement("log4net");
            foreach (LoggerDTO logger in loggers)
            {
                // Each logger gets an appender of the same name that writes <log
                // folder>/<Name>.log. Additivity false keeps its events out of ancestor loggers'
                // appenders. Level goes in as given, so it must be a log4net level name such as
                // Debug or Error.
                configuration.Add(
                    new XElement("appender", new XAttribute("name", logger.Name), new XAttribute("type", "log4net.Appender.FileAppender"),
                        new XElement("file", new XAttribute("value", Path.Combine(ComponentLogDirectoryLogic.LogDirectory, logger.Name + ".log"))),
                        new XElement("layout", new XAttribute("type", "log4net.Layout.PatternLayout"),
                            new XElement("conversionPattern", new XAttribute("value", FlatLayout)))),
                    new XElement("logger", new XAttribute("name", logger.Name), new XAttribute("additivity", "false"),
                        new XElement("level", new XAttribute("value", logger.Level)),
                        new XElement("appender-ref", new XAttribute("ref", logger.Name))));
            }
            // An empty list still writes a bare log4net element, which leaves no loggers
            // configured.
            configuration.Save(LogManager.ConfigFile);
        }
    }
}
