using System;
using System.Collections.Generic;

namespace Core.WebApi;

/// <summary>
/// Describes a user account
/// </summary>
public class UserCredential
{
    /// <summary>
    /// Unique Guid that describes a user
    /// </summary>
    public Guid Identifier { get; private set; }

    /// <summary>
    /// Unique Guid that points to a avatar file
    /// </summary>
    public Guid AvatarIdentifier { get; set; }

    /// <summary>
    /// The username, used to login
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// The password of the user
    /// </summary>
    public string Password { get; set; }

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
    /// Settings that are configurable in the user panel
    /// </summary>
    public PanelSettings PanelSettings { get; set; }

    /// <summary>
    /// Dictionary that represents custom server access permissions for a user
    /// If a user has permission like viewStats = false for example but HasAccessToAllservers is true
    /// The permissions in HasAccessToAllServers have priority and overrides the custom dictionary since
    /// this is simpler to implement. 
    /// </summary>
    public IDictionary<Guid, ServerPermissions> CustomServerAuthorizationCatalog { get; set; }

    /// <summary>
    /// Represents the creation of the user
    /// </summary>
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// Indicates the last modification done to the user
    /// </summary>
    public DateTime LastModifiedAt { get; set; }

    /// <summary>
    /// A new account gets a fresh Guid and an empty permission catalog. Both timestamps share one
    /// UtcNow reading, so CreatedAt equals LastModifiedAt.
    /// </summary>
    public UserCredential()
    {
        var now = DateTime.UtcNow;

        Identifier = Guid.NewGuid();
        PanelSettings = new PanelSettings();
        CreatedAt = now;
        // Starts empty rather than null, so lookups never need a null check.
        CustomServerAuthorizationCatalog = new Dictionary<Guid, ServerPermissions>();
        LastModifiedAt = now;
    }

    /// <summary>
    /// Runs the parameterless constructor first, then replaces the generated Guid with the given
    /// one.
    /// </summary>
    public UserCredential(Guid userId) : this()
    {
        Identifier = userId;
    }
}
