/*
 * Holds a build's identifier, version, revision, size and checksum as read from JSON by
 * Newtonsoft.Json. It also keeps a cache timestamp in Unix seconds, which decides whether the
 * cached record is stale.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Core.Update;

public class BuildInfo
{
    [JsonProperty("identifier")] public string Identifier { get; set; }

    [JsonProperty("version")] public string Version { get; set; }

    [JsonProperty("rev")] public int Rev { get; set; }

    [JsonProperty("size")] public int Size { get; set; }

    [JsonProperty("checksum")] public string Checksum { get; set; }

    [JsonProperty("cacheTimestamp")] public long UnixCacheTimestamp { get; set; }

    public BuildInfo()
    {
    }

    public BuildInfo(string identifier, string version, int rev, int size, string checksum, long unixTimeStamp)
    {
        Identifier = identifier;
        Version = version;
        Rev = rev;
        Size = size;
        Checksum = checksum;
        UnixCacheTimestamp = unixTimeStamp;
    }

    /// <summary>
    /// The size in bytes is divided by 1,048,576 and rounded to one decimal: 1,500,000 gives 1.43,
    /// shown as 1.4.
    /// </summary>
    public double SizeRounded => Math.Round(Size / (double)(1024 * 1024), 1);

    [SuppressMessage("ReSharper", "InvertIf")]
    public bool IsCacheExpiredOrMissing()
    {
        try
        {
            var unixCacheDate = DateTimeOffset.FromUnixTimeSeconds(UnixCacheTimestamp).UtcDateTime;
            var diff = DateTime.UtcNow - unixCacheDate;
            // A record older than two hours counts as expired. A zero timestamp reads as 1970 and
            // is expired, while a timestamp ahead of the clock gives a negative span and is not.
            return diff.TotalHours > 2;
        }
        catch (Exception ex)
        {
            // A timestamp outside DateTimeOffset's range makes FromUnixTimeSeconds throw, and the
            // record is then treated as expired.
            Logging.Logger.Error(ex, "Failed to calculate cache expiration.", nameof(IsCacheExpiredOrMissing));
            return true;
        }
    }
}
