/*
 * SpeechMagic log levels, written by name into its settings file.
 */
namespace CentralManagement.Common.Enums
{
    public enum LogLevelsEnum
    {
        Default_Level,
        Verbose
    }
}
