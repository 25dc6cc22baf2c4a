using Core.Security;
using System;
using System.Linq;

namespace Core.ServerAssets.ServerObjects
{
    public interface IPlayer
    {
        string Username { get; }
        string Uuid { get; }
        bool HasUsername();
        bool HasUuid();
    }

    /// <summary>
    /// A player by name and uuid. A player known only by name gets the offline-mode uuid of that
    /// name, so the same name always gives the same uuid.
    /// </summary>
    public class Player : IPlayer
    {
        public string Uuid { get; set; } = "";
        public string Username { get; set; } = "";

        public Player()
        {
        }

        public Player(string username)
        {
            Username = username;
            Uuid = OfflineUuid(username);
        }

        public bool HasUsername() => !string.IsNullOrEmpty(Username);

        public bool HasUuid() => !string.IsNullOrEmpty(Uuid);

        public bool IsValid() => HasUsername() && HasUuid();

        /// <summary>
        /// Name-based (version 3) uuid of "OfflinePlayer:" + name.
        /// </summary>
        private static string OfflineUuid(string username)
        {
            byte[] hash = Hashing.CreateMD5("OfflinePlayer:" + username);
            hash[6] = (byte)(hash[6] & 0x0f | 0x30);
            hash[8] = (byte)(hash[8] & 0x3f | 0x80);
            string hex = string.Concat(hash.Select(b => b.ToString("x2")));
            return $"{hex.Substring(0, 8)}-{hex.Substring(8, 4)}-{hex.Substring(12, 4)}-{hex.Substring(16, 4)}-{hex.Substring(20)}";
        }
    }

    public class PlayerHeadInfo
    {
        public string Uuid { get; set; }
        public string Username { get; set; }
        public string ImagePath { get; set; }
    }
}
