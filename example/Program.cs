/*
 * Downloads one file named on the command line and reports the run through the analytics logger: a
 * launch event, then a success or failure event with the elapsed seconds, then a close event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using WDTeenyInstaller.Analytics;
using WDTeenyInstaller.Helpers;

namespace WDTeenyInstaller.Example
{
    // Example <analyticsUrl> <downloadUrl> <targetFile>
    class Program
    {
        static void Main(string[] args)
        {
            var logger = AnalitycsLogger.Instance;
            // Indexing args throws IndexOutOfRangeException when fewer than three arguments are
            // given.
            logger.SetAnalitycsUrl(args[0]);
            logger.LogInstallerLaunch();

            // The product name is the target's file name, so C:\tmp\app.exe is reported as
            // app.exe.
            var product = Path.GetFileName(args[2]);
            var clock = Stopwatch.StartNew();
            try
            {
                new WebDownload().DownloadFile(args[1], args[2]);
                logger.LogSoftwareDownloadStatus(true, product, args[1], clock.Elapsed.TotalSeconds, null);
                Console.WriteLine($"Downloaded {args[2]} in {clock.Elapsed.TotalSeconds} s");
            }
            catch (WebException e)
            {
                // Only WebException is caught; any other error escapes before the close event is
                // logged.
                logger.LogSoftwareDownloadStatus(false, product, args[1], clock.Elapsed.TotalSeconds, e.Message);
                Console.WriteLine($"Download failed: {e.Message}");
            }
            logger.LogInstallerClose();

            // Uploads complete in the background.
            Thread.Sleep(3000);
        }
    }
}
