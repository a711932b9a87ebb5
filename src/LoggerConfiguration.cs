/*
 * Fetches settings for this component from central management and applies them locally. One method
 * gets the logger definitions for the current role and machine and has them written out as the log
 * configuration file. The other reads the log retention setting and cleans up the log directory.
 * Both read identity or settings at call time and log failures instead of throwing.
 */
using CentralManagement.CommonLogic;
using CentralManagement.CommonLogic.RisVersion;
using CentralManagement.Common.Enums;
using CentralManagement.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CentralManagement.Proxy;
using Velneto.RISr2.Lib.LogWriter;
using Velneto.RISr2.Lib.util;
using CentralManagement.Models.LoggerConfiguration;

namespace CentralManagement.Client
{
    public class LoggerConfiguration
    {
        /// <summary>
        /// The method is to call GetLoggerConfiguration and build Config File for current Component instant
        /// </summary>
        public async Task UpdateLoggerConfiguration()
        {
            LogManager.GetCachedLogger(Common.Enums.CMLoggers.LoggerConfiguration.DisplayName()).Info("UpdateLoggerConfiguration started.");
            try
            {
                // Role and machine name come from ComponentIdentity, so they must be set before
                // this runs, as RegisterToEM does. The flat appender format is always requested.
                List<LoggerDTO> loggers = await CentralManagementHttpClientProxy.Instance.
                    GetLoggerConfiguration(ComponentIdentity.getInstance().ComponentRole, ComponentIdentity.getInstance().MachineName, LogAppenderFormatsEnum.flat);
                // A null answer leaves the existing log configuration file as it is.
                if (loggers != null)
                {
                    LoggerConfigurationLogic.BuildandSaveLogFile(loggers);
                }
            }
            catch (Exception e)
            {
                LogManager.GetCachedLogger(Common.Enums.CMLoggers.LoggerConfiguration.DisplayName()).Error("UpdateLoggerConfiguration failed: " + e.ToString());
            }
        }

        /// <summary>
        /// This method will cleanup the Log Directory based on CMComponentLogsDirectoryCleanUp from site configuraion
        /// CM will not cleanup any log files if CMComponentLogsDirectoryCleanUp is -1
        /// </summary>
        public async Task CleanUpLogDirectory()
        {
            try
            {
                string daysCleanUpConfiguration = await CentralManagementHttpClientProxy.Instance.GetConfiguration("CMComponentLogsDirectoryCleanUp");
                if (daysCleanUpConfiguration != null)
                {
                    // A value that is not a whole number makes Convert.ToInt32 throw; the catch
                    // below logs it and nothing is deleted.
                    ComponentLogDirectoryLogic.cleanUpLogDirectory(Convert.ToInt32(daysCleanUpConfiguration));
                }
            }
            catch (Exception e)
            {
                LogManager.GetCachedLogger(Common.Enums.CMLoggers.EnterpriseManager.DisplayName()).Error("CleanUpLogDirectory failed: " + e.ToString());
            }
        }
    }
}
