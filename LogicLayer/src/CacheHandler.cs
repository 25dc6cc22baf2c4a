/*
 * Combines a local cache with a remote backend for player info, player heads, build info and the
 * public IP. Cache lookups return at once, and downloads run on thread-pool tasks. Each download
 * passes Progress callbacks to the backend. Those callbacks write results to the cache where
 * applicable, then raise the public events carrying the caller's eventId so listeners can match
 * replies to requests. The constructor starts the IP lookup right away, and CachedIp is set only
 * through two private events.
 */
using Core;
using Core.ServerAssets.ServerObjects;
using Core.Update;
using DataAccessLayer;

namespace LogicLayer
{
    public class CacheHandler
    {
        /// <summary>
        /// Null until the IP lookup reports. It may be set from the cache first and then
        /// overwritten by the download, and it holds "&lt;failed to fetch ip&gt;" after a failed
        /// download.
        /// </summary>
        public string CachedIp { get; protected set; }

        private CacheHandlerDataImplementation _data;
        private McssBackendDataImplementation _api;

        public event Action<Player, Guid> DownloadPlayerInfoCompleted;
        public event Action<string, string, Guid> DownloadPlayerInfoFailed;
        public event Action<PlayerHeadInfo, Guid> DownloadPlayerHeadCompleted;
        public event Action<BuildInfo> DownloadBuildInfoCompleted;
        public event Action<string> DownloadBuildInfoFailed;
        /// <summary>
        /// These two events are private and subscribed only in the constructor. They are the only
        /// path that updates CachedIp.
        /// </summary>
        private event Action<string> DownloadIpCompleted;
        private event Action<string> DownloadIpFailed;

        public CacheHandler()
        {
            _data = new CacheHandlerDataImplementation();
            _api = new McssBackendDataImplementation();
            DownloadIpCompleted += (ip) =>
            {
                CachedIp = ip;
            };
            DownloadIpFailed += (message) =>
            {
                CachedIp = "<failed to fetch ip>";
            };

            // With the fake-IP option or a cached value, CachedIp is set before the constructor
            // returns. Otherwise it stays null until the download reports.
            GetIpAddress();
        }

        #region Player cache

        /// <summary>
        /// Attempt to locate a player from the cache
        /// </summary>
        /// <param name="player">Player to fetch</param>
        /// <returns>Player besr on identifier; a search for username will always happen first; if null or cache doesnt exists, new player will be returned</returns>
        public Player GetPlayer(IPlayer player)
        {
            // Username is preferred over uuid. Null is returned when the player has neither.
            if (player.HasUsername())
            {
                return _data.GetPlayerFromCache(player.Username);
            }
            else if (player.HasUuid())
            {
                return _data.GetPlayerFromCache(player.Uuid);
            }
            return null;
        }

        /// <summary>
        /// Attempts to locate player from cache using either uuid or username
        /// </summary>
        /// <param name="searchParameter"></param>
        public Player GetPlayer(string searchParameter)
        {
            // An empty search returns a new empty Player, while the IPlayer overload returns null.
            if (string.IsNullOrEmpty(searchParameter))
            {
                return new Player();
            }

            return _data.GetPlayerFromCache(searchParameter);
        }

        public string GetPathToPlayerAvatar(IPlayer player)
        {
            // Uses the same key choice as DownloadPlayerHead, so a head is looked up under the key
            // it was downloaded with.
            string searchParameter = Globals.McssSettings.QueryPlayerHeadsByUsername ? player.Username : player.Uuid;
            return _data.GetPlayerAvatarFromCache(searchParameter);
        }
        #endregion

        #region Download
        public void DownloadPlayerHead(IPlayer player, Guid eventId)
        {
            var downloadCompleted = new Progress<string>(path =>
            {
                DownloadPlayerHeadCompleted?.Invoke(new PlayerHeadInfo { Uuid = player.Uuid, Username = player.Username, ImagePath = path }, eventId);
            });

            Task.Run(() =>
            {
                // The key is chosen on the worker thread, so a settings change before the task
                // runs affects it.
                string searchParameter = Globals.McssSettings.QueryPlayerHeadsByUsername ? player.Username : player.Uuid;
                _api.DownloadPlayerHead(searchParameter, downloadCompleted);
            });
        }

