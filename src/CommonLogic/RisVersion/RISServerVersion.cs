using System.Collections.Generic;

namespace CentralManagement.CommonLogic.RisVersion
{
    /// <summary>
    /// The RIS server's version: the RIS version and the environment that the server belongs to.
    /// </summary>
    public class RISServerVersion : RISClientVersion
    {
        private static RISServerVersion instance;

        public string EnvironmentName => values.GetValueOrDefault("EnvironmentName");

        public static new RISServerVersion getInstance()
        {
            return instance ?? (instance = new RISServerVersion());
        }
    }
}
