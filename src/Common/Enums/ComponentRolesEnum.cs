/*
 * Roles a component registers as; the role picks which state report is sent.
 */
namespace CentralManagement.Common.Enums
{
    public enum ComponentRolesEnum
    {
        RISClient,
        RISServer,
        EnterpriseManager,
        IntegrationServer,
        RisPacsIntegration
    }
}
