/*
 * Builds machine facts as display strings from the .NET runtime for the state reports sent to EM;
 * each getter reads fresh values on every call.
 */
using System;
using System.Runtime.InteropServices;

namespace CentralManagement.Common
{
    /// <summary>
    /// Facts of this machine that components report to EM.
    /// </summary>
    public static class EnvironmentHelper
    {
        public static string getWindowsEdition()
        {
            return RuntimeInformation.OSDescription;
        }

        public static string getWindowsServicePack()
        {
            return Environment.OSVersion.ServicePack;
        }

        public static string getOSSystemType()
        {
            return RuntimeInformation.OSArchitecture.ToString();
        }

        public static string getProcessor()
        {
            // Gives, for example, "X64, 8 cores".
            return RuntimeInformation.ProcessArchitecture + ", " + Environment.ProcessorCount + " cores";
        }

        public static string GetInstalledMemoryRAM()
        {
            // Integer division truncates, so 15.9 GB reads as 15 GB; a memory limit on the process
            // lowers this figure below installed RAM.
            return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024 * 1024) + " GB";
        }

        public static string getWindowsLoggedInUser()
        {
            return Environment.UserDomainName + "\\" + Environment.UserName;
        }
    }
}
