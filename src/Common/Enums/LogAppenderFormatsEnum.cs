/*
 * Log appender formats requested from EM; flat is the only one.
 */
namespace CentralManagement.Common.Enums
{
    public enum LogAppenderFormatsEnum
    {
        flat
    }
}
