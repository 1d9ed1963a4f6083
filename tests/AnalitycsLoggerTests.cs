using System;
using System.IO;
using System.Linq;
using System.Net;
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
            var path = Path.Combine(Path.GetTempPath(), "WDTeenyInstaller.log");
            File.Delete(path);
            var logger = AnalitycsLogger.Instance;
            Task.Run(() =>
            {
                logger.LogInstallerLaunch();
                logger.LogInstallerClose();
                logger.LogVersionFailed("1.0", "2.0");
                logger.LogFailedConfigurationStatus("bad", 1.5);
                logger.LogSuccessConfigurationStatus(2.5);
                logger.LogSoftwareDownloadStatus(true, "App", "http://a/", 3.5, null);
                logger.LogSoftwareDownloadStatus(false, "App", "http://b/", null, "refused");
            }).Wait(Wait);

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
            var logger = AnalitycsLogger.Instance;
            using (var listener = TestServer.Start(out var url))
            {
                logger.SetAnalitycsUrl(url);
                var first = Guid.NewGuid().ToString();
                var during = Guid.NewGuid().ToString();

                // The first batch is held while two more entries are logged, then accepted.
                Task.Run(() => logger.LogFailedConfigurationStatus(first, null));
                var body = Receive(listener, HttpStatusCode.OK, () => Task.Run(() =>
                {
                    logger.LogFailedConfigurationStatus(during, null);
                    logger.LogInstallerClose();
                }).Wait(Wait));
                Assert.Contains(first, body);

                // The follow-up batch carries only the entries logged meanwhile; it is refused.
                body = Receive(listener, HttpStatusCode.InternalServerError, null);
                Assert.Matches($@"^(\d{{4}}-\d\d-\d\dT[\d:.]+([+-]\d\d:\d\d|Z) ci={Global.Instance.UserGuid} {{.+}}(\r\n|$)){{2}}$", body);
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
            var body = new StreamReader(context.Request.InputStream).ReadToEnd();
            beforeAnswer?.Invoke();
            context.Response.StatusCode = (int)status;
            context.Response.Close();
            return body;
        }
    }
}
