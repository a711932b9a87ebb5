// Stand-in for the RIS util library (Velneto.RISr2.Lib.util): this machine's name and address, the enum display
// name, and the versions of Word and Acrobat, Windows programs that this machine lacks (reported as not installed).
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace Velneto.RISr2.Lib.util
{
    public static class EnvironmentHelper
    {
        public static string GetFullComputerName()
        {
            return Dns.GetHostEntry(Dns.GetHostName()).HostName;
        }

        public static string GetLocalIP()
        {
            return Dns.GetHostAddresses(Dns.GetHostName()).First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();
        }

        public static string GetClientLocalIP()
        {
            return GetLocalIP();
        }
    }

    public static class ThirdPartyHelper
    {
        public static string GetWordVersion()
        {
            return null;
        }

        public static string GetAdobeVersion()
        {
            return null;
        }
    }

    public static class EnumExtensions
    {
        public static string DisplayName(this Enum value)
        {
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? value.ToString();
        }
    }
}
