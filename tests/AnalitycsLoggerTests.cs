using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using WDTeenyInstaller.Analytics;
using WDTeenyInstaller.Model;
using Xunit;

namespace WDTeenyInstaller.Tests
{
    public class AnalitycsLoggerTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        [Fact]
        public void EveryEventReachesTheLocalLogAsJson()
        {
            var id = Guid.NewGuid().ToString();
            var logger = AnalitycsLogger.Instance;
            Task.Run(() =>
            {
                logger.LogInstallerLaunch();
                logger.LogInstallerClose();
                logger.LogVersionFailed("1.0", id);
                logger.LogFailedConfigurationStatus(id, 1.5);
                logger.LogSuccessConfigurationStatus(2.5);
                logger.LogSoftwareDownloadStatus(true, id, "http://a/", 3.5, null);
                logger.LogSoftwareDownloadStatus(false, id, "http://b/", null, "refused");
            }).Wait(Wait);

            var log = File.ReadAllText(Path.Combine(Path.GetTempPath(), "WDTeenyInstaller.log"));
            Assert.Contains("{\"Event\":\"InstallerLaunch\"}", log);
            Assert.Contains("{\"Event\":\"InstallerClose\"}", log);
            Assert.Contains($"{{\"Event\":\"ConfigurationStatus\",\"Status\":\"Failed\",\"Time\":null,\"Error\":\"Version error [installedVersion: 1.0, currentVersion: {id}]\"}}", log);
            Assert.Contains($"{{\"Event\":\"ConfigurationStatus\",\"Status\":\"Failed\",\"Time\":1.5,\"Error\":\"{id}\"}}", log);
            Assert.Contains("{\"Event\":\"ConfigurationStatus\",\"Status\":\"Success\",\"Time\":2.5}", log);
            Assert.Contains($"{{\"Event\":\"SoftwareDownloadStatus\",\"Status\":\"Success\",\"ProductName\":\"{id}\",\"Url\":\"http://a/\",\"Time\":3.5}}", log);
            Assert.Contains($"{{\"Event\":\"SoftwareDownloadStatus\",\"Status\":\"Failed\",\"ProductName\":\"{id}\",\"Url\":\"http://b/\",\"Time\":null,\"Error\":\"refused\"}}", log);
        }

        [Fact]
        public void BatchesFollowUpAndAFailedOneIsKept()
        {
            var logger = AnalitycsLogger.Instance;
            using (var listener = TestServer.Start(out var url))
            {
                logger.SetAnalitycsUrl(url);
                var first = Guid.NewGuid().ToString();
                var during = Guid.NewGuid().ToString();

                // The first batch is held while another entry is logged, then accepted.
                Task.Run(() => logger.LogFailedConfigurationStatus(first, null));
                var body = Receive(listener, HttpStatusCode.OK, () =>
                    Task.Run(() => logger.LogFailedConfigurationStatus(during, null)).Wait(Wait));
                Assert.Contains(first, body);
                foreach (var line in body.Split(new[] { "\r\n" }, StringSplitOptions.None))
                {
                    var parts = line.Split(new[] { ' ' }, 3);
                    DateTime.ParseExact(parts[0], "O", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    Assert.Equal($"ci={Global.Instance.UserGuid}", parts[1]);
                    Assert.StartsWith("{\"Event\":", parts[2]);
                }

                // The follow-up batch carries only the entry logged meanwhile; it is refused.
                body = Receive(listener, HttpStatusCode.InternalServerError, null);
                Assert.Contains(during, body);
                Assert.DoesNotContain(first, body);

                // The refused entry is sent again on the next attempt.
                Task.Run(() => logger.GetAndUploadLogs());
                Assert.Contains(during, Receive(listener, HttpStatusCode.OK, null));
            }
        }

        static string Receive(HttpListener listener, HttpStatusCode status, Action beforeAnswer)
        {
            var pending = listener.GetContextAsync();
            Assert.True(pending.Wait(Wait), "no upload arrived");
            var context = pending.Result;
            Assert.Equal("POST", context.Request.HttpMethod);
            Assert.Equal("application/x-www-form-urlencoded", context.Request.ContentType);
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            beforeAnswer?.Invoke();
            context.Response.StatusCode = (int)status;
            context.Response.Close();
            return body;
        }
    }
}
