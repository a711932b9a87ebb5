using CentralManagement.Common.Enums;
using System;

namespace CentralManagement.Models
{
    /// <summary>
    /// The state that a RIS-PACS integration reports to EM.
    /// </summary>
    public record RisPacsIntegrationState(string MachineName, string IP, ComponentActionsEnum Action, DateTime LastUpdate, string UserID);
}
