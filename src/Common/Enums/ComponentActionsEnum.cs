/*
 * What a component reports having just done: log in, log out or start up.
 */
namespace CentralManagement.Common.Enums
{
    public enum ComponentActionsEnum
    {
        Login,
        Logout,
        StartUp
    }
}
