/*
 * Site configurations a server reports to EM; NotDR is the only one.
 */
namespace CentralManagement.Common.Enums
{
    public enum SiteConfigurationsEnum
    {
        NotDR
    }
}
