/*
 * Records installer analytics events and posts them to a configurable endpoint. Each Log call
 * builds a line with a timestamp, the user GUID and the event JSON. It writes the JSON to the
 * global logger and adds the line to a queue whose Added event immediately calls GetAndUploadLogs.
 * UploadLogs sends every queued line as one form body. While a request is running, with no
 * connection, or with no URL set, it only sets _needUpload. When a request completes, a successful
 * upload deletes the sent lines, and a pending flag starts one more pass.
 */
using System;
using System.Collections.Generic;
using System.Net;
using WDTeenyInstaller.Helpers;
using WDTeenyInstaller.Model;

namespace WDTeenyInstaller.Analytics
{
    public class AnalitycsLogger
    {
        // Instance.

        static readonly AnalitycsLogger instance = new AnalitycsLogger();

        private const string PRODUCT_NAME = "ObsaVioSoftwareInstaller";

        LogQueue _queue;

        /// <summary>
        /// True while a request is in flight, so uploads never overlap.
        /// </summary>
        bool _uploading;

        /// <summary>
        /// Set when an upload was skipped, so the completion handler runs another pass.
        /// </summary>
        bool _needUpload;

        /// <summary>
        /// Until this is set, logs stay queued and no request is made.
        /// </summary>
        private string _url;

       
        // Constructor.
          
        private AnalitycsLogger()
        {
            _queue = new LogQueue();
            // Every added log triggers an upload attempt right away.
            _queue.Added += (sender, e) => { GetAndUploadLogs(); };
        }

        // Properties.

        public static AnalitycsLogger Instance
        {
            get { return instance; }
        }

        public void SetAnalitycsUrl(string url)
        {
            _url = url;
        }

        // Log.

        public void LogInstallerLaunch()
        {
            Log(AnalyticsData.CreateLaunchEvent());
        }

        public void LogInstallerClose()
        {
            Log(AnalyticsData.CreateCloseEvent());
        }

        public void LogVersionFailed(String installedVersion, String currentVersion)
        {
            Log(AnalyticsData.CreateConfigurationFailedEvent($"Version error [installedVersion: {installedVersion}, currentVersion: {currentVersion}]", null));
        }

        public void LogFailedConfigurationStatus(string error, double? time)
        {
            Log(AnalyticsData.CreateConfigurationFailedEvent(error, time));
        }

        public void LogSuccessConfigurationStatus(double? time)
        {
            Log(AnalyticsData.CreateConfigurationSuccessEvent(time));
        }

        public void LogSoftwareDownloadStatus(bool isSuccess, string productName, string url, double? time, string error)
        {
            if (isSuccess)
            {
                Log(AnalyticsData.CreateDownloadStatusSuccessEvent(productName, url, time));
            }
            else
            {
                Log(AnalyticsData.CreateDownloadStatusFailedEvent(productName, url, time, error));
            }
        }

        void Log(object data)
        {
            string date = DateTime.Now.ToString("O");

            // This line goes upstream; the global logger gets only the JSON, without date or user
            // GUID.
            var log = $"{date} ci={Global.Instance.UserGuid} {StringHelper.ToJson(data)}";

            Global.Instance.Logger.Event(StringHelper.ToJson(data));
            _queue.Add(log);
        }

        string replaceSensitiveData(string message)
        {
            return message.Replace($"ci={Global.Instance.UserGuid}", "ci=XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX");
        }

        void UploadLogs(List<string> logs)
        {
            if (_uploading || !Checker.HasInternetConnection() || string.IsNullOrEmpty(_url))
            {
                // Lines stay queued; the flag lets a running request's completion retry them.
                _needUpload = true;
                return;
            }

            _uploading = true;
            _needUpload = false;

            using (var client = new WebClient())
            {
                // Sets TLS 1.2 process-wide before the request is made.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                client.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
                client.UploadStringCompleted += (sender, e) =>
                {
                    if (e.Error == null)
                    {
                        // On error the lines are not deleted and remain for a later pass.
                        _queue.DeleteItems(logs);
                    }
                    _uploading = false;

                    // Picks up logs that were added or skipped while this request ran.
                    if (_needUpload)
                    {
                        _needUpload = false;
                        GetAndUploadLogs();
                    }
                };

                // Lines are joined with CRLF into a single request body.
                client.UploadStringAsync(new Uri(_url), string.Join("\r\n", logs.ToArray()));
            }
        }

        public void GetAndUploadLogs()
        {
            List<string> logs = _queue.GetAllItems();

            // An empty queue sends no request.
            if (logs.Count > 0)
            {
                UploadLogs(logs);
            }
        }
    }
}
