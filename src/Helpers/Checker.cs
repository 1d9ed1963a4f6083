/*
 * Reports whether any network interface is available.
 */
using System.Net.NetworkInformation;

namespace WDTeenyInstaller.Helpers
{
    public static class Checker
    {
        public static bool HasInternetConnection()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
