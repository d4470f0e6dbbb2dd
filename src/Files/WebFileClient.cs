using System;
using System.Net;
using System.Threading;

namespace RalvaVio.Automation.Library.HxDriverLib.Files
{
    /// <summary>
    /// Turns the asynchronous WebClient download into a blocking call. A single shared client is
    /// used for all calls.
    /// </summary>
    public class WebFileClient
    {
        static WebFileClient client = new WebFileClient();
        
        #region Public Method..

        public static void DownloadFile(string url, string savedPath)
        {
            client.Download(url, savedPath);
        }

        #endregion

        WebClient _client;
        bool isDownloading = false;
        Exception downloadError;

        private WebFileClient() {
            _client = new WebClient();
            _client.DownloadFileCompleted += OnDownloadCompleted;
        }

        private void OnDownloadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            downloadError = e.Error;
            isDownloading = false;
        }

        /// <summary>
        /// Polls every 100 ms until the completed event clears the flag, then throws the error of a
        /// failed download. The download starts with no synchronization context, so the event is
        /// raised on a pool thread and not posted to this blocked one.
        /// </summary>
        private void Download(string url, string path)
        {
            isDownloading = true;
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                _client.DownloadFileAsync(new Uri(url), path);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }

            while (isDownloading)
            {
                Thread.Sleep(100);
            }
            if (downloadError != null)
                throw downloadError;
        }
    }
}
