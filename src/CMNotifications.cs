/*
 * Connects this component to the central management SignalR hub and turns pushed messages into
 * local actions. RegisterCMNotifications builds a hub connection that identifies the machine and
 * role in its query string and carries the current access token. It then wires retry, reconnect
 * and message handlers and starts the connection. Each incoming "PushNotification" is first raised
 * to outside subscribers through CMNotificationRecieved, then handled for the types the client
 * acts on itself. Only the most recently created connection is kept and allowed to restart itself.
 */
using CentralManagement.Common.Enums;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Velneto.RISr2.Lib.LogWriter;
using Velneto.RISr2.Lib.util;
using AuthServer.Proxy;
using Microsoft.AspNet.SignalR.Client;
using CentralManagement.Common;
using CentralManagement.Proxy;
using CentralManagement.CommonLogic;

namespace CentralManagement.Client
{
    public static class CMNotifications
    {
        /// <summary>
        /// Raised for every pushed notification, including types the switch below ignores, so
        /// subscribers see all of them.
        /// </summary>
        public static event CMNotificationHandler CMNotificationRecieved;

        /// <summary>
        /// Only this connection may restart itself in its Closed handler; a newer registration
        /// replaces it, and the old one is disposed.
        /// </summary>
        private static HubConnection currentConnection;

        /// <summary>
        /// Public so other code can feed a notification through the same subscriber path as a
        /// pushed one; with no subscribers it does nothing.
        /// </summary>
        public static void FireCMNotificationRecieved(CMNotificationTypeEnum notification, Dictionary<string, object> data)
        {
            CMNotificationRecieved?.Invoke(notification, data);
        }

