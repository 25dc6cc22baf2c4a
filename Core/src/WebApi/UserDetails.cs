using System;
using System.Collections.Generic;

namespace Core.WebApi;

/// <summary>
/// Account view without the password field. It shares the PanelSettings reference with the stored
/// account, while the catalog is the copy its creator hands in.
/// </summary>
public class UserDetails
{
    /// <summary>
    /// Unique Guid that describes a user
    /// </summary>
    public Guid Identifier { get; private set; }

    /// <summary>
    /// Unique Guid that points to a avatar file
    /// </summary>
    public Guid AvatarIdentifier { get; private set; }

    public string Username { get; set; }

    /// <summary>
    /// Controls if a user can login or not
    /// </summary>
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Controls if a user has global admin perms (controls also if a user can access
    /// the global settings page.
    /// If false is applied to an existing admin user, every other admin user remain untouched.
    /// If the last admin global user gets toggled to user role. The api will ensure that an admin user gets created
    /// with the default user data.
    /// </summary>
    public bool IsAdmin { get; set; }

    /// <summary>
    /// Controls if a user has access to all servers.
    /// Each server has default permissions that are returned if no defined permission can be found.
    /// If global user access is enabled, it overwites all other user or group permissions with the defaults.
    /// This setting does not apply to admins. Admins are always grated access to all servers and have no configurable permissions
    /// </summary>
    public bool HasAccessToAllServers { get; set; }

    /// <summary>
    /// Set, with the catalog, by the constructor from the stored account.
    /// </summary>
    public PanelSettings PanelSettings { get; set; }

    public Dictionary<Guid, ServerPermissions> CustomServerAuthorizationCatalog { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime LastModifiedAt { get; set; }

    public UserDetails(Guid identifier, Guid avatarIdentifier, string username, bool isEnabled, bool isAdmin,
        bool hasAccessToAllServers, PanelSettings panelSettings,
        Dictionary<Guid, ServerPermissions> customServerAuthorizationCatalog, DateTime createdAt,
        DateTime lastModifiedAt)
    {
        Identifier = identifier;
        AvatarIdentifier = avatarIdentifier;
        Username = username;
        IsEnabled = isEnabled;
        IsAdmin = isAdmin;
        HasAccessToAllServers = hasAccessToAllServers;
        PanelSettings = panelSettings;
        CustomServerAuthorizationCatalog = customServerAuthorizationCatalog;
        CreatedAt = createdAt;
        LastModifiedAt = lastModifiedAt;
    }
}
