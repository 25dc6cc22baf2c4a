/*
 * Exercises ServerManager through a fresh Mcss built on an empty program folder. It covers
 * creating, importing, cloning, updating, renaming and deleting servers, editing
 * server.properties, reading consoles, and scheduled tasks and backup profiles.
 * ProgramFolder.CreateServer and GameServerFolder supply a runnable game server and free ports.
 * Tests that start real processes wait for Online, then Kill and wait for Offline so no process
 * outlives the test. A second Mcss is used to prove that state was written to disk.
 */
using Core;
using Core.Backup;
using Core.DataTransferObjects;
using Core.Scheduling;
using Core.Scheduling.Scheduling;
using Core.Scheduling.Timings;
using Core.Servers;
using LogicLayer;
using Xunit;

namespace Tests;

[Collection("Globals")]
public class ServerManagerTests
{
    private readonly Mcss _mcss;
    /// <summary>
    /// Servers always reads the manager of the Mcss the constructor built after Reset.
    /// </summary>
    private ServerManager Servers => _mcss.ServerManager;

    public ServerManagerTests()
    {
        ProgramFolder.Reset();
        _mcss = new Mcss();
    }

    [Fact]
    public void ACreatedServerIsLoadedOnTheNextStartAndAutoStarts()
    {
        int port = GameServerFolder.FreePort();
        var server = ProgramFolder.CreateServer(Servers, "alpha", port);
        string folder = Path.Combine(Globals.PathInstances, "alpha");
        // CreateServer lays down vanilla.jar, an accepted eula.txt and a server.properties
        // carrying the chosen port.
        Assert.True(File.Exists(Path.Combine(folder, "vanilla.jar")));
        Assert.Contains("eula=true", File.ReadAllText(Path.Combine(folder, "eula.txt")));
        Assert.Contains($"server-port={port}", File.ReadAllText(Path.Combine(folder, "server.properties")));

        server.AutoStartWithMcss = true;
        // Update saves the changed AutoStartWithMcss flag, which the second Mcss reads on load and
        // acts on by starting the server.
        Servers.Update(server.Guid);

        var reloaded = new Mcss().ServerManager.GetServer(server.Guid);
        Assert.Equal("alpha", reloaded.Name);
        Assert.Equal(port, reloaded.ServerPort);
        GameServerFolder.WaitFor(() => reloaded.Status == ServerStatus.Online);
        reloaded.Kill();
        GameServerFolder.WaitFor(() => reloaded.Status == ServerStatus.Offline);
    }

    [Fact]
    public void ServersAreImportedAndCloned()
    {
        using var external = new GameServerFolder();
        // Import and clone finish in the background and report through events, so each step waits
        // up to 20 seconds on its own reset event.
        var imported = new ManualResetEventSlim();
        var cloned = new ManualResetEventSlim();
        ServerDetails importedDetails = default;
        Servers.NewServerImported += d => { importedDetails = d; imported.Set(); };
        Servers.NewServerCloned += _ => cloned.Set();

        Servers.ImportServer(Details("imported"), Path.Combine(external.Path, "vanilla.jar"), ServerStartupMethode.JavaStartupLine, "vanilla.jar");
        Assert.True(imported.Wait(20000));
        Assert.True(File.Exists(Path.Combine(Globals.PathInstances, "imported", "server.properties")));

        // The clone takes the source Guid reported by NewServerImported and a new folder and port
        // from Details; that port must appear in both its server.properties and the config a new
        // Mcss loads.
        Servers.CloneServer(importedDetails.Guid, Details("copy"));
        Assert.True(cloned.Wait(20000));
        Assert.True(File.Exists(Path.Combine(Globals.PathInstances, "copy", "vanilla.jar")));
        Assert.Equal(2, Servers.Servers.Count);

        var source = Servers.GetServer(importedDetails.Guid);
        var copy = Servers.Servers.Single(s => s != source);
        Assert.Contains($"server-port={copy.ServerPort}", File.ReadAllText(Path.Combine(Globals.PathInstances, "copy", "server.properties")));
        Assert.Equal(copy.ServerPort, new Mcss().ServerManager.GetServer(copy.Guid).ServerPort);
        // Running both at once shows the clone's port does not clash with the source's.
        source.Start();
        copy.Start();
        GameServerFolder.WaitFor(() => source.Status == ServerStatus.Online && copy.Status == ServerStatus.Online);
        source.Kill();
        copy.Kill();
        GameServerFolder.WaitFor(() => source.Status == ServerStatus.Offline && copy.Status == ServerStatus.Offline);
    }