        /// <summary>
        /// The register method for RIS and PACS or others to register to CM and receive notification. 
        /// </summary>
        public static async Task<bool> RegisterCMNotifications(string machineName, ComponentRolesEnum componentRole)
        {
            // Sent as query string values so the hub can tell which machine and component role
            // this connection belongs to.
            Dictionary<string, string> querystringData = new Dictionary<string, string>
            {
                { "MachineName", machineName },
                { "ComponentRole", componentRole.ToString() }
            };

            HubConnection Connection = new HubConnection(CentralManagementHttpClientProxy.BaseURL, querystringData);
            // Atomically stores the new connection before any handler is attached, then disposes
            // the previous one. Any handler still running on an old connection sees it is no
            // longer current and stops retrying.
            Interlocked.Exchange(ref currentConnection, Connection)?.Dispose();
            // The header value is the token type and the access token joined by one space, read at
            // this moment; later restarts rebuild it so a refreshed token is used.
            Connection.Headers.Add("Authorization", AuthServerProxy.Instance.Token.TokenType + " " + AuthServerProxy.Instance.Token._AccessToken);
            // The hub name must match the server hub, or "PushNotification" calls never reach this
            // proxy.
            IHubProxy HubProxy = Connection.CreateHubProxy("CentralManagement");

            //re-try handling
            Connection.Closed += async () =>
            {
                LogManager.GetCachedLogger(Common.Enums.CMLoggers.EnterpriseManager.DisplayName()).Error("Connection to EM Notifications is Close.");
                // Waits five seconds before retrying so a failing server is not hit in a tight
                // loop.
                await Task.Delay(5000);
                // Registering again replaces currentConnection, so a stale connection that closes
                // after that gives up here instead of reconnecting alongside the new one.
                if (Connection != currentConnection) return;
                // The header is rewritten on every retry because the token may have been refreshed
                // since the connection was built.
                if (!Connection.Headers.ContainsKey("Authorization"))
                {
                    Connection.Headers.Add("Authorization", AuthServerProxy.Instance.Token.TokenType + " " + AuthServerProxy.Instance.Token._AccessToken);
                }
                else
                {
                    Connection.Headers["Authorization"] = AuthServerProxy.Instance.Token.TokenType + " " + AuthServerProxy.Instance.Token._AccessToken;
                }
                try
                {
                    await Connection.Start();
                    LogManager.GetCachedLogger(Common.Enums.CMLoggers.Diagnostics.DisplayName()).Error("Register to EM Notifications succeeded.");
                }
                catch (HttpClientException e)
                {
                    // On 401 the token is refreshed but no new start is tried here; the refreshed
                    // token is only picked up by a later start.
                    if (e.GetError().StatusCode == HttpStatusCode.Unauthorized)
                    {
                        LogManager.GetCachedLogger("Authentication").Error("Register to EM Notifications failed. Unauthorized. RefreshAccessToken");
                        await AuthServerProxy.Instance.RefreshAccessToken();
                    }
                    else
                    {
                        LogManager.GetCachedLogger(Common.Enums.CMLoggers.EnterpriseManager.DisplayName()).Error("Register to EM Notifications failed: " + e.ToString());
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetCachedLogger(Common.Enums.CMLoggers.EnterpriseManager.DisplayName()).Error("Register to EM Notifications failed: " + ex.ToString());
                }
            };

            Connection.Reconnecting += () =>
            {
                LogManager.GetCachedLogger(Common.Enums.CMLoggers.EnterpriseManager.DisplayName()).Error("Reconnecting.");
                // Stopping with a one-tick timeout ends the built-in reconnect at once, so
                // recovery goes through the Closed handler's delayed restart with a fresh token
                // instead.
                Connection.Stop(new TimeSpan(1));
            };

            Connection.Reconnected += () =>
            {
                LogManager.GetCachedLogger(Common.Enums.CMLoggers.EnterpriseManager.DisplayName()).Error("Reconnected.");
            };


            // Subscribers are notified before the built-in handling runs. Any exception from a
            // subscriber, a missing data key or a failed action is caught and logged, so one bad
            // message does not affect later ones.
            HubProxy.On<CMNotificationTypeEnum, Dictionary<string, object>>("PushNotification", async (message, data) =>
            {

                LogManager.GetCachedLogger(Common.Enums.CMLoggers.Communication.DisplayName()).Debug("PushNotification recieved: " + message);
                try
                {
                    FireCMNotificationRecieved(message, data);
                    switch (message)
                    {
                        case CMNotificationTypeEnum.UPDATE_LOGGER:
                            LogManager.GetCachedLogger(Common.Enums.CMLoggers.Communication.DisplayName()).Info("UPDATE_LOGGER Notification.");
                            await new LoggerConfiguration().UpdateLoggerConfiguration();
                            break;
                        case CMNotificationTypeEnum.UPLOAD_LOG_FILES:
                            LogManager.GetCachedLogger(Common.Enums.CMLoggers.Communication.DisplayName()).Info("UPLOAD_LOG_FILES Notification");
                            // All four keys must be present in data; a missing one throws
                            // KeyNotFoundException, which ends up in the catch below.
                            string destinationServerIP = data["DestinationServerIP"].ToString();
                            string destinationFolder = data["FolderPath"].ToString();
                            string destinationServerEnv = data["DestinationServerEnv"].ToString();
                            var smLogs = data["SmLogs"].ToString();
                            LogManager.GetCachedLogger(Common.Enums.CMLoggers.Communication.DisplayName()).Debug("UPLOAD_LOG_FILES Notification. destinationServerIP: " + destinationServerIP + ", destinationFolder: " + destinationFolder + ", destinationServerEnv " + destinationServerEnv);
                            string baseUrl = "http://" + destinationServerIP + "/" + destinationServerEnv + "/";
                            await new CommonLogic.UploadLogFilesLogic(baseUrl).UploadLogFilesAsync(destinationFolder, smLogs);
                            break;
                        case CMNotificationTypeEnum.UPLOAD_EPISODE_LOG_FILES:
                            LogManager.GetCachedLogger(Common.Enums.CMLoggers.Communication.DisplayName()).Info("UPLOAD_EPISODE_LOG_FILES Notification.");
                            await new UploadLogFiles().UploadEpisodeLogFiles(ComponentIdentity.getInstance().MachineName, ComponentIdentity.getInstance().ComponentRole.ToString());
                            break;
                        case CMNotificationTypeEnum.UPDATE_SPEECH_MAGIC_CLIENT:
                            LogManager.GetCachedLogger(Common.Enums.CMLoggers.Communication.DisplayName()).Info("UPDATE_SPEECH_MAGIC_CLIENT Notification.");
                            // Enum.Parse needs the text to name a LogLevelsEnum member exactly;
                            // any other value throws and is logged below.
                            LogLevelsEnum level = (LogLevelsEnum)Enum.Parse(typeof(LogLevelsEnum), data["Level"].ToString());
                            new CommonLogic.SpeechMagicLogsLogic().UpdateSMLogs(level);
                            break;
                    }
                }
                catch (Exception e)
                {
                    LogManager.GetCachedLogger(Common.Enums.CMLoggers.Communication.DisplayName()).Error("CM Notification error: " + e.ToString());
                }
            });
            // The first start is tried only once here. If it fails, false is returned and the
            // handlers stay attached to the current connection, so a later call builds a fresh
            // one.
            try
            {
                await Connection.Start();
                LogManager.GetCachedLogger(Common.Enums.CMLoggers.Diagnostics.DisplayName()).Error("Register to EM Notifications succeeded.");
                return true;
            }
            catch (HttpClientException e)
            {
                if (e.GetError().StatusCode == HttpStatusCode.Unauthorized)
                {
                    LogManager.GetCachedLogger("Authentication").Error("Register to EM Notifications failed. Unauthorized. RefreshAccessToken");
                    // After a refresh the caller still gets false and must register again to
                    // connect with the new token.
                    await AuthServerProxy.Instance.RefreshAccessToken();
                }
                else
                {
                    LogManager.GetCachedLogger("Authentication").Error("Register to EM Notifications failed: " + e.ToString());
                }
                return false;
            }
            catch (Exception e)
            {
                LogManager.GetCachedLogger(Common.Enums.CMLoggers.EnterpriseManager.DisplayName()).Error("Register to EM Notifications failed: " + e.ToString());
                return false;
            }
        }
    }
}
