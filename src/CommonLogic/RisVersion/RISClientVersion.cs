/*
 * Reads RisVersion.txt beside the application into a key/value map when an instance is built, and
 * exposes version fields from it; a key absent from the file gives null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CentralManagement.CommonLogic.RisVersion
{
    /// <summary>
    /// The RIS version, read from the version file RisVersion.txt (Name=Value lines) that ships with the library.
    /// </summary>
    public class RISClientVersion
    {
        private static RISClientVersion instance;

        /// <summary>
        /// Lines split at their first '=' only, so values may hold '='. Lines without '=' are
        /// dropped, a key repeated after trimming makes ToDictionary throw, and a missing file
        /// throws on construction.
        /// </summary>
        protected readonly Dictionary<string, string> values = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "RisVersion.txt"))
            .Select(line => line.Split('=', 2)).Where(pair => pair.Length == 2).ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim());

        public string CommercializedVersion => values.GetValueOrDefault("CommercializedVersion");

        public string InternalVersion => values.GetValueOrDefault("InternalVersion");

        public string VersionUpgradeDate => values.GetValueOrDefault("VersionUpgradeDate");

        public string InstallerVersion => values.GetValueOrDefault("InstallerVersion");

        public string Comments => values.GetValueOrDefault("Comments");

        public static RISClientVersion getInstance()
        {
            // Built on the first call and reused; RISServerVersion keeps its own separate
            // instance.
            return instance ?? (instance = new RISClientVersion());
        }
    }
}
