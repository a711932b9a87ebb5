using CentralManagement.Common.Enums;
using CentralManagement.Models;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Velneto.RISr2.Lib.LogWriter;
using Velneto.RISr2.Lib.util;

namespace CentralManagement.CommonLogic
{
    public class UploadLogFilesLogic
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly string baseUrl;

        public UploadLogFilesLogic()
        {
        }

        public UploadLogFilesLogic(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        /// <summary>
        /// Sends the component's log files, and the SpeechMagic log files when smLogs is true, into destinationFolder
        /// on the server at baseUrl.
        /// </summary>
        public async Task UploadLogFilesAsync(string destinationFolder, string smLogs)
        {
            await UploadDirectoryAsync(ComponentLogDirectoryLogic.LogDirectory, destinationFolder);
            if (Convert.ToBoolean(smLogs))
            {
                await UploadDirectoryAsync(SpeechMagicLogsLogic.LogDirectory, destinationFolder + "/SpeechMagic");
            }
        }

        /// <summary>
        /// Uploads the log files for EM's current episode to the server that the upload settings name, and returns
        /// the settings marked with that episode; null when they mark it uploaded already.
        /// </summary>
        public async Task<UploadComponent> UploadEpisodeLogFiles(CmObjects cmObj, UploadComponent uploadComponent, string initUrl)
        {
            string episode = cmObj.Value.ToString();
            if (episode == uploadComponent.UploadedEpisode)
            {
                return null;
            }
            string url = initUrl + uploadComponent.DestinationServerIP + "/" + uploadComponent.DestinationServerEnv + "/";
            await new UploadLogFilesLogic(url).UploadLogFilesAsync(uploadComponent.FolderPath + "/" + episode, uploadComponent.SmLogs.ToString());
            return uploadComponent with { UploadedEpisode = episode };
        }

        private async Task UploadDirectoryAsync(string directory, string destinationFolder)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }
            using (MultipartFormDataContent content = new MultipartFormDataContent { { new StringContent(destinationFolder), "folder" } })
            {
                string[] files = Directory.GetFiles(directory);
                foreach (string file in files)
                {
                    content.Add(new StreamContent(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)), "files", Path.GetFileName(file));
                }
                (await client.PostAsync(baseUrl + "api/UploadFiles", content)).EnsureSuccessStatusCode();
                LogManager.GetCachedLogger(CMLoggers.UploadFiles.DisplayName()).Info(files.Length + " files uploaded to " + baseUrl + " " + destinationFolder);
            }
        }
    }
}
