namespace CentralManagement.Models.LoggerConfiguration
{
    /// <summary>
    /// A logger that EM holds for a component, with its level.
    /// </summary>
    public record LoggerDTO(string Name, string Level);
}
