using System;
using System.IO;
using System.Net;

namespace CMSMobile.Helpers.Tools
{
    /// <summary>
    /// Asks the update service (Settings.UpdateServiceUri) for the latest app version and
    /// downloads the update file from it.
    /// </summary>
    public class UpdateServiceProvider
    {
        private const string UpdateFileName = "CMSMobile.apk";

        /// <summary>
        /// Raised while downloading, with the part received so far (0 to 1)
        /// </summary>
        public event EventHandler<ItemEventArgs<double>> DownloadProgress;

        /// <summary>
        /// Raised when the download has ended, with the saved file's path; null when it failed
        /// </summary>
        public event EventHandler<ItemEventArgs<string>> DownloadComplete;

        /// <summary>
        /// The version that the service offers (its "version" answers e.g. "1.4.0"); throws when
        /// the service cannot be asked, so the caller can report it.
        /// </summary>
        public static Version GetLatestVersion()
        {
            using (WebClient webClient = new WebClient())
            {
                string version = webClient.DownloadString(new Uri(GetServiceURI(), "version"));
                return Version.Parse(version.Trim().Trim('"'));
            }
        }

        public static Uri GetDownloadURI()
        {
            return new Uri(GetServiceURI(), UpdateFileName);
        }

        /// <summary>
        /// Starts downloading the file into the temp folder and returns at once; the events tell
        /// the progress and the end.
        /// </summary>
        public void DownloadUpdate(Uri uri)
        {
            string fileName = Path.Combine(Path.GetTempPath(), Path.GetFileName(uri.LocalPath));
            WebClient webClient = new WebClient();
            webClient.DownloadProgressChanged += (s, e) =>
            {
                if (e.TotalBytesToReceive > 0)
                {
                    DownloadProgress?.Invoke(this, new ItemEventArgs<double>((double)e.BytesReceived / e.TotalBytesToReceive));
                }
            };
            webClient.DownloadFileCompleted += (s, e) =>
            {
                webClient.Dispose();
                DownloadComplete?.Invoke(this, new ItemEventArgs<string>(e.Error == null && !e.Cancelled ? fileName : null));
            };
            webClient.DownloadFileAsync(uri, fileName);
        }

        /// <summary>
        /// The service's address, always ending in "/" so that names resolve beneath it.
        /// </summary>
        private static Uri GetServiceURI()
        {
            return new Uri(Globals.Instance.Settings.UpdateServiceUri.TrimEnd('/') + "/");
        }
    }
}
