using System;
using System.Net;
using DataAccessLayer;
using Logging;
using Core;
using Core.Configuration;
using Core.ServerAssets.ServerObjects;
using Newtonsoft.Json;

namespace LogicLayer
{
    /// <summary>
    /// Moderation toolbox
    /// </summary>
    public class ModerationToolbox
    {
        /// <summary>
        /// Reads and writes the moderation list files (ops, bans, banned IPs, whitelist) of a
        /// single server folder.
        /// </summary>
        private ModerationToolboxDataImplementation _data;

        private string ServerPath { get; }

        public ModerationToolbox(string serverPath)
        {
            ServerPath = serverPath;
            _data = new ModerationToolboxDataImplementation(serverPath);
        }

        /// <summary>
        /// Determines whether provided input is a valid IP or not.
        /// </summary>
        /// <param name="input">Input to check the validity of.</param>
        /// <returns>True if valid IP; false otherwise</returns>
        public bool IsValidIp(string input)
        {
            try
            {
                // IPAddress.TryParse also accepts shortened forms such as "127.1", so four
                // dot-separated parts are also required for IPv4 input.
                var currentParts = input.Split(new [] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                // IPv6 input never passes this check, because it has no four dot-separated parts.
                if (currentParts.Length == 4 && IPAddress.TryParse(input, out _)) 
                    return true;
                return false;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to determine if input was an ip address.", nameof(ModerationToolbox));
                return false;
            }
        }

        /// <summary>
        /// Savea file
        /// </summary>
        /// <param name="serverObjects">Collectionf of objects to serialize</param>
        /// <param name="configFile">Manage file where objects are stores</param>
        /// <param name="isBedrock">Whether server is bedrock or java</param>
        /// <returns>True if succeeded; false otherwise</returns>
        public bool SaveFile(IEnumerable<IServerObject> serverObjects, ConfigFile configFile, bool isBedrock)
        {
            // If serialization fails, the content is an empty string and that empty text is still
            // saved.
            string content = ConvertServerObjectsToJson(serverObjects);
            return _data.SaveFile(content, ServerPath, configFile, isBedrock);
        }

        /// <summary>
        /// Saves a file
        /// </summary>
        /// <param name="content">Content to save (already serialized)</param>
        /// <param name="configFile">Managed file where content is stored</param>
        /// <param name="isBedrock">Whether server isz bedrock or java</param>
        /// <returns>True if succeeded; false otherwise</returns>
        public bool SaveFile(string content, ConfigFile configFile, bool isBedrock)
        {
            return _data.SaveFile(content, ServerPath, configFile, isBedrock);
        }

        /// <summary>
        /// Reads the JSON string from a config file
        /// </summary>
        /// <param name="configFile">Config file to read from</param>
        /// <param name="isBedrock">Bedrock or java server</param>
        /// <returns>JSON string</returns>
        public string GetRawConfigFile(ConfigFile configFile, bool isBedrock)
        {
            return _data.ReadFromConfigFile(configFile, isBedrock);
        }

        /// <summary>
        /// Reads the contents of a managed file and attempts to serialize it into the corresponding class
        /// </summary>
        /// <param name="configFile">Managed file to read from</param>
        /// <param name="isBedrock">Bedrock or java</param>
        /// <returns>Serialized IServerObject</returns>
        public IEnumerable<IServerObject> GetObjectsFromConfigFile(ConfigFile configFile, bool isBedrock)
        {
            switch (configFile)
            {
                case ConfigFile.Ops:
                    return GetObjectsFromConfigFile<OppedPlayer>(configFile, isBedrock);
                case ConfigFile.BannedPlayers:
                    return GetObjectsFromConfigFile<BannedPlayer>(configFile, isBedrock);
                case ConfigFile.BannedIps:
                    return GetObjectsFromConfigFile<BannedIp>(configFile, isBedrock);
                case ConfigFile.WhitelistedPlayers:
                    return GetObjectsFromConfigFile<WhitelistedPlayer>(configFile, isBedrock);
            }
            // Returns null for any other config file value, unlike the generic reader, which
            // returns an empty sequence.
            return null;
        }

        #region Private section
        /// <summary>
        /// The type parameter has the same name as the interface and hides it here, so
        /// deserialization uses the concrete type passed in by the caller.
        /// </summary>
        private IEnumerable<T> GetObjectsFromConfigFile<T>(ConfigFile configFile, bool isBedrock)
        {
            try
            {
                string rawJson = _data.ReadFromConfigFile(configFile, isBedrock);
                if (string.IsNullOrEmpty(rawJson)) 
                    return Enumerable.Empty<T>();
                return JsonConvert.DeserializeObject<IEnumerable<T>>(rawJson);
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Failed to convert {configFile}. {ServerPath}", nameof(ModerationToolbox));
                // Malformed JSON is logged and treated as an empty list.
                return Enumerable.Empty<T>();
            }
        }

        private string ConvertServerObjectsToJson(IEnumerable<IServerObject> collection)
        {
            try
            {
                return JsonConvert.SerializeObject(collection, Formatting.Indented);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to convert to json. " + ServerPath, nameof(ModerationToolbox));
                return "";
            }
        }
        #endregion
    }
}
