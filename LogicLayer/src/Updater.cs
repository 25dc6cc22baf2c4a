using Core.Update;
using DataAccessLayer;
using System;
using Core;

namespace LogicLayer
{
    public class Updater
    {
        public event System.Action<int> DownloadProgressChanged;
        public event System.Action<string> DownloadCompleted;
        public event System.Action<string> DownloadFailed;
        UpdaterDataImplementation _data { get; set; }
        CacheHandler _cache;
        bool _isRestartRequired;
        BuildInfo _buildInfo;

        public Updater()
        {
            _data = new UpdaterDataImplementation();
            _cache = new CacheHandler();
            _cache.DownloadBuildInfoCompleted += Cache_DownloadBuildInfoCompleted;
            _isRestartRequired = false;

            // Loads cached build info at construction; if the cache is stale a download is
            // started, and the result arrives later through Cache_DownloadBuildInfoCompleted.
            GetBuildInfo();
        }

        private void Cache_DownloadBuildInfoCompleted(BuildInfo latestBuildInfo)
        {
            // Replaces whatever the cache load set, so later checks see the freshly downloaded
            // version.
            _buildInfo = latestBuildInfo;
        }

        public bool IsOutdated()
        {
            return IsUpToDate() == ComponentStatus.Outdated;
        }

        /// <summary>
        /// Check if any if MCSS is:
        ///     UpToDate
        ///     Outdated
        ///     UpdateCheckFailed
        ///     RestartRequired
        /// </summary>
        /// <returns>the update status</returns>
        public ComponentStatus IsUpToDate()
        {
            // Stamped before any early return, so a failed or restart-pending check still counts
            // as a check.
            Globals.McssSettings.LastUpdateCheck = DateTime.UtcNow;

            //If we have already updated MCSS then RestartRequired
            if (_isRestartRequired)
            {
                return ComponentStatus.RestartRequired;
            }

            //If we do not have the buildinfo then UpdateCheckFailed
            if (_buildInfo?.Version is null)
            {
                GetBuildInfo();
                return ComponentStatus.UpdateCheckFailed;
            }

            string localVersion = Globals.GetBaseVersion();

            //If the local version is not found then treat it as outdated
            if (string.IsNullOrWhiteSpace(localVersion))
            {
                return ComponentStatus.Outdated;
            }

            //If we could not get the MCSS core version number
            if (string.IsNullOrWhiteSpace(_buildInfo.Version))
            {
                return ComponentStatus.UpdateCheckFailed;
            }

            //If the local version is different from the remote version
            if (localVersion == _buildInfo.Version)
            {
                return ComponentStatus.UpToDate;
            }
            else
            {
                return ComponentStatus.Outdated;
            }
        }

        /// <summary>
        /// Check if any part of mcss is UpToDate, Outdated, UpdateCheckFailed, or RestartRequired
        /// </summary>
        /// <returns>the update status</returns>
        public ComponentStatus GetComponentStatus()
        {
            //If we have already updated MCSS then RestartRequired
            if (_isRestartRequired)
            {
                return ComponentStatus.RestartRequired;
            }

            //If we do not have the buildinfo then UpdateCheckFailed
            if (_buildInfo?.Version is null)
            {
                GetBuildInfo();
                return ComponentStatus.UpdateCheckFailed;
            }

            string localVersion = Globals.GetBaseVersion();

            //If the local version is not found then treat it as outdated
            if (string.IsNullOrWhiteSpace(localVersion))
            {
                return ComponentStatus.Outdated;
            }

            //If we could not get the MCSS core version number
            if (string.IsNullOrWhiteSpace(_buildInfo.Version))
            {
                return ComponentStatus.UpdateCheckFailed;
            }

            //If the local version is different from the remote version
            if (localVersion == _buildInfo.Version)
            {
                return ComponentStatus.UpToDate;
            }
            else
            {
                return ComponentStatus.Outdated;
            }
        }

        public string GetLatestVersion()
        {
            // Throws if _buildInfo is null; it is set in the constructor, but the cache load may
            // return null.
            return _buildInfo.Version;
        }

        /// <summary>
        /// Downloads, verifies, and restores the application
        /// </summary>
        public void DownloadLatestVersion()
        {
            //Create the progress objects and assign the events to the functions respectively
            var downloadProgressChanged = new Progress<int>(progress => DownloadProgressChanged?.Invoke(progress));
            // Set inside the callback so restart is required only after a successful download,
            // never after a failure.
            var downloadCompleted = new Progress<string>(version =>
            {
                _isRestartRequired = true;
                DownloadCompleted?.Invoke(version);
            });
            var downloadFailed = new Progress<string>(message => DownloadFailed?.Invoke(message));

            //Download the files
            System.Threading.Tasks.Task.Run(() => _data.DownloadVersion(_buildInfo, downloadProgressChanged, downloadCompleted, downloadFailed));
        }

        //Loads the latest information that was found on the server
        private void GetBuildInfo()
        {
            _buildInfo = _data.LoadBuildInfoFromCache();

            // Calls IsCacheExpiredOrMissing on the loaded object, so LoadBuildInfoFromCache must
            // return an instance even when no cache exists.
            if (_buildInfo.IsCacheExpiredOrMissing())
            {
                _cache.DownloadLatestBuildInfoData();
            }
        }
    }
}