    [Fact]
    public void AServerIsUpdatedRenamedAndDeletedWhileOnline()
    {
        var server = ProgramFolder.CreateServer(Servers, "alpha", GameServerFolder.FreePort());
        var other = ProgramFolder.CreateServer(Servers, "gamma", GameServerFolder.FreePort());
        string newJar = Path.GetTempFileName();
        File.WriteAllText(newJar, "new build");
        var updated = new ManualResetEventSlim();
        Servers.ServerUpdateCompleted += _ => updated.Set();

        // UpdateServer replaces vanilla.jar with the given file; the working jar is copied back
        // afterwards so the server can still start later.
        Servers.UpdateServer(server, newJar);
        Assert.True(updated.Wait(20000));
        Assert.Equal("new build", File.ReadAllText(Path.Combine(Globals.PathInstances, "alpha", "vanilla.jar")));
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gameserver.jar"), Path.Combine(Globals.PathInstances, "alpha", "vanilla.jar"), true);

        // UpdatePath renames the folder alpha to beta on disk, and the launch options must still
        // validate against the new location.
        Servers.UpdatePath(server.Guid, "alpha", "beta");
        string beta = Path.Combine(Globals.PathInstances, "beta");
        Assert.True(Directory.Exists(beta));
        Assert.True(Servers.ValidateServerLaunchOptions(server));
        Assert.True(Servers.SetServerIcon(server.Guid, newJar));
        Assert.True(Servers.RemoveServerIcon(server.Guid));
        Assert.False(File.Exists(Path.Combine(beta, "server-icon.png")));
        server.Start();
        other.Start();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Online && other.Status == ServerStatus.Online);

