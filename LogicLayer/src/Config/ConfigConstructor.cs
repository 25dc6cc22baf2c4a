/*
 * Turns the program's in-memory settings and servers into the data layer's stored config objects.
 * ConvertToAppConfig covers the global settings, web users, API keys and saved commands.
 * ConvertToServerConfig covers one server with its backup history, backup templates and scheduled
 * tasks. Enums whose Core and stored forms share member names go through ByName. Enums that differ
 * are mapped by switch expressions, which send every unlisted value to a fixed default. The small
 * public Convert methods hold those mappings and are reused by both builders.
 */
using Core;
using Core.Configuration;
using Core.Scheduling;
using Core.Scheduling.Scheduling;
using Core.Scheduling.Timings;
using Core.Servers;
using Core.WebApi;
using DataAccessLayer;
using DataAccessLayer.Configuration.Backup;
using DataAccessLayer.Configuration.Panel;
using DataAccessLayer.Configuration.Program;
using DataAccessLayer.Configuration.Server;
using DataAccessLayer.Configuration.Task;
using DataAccessLayer.Configuration.Task.Job;
using DataAccessLayer.Configuration.Task.Timing;
using ConfigPermissions = DataAccessLayer.Configuration.Program.ServerPermissions;
using ConfigServerTabOrder = DataAccessLayer.Configuration.Program.ServerTabOrder;
using ConfigStartupMethode = DataAccessLayer.Configuration.Server.ServerStartupMethode;
using ConfigKeepOnline = DataAccessLayer.Configuration.Server.ServerKeepOnlineSetting;
using ConfigPlayerRequirement = DataAccessLayer.Configuration.Task.TaskPlayerRequirement;
using ConfigServerAction = DataAccessLayer.Configuration.ServerAction;
using ConfigPanelTheme = DataAccessLayer.Configuration.Panel.PanelTheme;

namespace LogicLayer.Config;

