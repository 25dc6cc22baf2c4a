using Newtonsoft.Json;

namespace Core.ServerAssets.ServerObjects
{
    /// <summary>
    /// An entry of one of the server's list files (ops, bans, whitelist), in that file's JSON
    /// layout.
    /// </summary>
    public interface IServerObject
    {
    }

    public class OppedPlayer : IServerObject
    {
        [JsonProperty("uuid")] public string Uuid { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("level")] public int Level { get; set; } = 4;
        [JsonProperty("bypassesPlayerLimit")] public bool BypassesPlayerLimit { get; set; }

        // A Bedrock server's permissions.json holds only these two, so an entry with a permission
        // is written without the Java fields.
        [JsonProperty("permission", NullValueHandling = NullValueHandling.Ignore)] public string Permission { get; set; }
        [JsonProperty("xuid", NullValueHandling = NullValueHandling.Ignore)] public string Xuid { get; set; }
        public bool ShouldSerializeUuid() => Permission == null;
        public bool ShouldSerializeName() => Permission == null;
        public bool ShouldSerializeLevel() => Permission == null;
        public bool ShouldSerializeBypassesPlayerLimit() => Permission == null;
    }

    public class BannedPlayer : IServerObject
    {
        [JsonProperty("uuid")] public string Uuid { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("created")] public string Created { get; set; }
        [JsonProperty("source")] public string Source { get; set; }
        [JsonProperty("expires")] public string Expires { get; set; }
        [JsonProperty("reason")] public string Reason { get; set; }
    }

    public class BannedIp : IServerObject
    {
        [JsonProperty("ip")] public string Ip { get; set; }
        [JsonProperty("created")] public string Created { get; set; }
        [JsonProperty("source")] public string Source { get; set; }
        [JsonProperty("expires")] public string Expires { get; set; }
        [JsonProperty("reason")] public string Reason { get; set; }
    }

    public class WhitelistedPlayer : IServerObject
    {
        [JsonProperty("uuid")] public string Uuid { get; set; }
        [JsonProperty("name")] public string Name { get; set; }

        // A Bedrock server's allowlist.json names players with these instead of a uuid.
        [JsonProperty("ignoresPlayerLimit", NullValueHandling = NullValueHandling.Ignore)] public bool? IgnoresPlayerLimit { get; set; }
        [JsonProperty("xuid", NullValueHandling = NullValueHandling.Ignore)] public string Xuid { get; set; }
        public bool ShouldSerializeUuid() => IgnoresPlayerLimit == null;
    }
}
