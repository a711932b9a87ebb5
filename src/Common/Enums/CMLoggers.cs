/*
 * Logger categories whose display names name the loggers the library writes.
 */
namespace CentralManagement.Common.Enums
{
    public enum CMLoggers
    {
        EnterpriseManager,
        Diagnostics,
        Communication,
        LoggerConfiguration,
        UploadFiles
    }
}
