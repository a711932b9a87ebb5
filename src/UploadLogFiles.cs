/*
 * Looks up the "CurrentEpisode" object and the upload component for the given machine and role
 * through the shared proxy, hands both to the upload logic, then saves whatever component that
 * logic returns. Errors are logged, not rethrown.
 */
using CentralManagement.Common.Enums;
using CentralManagement.CommonLogic;
using CentralManagement.Models;
using CentralManagement.Proxy;
using Velneto.RISr2.Lib.LogWriter;
using Velneto.RISr2.Lib.util;
using System;
using System.Threading.Tasks;

namespace CentralManagement.Client
{
    public class UploadLogFiles
    {
        public UploadLogFiles()
        {

        }

        public async Task UploadEpisodeLogFiles(string machineName, string componentRole)
        {
            try
            {
                var cmObj = await CentralManagementHttpClientProxy.Instance.GetCmObjectByKey("CurrentEpisode");
                var uploadComponent = await CentralManagementHttpClientProxy.Instance.GetUploadComponent(machineName, componentRole);
               

                // If either lookup returns null, the method ends without uploading or updating
                // anything.
                if (cmObj != null && uploadComponent != null)
                {
                    uploadComponent = await new UploadLogFilesLogic().UploadEpisodeLogFiles(cmObj, uploadComponent, "http://");
                    // A null result from the logic skips the update call.
                    if (uploadComponent != null)
                    {
                        await CentralManagementHttpClientProxy.Instance.UpdateUploadComponent(uploadComponent);
                    }
                }
            }
            catch (Exception e)
            {                
                // An exception from any of the awaited calls ends up here and is logged, so
                // callers awaiting this task never see it fail.
                LogManager.GetCachedLogger(CMLoggers.UploadFiles.DisplayName()).Error("UploadEpisodeLogFiles failed: " + e.ToString());
            }
        }
    }
}
