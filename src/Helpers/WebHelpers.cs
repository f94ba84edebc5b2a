/*
 * Downloads a URL to a file through a WebClient subclass that applies a per-request timeout, and
 * logs instead of throwing on failure.
 */
using System;
using System.Net;

namespace Shared.Helpers
{
    public static class WebHelpers
    {
        public static void DownloadFile(string url, string path, int timeout = 10000)
        {
            using (WebClient webClient = new TimedWebClient(timeout))
            {
                try
                {
                    // Failures are logged and swallowed, so callers must check for the file
                    // afterwards.
                    webClient.DownloadFile(url, path);
                }
                catch (Exception ex)
                {
                    LogHelper.Write(eLogLevel.Error, "Unable to download {0}: {1}", url, ex.Message);
                }
            }
        }
    }

    public class TimedWebClient : WebClient
    {
        public int Timeout { get; set; }

        public TimedWebClient(int timeout)
        {
            this.Timeout = timeout;
        }

        /// <summary>
        /// Every request created by this client gets Timeout, in milliseconds, so 10000 means ten
        /// seconds.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request != null)
                request.Timeout = this.Timeout;

            return request;
        }
    }
}
