/*
 * Sets the local speech recognition client's log level from a central list. A comma-separated
 * machine list stored under "SpeechMagicClients" selects Verbose for listed machines and the
 * default level for the rest.
 */
using CentralManagement.CommonLogic;
using CentralManagement.Common.Enums;
using CentralManagement.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CentralManagement.Proxy;
using Velneto.RISr2.Lib.LogWriter;
using Velneto.RISr2.Lib.util;

namespace CentralManagement.Client
{
    public class SpeechMagicLogs
    {
        public async Task UpdateSMLogs()
        {
            try
            {
                CmObjects obj = await CentralManagementHttpClientProxy.Instance.GetCmObjectByKey("SpeechMagicClients");

                // If no object comes back, the current log level is left unchanged.
                if (obj != null)
                {
                    if (obj.Value != null)
                    {
                        // Entries are split on commas only and compared exactly with the machine
                        // name, so spaces or a different letter case around a name mean it is not
                        // matched.
                        List<String> smClients = obj.Value.ToString().Split(',').ToList();
                        if (smClients.Contains(ComponentIdentity.getInstance().MachineName))
                        {
                            new CommonLogic.SpeechMagicLogsLogic().UpdateSMLogs(LogLevelsEnum.Verbose);
                        }
                        else
                        {
                            new CommonLogic.SpeechMagicLogsLogic().UpdateSMLogs(LogLevelsEnum.Default_Level);
                        }
                    }
                    else
                    {
                        // An object with no value counts as an empty list, so the default level is
                        // applied.
                        new CommonLogic.SpeechMagicLogsLogic().UpdateSMLogs(LogLevelsEnum.Default_Level);
                    }
                    
                }
            }
            catch (Exception e)
            {
                LogManager.GetCachedLogger(Common.Enums.CMLoggers.EnterpriseManager.DisplayName()).Error("UpdateSMLogs falis: " + e.ToString());
            }
        }
    }
}
