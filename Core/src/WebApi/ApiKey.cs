/*
 * Defines an API key with its access rights for each server, and the settings of the panel's
 * display.
 */
using System;
using System.Collections.Generic;

namespace Core.WebApi;

public class ApiKey
{
    public string Name { get; set; }
    /// <summary>
    /// Has a private setter, so the constructor that takes a key is the only shown way to set it.
    /// </summary>
    public string Key { get; private set; }
    public bool IsAdmin { get; set; }
    public bool HasAccessToAllServers { get; set; }
    public IDictionary<Guid, ServerPermissions> CustomServerAuthorizationCatalog { get; set; }
    public DateTime CreatedAt { get; set; }
    
    /// <summary>
    /// Stamps the creation time in UTC and starts with an empty catalog of permissions per server.
    /// The constructor that takes a key chains here, so every instance gets both.
    /// </summary>
    public ApiKey()
    {
        CreatedAt = DateTime.UtcNow;
        CustomServerAuthorizationCatalog = new Dictionary<Guid, ServerPermissions>();
    }

    public ApiKey(string key) : this()
    {
        Key = key;
    }
}

public class PanelSettings
{
    public PanelTheme PanelTheme { get; set; }

    public int ServerRefreshRate { get; set; }
    public int ConsoleRefreshRate { get; set; }
    public int AmountOfConsoleLines { get; set; }

    public bool EnableAutomaticConsoleScrolling { get; set; }

    public bool EnableConsoleChatMode { get; set; }
    
    public bool EnableDebugging { get; set; }

    public DateTime LastModifiedAt { get; set; }

    /// <summary>
    /// Only the theme gets a default here. The rates and line count start at 0, the flags at false
    /// and LastModifiedAt at default(DateTime).
    /// </summary>
    public PanelSettings()
    {
        PanelTheme = PanelTheme.System;
    }
}
