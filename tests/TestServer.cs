using System.Net;
using System.Net.Sockets;

namespace WDTeenyInstaller.Tests
{
    static class TestServer
    {
        /// <summary>
        /// Starts an HttpListener on 127.0.0.1 at a free port; its prefix is returned in url.
        /// </summary>
        public static HttpListener Start(out string url)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = $"http://127.0.0.1:{port}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            return listener;
        }
    }
}
