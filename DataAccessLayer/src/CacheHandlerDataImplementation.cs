/*
 * Reads and writes the on-disk caches: a JSON list of players, head images named after a username
 * or uuid, the latest build info stamped with its cache time, and a text file holding the IP.
 * Lookups never throw for a missing or unreadable cache. Instead they fall back to an empty
 * player, an empty string or an empty list. Each Clear method deletes its file or folder only when
 * it is present, so calling it twice is harmless.
 */
using Core;
using Core.ServerAssets.ServerObjects;
using Core.Update;
using DataAccessLayer.Utils;

namespace DataAccessLayer
{
    /// <summary>
    /// The caches under resources/cache: known players, player heads, the latest build info and the
    /// public IP.
    /// </summary>
    public class CacheHandlerDataImplementation
    {
        /// <summary>
        /// This path is also the lock object in WriteToPlayerCache; because it is one static string
        /// instance, it serialises player-cache writes across every instance in the process.
        /// </summary>
        private static readonly string FilePlayersCache = Path.Combine(Globals.PathCache, "players.json");
        private static readonly string FileIpCache = Path.Combine(Globals.PathCache, "ip.txt");

        /// <summary>
        /// The cached player with that name or uuid, or a new empty player.
        /// </summary>
        public Player GetPlayerFromCache(string usernameOrUuid)
        {
            // Username and uuid are compared ignoring case, and the first match is returned; a
            // miss yields a new Player, never null.
            return ReadPlayers().FirstOrDefault(p =>
                       string.Equals(p.Username, usernameOrUuid, StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(p.Uuid, usernameOrUuid, StringComparison.OrdinalIgnoreCase))
                   ?? new Player();
        }

        /// <summary>
        /// The path of the cached head image, or "" when there is none.
        /// </summary>
        public string GetPlayerAvatarFromCache(string usernameOrUuid)
        {
            string path = PathToPlayerHead(usernameOrUuid);
            return File.Exists(path) ? path : "";
        }

        public void WriteToPlayerCache(Player player)
        {
            lock (FilePlayersCache)
            {
                var players = ReadPlayers();
                // Any entry with the same Uuid is dropped before adding, so the list keeps one
                // entry per uuid and the newest one sits at the end.
                players.RemoveAll(p => p.Uuid == player.Uuid);
                players.Add(player);
                FileSystemHelper.WriteJson(FilePlayersCache, players);
            }
        }

        public void WriteToUpdateCache(BuildInfo buildInfo)
        {
            // The current time in Unix seconds is stamped onto the passed object itself before it
            // is written.
            buildInfo.UnixCacheTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            FileSystemHelper.WriteJson(Globals.FileCacheUpdates, buildInfo);
        }

        public string GetIpFromCache() => File.Exists(FileIpCache) ? File.ReadAllText(FileIpCache).Trim() : "";

        public void WriteToIpCache(string ip) => FileSystemHelper.SaveFile(FileIpCache, ip);

        public void ClearUpdateCache() => DeleteIfPresent(Globals.FileCacheUpdates);

        public void ClearIpCache() => DeleteIfPresent(FileIpCache);

        public void ClearPlayerHeadsCache()
        {
            if (Directory.Exists(Globals.PathPlayerHeadsCache))
                Directory.Delete(Globals.PathPlayerHeadsCache, true);
        }

        public void ClearPlayersCache() => DeleteIfPresent(FilePlayersCache);

        public bool DoesFileExists(string filePath) => File.Exists(filePath);

        private static void DeleteIfPresent(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// McssBackendDataImplementation saves downloaded heads at this same path; for example
        /// "abc" maps to abc.png in the heads folder.
        /// </summary>
        internal static string PathToPlayerHead(string usernameOrUuid) => Path.Combine(Globals.PathPlayerHeadsCache, usernameOrUuid + ".png");

        private static List<Player> ReadPlayers()
        {
            try
            {
                // A file that fails to read or holds null reads as an empty list, so the next
                // write replaces it with valid content.
                return FileSystemHelper.ReadJson<List<Player>>(FilePlayersCache) ?? new List<Player>();
            }
            catch (Exception)
            {
                return new List<Player>();
            }
        }
    }
}
