namespace CentralManagement.Models
{
    /// <summary>
    /// Where a component uploads its log files, and the last episode it uploaded them for.
    /// </summary>
    public record UploadComponent(string MachineName, string ComponentRole, string DestinationServerIP, string DestinationServerEnv,
        string FolderPath, bool SmLogs, string UploadedEpisode);
}