/// <summary>
/// The way back of ConfigTranslator: builds the stored configs from the program's settings and
/// servers, so that saving and loading again gives the same values, except where the stored form
/// has no twin: ServerTabOrder.DateDescending is saved as CreationOrder and loads as DateAscending.
/// </summary>
public static class ConfigConstructor
{
    /// <summary>
    /// Users and keys are stored with their permission catalog and an empty v1 access list;
    /// temporary keys are not stored. Server types are left to the data layer, which keeps the
    /// ones it loaded.
    /// </summary>
    public static AppConfig ConvertToAppConfig(McssSettings settings, List<SavedCommand> savedCommands)
    {
        // Most settings are copied field for field. ServerTabsOrder maps NameDescending to
        // DscOrder and both date orders to CreationOrder; Custom and Running keep their names, and
        // every other value becomes AscOrder. The three ByName calls need matching member names,
        // or Enum.Parse throws and the whole conversion fails. Each web user must carry
        // PanelSettings, since its fields are read one by one. Passwords and API keys are copied
        // as held, with no transform here. A null permission catalog on a user or key is stored as
        // an empty one by ConvertCatalog.
        var config = new McssConfig
        {
            AutoResetConsole = settings.AutoResetConsole,
            AutoScrollConsole = settings.AutoScrollConsole,
            ChatMode = settings.ChatMode,
            DownloadPlayerHeads = settings.DownloadPlayerHeads,
            CollapseMainNavigation = settings.CollapseMainNavigation,
            DynamicGraphScaling = settings.DynamicGraphScaling,
            EnableAutoUpdates = settings.EnableAutoUpdates,
            DisplayIpAsIPv6 = settings.DisplayIpAsIPv6,
            EnableWebApi = settings.EnableWebApi,
            EnableWebPanel = settings.EnableWebPanel,
            EnableWebSsl = settings.EnableWebSsl,
            ShowWebPanelOnStartup = settings.ShowWebPanelOnStartup,
            HideWebApiIntroPage = settings.HideWebApiIntroPage,
            HideDuplicateLines = settings.HideDuplicateLines,
            HideIp = settings.HideIp,
            LoadPreviousConsole = settings.LoadPreviousConsole,
            LastUpdateCheck = settings.LastUpdateCheck,
            QueryPlayerHeadsByUsername = settings.QueryPlayerHeadsByUsername,
            RunOnStartup = settings.RunOnStartup,
            RunSilentlyOnStartup = settings.RunSilentlyOnStartup,
            ServerTabDisplayIcon = settings.ServerTabDisplayIcon,
            ServerTabDisplayOnlinePlayerCount = settings.ServerTabDisplayOnlinePlayerCount,
            ServerTabDisplayVersion = settings.ServerTabDisplayVersion,
            ServerTabDisplayStatus = settings.ServerTabDisplayStatus,
            ShowConsoleStartupHelp = settings.ShowConsoleStartupHelp,
            SuppresPingLogs = settings.SuppresPingLogs,
            SwitchToConsole = settings.SwitchToConsole,
            Telemetry = settings.Telemetry,
            UsePlayerHelmHeads = settings.UsePlayerHelmHeads,
            WrapConsole = settings.WrapConsole,
            ServerInactivityKillCounter = settings.ServerInactivityKillCounter,
            MaxTrackedConsoleLines = settings.MaxTrackedConsoleLines,
            ConsoleFont = settings.ConsoleFont,
            ConsoleFontColor = settings.ConsoleFontColor,
            CustomColors = settings.CustomColors,
            PreviousBackupLocation = settings.PreviousBackupLocation,
            DeleteOldBackupsThreshold = settings.DeleteOldBackupsThreshold,
            PreviousSelectServerFileLocation = settings.PreviousSelectServerFileLocation,
            RemoteAccessPort = settings.RemoteAccessPort,
            CustomZipFileFormat = settings.CustomZipFileFormat,
            GlobalJavaPathOverride = settings.GlobalJavaPathOverride,
            CertificateSecret = settings.CertificateSecret,
            ServerTelemetryGuid = settings.ServerTelemetryGuid,
            CustomServerTabsOrder = settings.CustomServerTabsOrder,
            PotentialInstalledJavaLocations = settings.PotentialInstalledJavaLocations,
            ConsoleTextEncoding = ByName<DataAccessLayer.Configuration.Program.ConsoleTextEncoding>(settings.ConsoleTextEncoding),
            GraphDisplayDuration = ByName<DataAccessLayer.Configuration.Program.GraphDisplayDuration>(settings.GraphDisplayDuration),
            McssClosePreference = ByName<DataAccessLayer.Configuration.Program.McssClosePreference>(settings.McssClosePreference),
            ServerTabsOrder = settings.ServerTabsOrder switch
            {
                Core.Servers.ServerTabOrder.NameDescending => ConfigServerTabOrder.DscOrder,
                Core.Servers.ServerTabOrder.DateAscending or Core.Servers.ServerTabOrder.DateDescending => ConfigServerTabOrder.CreationOrder,
                Core.Servers.ServerTabOrder.Custom => ConfigServerTabOrder.Custom,
                Core.Servers.ServerTabOrder.Running => ConfigServerTabOrder.Running,
                _ => ConfigServerTabOrder.AscOrder
            },
            WebUsers = settings.WebApiUsers.Select(u => new WebUserConfig
            {
                Identifier = u.Identifier,
                AvatarIdentifier = u.AvatarIdentifier,
                Username = u.Username,
                Password = u.Password,
                IsEnabled = u.IsEnabled,
                IsAdmin = u.IsAdmin,
                HasAccessToAllServers = u.HasAccessToAllServers,
                CreatedAt = u.CreatedAt,
                LastModifiedAt = u.LastModifiedAt,
                PanelSettings = new PanelSettingsConfig
                {
                    AmountOfConsoleLines = u.PanelSettings.AmountOfConsoleLines,
                    ConsoleRefreshRate = u.PanelSettings.ConsoleRefreshRate,
                    ServerRefreshRate = u.PanelSettings.ServerRefreshRate,
                    PanelTheme = ConvertPanelTheme(u.PanelSettings.PanelTheme),
                    EnableAutomaticConsoleScrolling = u.PanelSettings.EnableAutomaticConsoleScrolling,
                    EnableConsoleChatMode = u.PanelSettings.EnableConsoleChatMode,
                    EnableDebugging = u.PanelSettings.EnableDebugging,
                    LastModifiedAt = u.PanelSettings.LastModifiedAt
                },
                CustomServerAuthorizationCatalog = ConvertCatalog(u.CustomServerAuthorizationCatalog)
            }).ToList(),
            ApiKey = settings.ApiKeys.Select(k => new ApiKeyConfig
            {
                Key = k.Key,
                Name = k.Name,
                IsAdmin = k.IsAdmin,
                HasAccessToAllServers = k.HasAccessToAllServers,
                CreatedAt = k.CreatedAt,
                CustomServerAuthorizationCatalog = ConvertCatalog(k.CustomServerAuthorizationCatalog)
            }).ToList()
        };

        // Saved commands keep Name, Command and Color, in list order. savedCommands must not be
        // null, since Select runs on it directly.
        return new AppConfig
        {
            McssConfig = config,
            SavedCommands = savedCommands.Select(c => new SavedCommandConfig { Name = c.Name, Command = c.Command, Color = c.Color }).ToList()
        };
    }

