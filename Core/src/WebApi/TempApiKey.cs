using System;

namespace Core.WebApi;

/// <summary>
/// API key kept in memory and tied to one user through BelongsToUserId.
/// </summary>
public class TempApiKey : ApiKey
{
    /// <summary>
    /// The guid of the user, that belongs to the key
    /// </summary>
    public Guid BelongsToUserId { get; set; }

    /// <summary>
    /// Temp apiKey that is memory stored
    /// </summary>
    /// <param name="key"></param>
    public TempApiKey(string key) : base(key)
    {
    }
}
