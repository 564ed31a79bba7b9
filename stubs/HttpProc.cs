// Stand-in for the HttpProc library's WebClient, which is not to be had here: only the members
// that Downloadandupdate and WeChatApi call, handing on to System.Net.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace HttpProc
{
    public delegate void WebClientDownloadEvent(object sender, DownloadEventArgs e);

    public class DownloadEventArgs : EventArgs
    {
        public long bytesReceived;
        public long totalBytes;
        /// <summary>Bytes a second since the download began.</summary>
        public long receiveSpeed;
    }

    public class WebClient
    {
        public Encoding Encoding = Encoding.Default;
        public event WebClientDownloadEvent DownloadProgressChanged;

        /// <summary>The text of the page at the address.</summary>
        public string OpenRead(string url)
        {
            using (var client = new System.Net.WebClient { Encoding = Encoding })
                return client.DownloadString(url);
        }

        public void DownloadFile(string url, string fileName)
        {
            var clock = Stopwatch.StartNew();
            using (var response = WebRequest.Create(url).GetResponse())
            using (var source = response.GetResponseStream())
            using (var file = File.Create(fileName))
            {
                var args = new DownloadEventArgs { totalBytes = response.ContentLength };
                var buffer = new byte[65536];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    file.Write(buffer, 0, read);
                    args.bytesReceived += read;
                    args.receiveSpeed = (long)(args.bytesReceived / Math.Max(clock.Elapsed.TotalSeconds, 0.001));
                    DownloadProgressChanged?.Invoke(this, args);
                }
            }
        }
    }
}
