/*
 * Builds the anonymous objects that become analytics JSON events, each with an Event name and, for
 * status events, a Status value.
 */
namespace WDTeenyInstaller.Model
{
    public static class AnalyticsData
    {
        public static object CreateLaunchEvent()
        {
            return new { Event = "InstallerLaunch" };
        }

        public static object CreateCloseEvent()
        {
            return new { Event = "InstallerClose" };
        }

        /// <summary>
        /// Newtonsoft writes anonymous-type properties in declaration order, and the tests compare
        /// exact JSON strings, so reordering fields changes the output. A null time is written as
        /// "Time":null, not left out.
        /// </summary>
        public static object CreateConfigurationFailedEvent(string error, double? time)
        {
            return new { Event = "ConfigurationStatus", Status = "Failed", Time = time, Error = error };
        }

        public static object CreateConfigurationSuccessEvent(double? time)
        {
            // Success events carry no Error field at all.
            return new { Event = "ConfigurationStatus", Status = "Success", Time = time };
        }

        /// <summary>
        /// The time is optional here too, so a success can report a null time.
        /// </summary>
        public static object CreateDownloadStatusSuccessEvent(string productName, string url, double? time)
        {
            return new { Event = "SoftwareDownloadStatus", Status = "Success", ProductName = productName, Url = url, Time = time };
        }

        public static object CreateDownloadStatusFailedEvent(string productName, string url, double? time, string error)
        {
            return new { Event = "SoftwareDownloadStatus", Status = "Failed", ProductName = productName, Url = url, Time = time, Error = error };
        }
    }
}
