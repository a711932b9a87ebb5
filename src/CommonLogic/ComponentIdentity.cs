using CentralManagement.Common.Enums;

namespace CentralManagement.CommonLogic
{
    /// <summary>
    /// The component that this process is: the machine it runs on and its role.
    /// </summary>
    public class ComponentIdentity
    {
        private static readonly ComponentIdentity instance = new ComponentIdentity();

        public string MachineName { get; set; }

        public ComponentRolesEnum ComponentRole { get; set; }

        public static ComponentIdentity getInstance()
        {
            return instance;
        }
    }
}
