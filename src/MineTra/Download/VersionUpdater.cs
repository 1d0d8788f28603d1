/*
 * Downloads a URL into memory through WebClient's asynchronous call and exposes its state for
 * polling: progress while downloading is true, then error and result once it turns false. Each
 * start resets all of these values, so one instance serves several downloads in turn.
 */
using System;
using System.Net;

namespace MineTra.Download
{
    public class VersionUpdater
    {
        private volatile bool       m_downloading;

        public bool                 downloading { get { return m_downloading; } }
        public float                progress { get; private set; }
        public bool                 error { get; private set; }
        public byte[]               result { get; private set; }

        // Start downloading url in the background; downloading stays true until it has ended
        public void StartDownloading(string url)
        {
            progress = 0;
            error = false;
            result = null;
            m_downloading = true;

            var webClient = new WebClient();
            webClient.DownloadProgressChanged += (sender, e) =>
            {
                // TotalBytesToReceive is -1 when the server sends no length; progress then stays
                // where it was.
                if( e.TotalBytesToReceive > 0 )
                {
                    progress = (float)e.BytesReceived / e.TotalBytesToReceive;
                }
            };
            webClient.DownloadDataCompleted += (sender, e) =>
            {
                error = e.Error != null || e.Cancelled;
                result = error ? null : e.Result;
                progress = 1;
                webClient.Dispose();
                // Cleared last, so a poller that sees false already finds error, result and
                // progress final.
                m_downloading = false;
            };
            webClient.DownloadDataAsync( new Uri(url) );
        }
    }
}
