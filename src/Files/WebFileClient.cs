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

        private WebFileClient() {
            _client = new WebClient();
            _client.DownloadFileCompleted += OnDownloadCompleted;
        }

        private void OnDownloadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            isDownloading = false;
        }

        /// <summary>
        /// Polls every 100 ms until the completed event clears the flag. The event also fires on
        /// failure or cancel, so those end the wait without an exception.
        /// </summary>
        private void Download(string url, string path)
        {
            isDownloading = true;
            _client.DownloadFileAsync(new Uri(url), path);

            while (isDownloading)
            {
                Thread.Sleep(100);
            }
        }
    }
}
