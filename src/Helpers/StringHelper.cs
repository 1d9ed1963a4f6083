/*
 * Serializes any object to JSON with Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace WDTeenyInstaller.Helpers
{
    public static class StringHelper
    {
        public static string ToJson(object data)
        {
            return JsonConvert.SerializeObject(data);
        }
    }
}
