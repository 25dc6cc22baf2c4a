/*
 * Fetches player heads, player info, the latest build info and the caller's IP from the backend,
 * blocking on each HTTP call. Get builds the URL and throws on a non-success status. Download
 * wraps a fetch so that a result goes to the completed progress, while any exception is logged and
 * its message sent to the failed progress. DownloadPlayerHead writes the image where
 * CacheHandlerDataImplementation looks for it.
 */
using AppGlobals;
using Core;
using Core.ServerAssets.ServerObjects;
using Core.Update;
using DataAccessLayer.Utils;
using Logging;
using Newtonsoft.Json;
using System.Net.Http;

namespace DataAccessLayer
{
    /// <summary>
    /// Calls to the backend service at UrlLibrary.BackendApi. Failures are reported through the
    /// failure progress (or logged) and never thrown.
    /// </summary>
    public class McssBackendDataImplementation
    {
        /// <summary>
        /// One client is shared by all calls; a request taking over 15 seconds throws, and the
        /// callers' catch blocks handle it.
        /// </summary>
        internal static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// Saves the player's head image into the heads cache and reports its path.
        /// </summary>
        public void DownloadPlayerHead(string usernameOrUuid, IProgress<string> completedPath)
        {
            try
            {
                // EscapeDataString keeps a name with spaces or slashes as one path segment.
                byte[] image = Get($"heads/{Uri.EscapeDataString(usernameOrUuid)}").ReadAsByteArrayAsync().GetAwaiter().GetResult();
                // The folder is recreated if missing because ClearPlayerHeadsCache deletes it
                // whole.
                FileSystemHelper.CreateDirectoryIfMissing(Globals.PathPlayerHeadsCache);
                string path = CacheHandlerDataImplementation.PathToPlayerHead(usernameOrUuid);
                File.WriteAllBytes(path, image);
                completedPath.Report(path);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to download the head of " + usernameOrUuid, nameof(McssBackendDataImplementation));
            }
        }

        public void DownloadPlayerInfo(string usernameOrUuid, IProgress<Player> completed, IProgress<string> failed)
        {
            Download(() => GetJson<Player>($"players/{Uri.EscapeDataString(usernameOrUuid)}"), completed, failed);
        }

        public void DownloadLatestBuildInfo(IProgress<BuildInfo> completed, IProgress<string> failed)
        {
            Download(() => GetJson<BuildInfo>("builds/latest"), completed, failed);
        }

        public void DownloadIpAddress(IProgress<string> completed, IProgress<string> failed)
        {
            Download(() => Get("ip").ReadAsStringAsync().GetAwaiter().GetResult().Trim(), completed, failed);
        }

        internal static HttpContent Get(string relativeUrl)
        {
            // TrimEnd stops a base address ending in '/' from producing a double slash before the
            // relative part.
            var response = Http.GetAsync($"{UrlLibrary.BackendApi.TrimEnd('/')}/{relativeUrl}").GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            return response.Content;
        }

        private static T GetJson<T>(string relativeUrl)
        {
            // A body of JSON null deserializes to default(T), which Download then reports as a
            // completed result.
            return JsonConvert.DeserializeObject<T>(Get(relativeUrl).ReadAsStringAsync().GetAwaiter().GetResult());
        }

        private static void Download<T>(Func<T> download, IProgress<T> completed, IProgress<string> failed)
        {
            try
            {
                completed.Report(download());
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Download from the backend failed.", nameof(McssBackendDataImplementation));
                failed.Report(ex.Message);
            }
        }
    }
}
