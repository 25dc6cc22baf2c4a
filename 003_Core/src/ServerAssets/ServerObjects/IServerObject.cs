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
    }
}
