using System;
using System.IO;

namespace CentralManagement.CommonLogic
{
    public static class ComponentLogDirectoryLogic
    {
        /// <summary>
        /// The component's log folder: the setting CMLogDirectory, else Logs beside the application.
        /// </summary>
        public static string LogDirectory => Environment.GetEnvironmentVariable("CMLogDirectory") ?? Path.Combine(AppContext.BaseDirectory, "Logs");

        /// <summary>
        /// Deletes the files in the log folder not written for more than the given days; -1 deletes nothing.
        /// </summary>
        public static void cleanUpLogDirectory(int days)
        {
            if (days == -1 || !Directory.Exists(LogDirectory))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(LogDirectory))
            {
                if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-days))
                {
                    File.Delete(file);
                }
            }
        }
    }
}
