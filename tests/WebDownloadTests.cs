/*
 * Checks that WebDownload reads a string over HTTP, gives up with a Timeout status when the server
 * never answers, and also reads file URIs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using WDTeenyInstaller.Helpers;
using Xunit;

namespace WDTeenyInstaller.Tests
{
    public class WebDownloadTests
    {
        [Fact]
        public void DownloadsOverHttpWithItsTimeoutAndOverFile()
        {
            using (var listener = AnalitycsLoggerTests.Listen(out var url))
            {
                // Only the first request is answered; the second is accepted and left open on
                // purpose.
                listener.GetContextAsync().ContinueWith(t => t.Result.Response.Close(Encoding.UTF8.GetBytes("served"), false));
                Assert.Equal("served", new WebDownload().DownloadString(url));

                // Accepted but never answered.
                var clock = Stopwatch.StartNew();
                var error = Assert.Throws<WebException>(() => new WebDownload(500).DownloadString(url));
                Assert.Equal(WebExceptionStatus.Timeout, error.Status);
                // The 10 s bound shows that the constructor's timeout, not a default, ended the
                // wait.
                Assert.True(clock.Elapsed.TotalSeconds < 10);
            }

            var path = Path.GetTempFileName();
            File.WriteAllText(path, "local");
            Assert.Equal("local", new WebDownload().DownloadString(new Uri(path).AbsoluteUri));
        }
    }
}
