/*
 * Hands a URL to the operating system shell so its default handler opens it, logging failures
 * instead of throwing.
 */
using Logging;

namespace AppGlobals
{
    using System;
    using System.Diagnostics;

    public static class UrlLauncher
    {
        /// <summary>
        /// Opens the specified URL in the default browser.
        /// </summary>
        /// <param name="url">URL</param>
        public static void Launch(string url)
        {
            try
            {
                // Null or empty URLs are skipped silently; UseShellExecute lets the shell choose
                // the handler.
                if (!string.IsNullOrEmpty(url))
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true
                    });
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to open url", "UrlLauncher");
            }
        }
    }
}
