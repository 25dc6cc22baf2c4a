/*
 * Tracks which players are online for one server and raises events when that set changes. Players
 * are identified by Uuid. Each successful add or removal fires the login or quit event first and
 * then the new count, and Clear fires the count of zero before a separate cleared event. Callers
 * receive the live list only as an IEnumerable.
 */
using Core.ServerAssets.ServerObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    public class PlayerManager
    {
        public event Action<Player> PlayerLogin;
        public event Action<string> PlayerQuit;
        public event Action<int> OnlinePlayerCountChanged;
        public event Action PlayerListCleared;

        /// <summary>
        /// Exposes the backing list itself, so enumerating it while Add or a removal runs will see
        /// the change.
        /// </summary>
        public IEnumerable<Player> Players => _players;
        private List<Player> _players { get; }

        public PlayerManager()
        {
            _players = new();
        }

        public void AddOfflinePlayer(string username)
        {
            Player player = new(username);
            Add(player);
        }

        /// <summary>
        /// A player whose Uuid is already present is ignored, and no events fire for it.
        /// </summary>
        public void Add(Player player)
        {
            if (_players.Any(p => p.Uuid == player.Uuid))
            {
                return;
            }

            _players.Add(player);
            PlayerLogin?.Invoke(player);
            OnlinePlayerCountChanged?.Invoke(Count());
        }

        /// <summary>
        /// Looks up the first player with this exact username and removes by that player's Uuid.
        /// Every entry sharing that Uuid goes, and a null or empty Uuid ends the call without
        /// events.
        /// </summary>
        public void RemoveByUsername(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                return;
            }
            
            if (_players.Exists(p => p.Username == username))
            {
                string uuid = _players.FirstOrDefault(p => p.Username == username)?.Uuid;
                RemoveByUuid(uuid);
            }
        }

        /// <summary>
        /// RemoveAll can match zero or more entries. PlayerQuit and the count event fire either
        /// way, with the Uuid that was asked for.
        /// </summary>
        public void RemoveByUuid(string uuid)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                return;
            }

            _players.RemoveAll(p => p.Uuid == uuid);
            PlayerQuit?.Invoke(uuid);
            OnlinePlayerCountChanged?.Invoke(Count());
        }

        public int Count()
        {
            return _players?.Count ?? 0;
        }

        public bool AnyOnline()
        {
            return Count() > 0;
        }

        /// <summary>
        /// Sends no PlayerQuit per player. Listeners get a count of 0 and then PlayerListCleared.
        /// </summary>
        public void Clear()
        {
            _players.Clear();
            OnlinePlayerCountChanged?.Invoke(0);
            PlayerListCleared?.Invoke();
        }
    }
}
