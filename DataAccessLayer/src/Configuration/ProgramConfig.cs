/*
 * Defines the stored shapes of the program configuration: program settings, web users, API keys,
 * per-server permissions, saved commands, the panel settings kept with each user, and the enums
 * they use. All of them are plain serializable classes with no logic. Defaults come from property
 * initializers, which a JSON loader that constructs the object first keeps for any field the file
 * lacks. These enums are separate types from the same-named ones in Core, so values have to be
 * carried across by name or number; ConsoleTextEncoding lists the same members in the same order
 * in both places.
 */
using DataAccessLayer.Configuration.Panel;
using System.Drawing;

namespace DataAccessLayer.Configuration.Program
{
    /// <summary>
    /// The program's settings as stored; one field per setting of Core's McssSettings.
    /// </summary>
    public class McssConfig
    {
        public bool AutoResetConsole { get; set; }
        public bool AutoScrollConsole { get; set; } = true;
        public bool ChatMode { get; set; }
        public bool DownloadPlayerHeads { get; set; } = true;
        public bool CollapseMainNavigation { get; set; }
        public bool DynamicGraphScaling { get; set; } = true;
        public bool EnableAutoUpdates { get; set; }
        public bool DisplayIpAsIPv6 { get; set; }
        public bool EnableWebApi { get; set; } = true;
        public bool EnableWebPanel { get; set; }
        public bool EnableWebSsl { get; set; }
        public bool ShowWebPanelOnStartup { get; set; }
        public bool HideWebApiIntroPage { get; set; }
        public bool HideDuplicateLines { get; set; }
        public bool HideIp { get; set; }
        public bool LoadPreviousConsole { get; set; } = true;
        public DateTime LastUpdateCheck { get; set; }
        public bool QueryPlayerHeadsByUsername { get; set; }
        public bool RunOnStartup { get; set; }
        public bool RunSilentlyOnStartup { get; set; }
        public bool ServerTabDisplayIcon { get; set; } = true;
        public bool ServerTabDisplayOnlinePlayerCount { get; set; } = true;
        public bool ServerTabDisplayVersion { get; set; } = true;
        public bool ServerTabDisplayStatus { get; set; } = true;
        public bool ShowConsoleStartupHelp { get; set; } = true;
        public bool SuppresPingLogs { get; set; }
        public bool SwitchToConsole { get; set; } = true;
        public bool Telemetry { get; set; } = true;
        public bool UsePlayerHelmHeads { get; set; } = true;
        public bool WrapConsole { get; set; }
        /// <summary>
        /// Seconds before a stopping server is killed, with the same default of 30 as McssSettings,
        /// where -1 means never.
        /// </summary>
        public int ServerInactivityKillCounter { get; set; } = 30;
        public int MaxTrackedConsoleLines { get; set; } = 500;
        public string ConsoleFont { get; set; } = "Consolas";
        public string ConsoleFontColor { get; set; } = "#ffffff";
        public List<int> CustomColors { get; set; } = new();
        public string PreviousBackupLocation { get; set; } = "";
        public int DeleteOldBackupsThreshold { get; set; } = 5;
        public string PreviousSelectServerFileLocation { get; set; } = "";
        public ushort RemoteAccessPort { get; set; } = 25560;
        public string CustomZipFileFormat { get; set; } = "[backupname]_[unix]";
        public string GlobalJavaPathOverride { get; set; } = "";
        public string CertificateSecret { get; set; } = "";
        /// <summary>
        /// Because this is initialised with a fresh Guid, a file lacking this field gets a
        /// different id on every load until the value is saved.
        /// </summary>
        public Guid ServerTelemetryGuid { get; set; } = Guid.NewGuid();
        public List<Guid> CustomServerTabsOrder { get; set; } = new();
        public List<string> PotentialInstalledJavaLocations { get; set; } = new();
        public ConsoleTextEncoding ConsoleTextEncoding { get; set; } = ConsoleTextEncoding.UTF8;
        public GraphDisplayDuration GraphDisplayDuration { get; set; } = GraphDisplayDuration.FiveMinutes;
        public McssClosePreference McssClosePreference { get; set; } = McssClosePreference.ShuddownAllServers;
        /// <summary>
        /// This defaults to AscOrder, while McssSettings defaults to NameAscending of Core's
        /// ServerTabOrder.
        /// </summary>
        public ServerTabOrder ServerTabsOrder { get; set; } = ServerTabOrder.AscOrder;
        public List<WebUserConfig> WebUsers { get; set; } = new();
        /// <summary>
        /// API keys are stored under the singular name ApiKey.
        /// </summary>
        public List<ApiKeyConfig> ApiKey { get; set; } = new();
    }

