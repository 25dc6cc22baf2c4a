using Core;
using Core.Update;
using DataAccessLayer.Utils;
using Logging;
using System.Security.Cryptography;

namespace DataAccessLayer
{
    /// <summary>
    /// Downloads a new build and stages it in resources/update, where the next start applies it.
    /// </summary>
    public class UpdaterDataImplementation
    {
        internal static readonly string PathUpdate = Path.Combine(Globals.PathResources, "update");
        internal static readonly string FileStagedBuild = Path.Combine(PathUpdate, "build.zip");

        /// <summary>
        /// The cached build info, or an empty one (which counts as expired).
        /// </summary>
        public BuildInfo LoadBuildInfoFromCache()
        {
            try
            {
                return FileSystemHelper.ReadJson<BuildInfo>(Globals.FileCacheUpdates) ?? new BuildInfo();
            }
            catch (Exception)
            {
                return new BuildInfo();
            }
        }

        /// <summary>
        /// Downloads the build, checks its size and SHA-256 checksum, and stages it.
        /// </summary>
        public void DownloadVersion(BuildInfo buildInfo, IProgress<int> progress, IProgress<string> completedVersion, IProgress<string> failed)
        {
            try
            {
                progress.Report(0);
                byte[] build = McssBackendDataImplementation.Get($"builds/{Uri.EscapeDataString(buildInfo.Identifier)}")
                    .ReadAsByteArrayAsync().GetAwaiter().GetResult();
                progress.Report(100);

                using var sha = SHA256.Create();
                string checksum = BitConverter.ToString(sha.ComputeHash(build)).Replace("-", "");
                if (build.Length != buildInfo.Size || !string.Equals(checksum, buildInfo.Checksum, StringComparison.OrdinalIgnoreCase))
                {
                    failed.Report("The downloaded build does not match its size or checksum.");
                    return;
                }

                FileSystemHelper.CreateDirectoryIfMissing(PathUpdate);
                File.WriteAllBytes(FileStagedBuild, build);
                completedVersion.Report(buildInfo.Version);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to download version " + buildInfo?.Version, nameof(UpdaterDataImplementation));
                failed.Report(ex.Message);
            }
        }
    }
}
