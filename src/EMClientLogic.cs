/*
 * Entry points a component calls to make itself known to Enterprise Manager and keep its logging
 * in line with central settings. The URL overloads first point the shared HTTP proxy at the given
 * address, then delegate to the overloads without a URL. RegisterToEM fills the ComponentIdentity
 * singleton first. It then reports the component's state, opens the notification connection and
 * applies log configuration, in that order. Failures are logged and turned into false or a
 * fallback value rather than thrown, except inside HandleLogConfiguration, whose own calls are
 * expected to log their errors.
 */
using CentralManagement.CommonLogic;
using CentralManagement.Proxy;
using CentralManagement.CommonLogic.RisVersion;
using CentralManagement.Common.Enums;
using CentralManagement.Models;

using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Velneto.RISr2.Lib.LogWriter;
using Velneto.RISr2.Lib.util;

namespace CentralManagement.Client
{
    public class EMClientLogic
    {

        #region Methods consumed by RIS
        /// <summary>
        /// Configure changes the proxy's shared base URL, so every later proxy call in the process,
        /// including the hub connection, uses this address. Any exception, including one from
        /// Configure, gives false.
        /// </summary>
        public static async Task<bool> RegisterToEM(string EMUrl, ComponentRolesEnum componentRole, ComponentActionsEnum action, string dbTimeGap, string userID = null, string userRoleName = null)
        {
            try
            {
                CentralManagementHttpClientProxy.Configure(EMUrl);
                return await RegisterToEM(componentRole, action, dbTimeGap, userID, userRoleName);
            }
            catch (Exception e)
            {
                LogManager.GetCachedLogger("EnterpriseManager").Error("RegisterToEM failed: " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Return the db time in DateTimeOffset where the Offset will indicate the timezone it's from.
        /// </summary>
        public static async Task<DateTimeOffset> GetDBTimeAndZone(string EMUrl = null)
        {
            try
            {
                if(EMUrl!= null)
                {
                    CentralManagementHttpClientProxy.Configure(EMUrl);
                }
                // If the call fails, the local machine time is returned instead, so a caller
                // cannot tell a failure from a real answer by the value alone.
                return await CentralManagementHttpClientProxy.Instance.GetDBTimeAndZone();
            }
            catch (Exception e)
            {
                LogManager.GetCachedLogger("EnterpriseManager").Error("GetDBTimeZone failed: " + e.ToString());
                return DateTimeOffset.Now;
            }
        }

        public static async Task<bool> UseSSLInRIS(string EMUrl)
        {
            try
            {
                // Loopback names are swapped for the full machine name before the check, so the
                // URL names the machine itself rather than a loopback address.
                EMUrl = Regex.Replace(EMUrl, "localhost", EnvironmentHelper.GetFullComputerName(), RegexOptions.IgnoreCase);
                EMUrl = Regex.Replace(EMUrl, "127.0.0.1", EnvironmentHelper.GetFullComputerName(), RegexOptions.IgnoreCase);
                //// replace Https to Http for checking network
                if (EMUrl.ToLower().Contains("https"))
                {
                    EMUrl = Regex.Replace(EMUrl, "https", "http", RegexOptions.IgnoreCase);
                }
                CentralManagementHttpClientProxy.Configure(EMUrl);
                LogManager.GetCachedLogger("SSL").Error("URL to be used for checking SSL: " + EMUrl);
                bool isSSL = await CentralManagementHttpClientProxy.Instance.isSSLInUse();
                LogManager.GetCachedLogger("SSL").Error("Using SSL: " + isSSL.ToString());
                return isSSL;
            }
            catch (Exception e)
            {
                LogManager.GetCachedLogger("SSL").Error("UseSSLInRIS failed: " + e.ToString());
                return false;
            }
        }

        #endregion



        #region Methods consumed by all

        /// <summary>
        /// Role and machine name are stored before anything else because ReportComponentState,
        /// LoggerConfiguration and the notification handlers read them from ComponentIdentity. The
        /// three steps run in sequence; an exception in one skips the rest and gives false.
        /// </summary>
        public static async Task<bool> RegisterToEM(ComponentRolesEnum componentRole, ComponentActionsEnum action, string dbTimeGap, string userID = null, string userRoleName = null)
        {
            try
            {
                ComponentIdentity.getInstance().ComponentRole = componentRole;
                ComponentIdentity.getInstance().MachineName = EnvironmentHelper.GetFullComputerName();

                bool isReportComponentState = await ReportComponentState(ComponentIdentity.getInstance().MachineName, ComponentIdentity.getInstance().ComponentRole, action, dbTimeGap, userID, userRoleName);
                bool isRegisterCMNotifications = await RegisterCMNotifications(ComponentIdentity.getInstance().MachineName, ComponentIdentity.getInstance().ComponentRole);
                await HandleLogConfiguration(ComponentIdentity.getInstance().MachineName, ComponentIdentity.getInstance().ComponentRole);

                // True only when both the state report and the hub registration succeed; log
                // configuration has no effect on the result.
                return isRegisterCMNotifications && isReportComponentState;
            }
            catch (Exception e)
            {
                LogManager.GetCachedLogger("EnterpriseManager").Error("RegisterToEM failed: " + e.ToString());
                return false;
            }
        }

        public static async Task<bool> RegisterCMNotifications(string machineName, ComponentRolesEnum componentRole)
        {
            return await CMNotifications.RegisterCMNotifications(machineName, componentRole);
        }

        public static async Task HandleLogConfiguration(string machineName, ComponentRolesEnum componentRole)
        {
            // Logger configuration is applied first, so the episode upload that follows runs under
            // the settings just fetched.
            await new LoggerConfiguration().UpdateLoggerConfiguration();
            await new UploadLogFiles().UploadEpisodeLogFiles(machineName, componentRole.ToString());

            if (componentRole == ComponentRolesEnum.RISClient)
            {
                // Only RIS clients adjust speech recognition client logging from the central list.
                await new SpeechMagicLogs().UpdateSMLogs();
            }

            if (componentRole == ComponentRolesEnum.RISClient || componentRole == ComponentRolesEnum.RISServer ||
                componentRole == ComponentRolesEnum.EnterpriseManager || componentRole == ComponentRolesEnum.IntegrationServer)
            {
                // The timer is given 01:00 plus 0 to 59 random seconds, so machines that register
                // together do not all upload at the same second. The callback reads machine and
                // role from ComponentIdentity at run time, but decides on cleanup from the role
                // captured at registration.
                new Common.Timer().SetUpTimer(new TimeSpan(1, 0, new Random().Next(60)), async () =>
                {
                    //Upload episode log files at 01:00 + random time everyday
                    LogManager.GetCachedLogger(CMLoggers.EnterpriseManager.DisplayName()).Info("Central Management thread wake up at 01:00 + random time at the machine: " + ComponentIdentity.getInstance().MachineName);
                    await new UploadLogFiles().UploadEpisodeLogFiles(ComponentIdentity.getInstance().MachineName, ComponentIdentity.getInstance().ComponentRole.ToString());

                    // Only server and Enterprise Manager roles also clean up their log directory
                    // from the timer.
                    if (componentRole == ComponentRolesEnum.RISServer || componentRole == ComponentRolesEnum.EnterpriseManager)
                    {
                        await new LoggerConfiguration().CleanUpLogDirectory();
                    }
                });
            }
            //Clean up Log directory
            await new LoggerConfiguration().CleanUpLogDirectory();
        }

        /// <summary>
        /// Report components state to Enterprise Manager
        /// </summary>
        public static async Task<bool> ReportComponentState(string machineName, ComponentRolesEnum componentRole, ComponentActionsEnum action, string dbTimeGap, string userID = null, string userRoleName = null)
        {
            // RIS clients send a client state record. RisPacsIntegration sends an integration
            // record, and every other role, including roles not named here, falls through to the
            // server state report at the end.
            if (componentRole == ComponentRolesEnum.RISClient)
            {
                // Unlike the other branches, the machine name here comes straight from
                // EnvironmentHelper rather than ComponentIdentity, and the client's local IP is
                // used.
                return await CentralManagementHttpClientProxy.Instance.ReportClientState(new RisClientState(EnvironmentHelper.GetFullComputerName(),
                    EnvironmentHelper.GetClientLocalIP(),
                    userID,
                    RISClientVersion.getInstance().CommercializedVersion,
                    RISClientVersion.getInstance().InternalVersion,
                    RISClientVersion.getInstance().VersionUpgradeDate,
                    dbTimeGap,
                    DateTime.Now,
                    RISClientVersion.getInstance().Comments,
                    userRoleName,
                    action == ComponentActionsEnum.Login ? DateTime.Now : null,
                    action == ComponentActionsEnum.Logout ? DateTime.Now : null,
                    //Installer version
                    RISClientVersion.getInstance().InstallerVersion,
                    // Win Version
                    CentralManagement.Common.EnvironmentHelper.getWindowsEdition(),
                    // Win Service Version
                    CentralManagement.Common.EnvironmentHelper.getWindowsServicePack(),
                    // Win OS Type
                    CentralManagement.Common.EnvironmentHelper.getOSSystemType(),
                    // Processor Info
                    CentralManagement.Common.EnvironmentHelper.getProcessor(),
                    // RAM Info
                    CentralManagement.Common.EnvironmentHelper.GetInstalledMemoryRAM(),
                    // OS Info
                    Environment.Is64BitProcess ? "64-bit" : "32-bit",
                    // Logged in user Info
                    CentralManagement.Common.EnvironmentHelper.getWindowsLoggedInUser(),
                    // MS Word Version
                    Velneto.RISr2.Lib.util.ThirdPartyHelper.GetWordVersion(),
                    // Adobe Acrobat Reader
                    Velneto.RISr2.Lib.util.ThirdPartyHelper.GetAdobeVersion()));
            }
            if(componentRole == ComponentRolesEnum.RisPacsIntegration)
            {
                return await CentralManagementHttpClientProxy.Instance.ReportRisPacsIntegrationState(new RisPacsIntegrationState(ComponentIdentity.getInstance().MachineName,
                    EnvironmentHelper.GetClientLocalIP(),
                    action,
                    DateTime.Now,
                    userID == null? "Unavailable": userID));
            }
            // The site configuration is always sent as NotDR from here, whatever the actual site.
            return await CentralManagementHttpClientProxy.Instance.ReportServerState(new RisServerState(ComponentIdentity.getInstance().MachineName,
                EnvironmentHelper.GetLocalIP(),
                componentRole,
                RISServerVersion.getInstance().CommercializedVersion,
                RISServerVersion.getInstance().InternalVersion,
                RISServerVersion.getInstance().VersionUpgradeDate,
                action,
                DateTime.Now,
                RISServerVersion.getInstance().Comments,
                SiteConfigurationsEnum.NotDR,
                RISServerVersion.getInstance().InstallerVersion,
                dbTimeGap,
                // Win Version
                CentralManagement.Common.EnvironmentHelper.getWindowsEdition(),
                // Win Service Version
                CentralManagement.Common.EnvironmentHelper.getWindowsServicePack(),
                // Win OS Type
                CentralManagement.Common.EnvironmentHelper.getOSSystemType(),
                // Processor Info
                CentralManagement.Common.EnvironmentHelper.getProcessor(),
                // RAM Info
                CentralManagement.Common.EnvironmentHelper.GetInstalledMemoryRAM(),
                RISServerVersion.getInstance().EnvironmentName));
        }
        #endregion

    }
}
