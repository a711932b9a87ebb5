// Joins EM as a calling program does. Usage: Example <EM url> <role> [action] [user] [user role]
using CentralManagement.Client;
using CentralManagement.Common.Enums;
using System;
using System.Threading.Tasks;

namespace Example
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            string emUrl = args[0];
            // Enum.Parse here is case-sensitive and throws on an unknown name: RISClient parses,
            // risclient does not.
            ComponentRolesEnum role = Enum.Parse<ComponentRolesEnum>(args[1]);
            ComponentActionsEnum action = args.Length > 2 ? Enum.Parse<ComponentActionsEnum>(args[2]) : ComponentActionsEnum.StartUp;
            string user = args.Length > 3 ? args[3] : null;
            string userRoleName = args.Length > 4 ? args[4] : null;

            // A null data prints as nothing after the notification type.
            CMNotifications.CMNotificationRecieved += (notification, data) =>
                Console.WriteLine("Notification: " + notification + " " + string.Join(", ", data ?? new()));

            Console.WriteLine("UseSSLInRIS: " + await EMClientLogic.UseSSLInRIS(emUrl));
            DateTimeOffset dbTime = await EMClientLogic.GetDBTimeAndZone(emUrl);
            Console.WriteLine("GetDBTimeAndZone: " + dbTime);
            // The gap is EM's time minus local time as a TimeSpan string; EM two seconds ahead
            // gives 00:00:02 plus fractions.
            Console.WriteLine("RegisterToEM: " + await EMClientLogic.RegisterToEM(emUrl, role, action, (dbTime - DateTimeOffset.Now).ToString(), user, userRoleName));
            Console.WriteLine("Press Enter to stop.");
            // Waiting keeps the process, and so any notification connection made while
            // registering, alive until Enter.
            Console.ReadLine();
        }
    }
}
