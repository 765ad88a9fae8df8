/*
 * Builds product name and version text from Constants.RoomMateProductName and the executing
 * assembly's version. The full form repeats the version, giving "Display V (V)" for version V.
 */
using System.Reflection;
using System.Web;

namespace SyreTor
{
    public static class VersionInfoHelper
    {
        public static string GetFullApplicationNameAndVersion()
        {
            return $"{GetProductName()} ({GetApplicationVersion()})";
        }

        public static string GetProductName()
        {
            return $"{Constants.RoomMateProductName} {GetApplicationVersion()}";
        }

        public static System.Version GetApplicationVersion()
        {
            return Assembly.GetExecutingAssembly().GetAssemblyVersion();
        }
    }
}
