using System.Net;
using System.Net.Sockets;

namespace WDTeenyInstaller.Tests
{
    static class TestServer
    {
        // Listens on 127.0.0.1 at a free port.
        public static HttpListener Start(out string url)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            return listener;
        }
    }
}
