/*
 * Defines the stored shape of one server's configuration with its backup and scheduled-task
 * settings, the shape of a custom server type, and their enums. Every class is a plain property
 * bag. Collections start empty and the nested BackupConfig and TaskConfig start as new instances,
 * so a fresh ServerConfig has no null lists.
 */
using DataAccessLayer.Configuration.Backup;
using DataAccessLayer.Configuration.Task;

namespace DataAccessLayer.Configuration.Server
{
    /// <summary>
    /// The content of servers/&lt;folder&gt;/mcss_server_config.json.
    /// </summary>
    public class ServerConfig
    {
        /// <summary>
        /// It has no initializer, so it stays Guid.Empty until assigned; the same holds for
        /// ServerTypeGuid and for the guids in ServerTypeConfig and BackupTemplate.
        /// </summary>
        public Guid ServerGuid { get; set; }
        public Guid ServerTypeGuid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime CreationDate { get; set; }
        public bool AutoStartWithMcss { get; set; }
        public bool ForceSaveOnStop { get; set; }
        /// <summary>
        /// The amount is counted in the unit named by AllocatedMemorySuffix; a fresh object has 0
        /// with the enum's first member, MegaByte.
        /// </summary>
        public int AllocatedMemory { get; set; }
        public MemoryAllocationSuffix AllocatedMemorySuffix { get; set; }
        /// <summary>
        /// "{0}" stands for the server type's name.
        /// </summary>
        public string StartupLine { get; set; }
        /// <summary>
        /// Shell by default; StartupBatFilename names the file used when this is CommandPrompt.
        /// </summary>
        public ServerStartupMethode StartupMethode { get; set; } = ServerStartupMethode.Shell;
        public string StartupBatFilename { get; set; }
        public string ServerFileChecksum { get; set; }
        public string ServerFileVersion { get; set; }
        public string JavaPathOverride { get; set; }
        /// <summary>
        /// KeepOnline defaults to Disabled, the enum's first member.
        /// </summary>
        public ServerKeepOnlineSetting KeepOnline { get; set; }
        public List<Guid> SubServers { get; set; } = new();
        public BackupConfig BackupConfig { get; set; } = new();
        public TaskConfig TaskConfig { get; set; } = new();
    }

    /// <summary>
    /// A server type added to the built-in ones.
    /// </summary>
    public class ServerTypeConfig
    {
        public Guid ServerTypeGuid { get; set; }
        public bool HasMods { get; set; }
        public bool HasPlayers { get; set; }
        public bool HasPlugins { get; set; }
        public bool HasServerProperties { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public string RelativeLocationToModFolder { get; set; }
        public string RelativeLocationToPluginFolder { get; set; }
        /// <summary>
        /// The relative locations are plain strings; none of them is checked or combined with a
        /// folder here.
        /// </summary>
        public string RelativeLocationToServerFile { get; set; }
        public string RelativeLocationToSettingsFile { get; set; }
        public string ServerFileExtension { get; set; }
        /// <summary>
        /// Both regex properties hold pattern text only; nothing here checks that it compiles as a
        /// regular expression.
        /// </summary>
        public string PlayerJoinRegex { get; set; }
        public string PlayerLeaveRegex { get; set; }
        public List<string> ServerStartupFlags { get; set; } = new();
    }

    public enum MemoryAllocationSuffix
    {
        MegaByte,
        GigaByte
    }

    /// <summary>
    /// CommandPrompt runs a .bat file through cmd.exe; Shell runs the startup line.
    /// </summary>
    public enum ServerStartupMethode
    {
        CommandPrompt,
        Shell
    }

    public enum ServerKeepOnlineSetting
    {
        Disabled,
        Enabled,
        DisabledWithException
    }
}

namespace DataAccessLayer.Configuration.Backup
{
    public class BackupConfig
    {
        public List<BackupHistoryRow> BackupHistory { get; set; } = new();
        public List<BackupTemplate> BackupTemplates { get; set; } = new();
    }

    public class BackupHistoryRow
    {
        public string Name { get; set; }
        public string Destination { get; set; }
        public DateTime LastRun { get; set; }
        public string LogMessage { get; set; }
        public BackupStatus Status { get; set; }
        public BackupProtocol Protocol { get; set; }
    }

    public class BackupTemplate
    {
        public string TemplateName { get; set; }
        public Guid Identifier { get; set; }
        public string Destination { get; set; }
        public DateTime CompletedAt { get; set; }
        public bool ShutdownServer { get; set; }
        public bool DeleteOldBackups { get; set; }
        /// <summary>
        /// Both blacklists start empty, and Compression defaults to None, the first member.
        /// </summary>
        public List<string> FileBlacklist { get; set; } = new();
        public List<string> FolderBlacklist { get; set; } = new();
        public BackupCompression Compression { get; set; }
        public BackupProtocol Protocol { get; set; }
        /// <summary>
        /// LastStatus defaults to InProgress, the first member of BackupStatus, until it is set.
        /// </summary>
        public BackupStatus LastStatus { get; set; }
    }

    public enum BackupStatus
    {
        InProgress,
        Completed,
        Failed,
        ABORTED,
        Unknown
    }

    /// <summary>
    /// Zip is the only protocol, so every history row and template defaults to it.
    /// </summary>
    public enum BackupProtocol
    {
        Zip
    }

    public enum BackupCompression
    {
        None,
        Fast,
        Optimal
    }
}
