/*
 * Converts stored configuration objects from the data-access layer into the Core runtime objects.
 * It covers program settings with their web users and API keys, saved commands, server types, and
 * one server's own fields, backup history, backup templates and scheduled tasks. The public
 * Translate methods copy plain values directly. They route every enum and every polymorphic timing
 * or job through the getters in the Enum Getters region, which map one layer's members onto the
 * other's by case and fall back to a fixed member for anything unlisted. Member names often differ
 * between the layers (CommandPrompt becomes BatFile, AscOrder becomes NameAscending), so nothing
 * is matched by name or numeric value. TranslateServerConfig fills in an existing server rather
 * than creating one, and it needs that server's ServerType set beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Backup;
using Core.Configuration;
using Core.Scheduling;
using Core.Scheduling.Scheduling;
using Core.Scheduling.Timings;
using Core.Servers;
using Core.Servers.Console;
using Core.Servers.Implementation;
using Core.WebApi;
using DataAccessLayer.Configuration.Program;
using DataAccessLayer.Configuration.Server;
using ConsoleTextEncoding = DataAccessLayer.Configuration.Program.ConsoleTextEncoding;
using GraphDisplayDuration = DataAccessLayer.Configuration.Program.GraphDisplayDuration;
using McssClosePreference = DataAccessLayer.Configuration.Program.McssClosePreference;
using ServerTabOrder = DataAccessLayer.Configuration.Program.ServerTabOrder;
using ServerStartupMethode = DataAccessLayer.Configuration.Server.ServerStartupMethode;
using BackupStatus = DataAccessLayer.Configuration.Backup.BackupStatus;
using BackupProtocol = DataAccessLayer.Configuration.Backup.BackupProtocol;
using UserCredential = Core.WebApi.UserCredential;
using ApiKey = Core.WebApi.ApiKey;
using ServerPermissions = Core.WebApi.ServerPermissions;
using ServerKeepOnlineSetting = Core.Servers.ServerKeepOnlineSetting;

namespace LogicLayer.Config;

/// <summary>
/// Holds no fields, so each method works only from its arguments. The exceptions are
/// TranslateServerConfig, which writes onto the server it is given, and the template loop there,
/// which also rewrites a status inside the config it reads.
/// </summary>
public static class ConfigTranslator
{
    /// <summary>
    /// Builds a new McssSettings in three stages: plain values through the initializer, four enums
    /// by switch, then one UserCredential per stored web user and one ApiKey per stored key. The
    /// users and keys are appended to the WebApiUsers and ApiKeys collections, so those collections
    /// must already exist on a fresh McssSettings.
    /// </summary>
    public static McssSettings TranslateSettingsConfig(McssConfig config)
    {
        // No value is checked or clamped on the way through; ranges such as
        // MaxTrackedConsoleLines, DeleteOldBackupsThreshold or RemoteAccessPort reach the settings
        // exactly as stored.
        var settings = new McssSettings
        {
            AutoResetConsole = config.AutoResetConsole,
            AutoScrollConsole = config.AutoScrollConsole,
            ChatMode = config.ChatMode,
            DownloadPlayerHeads = config.DownloadPlayerHeads,
            CollapseMainNavigation = config.CollapseMainNavigation,
            DynamicGraphScaling = config.DynamicGraphScaling,
            EnableAutoUpdates = config.EnableAutoUpdates,
            DisplayIpAsIPv6 = config.DisplayIpAsIPv6,
            EnableWebApi = config.EnableWebApi,
            EnableWebPanel = config.EnableWebPanel,
            EnableWebSsl = config.EnableWebSsl,
            ShowWebPanelOnStartup = config.ShowWebPanelOnStartup,
            HideWebApiIntroPage = config.HideWebApiIntroPage,
            HideDuplicateLines = config.HideDuplicateLines,
            HideIp = config.HideIp,
            LoadPreviousConsole = config.LoadPreviousConsole,
            LastUpdateCheck = config.LastUpdateCheck,
            QueryPlayerHeadsByUsername = config.QueryPlayerHeadsByUsername,
            RunOnStartup = config.RunOnStartup,
            RunSilentlyOnStartup = config.RunSilentlyOnStartup,
            ServerTabDisplayIcon = config.ServerTabDisplayIcon,
            ServerTabDisplayOnlinePlayerCount = config.ServerTabDisplayOnlinePlayerCount,
            ServerTabDisplayVersion = config.ServerTabDisplayVersion,
            ServerTabDisplayStatus = config.ServerTabDisplayStatus,
            ShowConsoleStartupHelp = config.ShowConsoleStartupHelp,
            SuppresPingLogs = config.SuppresPingLogs,
            SwitchToConsole = config.SwitchToConsole,
            Telemetry = config.Telemetry,
            UsePlayerHelmHeads = config.UsePlayerHelmHeads,
            WrapConsole = config.WrapConsole,
            ServerInactivityKillCounter = config.ServerInactivityKillCounter,
            MaxTrackedConsoleLines = config.MaxTrackedConsoleLines,
            ConsoleFont = config.ConsoleFont,
            ConsoleFontColor = config.ConsoleFontColor,
            CustomColors = config.CustomColors,
            PreviousBackupLocation = config.PreviousBackupLocation,
            DeleteOldBackupsThreshold = config.DeleteOldBackupsThreshold,
            PreviousSelectServerFileLocation = config.PreviousSelectServerFileLocation,
            RemoteAccessPort = config.RemoteAccessPort,
            CustomZipFileFormat = config.CustomZipFileFormat,
            GlobalJavaPathOverride = config.GlobalJavaPathOverride,
            CertificateSecret = config.CertificateSecret,
            ServerTelemetryGuid = config.ServerTelemetryGuid,
            CustomServerTabsOrder = config.CustomServerTabsOrder,
            PotentialInstalledJavaLocations = config.PotentialInstalledJavaLocations
        };

        // Get enums
        switch (config.ConsoleTextEncoding)
        {
            // None of the four enum switches has a default branch. A stored value without a case
            // leaves the target property at whatever the new McssSettings already holds. Encoding
            // members match one to one by name.
            case ConsoleTextEncoding.ASCII:
                settings.ConsoleTextEncoding = Core.Servers.Console.ConsoleTextEncoding.ASCII;
                break;
            case ConsoleTextEncoding.BigEndianUnicode:
                settings.ConsoleTextEncoding = Core.Servers.Console.ConsoleTextEncoding.BigEndianUnicode;
                break;
            case ConsoleTextEncoding.Default:
                settings.ConsoleTextEncoding = Core.Servers.Console.ConsoleTextEncoding.Default;
                break;
            case ConsoleTextEncoding.Unicode:
                settings.ConsoleTextEncoding = Core.Servers.Console.ConsoleTextEncoding.Unicode;
                break;
            case ConsoleTextEncoding.UTF32:
                settings.ConsoleTextEncoding = Core.Servers.Console.ConsoleTextEncoding.UTF32;
                break;
            case ConsoleTextEncoding.UTF7:
                settings.ConsoleTextEncoding = Core.Servers.Console.ConsoleTextEncoding.UTF7;
                break;
            case ConsoleTextEncoding.UTF8:
                settings.ConsoleTextEncoding = Core.Servers.Console.ConsoleTextEncoding.UTF8;
                break;
        }

        // Members map by identical names, including the ThirthyMinutes spelling on both sides.
        switch (config.GraphDisplayDuration)
        {
            case GraphDisplayDuration.FiveMinutes:
                settings.GraphDisplayDuration = Core.Configuration.GraphDisplayDuration.FiveMinutes;
                break;
            case GraphDisplayDuration.TenMinutes:
                settings.GraphDisplayDuration = Core.Configuration.GraphDisplayDuration.TenMinutes;
                break;
            case GraphDisplayDuration.FifteenMinutes:
                settings.GraphDisplayDuration = Core.Configuration.GraphDisplayDuration.FifteenMinutes;
                break;
            case GraphDisplayDuration.ThirthyMinutes:
                settings.GraphDisplayDuration = Core.Configuration.GraphDisplayDuration.ThirthyMinutes;
                break;
            case GraphDisplayDuration.Infinity:
                settings.GraphDisplayDuration = Core.Configuration.GraphDisplayDuration.Infinity;
                break;
        }

        // Members map by identical names, including the ShuddownAllServers spelling on both sides.
        switch (config.McssClosePreference)
        {
            case McssClosePreference.ShowDialog:
                settings.McssClosePreference = Core.Configuration.McssClosePreference.ShowDialog;
                break;
            case McssClosePreference.ShuddownAllServers:
                settings.McssClosePreference = Core.Configuration.McssClosePreference.ShuddownAllServers;
                break;
            case McssClosePreference.KeepServersOnline:
                settings.McssClosePreference = Core.Configuration.McssClosePreference.KeepServersOnline;
                break;
        }

        // Three tab-order names differ between layers: AscOrder becomes NameAscending, DscOrder
        // becomes NameDescending and CreationOrder becomes DateAscending. Running and Custom keep
        // their names.
        switch (config.ServerTabsOrder)
        {
            case ServerTabOrder.Running:
                settings.ServerTabsOrder = Core.Servers.ServerTabOrder.Running;
                break;
            case ServerTabOrder.Custom:
                settings.ServerTabsOrder = Core.Servers.ServerTabOrder.Custom;
                break;
            case ServerTabOrder.AscOrder:
                settings.ServerTabsOrder = Core.Servers.ServerTabOrder.NameAscending;
                break;
            case ServerTabOrder.DscOrder:
                settings.ServerTabsOrder = Core.Servers.ServerTabOrder.NameDescending;
                break;
            case ServerTabOrder.CreationOrder:
                settings.ServerTabsOrder = Core.Servers.ServerTabOrder.DateAscending;
                break;
        }


        // Setup users
        foreach (var userFromConfig in config.WebUsers)
        {
            // Each stored user is rebuilt around its Identifier. Password, flags and timestamps
            // are taken exactly as stored, with no transformation here.
            var user = new UserCredential(userFromConfig.Identifier)
            {
                AvatarIdentifier = userFromConfig.AvatarIdentifier,
                Username = userFromConfig.Username,
                Password = userFromConfig.Password,
                IsEnabled = userFromConfig.IsEnabled,
                IsAdmin = userFromConfig.IsAdmin,
                HasAccessToAllServers = userFromConfig.HasAccessToAllServers,
                CreatedAt = userFromConfig.CreatedAt,
                LastModifiedAt = userFromConfig.LastModifiedAt
            };

            // The panel settings are built as a new object. The theme passes through
            // GetMatchingPanelTheme, so an unknown stored theme becomes Neon.
            // userFromConfig.PanelSettings is dereferenced without a null test, so every stored
            // user needs one.
            user.PanelSettings = new PanelSettings()
            {
                AmountOfConsoleLines = userFromConfig.PanelSettings.AmountOfConsoleLines,
                ConsoleRefreshRate = userFromConfig.PanelSettings.ConsoleRefreshRate,
                ServerRefreshRate = userFromConfig.PanelSettings.ServerRefreshRate,
                PanelTheme = GetMatchingPanelTheme(userFromConfig.PanelSettings.PanelTheme),
                EnableAutomaticConsoleScrolling = userFromConfig.PanelSettings.EnableAutomaticConsoleScrolling,
                EnableConsoleChatMode = userFromConfig.PanelSettings.EnableConsoleChatMode,
                EnableDebugging = userFromConfig.PanelSettings.EnableDebugging,
                LastModifiedAt = userFromConfig.PanelSettings.LastModifiedAt
            };

            // When the _v1 list of server guids has any entry, it alone decides the user's access
            // and the stored CustomServerAuthorizationCatalog is ignored.
            if (userFromConfig.CustomServerAccessList_v1.Count > 0)
            {
                var catalog = new Dictionary<Guid, ServerPermissions>();
                // Each guid gets a ServerPermissions from its parameterless constructor. Because
                // catalog is a Dictionary, a guid listed twice makes Add throw ArgumentException,
                // which ends the whole translation. Two distinct guids give a catalog of two
                // entries with default permissions.
                userFromConfig.CustomServerAccessList_v1.ForEach(guid => catalog.Add(guid, new ServerPermissions()));
                user.CustomServerAuthorizationCatalog = catalog;
            }
            else
            {
                // With an empty _v1 list, the newer per-server catalog is converted entry by
                // entry; a null catalog comes back as an empty one.
                user.CustomServerAuthorizationCatalog =
                    GetMatchingCustomServerAuthorizationCatalog(userFromConfig.CustomServerAuthorizationCatalog);
            }

            // Users are appended in stored order.
            settings.WebApiUsers.Add(user);
        }

        // Setup API Keys
        foreach (var apiKeyFromConfig in config.ApiKey)
        {
            // API keys follow the user pattern, built around their stored Key, but they carry no
            // panel settings and no modification time.
            var apiKey = new ApiKey(apiKeyFromConfig.Key)
            {
                Name = apiKeyFromConfig.Name,
                IsAdmin = apiKeyFromConfig.IsAdmin,
                HasAccessToAllServers = apiKeyFromConfig.HasAccessToAllServers,
                CreatedAt = apiKeyFromConfig.CreatedAt
            };

            // As with users, a non-empty _v1 list wins over the stored catalog and gives each guid
            // default permissions. A guid repeated in that list throws on Add.
            if (apiKeyFromConfig.CustomServerAccessList_v1.Count > 0)
            {
                var catalog = new Dictionary<Guid, ServerPermissions>();
                apiKeyFromConfig.CustomServerAccessList_v1.ForEach(guid => catalog.Add(guid, new ServerPermissions()));
                apiKey.CustomServerAuthorizationCatalog = catalog;
            }
            else
            {
                apiKey.CustomServerAuthorizationCatalog =
                    GetMatchingCustomServerAuthorizationCatalog(apiKeyFromConfig.CustomServerAuthorizationCatalog);
            }

            settings.ApiKeys.Add(apiKey);
        }

        return settings;
    }

    /// <summary>
    ///     Translates a list of configs to saved commands.
    ///     If there are none, the default saved commands are returned.
    /// </summary>
    /// <param name="commandsFromConfig">Commands to translate</param>
    /// <returns>All converted commands, or the default commands</returns>
    public static List<SavedCommand> TranslateSavedCommandConfig(
        List<SavedCommandConfig> commandsFromConfig)
    {
        // Each stored command becomes a new SavedCommand with its name, command text and colour,
        // in stored order.
        var commands = new List<SavedCommand>();
        foreach (var commandFromConfig in commandsFromConfig)
            commands.Add(new SavedCommand
            {
                Name = commandFromConfig.Name,
                Command = commandFromConfig.Command,
                Color = commandFromConfig.Color
            });

        // The defaults are used only when the result is empty, and they replace the empty list
        // rather than being merged in. A config holding one command therefore returns just that
        // one command.
        if (!commands.Any()) commands = SavedCommand.DefaultListOfSavedCommands();

        return commands;
    }

    /// <summary>
    ///     Translates a list of configs to server types, added to the default server types.
    ///     Types whose guid is already known are skipped.
    /// </summary>
    /// <param name="typesFromConfig">Types to translate</param>
    /// <returns>The default types together with the converted types</returns>
    public static List<ServerType> TranslateServerTypeConfig(
        List<DataAccessLayer.Configuration.Server.ServerTypeConfig> typesFromConfig)
    {
        // Starts from the built-in types, so those are always present and always come first in the
        // result.
        var types = ServerType.DefaultListOfServerTypes();
        // The guid test runs against the growing list, so a config type is dropped when a built-in
        // type or an earlier config type has the same guid. With defaults A and B and config types
        // B, C, C, the result is A, B, C.
        foreach (var type in typesFromConfig)
            if (!types.Any(t => t.ServerTypeGuid == type.ServerTypeGuid))
                types.Add(new ServerType(type.ServerTypeGuid, type.HasMods, type.HasPlayers, type.HasPlugins,
                    type.HasServerProperties, false, type.Description, type.DisplayName, type.Name,
                    type.RelativeLocationToModFolder, type.RelativeLocationToPluginFolder,
                    type.RelativeLocationToServerFile, type.RelativeLocationToSettingsFile, type.ServerFileExtension,
                    type.PlayerJoinRegex, type.PlayerLeaveRegex, type.ServerStartupFlags));

        return types;
    }

    /// <summary>
    ///     Translates a config onto a server.
    /// </summary>
    /// <param name="server">Server to translate on</param>
    /// <param name="config">Config to convert from</param>
    /// <returns>Converted server</returns>
    public static IServer TranslateServerConfig(IServer server, ServerConfig config)
    {
        // Writes onto the given server and returns that same instance. The order is: plain fields,
        // keep-online and sub-servers, the startup and memory enums, then backup history,
        // templates and scheduled tasks, each added to the server's existing collections. Guid is
        // set first because the tasks built at the end take server.Guid as their owner.
        server.Guid = config.ServerGuid;
        server.Name = config.Name;
        server.Description = config.Description;
        server.CreationDate = config.CreationDate;
        server.AutoStartWithMcss = config.AutoStartWithMcss;
        server.ForceSaveOnStop = config.ForceSaveOnStop;
        server.AllocatedMemoryInMegabytes = config.AllocatedMemory;
        // server.ServerType must already be set, because its FileExtension is read here. The test
        // is an exact, case-sensitive match on ".exe". When it matches, the memory copied just
        // above is overwritten with -1.
        if (server.ServerType.FileExtension == ".exe")
            server.AllocatedMemoryInMegabytes = -1; // .exe files are provided with fixed memory
        // A null or empty stored line keeps whatever template the server already has. Otherwise
        // every "{0}" is replaced by the token "[SERVERTYPE.NAME]", so "java -jar {0} nogui"
        // becomes "java -jar [SERVERTYPE.NAME] nogui".
        if (!string.IsNullOrEmpty(config.StartupLine))
            server.StartupLineTemplate = config.StartupLine.Replace("{0}", "[SERVERTYPE.NAME]");
        server.ServerFileChecksum = config.ServerFileChecksum;
        server.ServerFileVersion = config.ServerFileVersion;
        server.JavaPathOverride = config.JavaPathOverride;
        server.StartupBatFilename = config.StartupBatFilename;

        // Stored Disabled, DisabledWithException and Enabled become None, Elevated and Aggressive.
        server.KeepOnline = GetMatchingKeepOnline(config.KeepOnline);

        // Sub-server guids are taken from the config only when the server is a proxy whose
        // SubServerGuids is already non-null; in every other case config.SubServers is ignored.
        if (server is IProxyServer proxyServer && proxyServer.SubServerGuids is not null)
            proxyServer.SubServerGuids = config.SubServers;

        // Get enums
        switch (config.StartupMethode)
        {
            // CommandPrompt maps to BatFile and Shell maps to JavaStartupLine; any other stored
            // value leaves StartupMethode as it was.
            case ServerStartupMethode.CommandPrompt:
                server.StartupMethode = Core.Servers.ServerStartupMethode.BatFile;
                break;
            case ServerStartupMethode.Shell:
                server.StartupMethode = Core.Servers.ServerStartupMethode.JavaStartupLine;
                break;
        }

        switch (config.AllocatedMemorySuffix)
        {
            // Only the preferred display suffix is set here; AllocatedMemoryInMegabytes is not
            // rescaled. Unlisted values leave the prefix unchanged.
            case MemoryAllocationSuffix.MegaByte:
                server.PreferredMemoryPrefix = Core.Servers.PreferredMemorySuffix.MB;
                break;
            case MemoryAllocationSuffix.GigaByte:
                server.PreferredMemoryPrefix = Core.Servers.PreferredMemorySuffix.GB;
                break;
        }


        // Setup: Backuphistory
        foreach (var rowFromConfig in config.BackupConfig.BackupHistory)
        {
            // Each row's file path is rebuilt by GetDestinationToFile from the stored destination,
            // profile name and LastRun. LastRun also becomes the report's CompletedAt.
            var newRow = new BackupHistoryItem
            {
                ProfileName = rowFromConfig.Name,
                JobReport = new BackupJobReport
                {
                    PathToDestinationFile = GetDestinationToFile(rowFromConfig.Destination, rowFromConfig.Name,
                        rowFromConfig.LastRun),
                    CompletedAt = rowFromConfig.LastRun,
                    LogMessage = rowFromConfig.LogMessage
                }
            };

            // Status members match one to one; an unlisted value leaves the report's Status at its
            // initial value.
            switch (rowFromConfig.Status)
            {
                case BackupStatus.InProgress:
                    newRow.JobReport.Status = Core.Backup.BackupStatus.InProgress;
                    break;
                case BackupStatus.Completed:
                    newRow.JobReport.Status = Core.Backup.BackupStatus.Completed;
                    break;
                case BackupStatus.Failed:
                    newRow.JobReport.Status = Core.Backup.BackupStatus.Failed;
                    break;
                case BackupStatus.ABORTED:
                    newRow.JobReport.Status = Core.Backup.BackupStatus.ABORTED;
                    break;
                case BackupStatus.Unknown:
                    newRow.JobReport.Status = Core.Backup.BackupStatus.Unknown;
                    break;
            }

            // Both branches assign Zip, so every history row ends up with the Zip protocol
            // whatever was stored.
            if (rowFromConfig.Protocol == BackupProtocol.Zip)
                newRow.JobReport.Protocol = Core.Backup.BackupProtocol.Zip;
            else
                newRow.JobReport.Protocol =
                    Core.Backup.BackupProtocol.Zip; //Add default fallback if a new protocol is added.

            // Rows are keyed by the Id each new BackupHistoryItem supplies, not by any value from
            // the config.
            server.BackupHistory.Add(newRow.Id, newRow);
        }


        // Setup: Backuptemplates
        foreach (var templateFromConfig in config.BackupConfig.BackupTemplates)
        {
            // Special case where backup history isn't completed yet.
            if (templateFromConfig.LastStatus == BackupStatus.InProgress)
                templateFromConfig.LastStatus = BackupStatus.ABORTED;

            // The InProgress check just above writes ABORTED back into the config object itself,
            // so the caller's config changes too. Suspend takes the stored ShutdownServer flag,
            // and an unknown compression becomes Fast.
            var newTemplate = new BackupProfile
            {
                Name = templateFromConfig.TemplateName,
                Identifier = templateFromConfig.Identifier,
                Destination = templateFromConfig.Destination,
                CompletedAt = templateFromConfig.CompletedAt,
                Suspend = templateFromConfig.ShutdownServer,
                DeleteOldBackups = templateFromConfig.DeleteOldBackups,
                FileBlacklist = templateFromConfig.FileBlacklist,
                FolderBlacklist = templateFromConfig.FolderBlacklist,
                Compression = GetMatchingBackupCompression(templateFromConfig.Compression)
            };

            // The protocol is set only when Zip is stored; any other value leaves the profile's
            // initial protocol.
            if (templateFromConfig.Protocol == BackupProtocol.Zip)
                newTemplate.Protocol = Core.Backup.BackupProtocol.Zip;

            // Status members map one to one, the same as for history rows; an unlisted value
            // leaves LastStatus at its initial value.
            switch (templateFromConfig.LastStatus)
            {
                case BackupStatus.InProgress:
                    newTemplate.LastStatus = Core.Backup.BackupStatus.InProgress;
                    break;
                case BackupStatus.Completed:
                    newTemplate.LastStatus = Core.Backup.BackupStatus.Completed;
                    break;
                case BackupStatus.Failed:
                    newTemplate.LastStatus = Core.Backup.BackupStatus.Failed;
                    break;
                case BackupStatus.ABORTED:
                    newTemplate.LastStatus = Core.Backup.BackupStatus.ABORTED;
                    break;
                case BackupStatus.Unknown:
                    newTemplate.LastStatus = Core.Backup.BackupStatus.Unknown;
                    break;
            }

            // Templates are added under their stored Identifier.
            server.BackupTemplates.Add(newTemplate.Identifier, newTemplate);
        }

        // Setup: Scheduler
        var tasks = config.TaskConfig.ScheduledTasks;
        // Each task is created from its stored Guid and added under its TaskId. Its owning server
        // guid comes from server.Guid, set at the top of this method, not from the task's stored
        // data.
        foreach (var taskFromConfig in tasks)
        {
            var task = new ScheduledTask(taskFromConfig.Guid);
            task.Enabled = taskFromConfig.Enabled;
            // An unknown requirement becomes Any, an unrecognised or null timing becomes NoTiming,
            // and an unrecognised or null job becomes EmptyJob, so each task gets non-null Timing
            // and Job objects.
            task.PlayerRequirement = GetMatchingPlayerRequirement(taskFromConfig.PlayerRequirement);
            task.GuidOfServer = server.Guid;
            task.Name = taskFromConfig.Name;
            task.Timing = GetMatchingTiming(taskFromConfig.Timing);
            task.Job = GetMatchingJob(taskFromConfig.Job);

            server.ScheduledTasks.Add(task.TaskId, task);
        }

        return server;
    }

    /// <summary>
    ///     This method exists because previously the backup location was saved to the destination directory
    /// </summary>
    private static string GetDestinationToFile(string destination, string profileName, DateTime completedAt)
    {
        // Turns a stored history destination into a full zip path. A destination containing ".zip"
        // anywhere, in any letter case, is taken as already naming a file and is returned
        // unchanged.
        if (destination.Contains(".zip", StringComparison.OrdinalIgnoreCase)) return destination;

        // To keep the char that has been chosen by the user, we only replace '/' with '\' because McSS doesn't care which one the user chose.
        // This char replacing is there for the event that we want to drop support for Unix systems because unix does not use \ while Windows can handle it
        var newDestination = destination.Replace('/', '\\');
        // Ensures the folder ends in exactly one backslash before the file name is appended.
        if (!newDestination.EndsWith("\\")) newDestination = $"{newDestination}\\";

        // The file name is the profile name, an underscore and the completion time in Unix
        // seconds. DateTimeOffset treats a Local or Unspecified DateTime as local time and a Utc
        // one as offset zero. For example, "D:/Backups" with profile "World" and a UTC time 100
        // seconds after the epoch gives "D:\Backups\World_100.zip".
        return $"{newDestination}{profileName}_{new DateTimeOffset(completedAt).ToUnixTimeSeconds()}.zip";
    }

    #region Enum Getters

    /// <summary>
    ///     Returns the specified <see cref="TaskPlayerRequirement" /> of type
    ///     <see cref="DataAccessLayer.Configuration.Task.TaskPlayerRequirement" />
    /// </summary>
    /// <param name="playerRequirement">
    ///     Enum of type <see cref="DataAccessLayer.Configuration.Task.TaskPlayerRequirement" />
    /// </param>
    /// <returns>Enum of type <see cref="TaskPlayerRequirement" /></returns>
    public static TaskPlayerRequirement GetMatchingPlayerRequirement(
        DataAccessLayer.Configuration.Task.TaskPlayerRequirement playerRequirement)
    {
        // The stored members describe when to run and the core members describe the player
        // condition: AlwaysRun becomes Any, RunOnlyWhenPlayersAreOnline becomes Players, and
        // RunOnlyWhenNoPlayersAreOnline becomes NoPlayers.
        switch (playerRequirement)
        {
            case DataAccessLayer.Configuration.Task.TaskPlayerRequirement.AlwaysRun:
                return TaskPlayerRequirement.Any;
            case DataAccessLayer.Configuration.Task.TaskPlayerRequirement.RunOnlyWhenPlayersAreOnline:
                return TaskPlayerRequirement.Players;
            case DataAccessLayer.Configuration.Task.TaskPlayerRequirement.RunOnlyWhenNoPlayersAreOnline:
                return TaskPlayerRequirement.NoPlayers;
            // Any unlisted value falls back to Any, so an unknown stored requirement never
            // blocks a task from running.
            default:
                return TaskPlayerRequirement.Any;
        }
    }

    /// <summary>
    /// Maps the stored keep-online setting. Any value without a case returns None.
    /// </summary>
    public static ServerKeepOnlineSetting GetMatchingKeepOnline(DataAccessLayer.Configuration.Server.ServerKeepOnlineSetting keepOnline)
    {
        // Names differ between layers, so each stored member is matched by its own case rather
        // than by name or number.
        switch (keepOnline)
        {
            case DataAccessLayer.Configuration.Server.ServerKeepOnlineSetting.Disabled:
                return ServerKeepOnlineSetting.None;
            case DataAccessLayer.Configuration.Server.ServerKeepOnlineSetting.DisabledWithException:
                return ServerKeepOnlineSetting.Elevated;
            case DataAccessLayer.Configuration.Server.ServerKeepOnlineSetting.Enabled:
                return ServerKeepOnlineSetting.Aggressive;
        }
        // Reached by any stored value outside the three cases above.
        return ServerKeepOnlineSetting.None;
    }

    /// <summary>
    ///     Returns the specified <see cref="BackupCompression" /> of type
    ///     <see cref="DataAccessLayer.Configuration.Backup.BackupCompression" />
    /// </summary>
    /// <param name="backupCompression">
    ///     Enum of type <see cref="DataAccessLayer.Configuration.Backup.BackupCompression" />
    /// </param>
    /// <returns>Enum of type <see cref="BackupCompression" /></returns>
    public static BackupCompression GetMatchingBackupCompression(
        DataAccessLayer.Configuration.Backup.BackupCompression backupCompression)
    {
        // Members keep their names, and any unlisted stored value falls back to Fast rather than
        // None.
        switch (backupCompression)
        {
            case DataAccessLayer.Configuration.Backup.BackupCompression.None:
                return BackupCompression.None;
            case DataAccessLayer.Configuration.Backup.BackupCompression.Fast:
                return BackupCompression.Fast;
            case DataAccessLayer.Configuration.Backup.BackupCompression.Optimal:
                return BackupCompression.Optimal;
            default:
                return BackupCompression.Fast;
        }
    }

    /// <summary>
    ///     Returns the specified <see cref="ITimeableTask" /> of type
    ///     <see cref="DataAccessLayer.Configuration.Task.Timing.TaskTiming" />
    /// </summary>
    /// <param name="timing">
    ///     Object of type <see cref="DataAccessLayer.Configuration.Task.Timing.TaskTiming" />
    /// </param>
    /// <returns>Object of type <see cref="ITimeableTask" /></returns>
    public static ITimeableTask GetMatchingTiming(
        DataAccessLayer.Configuration.Task.Timing.TaskTiming timing)
    {
        // The type tests run in order and the first match wins. A null timing matches neither
        // pattern, so it returns NoTiming, as does any other TaskTiming subclass.
        // FixedTimeTiming's TimeSpan becomes Time.
        if (timing is DataAccessLayer.Configuration.Task.Timing.FixedTimeTiming t)
            return new FixedTime
            {
                Repeat = t.Repeat,
                Time = t.TimeSpan
            };

        // The interval value is carried over unchanged; no unit conversion happens here.
        if (timing is DataAccessLayer.Configuration.Task.Timing.IntervalTiming i)
            return new SecondInterval
            {
                Repeat = i.Repeat,
                Interval = i.Interval
            };

        return new NoTiming();
    }

    /// <summary>
    ///     Returns the specified <see cref="ScheduledJob" /> of type
    ///     <see cref="DataAccessLayer.Configuration.Task.Job.ScheduledJob" />
    /// </summary>
    /// <param name="job">Object of type <see cref="DataAccessLayer.Configuration.Task.Job.ScheduledJob" /></param>
    /// <returns>Object of type <see cref="ScheduledJob" /></returns>
    public static ScheduledJob GetMatchingJob(
        DataAccessLayer.Configuration.Task.Job.ScheduledJob job)
    {
        // Same pattern as the timings: a null or unrecognised job returns EmptyJob, so callers
        // never receive null.
        if (job is DataAccessLayer.Configuration.Task.Job.BackupJob b)
            return new BackupJob
            {
                BackupIdentifier = b.BackupIdentifier
            };
        if (job is DataAccessLayer.Configuration.Task.Job.CommandJob c)
            return new CommandJob
            {
                Commands = c.Commands
            };
        // The action inside a server-action job is mapped again through GetMatchingServerAction.
        if (job is DataAccessLayer.Configuration.Task.Job.ServerActionJob a)
            return new ServerActionJob
            {
                Action = GetMatchingServerAction(a.Action)
            };

        return new EmptyJob();
    }

    /// <summary>
    /// Restart, Start and Stop keep their names, SendRawInput becomes SendCommand, and any unlisted
    /// stored action falls back to Restart.
    /// </summary>
    private static ServerAction GetMatchingServerAction(DataAccessLayer.Configuration.ServerAction action)
    {
        switch (action)
        {
            case DataAccessLayer.Configuration.ServerAction.Restart:
                return ServerAction.Restart;
            case DataAccessLayer.Configuration.ServerAction.Start:
                return ServerAction.Start;
            case DataAccessLayer.Configuration.ServerAction.Stop:
                return ServerAction.Stop;
            case DataAccessLayer.Configuration.ServerAction.SendRawInput:
                return ServerAction.SendCommand;
            default:
                return ServerAction.Restart;
        }
    }

    /// <summary>
    /// Builds a new catalog with one entry per stored server guid, copying each of the fifteen
    /// permission flags by name. A null input counts as empty, and the keys come from a dictionary,
    /// so Add meets no duplicates.
    /// </summary>
    public static IDictionary<Guid, ServerPermissions> GetMatchingCustomServerAuthorizationCatalog(IDictionary<Guid, DataAccessLayer.Configuration.Program.ServerPermissions> customServerAuthorizationCatalog)
    {
        var customCatalog = new Dictionary<Guid, ServerPermissions>();
        foreach (var (key, value) in customServerAuthorizationCatalog ?? new Dictionary<Guid, DataAccessLayer.Configuration.Program.ServerPermissions>())
        {
            customCatalog.Add(key, new ServerPermissions
            {
                EditServer = value.EditServer,
                ViewConsole = value.ViewConsole,
                ViewStats = value.ViewStats,
                UseConsole = value.UseConsole,
                UseServerActions = value.UseServerActions,
                ViewBackups = value.ViewBackups,
                CreateBackup = value.CreateBackup,
                EditBackup = value.EditBackup,
                DeleteBackups = value.DeleteBackups,
                TriggerBackup = value.TriggerBackup,
                ViewSchedulerTasks = value.ViewSchedulerTasks,
                CreateSchedulerTask = value.CreateSchedulerTask,
                EditSchedulerTask = value.EditSchedulerTask,
                DeleteSchedulerTasks = value.DeleteSchedulerTasks,
                TriggerSchedulerTask = value.TriggerSchedulerTask
            });
        }

        return customCatalog;
    }


    /// <summary>
    /// Brands and Gruvbox keep their names; Neon and every unlisted theme return Neon.
    /// </summary>
    public static PanelTheme GetMatchingPanelTheme(DataAccessLayer.Configuration.Panel.PanelTheme theme)
    {
        switch (theme)
        {
            case DataAccessLayer.Configuration.Panel.PanelTheme.Brands:
                return PanelTheme.Brands;
            case DataAccessLayer.Configuration.Panel.PanelTheme.Gruvbox:
                return PanelTheme.Gruvbox;
            case DataAccessLayer.Configuration.Panel.PanelTheme.Neon:
                return PanelTheme.Neon;
            default:
                return PanelTheme.Neon;
        }
    }

    #endregion
}
