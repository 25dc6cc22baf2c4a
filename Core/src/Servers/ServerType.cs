/*
 * Describes each kind of server the program can manage: which features it has (mods, plugins,
 * players, a properties file), where its files sit relative to the server folder, and which file
 * extension its executable uses. It also holds the regular expressions that recognise player
 * joins, leaves and a finished startup in console output. DefaultListOfServerTypes builds a fresh
 * built-in catalogue of ten types on every call, and DefaultServerType takes that list's first
 * entry. Every property except ServerStartupFlags has a private setter, so values are set through
 * the full constructor or through object initializers inside this class.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Core.Servers;

/// <summary>
/// Holds data only: nothing in this class reads the paths or runs the patterns, so their meaning
/// depends on the code that consumes them.
/// </summary>
public class ServerType
{
    /// <summary>
    /// The built-in entries use hard-coded GUIDs, so two separately built lists agree on this value
    /// even though their objects differ. Compare types by this value, not by reference.
    /// </summary>
    public Guid ServerTypeGuid { get; private set; }
    /// <summary>
    /// The feature flags are independent of the folder paths below. For example, Vanilla has
    /// HasPlugins false but still names "\\plugins" as its plugin folder, so check the flag before
    /// relying on the path.
    /// </summary>
    public bool HasMods { get; private set; }
    /// <summary>
    /// False for the two proxy entries, BungeeCord and Waterfall, which also leave both player
    /// patterns empty.
    /// </summary>
    public bool HasPlayers { get; private set; }
    public bool HasPlugins { get; private set; }
    public bool HasServerProperties { get; private set; }
    /// <summary>
    /// Every built-in entry sets this to true; the parameterless constructor leaves it false.
    /// </summary>
    public bool IsOfficial { get; private set; }
    public string Description { get; private set; }
    public string DisplayName { get; private set; }
    public string Name { get; private set; }
    /// <summary>
    /// These paths begin with a backslash, and a bare "\\" stands for the server folder itself;
    /// Forge's mod folder, for example, is "\\mods". The settings file, by contrast, is stored as a
    /// bare name such as "server.properties" with no leading separator.
    /// </summary>
    public string RelativeLocationToModFolder { get; private set; }
    public string RelativeLocationToPluginFolder { get; private set; }
    /// <summary>
    /// Every built-in entry sets this to "\\", the server folder itself.
    /// </summary>
    public string RelativeLocationToServerFile { get; private set; }
    public string RelativeLocationToSettingsFile { get; private set; }
    /// <summary>
    /// The constructor fills this from its serverFileExtension parameter. All built-in entries use
    /// ".jar" except Bedrock, which uses ".exe".
    /// </summary>
    public string FileExtension { get; private set; }
    public string PlayerJoinRegex { get; private set; }
    /// <summary>
    /// Has two alternatives joined by "|": "name left the game" or "name lost connection:", with
    /// the same 2 to 16 character name rule as the join pattern.
    /// </summary>
    public string PlayerLeaveRegex { get; private set; }
    /// <summary>
    /// Unlike the other properties, this has a public setter, so the list can be replaced or edited
    /// after construction. It holds one or more startup patterns; Bedrock's entry has two.
    /// </summary>
    public List<string> ServerStartupFlags { get; set; }

    /// <summary>
    /// Leaves every other property at its default (empty GUID, false flags, null strings) but
    /// assigns an empty list, so ServerStartupFlags is not null after this constructor.
    /// </summary>
    public ServerType()
    {
        this.ServerStartupFlags = new List<string>();
    }

    /// <summary>
    /// Copies each argument across without validation. The flags list is stored as the same
    /// reference the caller passed, so later changes through either reference are seen by both, and
    /// a null argument stays null.
    /// </summary>
    public ServerType(Guid serverTypeGuid, bool hasMods, bool hasPlayers, bool hasPlugins, bool hasServerProperties, bool isOfficial, string description, string displayName, string name, string relativeLocationToModFolder, string relativeLocationToPluginFolder, string relativeLocationToServerFile, string relativeLocationToSettingsFile, string serverFileExtension, string playerJoinRegex, string playerLeaveRegex, List<string> serverStartupFlags)
    {
        this.ServerTypeGuid = serverTypeGuid;
        this.HasMods = hasMods;
        this.HasPlayers = hasPlayers;
        this.HasPlugins = hasPlugins;
        this.HasServerProperties = hasServerProperties;
        this.IsOfficial = isOfficial;
        this.Description = description;
        this.DisplayName = displayName;
        this.Name = name;
        this.RelativeLocationToModFolder = relativeLocationToModFolder;
        this.RelativeLocationToPluginFolder = relativeLocationToPluginFolder;
        this.RelativeLocationToServerFile = relativeLocationToServerFile;
        this.RelativeLocationToSettingsFile = relativeLocationToSettingsFile;
        this.FileExtension = serverFileExtension;
        this.PlayerJoinRegex = playerJoinRegex;
        this.PlayerLeaveRegex = playerLeaveRegex;
        this.ServerStartupFlags = serverStartupFlags;
    }

    /// <summary>
    /// Builds the whole ten-entry list on every read and returns its first item, Vanilla. Each read
    /// therefore yields a new object, and changes to one (for example to its ServerStartupFlags) do
    /// not reach the next read.
    /// </summary>
    public static ServerType DefaultServerType
    {
        get
        {
            // Index 0 is the default, so reordering the list changes which type this property
            // returns.
            return DefaultListOfServerTypes()[0];
        }
    }

    /// <summary>
    /// Returns a newly allocated list on each call, so a caller may add, remove or reorder entries
    /// without affecting other callers. The entries share most values. The differences are the
    /// plugin folder and HasPlugins for Craftbukkit, Spigot, Paper and Purpur; the "\\mods" folder
    /// and HasMods for Forge and Fabric; "config.yml", empty player patterns and a "listening on"
    /// startup pattern for the proxies; and the ".exe" extension plus a second startup pattern for
    /// Bedrock.
    /// </summary>
    public static List<ServerType> DefaultListOfServerTypes()
    {
        // The main startup pattern is all lower case, with escaped parentheses matching literal
        // "(" and ")". For example, "info] done (3.2s)! for help, type" matches, but the same text
        // with capital letters only matches if case is ignored or the line is lowered first.
        return new List<ServerType>
        {
            new ServerType(){
                // The GUID strings are fixed, so each call parses the same value. Editing one
                // makes the entry a different type for any code that matches on ServerTypeGuid.
                ServerTypeGuid = Guid.Parse("349bf6c7-2d19-4e42-bcee-592fa862bcee"),
                HasMods = false,
                HasPlayers = true,
                HasPlugins = false,
                HasServerProperties = true,
                IsOfficial = true,
                Description = "The basic Vanilla experience without plugins.",
                DisplayName = "Vanilla",
                Name = "vanilla",
                RelativeLocationToModFolder = "\\",
                RelativeLocationToPluginFolder = "\\plugins",
                RelativeLocationToServerFile = "\\",
                RelativeLocationToSettingsFile = "server.properties",
                FileExtension = ".jar",
                PlayerJoinRegex = "\\w{2,16}\\[\\/.+ logged in with",
                PlayerLeaveRegex = "\\w{2,16} left the game|\\w{2,16} lost connection:",
                ServerStartupFlags = new List<string> { "info.*done \\(.*\\)! for help, type" }
            }, new ServerType(){
                ServerTypeGuid = Guid.Parse("afa8b9d6-592d-4016-9dd7-eed4185ca8b8"),
                HasMods = false,
                HasPlayers = true,
                HasPlugins = true,
                HasServerProperties = true,
                IsOfficial = true,
                Description = "Extends the Vanilla experience with plugins and other functionality.",
                DisplayName = "Craftbukkit",
                Name = "craftbukkit",
                RelativeLocationToModFolder = "\\",
                RelativeLocationToPluginFolder = "\\plugins",
                RelativeLocationToServerFile = "\\",
                RelativeLocationToSettingsFile = "server.properties",
                FileExtension = ".jar",
                PlayerJoinRegex = "\\w{2,16}\\[\\/.+ logged in with",
                PlayerLeaveRegex = "\\w{2,16} left the game|\\w{2,16} lost connection:",
                ServerStartupFlags = new List<string> { "info.*done \\(.*\\)! for help, type" }
            }, new ServerType(){
                ServerTypeGuid = Guid.Parse("de188054-f3ac-472d-81d6-c57f0412bfa6"),
                HasMods = false,
                HasPlayers = true,
                HasPlugins = true,
                HasServerProperties = true,
                IsOfficial = true,
                Description = "Most used modded Minecraft server software based on CraftBukkit.",
                DisplayName = "Spigot",
                Name = "spigot",
                RelativeLocationToModFolder = "\\",
                RelativeLocationToPluginFolder = "\\plugins",
                RelativeLocationToServerFile = "\\",
                RelativeLocationToSettingsFile = "server.properties",
                FileExtension = ".jar",
                PlayerJoinRegex = "\\w{2,16}\\[\\/.+ logged in with",
                PlayerLeaveRegex = "\\w{2,16} left the game|\\w{2,16} lost connection:",
                ServerStartupFlags = new List<string> { "info.*done \\(.*\\)! for help, type" }
            }, new ServerType(){
                ServerTypeGuid = Guid.Parse("f738fb40-223e-4010-bd07-af4caabdf3dd"),
                HasMods = false,
                HasPlayers = true,
                HasPlugins = true,
                HasServerProperties = true,
                IsOfficial = true,
                Description = "High performance fork of Spigot with many features and performance improvements.",
                DisplayName = "Paper",
                Name = "paper",
                RelativeLocationToModFolder = "\\",
                RelativeLocationToPluginFolder = "\\plugins",
                RelativeLocationToServerFile = "\\",
                RelativeLocationToSettingsFile = "server.properties",
                FileExtension = ".jar",
                PlayerJoinRegex = "\\w{2,16}\\[\\/.+ logged in with",
                PlayerLeaveRegex = "\\w{2,16} left the game|\\w{2,16} lost connection:",
                ServerStartupFlags = new List<string> { "info.*done \\(.*\\)! for help, type" }
            }, new ServerType(){
                ServerTypeGuid = Guid.Parse("1a1bb7be-219f-4dc8-9a6a-4a10dc725391"),
                HasMods = false,
                HasPlayers = false,
                HasPlugins = false,
                HasServerProperties = false,
                IsOfficial = true,
                Description = "Efficiently proxies and maintains connections and transport between multiple servers.",
                DisplayName = "BungeeCord",
                Name = "bungeecord",
                RelativeLocationToModFolder = "\\",
                RelativeLocationToPluginFolder = "\\",
                RelativeLocationToServerFile = "\\",
                RelativeLocationToSettingsFile = "config.yml",
                FileExtension = ".jar",
                PlayerJoinRegex = "",
                PlayerLeaveRegex = "",
                ServerStartupFlags = new List<string> { "listening on \\/.*:.*" }
            }, new ServerType(){
                ServerTypeGuid = Guid.Parse("f49ad4bf-7900-45a4-940b-c97468fbba1f"),
                HasMods = false,
                HasPlayers = false,
                HasPlugins = false,
                HasServerProperties = false,
                IsOfficial = true,
                Description = "Like BungeeCord but with more features and improved performance.",
                DisplayName = "Waterfall",
                Name = "waterfall",
                RelativeLocationToModFolder = "\\",
                RelativeLocationToPluginFolder = "\\",
                RelativeLocationToServerFile = "\\",
                RelativeLocationToSettingsFile = "config.yml",
                FileExtension = ".jar",
                PlayerJoinRegex = "",
                PlayerLeaveRegex = "",
                ServerStartupFlags = new List<string> { "listening on \\/.*:.*" }
            }, new ServerType(){
                ServerTypeGuid = Guid.Parse("8e3aecd7-b81b-4827-a3e2-93a701cdd3b4"),
                HasMods = true,
                HasPlayers = true,
                HasPlugins = false,
                HasServerProperties = true,
                IsOfficial = true,
                Description = "Drastically change the way how Minecraft looks and feels with mods.",
                DisplayName = "Forge",
                Name = "forge",
                RelativeLocationToModFolder = "\\mods",
                RelativeLocationToPluginFolder = "\\",
                RelativeLocationToServerFile = "\\",
                RelativeLocationToSettingsFile = "server.properties",
                FileExtension = ".jar",
                PlayerJoinRegex = "\\w{2,16}\\[\\/.+ logged in with",
                PlayerLeaveRegex = "\\w{2,16} left the game|\\w{2,16} lost connection:",
                ServerStartupFlags = new List<string> { "info.*done \\(.*\\)! for help, type" }
            }, new ServerType(){
                ServerTypeGuid = Guid.Parse("c45acfcf-b4a1-4733-aab0-f78e1091ae16"),
                HasMods = true,
                HasPlayers = true,
                HasPlugins = false,
                HasServerProperties = true,
                IsOfficial = true,
                Description = "Fabric is a lightweight, experimental modding toolchain for Minecraft.",
                DisplayName = "Fabric",
                Name = "fabric",
                RelativeLocationToModFolder = "\\mods",
                RelativeLocationToPluginFolder = "\\",
                RelativeLocationToServerFile = "\\",
                RelativeLocationToSettingsFile = "server.properties",
                FileExtension = ".jar",
                PlayerJoinRegex = "\\w{2,16}\\[\\/.+ logged in with",
                PlayerLeaveRegex = "\\w{2,16} left the game|\\w{2,16} lost connection:",
                ServerStartupFlags = new List<string> { "info.*done \\(.*\\)! for help, type" }
            }, new ServerType(){
                ServerTypeGuid = Guid.Parse("87c2620f-48a0-47e6-97c1-ff5fbbc128f3"),
                HasMods = false,
                HasPlayers = true,
                HasPlugins = false,
                HasServerProperties = true,
                IsOfficial = true,
                Description = "Multi-platform versions of Minecraft for Mobile, Console & Other.",
                DisplayName = "Bedrock",
                Name = "bedrock",
                RelativeLocationToModFolder = "\\",
                RelativeLocationToPluginFolder = "\\",
                RelativeLocationToServerFile = "\\",
                RelativeLocationToSettingsFile = "server.properties",
                FileExtension = ".exe",
                PlayerJoinRegex = "info].*player connected:",
                PlayerLeaveRegex = "info].*player disconnected:",
                ServerStartupFlags = new List<string> { "info.*done \\(.*\\)! for help, type", "info].*server started." }
            }, new ServerType(){
                ServerTypeGuid = Guid.Parse("984ed3d3-636d-4535-82b2-7c1048782c64"),
                HasMods = false,
                HasPlayers = true,
                HasPlugins = true,
                HasServerProperties = true,
                IsOfficial = true,
                Description = "Purpur is a drop-in replacement for Paper servers designed for configurability and new, fun, exciting gameplay features.",
                DisplayName = "Purpur",
                Name = "purpur",
                RelativeLocationToModFolder = "\\",
                RelativeLocationToPluginFolder = "\\plugins",
                RelativeLocationToServerFile = "\\",
                RelativeLocationToSettingsFile = "server.properties",
                FileExtension = ".jar",
                PlayerJoinRegex = "\\w{2,16}\\[\\/.+ logged in with",
                PlayerLeaveRegex = "\\w{2,16} left the game|\\w{2,16} lost connection:",
                ServerStartupFlags = new List<string> { "info.*done \\(.*\\)! for help, type" }
            }
        };
    }
}
