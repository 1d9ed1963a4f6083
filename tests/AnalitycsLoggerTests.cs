/*
 * Tests the shared AnalitycsLogger singleton. One test checks the JSON lines it writes to the temp
 * log file. The other checks its uploads to a local HttpListener: an upload can be held open while
 * more entries arrive, a refused batch can be sent again, and each request is form-encoded.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using WDTeenyInstaller.Analytics;
using WDTeenyInstaller.Model;
using Xunit;

namespace WDTeenyInstaller.Tests
{
    public class AnalitycsLoggerTests
    {
        /// <summary>
        /// Both tests use the same instance, so a URL set by one test carries over to the other.
        /// </summary>
        readonly AnalitycsLogger _logger = AnalitycsLogger.Instance;

        [Fact]
        public void EveryEventReachesTheLocalLogAsJson()
        {
            var path = Path.Combine(Path.GetTempPath(), "WDTeenyInstaller.log");
            // Deleting the log first leaves only this test's lines in the file.
            File.Delete(path);
            // Waiting at most 20 s keeps a stalled logger from hanging the test run.
            Task.Run(() =>
            {
                _logger.LogInstallerLaunch();
                _logger.LogInstallerClose();
                _logger.LogVersionFailed("1.0", "2.0");
                _logger.LogFailedConfigurationStatus("bad", 1.5);
                _logger.LogSuccessConfigurationStatus(2.5);
                _logger.LogSoftwareDownloadStatus(true, "App", "http://a/", 3.5, null);
                _logger.LogSoftwareDownloadStatus(false, "App", "http://b/", null, "refused");
            }).Wait(20000);

            // Quotes are turned into apostrophes so the expected JSON needs no escaping.
            // LogVersionFailed is expected to produce a failed configuration event with a null
            // time.
            Assert.Equal(new[]
            {
                "{'Event':'InstallerLaunch'}",
                "{'Event':'InstallerClose'}",
                "{'Event':'ConfigurationStatus','Status':'Failed','Time':null,'Error':'Version error [installedVersion: 1.0, currentVersion: 2.0]'}",
                "{'Event':'ConfigurationStatus','Status':'Failed','Time':1.5,'Error':'bad'}",
                "{'Event':'ConfigurationStatus','Status':'Success','Time':2.5}",
                "{'Event':'SoftwareDownloadStatus','Status':'Success','ProductName':'App','Url':'http://a/','Time':3.5}",
                "{'Event':'SoftwareDownloadStatus','Status':'Failed','ProductName':'App','Url':'http://b/','Time':null,'Error':'refused'}",
            }, File.ReadAllLines(path).Select(line => line.Replace('"', '\'')));
        }

        [Fact]
        public void BatchesFollowUpAndAFailedOneIsKept()
        {
            using (var listener = Listen(out var url))
            {
                _logger.SetAnalitycsUrl(url);

                // A held batch is accepted; two entries logged meanwhile follow.
                Task.Run(() => _logger.LogFailedConfigurationStatus("entry-1", null));
                // Receive holds the first batch unanswered while entry-2 and the close event are
                // logged, so both must travel in the next request, not this one.
                Assert.Contains("entry-1", Receive(listener, HttpStatusCode.OK, () => Task.Run(() =>
                {
                    _logger.LogFailedConfigurationStatus("entry-2", null);
                    _logger.LogInstallerClose();
                }).Wait(20000)));

                // The follow-up is refused, then sent again.
                var body = Receive(listener, HttpStatusCode.InternalServerError, null);
                // The refused body must be exactly two lines. Each line is an ISO timestamp with
                // an offset or Z, then ci= and this run's user guid, then a JSON object.
                Assert.Matches($@"^(\d{{4}}-\d\d-\d\dT[\d:.]+([+-]\d\d:\d\d|Z) ci={Global.Instance.UserGuid} {{.+}}(\r\n|$)){{2}}$", body);
                Assert.Contains("entry-2", body);
                Assert.DoesNotContain("entry-1", body);
                // A refused batch is expected to be kept, so this upload sends entry-2 again.
                Task.Run(() => _logger.GetAndUploadLogs());
                Assert.Contains("entry-2", Receive(listener, HttpStatusCode.OK, null));
            }
        }

        /// <summary>
        /// Waits up to 20 s for one request and checks that it is form-encoded. It reads the body,
        /// runs beforeAnswer while the client is still waiting, and only then sends the status.
        /// </summary>
        static string Receive(HttpListener listener, HttpStatusCode status, Action beforeAnswer)
        {
            var pending = listener.GetContextAsync();
            Assert.True(pending.Wait(20000));
            var request = pending.Result.Request;
            Assert.Equal("application/x-www-form-urlencoded", request.ContentType);
            var body = new StreamReader(request.InputStream).ReadToEnd();
            beforeAnswer?.Invoke();
            pending.Result.Response.StatusCode = (int)status;
            pending.Result.Response.Close();
            return body;
        }

        internal static HttpListener Listen(out string url)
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
