using CentralManagement.Common.Enums;
using System;

namespace CentralManagement.Models
{
    /// <summary>
    /// The state that a RIS server, integration server or EM reports to EM.
    /// </summary>
    public record RisServerState(string MachineName, string IP, ComponentRolesEnum ComponentRole, string CommercializedVersion,
        string InternalVersion, string VersionUpgradeDate, ComponentActionsEnum Action, DateTime LastUpdate, string Comments,
        SiteConfigurationsEnum SiteConfiguration, string InstallerVersion, string DBTimeGap, string WindowsEdition,
        string WindowsServicePack, string OSSystemType, string Processor, string InstalledMemoryRAM, string EnvironmentName);
}
