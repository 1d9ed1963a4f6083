/*
 * WebClient variant that applies a configurable timeout, in milliseconds, to each HTTP request it
 * creates.
 */
using System;
using System.Net;

namespace WDTeenyInstaller.Helpers
{
    public class WebDownload : WebClient
    {
        public int Timeout {get; set;}

        /// <summary>
        /// Defaults to 120000 ms, which is two minutes.
        /// </summary>
        public WebDownload() : this(120000) { }

        public WebDownload(int timeout)
        {
           Timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            var httpWebRequest = result as HttpWebRequest;
            if (httpWebRequest != null)
                httpWebRequest.Timeout = Timeout;
            return result;
        }
    }
}
