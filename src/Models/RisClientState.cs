using System;

namespace CentralManagement.Models
{
    /// <summary>
    /// The state that a RIS client reports to EM.
    /// </summary>
    public record RisClientState(string MachineName, string IP, string UserID, string CommercializedVersion, string InternalVersion,
        string VersionUpgradeDate, string DBTimeGap, DateTime LastUpdate, string Comments, string UserRoleName, DateTime? LoginTime,
        DateTime? LogoutTime, string InstallerVersion, string WindowsEdition, string WindowsServicePack, string OSSystemType,
        string Processor, string InstalledMemoryRAM, string ProcessBits, string LoggedInUser, string WordVersion, string AdobeVersion);
}
