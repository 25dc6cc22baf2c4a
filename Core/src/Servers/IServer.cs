using Core.Backup;
using Core.Scheduling;
using Core.Servers.Console;
using Core.Servers.Statistics;
using System;
using System.Collections.Generic;

namespace Core.Servers;

/// <summary>
/// A managed server as the logic layer sees it; Server implements it.
/// </summary>
public interface IServer
{
    event Action<ServerStatus> StatusChanged;

    Guid Guid { get; set; }
    ServerType ServerType { get; set; }
    ServerStatus Status { get; }
    string Name { get; set; }
    string Description { get; set; }
    DateTime CreationDate { get; set; }
    int ServerPort { get; set; }
    string ServerFileVersion { get; set; }
    string ServerFileChecksum { get; set; }
    int AllocatedMemoryInMegabytes { get; set; }
    string Path { get; }
    string PathConfig { get; }
    string PathToServerIcon { get; }
    string FolderName { get; }
    bool AutoStartWithMcss { get; set; }
    bool ForceSaveOnStop { get; set; }
    ServerKeepOnlineSetting KeepOnline { get; set; }
    ServerStartupMethode StartupMethode { get; set; }
    string StartupLineTemplate { get; set; }
    string StartupBatFilename { get; set; }
    string JavaPathOverride { get; set; }
    PreferredMemorySuffix PreferredMemoryPrefix { get; set; }
    bool WasStoppedForBackup { get; set; }
    Dictionary<Guid, ScheduledTask> ScheduledTasks { get; set; }
    List<ScheduledTask> ScheduledIntervalTasks { get; }
    Dictionary<Guid, BackupProfile> BackupTemplates { get; set; }
    Dictionary<Guid, BackupHistoryItem> BackupHistory { get; set; }
    ServerProcess ServerProcess { get; }
    ServerConsole Console { get; }
    ServerStatistics Statistics { get; set; }

    void Start();
    void Stop();
    void Kill();
    void Restart();
    void SendCommands(IEnumerable<string> commands);
    void UpdatePath(string newPath);
    bool IsValid();
    bool IsPlayable();
    ServerDetails Details();
    string AttemptToGetPathToServerFileFromStartupLine();
}

/// <summary>
/// A server that players join; its PlayerManager follows joins and leaves.
/// </summary>
public interface IPlayableServer
{
    PlayerManager PlayerManager { get; }

    /// <summary>
    /// Mirrors max-players of server.properties.
    /// </summary>
    int PlayerLimit { get; set; }

    bool AreTherePlayersOnline { get; }
}

/// <summary>
/// A proxy that forwards players to the servers listed in SubServerGuids.
/// </summary>
public interface IProxyServer
{
    List<Guid> SubServerGuids { get; set; }
}

/// <summary>
/// A server configured through server.properties.
/// </summary>
public interface IServerPropertiesServer
{
    bool OnlineMode { set; }
}

public interface IPluginServer
{
}

public interface IModdedServer
{
}
