namespace CentralManagement.Models
{
    /// <summary>
    /// A value that EM holds under a key, such as CurrentEpisode or SpeechMagicClients.
    /// </summary>
    public record CmObjects(string Key, object Value);
}