        /// <summary>
        /// Returns false, without starting a download or raising any event, when the player has
        /// neither username nor uuid.
        /// </summary>
        public bool DownloadPlayerInfo(IPlayer player, Guid eventId)
        {
            if (player.HasUsername())
            {
                DownloadPlayerInfo(player.Username, eventId);
                return true;
            }
            else if (player.HasUuid())
            {
                DownloadPlayerInfo(player.Uuid, eventId);
                return true;
            }
            return false;
        }

        public void DownloadPlayerInfo(string usernameOrUuid, Guid eventId)
        {
            if (string.IsNullOrEmpty(usernameOrUuid))
            {
                // Reports the failure with the message "invalid" on the calling thread and starts
                // no task.
                DownloadPlayerInfoFailed?.Invoke("invalid", usernameOrUuid, eventId);
                return;
            }
            Progress<Player> downloadCompleted = new Progress<Player>(player =>
            {
                // Write to player cache
                if (player.IsValid())
                {
                    // Only valid players are cached, but the completed event is raised for any
                    // player that is returned.
                    _data.WriteToPlayerCache(player);
                }
                DownloadPlayerInfoCompleted?.Invoke(player, eventId);
            });

            Progress<string> downloadFailed = new Progress<string>(message =>
            {
                DownloadPlayerInfoFailed?.Invoke(message, usernameOrUuid, eventId);
            });

            Task.Run(() =>
            {
                _api.DownloadPlayerInfo(usernameOrUuid, downloadCompleted, downloadFailed);
            });
        }

        public void DownloadLatestBuildInfoData()
        {
            var downloadCompleted = new Progress<BuildInfo>(buildInfo =>
            {
                // Build info is cached before the event so listeners can read it from the cache.
                _data.WriteToUpdateCache(buildInfo);
                DownloadBuildInfoCompleted?.Invoke(buildInfo);
            });

            var downloadFailed = new Progress<string>(message =>
            {
                DownloadBuildInfoFailed?.Invoke(message);
            });

            Task.Run(() =>
            {
                _api.DownloadLatestBuildInfo(downloadCompleted, downloadFailed);
            });
        }

        public void RebuildIpCache()
        {
            // Skips the cache read and always downloads.
            GetIpAddress(false);
        }
        #endregion

        public void ClearUpdateCache() => _data.ClearUpdateCache();
        public void ClearIpCache() => _data.ClearIpCache();
        public void ClearPlayerHeadsCache() => _data.ClearPlayerHeadsCache();
        public void ClearPlayersCache() => _data.ClearPlayersCache();
        public bool DoesFileExists(string filePath) => _data.DoesFileExists(filePath);

        #region IP
        private void GetIpAddress(bool useCache = true)
        {
            if (Globals.StartupArgs.FakeIp)
            {
                // A fixed address is used; there is no cache read, no download and no event.
                CachedIp = "203.0.113.55";
                return;
            }

            if (useCache)
            {
                string cachedIp = _data.GetIpFromCache();
                if (!string.IsNullOrEmpty(cachedIp))
                {
                    // The cached value is published at once, but the download below still runs and
                    // replaces it.
                    DownloadIpCompleted?.Invoke(cachedIp);
                }
            }

            Progress<string> downloadCompleted = new Progress<string>(ip =>
            {
                // A fresh address is cached before it is published.
                _data.WriteToIpCache(ip);
                DownloadIpCompleted?.Invoke(ip);
            });

            Progress<string> downloadFailed = new Progress<string>(message =>
            {
                // A failure replaces CachedIp with the placeholder, even if a cached address had
                // been set.
                DownloadIpFailed?.Invoke(message);
            });

            Task.Run(() =>
            {
                _api.DownloadIpAddress(downloadCompleted, downloadFailed);
            });
        }
        #endregion
    }
}
