/*
 * Opens a URL, or any path, with its registered shell handler, and logs instead of throwing if it
 * can't be started.
 */
using System;
using System.Diagnostics;

namespace Shared.Helpers
{
    public static class HyperlinkHelpers
    {
        public static void Navigate(string url)
        {
            try
            {
                // UseShellExecute must be true for a URL to reach the default browser.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception)
            {
                LogHelper.Write(eLogLevel.Error, "Unable to open the requested hyperlink \"{0}\"", url);
            }
        }
    }
}