    public class WebUserConfig
    {
        /// <summary>
        /// As with ServerTelemetryGuid, a user read from a file without this field gets a new
        /// random identifier each time.
        /// </summary>
        public Guid Identifier { get; set; } = Guid.NewGuid();
        public Guid AvatarIdentifier { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// BCrypt hash of the password.
        /// </summary>
        public string Password { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsAdmin { get; set; }
        public bool HasAccessToAllServers { get; set; }
        /// <summary>
        /// Both timestamps take the construction time in UTC; stored values replace them on load.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime LastModifiedAt { get; set; } = DateTime.UtcNow;
        public PanelSettingsConfig PanelSettings { get; set; } = new();
        /// <summary>
        /// Kept alongside CustomServerAuthorizationCatalog, which maps each server guid to a
        /// ServerPermissions; the dictionary holds at most one entry per server guid.
        /// </summary>
        public List<Guid> CustomServerAccessList_v1 { get; set; } = new();
        /// <summary>
        /// It is declared as IDictionary but created as a Dictionary, so indexing with a server
        /// guid that has no entry throws instead of returning a default.
        /// </summary>
        public IDictionary<Guid, ServerPermissions> CustomServerAuthorizationCatalog { get; set; } = new Dictionary<Guid, ServerPermissions>();
    }

    public class ApiKeyConfig
    {
        /// <summary>
        /// BCrypt hash of the key.
        /// </summary>
        public string Key { get; set; }
        public string Name { get; set; }
        public bool IsAdmin { get; set; }
        public bool HasAccessToAllServers { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Uses the same pair of access fields as WebUserConfig, with the same defaults.
        /// </summary>
        public List<Guid> CustomServerAccessList_v1 { get; set; } = new();
        public IDictionary<Guid, ServerPermissions> CustomServerAuthorizationCatalog { get; set; } = new Dictionary<Guid, ServerPermissions>();
    }

    /// <summary>
    /// Per-server rights of a user or key as stored; every flag defaults to true.
    /// </summary>
    public class ServerPermissions
    {
        /// <summary>
        /// Because every flag starts true, an entry made with new ServerPermissions() grants every
        /// right until flags are turned off.
        /// </summary>
        public bool ViewStats { get; set; } = true;
        public bool ViewConsole { get; set; } = true;
        public bool UseConsole { get; set; } = true;
        public bool UseServerActions { get; set; } = true;
        public bool EditServer { get; set; } = true;
        public bool ViewBackups { get; set; } = true;
        public bool CreateBackup { get; set; } = true;
        public bool EditBackup { get; set; } = true;
        public bool DeleteBackups { get; set; } = true;
        public bool TriggerBackup { get; set; } = true;
        public bool ViewSchedulerTasks { get; set; } = true;
        public bool CreateSchedulerTask { get; set; } = true;
        public bool EditSchedulerTask { get; set; } = true;
        public bool DeleteSchedulerTasks { get; set; } = true;
        public bool TriggerSchedulerTask { get; set; } = true;
    }

    public class SavedCommandConfig
    {
        public string Name { get; set; }
        public string Command { get; set; }
        /// <summary>
        /// This is a System.Drawing.Color, so the serializer's handling of Color decides how it is
        /// written to the file.
        /// </summary>
        public Color Color { get; set; }
    }

    /// <summary>
    /// Same members and order as Core's ConsoleTextEncoding, so the underlying numbers match: UTF8
    /// is 6 in both.
    /// </summary>
    public enum ConsoleTextEncoding
    {
        ASCII,
        BigEndianUnicode,
        Default,
        Unicode,
        UTF32,
        UTF7,
        UTF8
    }

    public enum GraphDisplayDuration
    {
        FiveMinutes,
        TenMinutes,
        FifteenMinutes,
        ThirthyMinutes,
        Infinity
    }

    public enum McssClosePreference
    {
        ShowDialog,
        ShuddownAllServers,
        KeepServersOnline
    }

    public enum ServerTabOrder
    {
        Running,
        Custom,
        AscOrder,
        DscOrder,
        CreationOrder
    }
}

namespace DataAccessLayer.Configuration.Panel
{
    public class PanelSettingsConfig
    {
        /// <summary>
        /// The three integers default to 0 and the booleans to false; only PanelTheme has an
        /// initializer, Neon.
        /// </summary>
        public int AmountOfConsoleLines { get; set; }
        public int ConsoleRefreshRate { get; set; }
        public int ServerRefreshRate { get; set; }
        public PanelTheme PanelTheme { get; set; } = PanelTheme.Neon;
        public bool EnableAutomaticConsoleScrolling { get; set; }
        public bool EnableConsoleChatMode { get; set; }
        public bool EnableDebugging { get; set; }
        /// <summary>
        /// It defaults to DateTime.MinValue, unlike the user's own LastModifiedAt, which takes the
        /// construction time.
        /// </summary>
        public DateTime LastModifiedAt { get; set; }
    }

    public enum PanelTheme
    {
        Brands,
        Gruvbox,
        Neon
    }
}

namespace DataAccessLayer.Configuration
{
    /// <summary>
    /// ServerActionJob in the task configuration uses this as the action a scheduled job performs.
    /// </summary>
    public enum ServerAction
    {
        Restart,
        Start,
        Stop,
        SendRawInput
    }
}
