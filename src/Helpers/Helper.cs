/*
 * Shared JSON parse error message and a global error flag.
 */
namespace WDTeenyInstaller.Helpers
{
    public static class Helper
    {
        public const string JSONFormatError = "Error in parsing the cloud JSON.";
        public static bool ErrorEncountered = false;
    }
}