    public static ServerConfig ConvertToServerConfig(IServer server)
    {
        // Only the BatFile startup method is stored as CommandPrompt; every other method becomes
        // Shell. AllocatedMemory copies the megabyte figure unchanged, and only the GB preference
        // sets the GigaByte suffix. KeepOnline maps Aggressive to Enabled and Elevated to
        // DisabledWithException; anything else becomes Disabled. SubServers is filled only for an
        // IProxyServer and is otherwise an empty list, never null. History rows and templates
        // always get Protocol Zip, and a template's Suspend becomes ShutdownServer. The lists
        // follow the enumeration order of each dictionary's Values.
        return new ServerConfig
        {
            ServerGuid = server.Guid,
            ServerTypeGuid = server.ServerType.ServerTypeGuid,
            Name = server.Name,
            Description = server.Description,
            CreationDate = server.CreationDate,
            AutoStartWithMcss = server.AutoStartWithMcss,
            ForceSaveOnStop = server.ForceSaveOnStop,
            AllocatedMemory = server.AllocatedMemoryInMegabytes,
            AllocatedMemorySuffix = server.PreferredMemoryPrefix == PreferredMemorySuffix.GB ? MemoryAllocationSuffix.GigaByte : MemoryAllocationSuffix.MegaByte,
            StartupLine = server.StartupLineTemplate,
            StartupMethode = server.StartupMethode == Core.Servers.ServerStartupMethode.BatFile ? ConfigStartupMethode.CommandPrompt : ConfigStartupMethode.Shell,
            StartupBatFilename = server.StartupBatFilename,
            ServerFileChecksum = server.ServerFileChecksum,
            ServerFileVersion = server.ServerFileVersion,
            JavaPathOverride = server.JavaPathOverride,
            KeepOnline = server.KeepOnline switch
            {
                Core.Servers.ServerKeepOnlineSetting.Aggressive => ConfigKeepOnline.Enabled,
                Core.Servers.ServerKeepOnlineSetting.Elevated => ConfigKeepOnline.DisabledWithException,
                _ => ConfigKeepOnline.Disabled
            },
            SubServers = (server as IProxyServer)?.SubServerGuids ?? new List<Guid>(),
            BackupConfig = new BackupConfig
            {
                BackupHistory = server.BackupHistory.Values.Select(h => new BackupHistoryRow
                {
                    Name = h.ProfileName,
                    Destination = h.JobReport.PathToDestinationFile,
                    LastRun = h.JobReport.CompletedAt,
                    LogMessage = h.JobReport.LogMessage,
                    Status = ByName<DataAccessLayer.Configuration.Backup.BackupStatus>(h.JobReport.Status),
                    Protocol = DataAccessLayer.Configuration.Backup.BackupProtocol.Zip
                }).ToList(),
                BackupTemplates = server.BackupTemplates.Values.Select(t => new BackupTemplate
                {
                    TemplateName = t.Name,
                    Identifier = t.Identifier,
                    Destination = t.Destination,
                    CompletedAt = t.CompletedAt,
                    ShutdownServer = t.Suspend,
                    DeleteOldBackups = t.DeleteOldBackups,
                    FileBlacklist = t.FileBlacklist,
                    FolderBlacklist = t.FolderBlacklist,
                    Compression = ByName<DataAccessLayer.Configuration.Backup.BackupCompression>(t.Compression),
                    Protocol = DataAccessLayer.Configuration.Backup.BackupProtocol.Zip,
                    LastStatus = ByName<DataAccessLayer.Configuration.Backup.BackupStatus>(t.LastStatus)
                }).ToList()
            },
            TaskConfig = new TaskConfig
            {
                ScheduledTasks = server.ScheduledTasks.Values.Select(t => new ScheduledTaskConfig
                {
                    Guid = t.TaskId,
                    Enabled = t.Enabled,
                    PlayerRequirement = ConvertPlayerRequirement(t.PlayerRequirement),
                    Name = t.Name,
                    Timing = ConvertTiming(t.Timing),
                    Job = ConvertJob(t.Job)
                }).ToList()
            }
        };
    }

    public static ConfigPlayerRequirement ConvertPlayerRequirement(Core.Scheduling.TaskPlayerRequirement requirement)
    {
        // Only Players and NoPlayers have their own stored values. Any other requirement is stored
        // as AlwaysRun.
        return requirement switch
        {
            Core.Scheduling.TaskPlayerRequirement.Players => ConfigPlayerRequirement.RunOnlyWhenPlayersAreOnline,
            Core.Scheduling.TaskPlayerRequirement.NoPlayers => ConfigPlayerRequirement.RunOnlyWhenNoPlayersAreOnline,
            _ => ConfigPlayerRequirement.AlwaysRun
        };
    }