        var offline = new System.Collections.Concurrent.ConcurrentDictionary<Guid, bool>();
        int lastDeleted = 0;
        // Handlers are attached before deleting so both Offline transitions of the running servers
        // are caught.
        Servers.ServerStatusChanged += info => { if (info.Status == ServerStatus.Offline) offline[info.Guid] = true; };
        Servers.DeletedLastServer += () => Interlocked.Increment(ref lastDeleted);
        Servers.DeleteServer(server.Guid);
        Servers.DeleteServer(other.Guid);
        // Deletion completes in the background: the test waits for both Offline events, an empty
        // list and DeletedLastServer before checking that the folder is gone.
        GameServerFolder.WaitFor(() => offline.Count == 2 && !Servers.Any() && lastDeleted > 0);
        Assert.False(Directory.Exists(beta));
    }

    [Fact]
    public void EditedPropertiesAndSettingsFileMoveThePort()
    {
        var server = ProgramFolder.CreateServer(Servers, "alpha", 25570);
        var properties = Servers.LoadServerProperties(server.Path);
        // SaveServerProperties also updates the in-memory server, so ServerPort becomes 25571 and
        // PlayerLimit 7 without a reload.
        properties.SetServerPort("25571");
        properties.SetMaxPlayers("7");
        Servers.SaveServerProperties(properties, server.Guid);
        Assert.Equal(25571, server.ServerPort);
        Assert.Equal(7, ((IPlayableServer)server).PlayerLimit);

        // Editing the raw text from LoadServerConfig has the same effect: 25571 replaced by 25572
        // moves ServerPort to 25572, and the text read back from disk shows it.
        Servers.SaveServerConfig(server.Guid, Servers.LoadServerConfig(server.Guid).Replace("server-port=25571", "server-port=25572"));
        Assert.Equal(25572, server.ServerPort);
        Assert.Contains("server-port=25572", Servers.LoadServerPropertiesAsBlob(server.Path));
    }

    [Fact]
    public void AnOfflineServersConsoleComesFromItsLatestLog()
    {
        var server = ProgramFolder.CreateServer(Servers, "alpha", GameServerFolder.FreePort());
        server.Start();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Online);
        // Stop rather than Kill, so the log also gets the shutdown line checked below.
        server.Stop();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Offline);

        // A new Mcss has no live console for this server, so LoadConsole rebuilds it from the log
        // the last run left, with both the startup and the shutdown lines.
        var lines = new Mcss().ServerManager.LoadConsole(server.Guid).ToList();
        Assert.Contains(lines, l => l.Contains("Done ("));
        Assert.Contains(lines, l => l.Contains("Stopping the server"));
    }

    [Fact]
    public void IntervalCommandAndBackupTasksRunWhileTheServerIsOnline()
    {
        var server = ProgramFolder.CreateServer(Servers, "alpha", GameServerFolder.FreePort());
        var backup = new BackupProfile { Name = "tasked", Destination = Path.Combine(Globals.PathBackups, "tasked") };
        Servers.BackupManager.AddNew(backup, server.Guid);
        // The command task repeats every second, and "players online" in the console proves it
        // ran; the backup task fires once, one second in.
        Servers.CreateScheduledTask("list", server.Guid, true, TaskPlayerRequirement.Any, new SecondInterval { Interval = 1 }, new CommandJob { Commands = new[] { "list" } });
        Servers.CreateScheduledTask("backup", server.Guid, true, TaskPlayerRequirement.Any, new SecondInterval { Interval = 1, Repeat = false }, new BackupJob { BackupIdentifier = backup.Identifier });

        server.Start();
        GameServerFolder.WaitFor(() => server.Console.Contains("players online", true));
        GameServerFolder.WaitFor(() => Directory.Exists(backup.Destination) && Directory.GetFiles(backup.Destination, "tasked_*.zip").Any());
        server.Kill();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Offline);
    }

    [Fact]
    public void TasksRunOnlyInThePlayerStateTheyName()
    {
        var server = ProgramFolder.CreateServer(Servers, "alpha", GameServerFolder.FreePort());
        // NoTiming tasks run only when triggered, and RunTaskNow still checks the player
        // requirement.
        var whenPlayers = Servers.CreateScheduledTask("p", server.Guid, true, TaskPlayerRequirement.Players, new NoTiming(), new ServerActionJob { Action = ServerAction.Start });
        var whenNoPlayers = Servers.CreateScheduledTask("n", server.Guid, true, TaskPlayerRequirement.NoPlayers, new NoTiming(), new ServerActionJob { Action = ServerAction.Start });

        // An offline server has no players, so the Players task is skipped and the status is still
        // Offline straight away.
        Servers.Scheduler.RunTaskNow(whenPlayers);
        Assert.Equal(ServerStatus.Offline, server.Status);

        // The NoPlayers task passes the check, and the status has left Offline before RunTaskNow
        // returns.
        Servers.Scheduler.RunTaskNow(whenNoPlayers);
        Assert.NotEqual(ServerStatus.Offline, server.Status);
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Online);
        server.Kill();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Offline);
    }

    [Fact]
    public void GetServersByGuidsReturnsOnlyTheServersAsked()
    {
        var server = ProgramFolder.CreateServer(Servers, "alpha", GameServerFolder.FreePort());
        // Unknown Guids are skipped, so an all-unknown request is empty and a mixed one yields
        // only the matching server instance.
        Assert.Empty(Servers.GetServersByGuids(new[] { Guid.NewGuid() }));
        Assert.Same(server, Servers.GetServersByGuids(new[] { server.Guid, Guid.NewGuid() }).Single());
    }

    [Fact]
    public void TasksAndBackupProfilesSurviveASaveAndLoad()
    {
        var server = ProgramFolder.CreateServer(Servers, "alpha", GameServerFolder.FreePort());
        var backup = new BackupProfile { Name = "nightly", Destination = "/tmp/b", FolderBlacklist = { "logs" }, Compression = BackupCompression.Fast };
        Servers.BackupManager.AddNew(backup, server.Guid);
        var fixedTime = Servers.CreateScheduledTask("cmd", server.Guid, false, TaskPlayerRequirement.NoPlayers, new FixedTime { Time = new TimeSpan(3, 30, 0) }, new CommandJob { Commands = new[] { "say hi", "save-all" } });
        var interval = Servers.CreateScheduledTask("act", server.Guid, true, TaskPlayerRequirement.Players, new SecondInterval { Interval = 90, Repeat = false }, new ServerActionJob { Action = ServerAction.Restart });
        var backupTask = Servers.CreateScheduledTask("bak", server.Guid, true, TaskPlayerRequirement.Any, new SecondInterval(), new BackupJob { BackupIdentifier = backup.Identifier });
        // SaveInstanceConfig writes the tasks and backup templates into the server's config, which
        // the new Mcss reads back.
        Servers.SaveInstanceConfig(server);
        // Unqueuing only stops the scheduler here; the reload below still finds the task in the
        // saved config.
        Servers.Scheduler.UnqueueTask(fixedTime.TaskId);

        var reloaded = new Mcss().ServerManager.GetServer(server.Guid);
        var loadedFixed = reloaded.ScheduledTasks[fixedTime.TaskId];
        Assert.False(loadedFixed.Enabled);
        Assert.Equal(TaskPlayerRequirement.NoPlayers, loadedFixed.PlayerRequirement);
        // Timing and job come back as their concrete types, so IsType checks that the subclass
        // survived and not just the base.
        Assert.Equal(new TimeSpan(3, 30, 0), Assert.IsType<FixedTime>(loadedFixed.Timing).Time);
        Assert.Equal(new[] { "say hi", "save-all" }, Assert.IsType<CommandJob>(loadedFixed.Job).Commands);
        var loadedInterval = reloaded.ScheduledTasks[interval.TaskId];
        Assert.False(Assert.IsType<SecondInterval>(loadedInterval.Timing).Repeat);
        Assert.Equal(ServerAction.Restart, Assert.IsType<ServerActionJob>(loadedInterval.Job).Action);
        Assert.Equal(backup.Identifier, Assert.IsType<BackupJob>(reloaded.ScheduledTasks[backupTask.TaskId].Job).BackupIdentifier);
        var loadedBackup = reloaded.BackupTemplates[backup.Identifier];
        Assert.Equal(("nightly", "/tmp/b", BackupCompression.Fast), (loadedBackup.Name, loadedBackup.Destination, loadedBackup.Compression));
        Assert.Equal(new[] { "logs" }, loadedBackup.FolderBlacklist);
    }

    /// <summary>
    /// Each call draws a fresh free port, so the imported and cloned servers never share one.
    /// </summary>
    private static NewServerDetailsDTO Details(string folderName) => new()
    {
        ServerTypeGuid = ServerType.DefaultServerType.ServerTypeGuid,
        Name = folderName,
        AllocatedMemory = 256,
        Port = GameServerFolder.FreePort(),
        FolderName = folderName
    };
}