    /// <summary>
    /// The stored themes have no System; it is stored as Neon, the theme an unknown one loads as.
    /// </summary>
    public static ConfigPanelTheme ConvertPanelTheme(Core.WebApi.PanelTheme theme)
    {
        // Only Brands and Gruvbox keep their own names. Every other value becomes Neon.
        return theme switch
        {
            Core.WebApi.PanelTheme.Brands => ConfigPanelTheme.Brands,
            Core.WebApi.PanelTheme.Gruvbox => ConfigPanelTheme.Gruvbox,
            _ => ConfigPanelTheme.Neon
        };
    }

    /// <summary>
    /// NoTiming is stored as no timing, which loads as NoTiming again.
    /// </summary>
    public static TaskTiming ConvertTiming(ITimeableTask timing)
    {
        // FixedTime keeps Repeat and stores Time as TimeSpan. SecondInterval keeps Repeat and
        // Interval. Any other timing, including null, matches the discard and gives null.
        return timing switch
        {
            FixedTime f => new FixedTimeTiming { Repeat = f.Repeat, TimeSpan = f.Time },
            SecondInterval i => new IntervalTiming { Repeat = i.Repeat, Interval = i.Interval },
            _ => null
        };
    }

    /// <summary>
    /// An EmptyJob is stored as no job; a Kill, which the stored actions don't have, as Stop.
    /// </summary>
    public static DataAccessLayer.Configuration.Task.Job.ScheduledJob ConvertJob(Core.Scheduling.Scheduling.ScheduledJob job)
    {
        // A CommandJob's commands are copied into a new list, so the stored job does not share the
        // Core collection. SendCommand becomes SendRawInput, and any action without its own arm
        // becomes Restart. Job types not listed, and a null job, give null.
        return job switch
        {
            Core.Scheduling.Scheduling.BackupJob b => new DataAccessLayer.Configuration.Task.Job.BackupJob { BackupIdentifier = b.BackupIdentifier },
            Core.Scheduling.Scheduling.CommandJob c => new DataAccessLayer.Configuration.Task.Job.CommandJob { Commands = c.Commands.ToList() },
            Core.Scheduling.Scheduling.ServerActionJob a => new DataAccessLayer.Configuration.Task.Job.ServerActionJob
            {
                Action = a.Action switch
                {
                    Core.ServerAction.Start => ConfigServerAction.Start,
                    Core.ServerAction.Stop or Core.ServerAction.Kill => ConfigServerAction.Stop,
                    Core.ServerAction.SendCommand => ConfigServerAction.SendRawInput,
                    _ => ConfigServerAction.Restart
                }
            },
            _ => null
        };
    }

    public static IDictionary<Guid, ConfigPermissions> ConvertCatalog(IDictionary<Guid, Core.WebApi.ServerPermissions> catalog)
    {
        // A null catalog becomes an empty dictionary, so every stored user and key gets a non-null
        // catalog. Server Guid keys are kept as they are, and each of the fifteen permission flags
        // is copied under the same name. The source is already a dictionary, so ToDictionary meets
        // no duplicate keys.
        return (catalog ?? new Dictionary<Guid, Core.WebApi.ServerPermissions>()).ToDictionary(p => p.Key, p => new ConfigPermissions
        {
            ViewStats = p.Value.ViewStats,
            ViewConsole = p.Value.ViewConsole,
            UseConsole = p.Value.UseConsole,
            UseServerActions = p.Value.UseServerActions,
            EditServer = p.Value.EditServer,
            ViewBackups = p.Value.ViewBackups,
            CreateBackup = p.Value.CreateBackup,
            EditBackup = p.Value.EditBackup,
            DeleteBackups = p.Value.DeleteBackups,
            TriggerBackup = p.Value.TriggerBackup,
            ViewSchedulerTasks = p.Value.ViewSchedulerTasks,
            CreateSchedulerTask = p.Value.CreateSchedulerTask,
            EditSchedulerTask = p.Value.EditSchedulerTask,
            DeleteSchedulerTasks = p.Value.DeleteSchedulerTasks,
            TriggerSchedulerTask = p.Value.TriggerSchedulerTask
        });
    }

    /// <summary>
    /// Maps between a Core enum and its stored twin of the same member names.
    /// </summary>
    private static TTarget ByName<TTarget>(Enum value) where TTarget : struct
    {
        // value.ToString() gives the member name, and Enum.Parse looks it up in TTarget, matching
        // case exactly. A name that TTarget lacks throws ArgumentException. A value with no name,
        // such as a cast number, turns into its digits, which Enum.Parse accepts as that same
        // number.
        return (TTarget)Enum.Parse(typeof(TTarget), value.ToString());
    }
}
