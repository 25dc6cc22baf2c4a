/*
 * Tests the tools that act on a server: backup profiles through BackupManager, ops and whitelist
 * files through ModerationToolbox in Java and Bedrock formats, PluginManager's loading and
 * toggling of plugin jars, and Toolbox's mod-loader installer. Each test starts from a reset
 * program folder and a new Mcss. Work finishes in the background and reports through events, which
 * the tests await with semaphores or reset events bounded at 20 seconds. Plugin tests use their
 * own temporary folder from PluginFolder.
 */
using Core;
using Core.Backup;
using Core.Configuration;
using Core.ServerAssets.Plugin;
using Core.ServerAssets.ServerObjects;
using LogicLayer;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using Xunit;

namespace Tests;

[Collection("Globals")]
public class ToolsTests
{
    private readonly Mcss _mcss;

    public ToolsTests()
    {
        ProgramFolder.Reset();
        _mcss = new Mcss();
    }

    [Fact]
    public void BackupsZipTheServerWithoutBlacklistedFilesKeepHistoryAndPruneOldZips()
    {
        var server = ProgramFolder.CreateServer(_mcss.ServerManager, "alpha", GameServerFolder.FreePort());
        // The server gets a world file that must be kept, plus a logs folder and secret.txt that
        // the profile's blacklists must leave out.
        Directory.CreateDirectory(Path.Combine(server.Path, "world", "region"));
        File.WriteAllText(Path.Combine(server.Path, "world", "region", "r.0.0.mca"), "chunk");
        Directory.CreateDirectory(Path.Combine(server.Path, "logs"));
        File.WriteAllText(Path.Combine(server.Path, "logs", "latest.log"), "log");
        File.WriteAllText(Path.Combine(server.Path, "secret.txt"), "secret");
        // With threshold 2 and DeleteOldBackups on, only the two newest daily zips remain after
        // three runs.
        Globals.McssSettings.DeleteOldBackupsThreshold = 2;
        // Names come out as alpha_daily_ followed by the unix part; the 1100 ms pause between runs
        // keeps successive names apart.
        Globals.McssSettings.CustomZipFileFormat = "[servername]_[backupname]_[unix]";
        // This profile shares the daily destination and its name starts with "daily", so pruning
        // must leave its alpha_dailyextra_ zip alone.
        var extra = new BackupProfile { Name = "dailyextra", Destination = Path.Combine(Globals.PathBackups, "daily") };
        var profile = new BackupProfile
        {
            Name = "daily",
            Destination = Path.Combine(Globals.PathBackups, "daily"),
            FolderBlacklist = { "logs" },
            FileBlacklist = { "secret.txt" },
            DeleteOldBackups = true
        };
        var backups = _mcss.ServerManager.BackupManager;
        // A semaphore rather than a reset event, so each Release pairs with exactly one Wait
        // across the repeated runs.
        var completed = new SemaphoreSlim(0);
        BackupHistoryItem last = null;
        backups.BackupCompleted += (_, _, history) => { last = history; completed.Release(); };
        backups.AddNew(profile, server.Guid);
        backups.AddNew(extra, server.Guid);
        backups.RunBackup(extra.Identifier, server.Guid);
        Assert.True(completed.Wait(20000));

        for (int i = 0; i < 3; i++)
        {
            backups.RunBackup(profile.Identifier, server.Guid);
            Assert.True(completed.Wait(20000));
            Assert.Equal(BackupStatus.Completed, last.JobReport.Status);
            Thread.Sleep(1100);
        }

        using (var zip = ZipFile.OpenRead(last.JobReport.PathToDestinationFile))
        {
            var entries = zip.Entries.Select(e => e.FullName).ToList();
            Assert.Contains("world/region/r.0.0.mca", entries);
            Assert.Contains("vanilla.jar", entries);
            Assert.DoesNotContain("secret.txt", entries);
            Assert.DoesNotContain(entries, e => e.StartsWith("logs/"));
        }

        // History counts every run, one extra plus three daily giving 4, even though only two
        // daily zips remain on disk.
        Assert.Equal(4, server.BackupHistory.Count);
        Assert.Equal(BackupStatus.Completed, profile.LastStatus);
        Assert.Equal(2, Directory.GetFiles(profile.Destination, "alpha_daily_*.zip").Length);
        Assert.Single(Directory.GetFiles(profile.Destination, "alpha_dailyextra_*.zip"));

        var suspended = new BackupProfile { Name = "suspended", Suspend = true };
        backups.AddNew(suspended, server.Guid);
        server.Start();
        GameServerFolder.WaitFor(() => server.Status == Core.Servers.ServerStatus.Online);
        backups.RunBackup(suspended.Identifier, server.Guid);
        // Removing the profile right after RunBackup does not stop the run already started; it
        // still completes and becomes the fifth history item.
        backups.Remove(suspended.Identifier, server.Guid);
        Assert.True(completed.Wait(20000));
        Assert.Equal(("suspended", BackupStatus.Completed, 5), (last.ProfileName, last.JobReport.Status, server.BackupHistory.Count));
        // The server is waited on until Online again before it is killed.
        GameServerFolder.WaitFor(() => server.Status == Core.Servers.ServerStatus.Online);
        server.Kill();
        GameServerFolder.WaitFor(() => server.Status == Core.Servers.ServerStatus.Offline);
    }

    [Fact]
    public void AFailedBackupLeavesTheZipThatWasThereBefore()
    {
        var server = ProgramFolder.CreateServer(_mcss.ServerManager, "alpha", GameServerFolder.FreePort());
        // A format with only [backupname] gives the same name, fixed.zip, on every run, so the
        // second run meets an existing file.
        Globals.McssSettings.CustomZipFileFormat = "[backupname]";
        var profile = new BackupProfile { Name = "fixed", Destination = Path.Combine(Globals.PathBackups, "fixed") };
        var backups = _mcss.ServerManager.BackupManager;
        var completed = new SemaphoreSlim(0);
        var statuses = new List<BackupStatus>();
        backups.BackupCompleted += (_, _, history) => { statuses.Add(history.JobReport.Status); completed.Release(); };
        backups.AddNew(profile, server.Guid);

        backups.RunBackup(profile.Identifier, server.Guid);
        Assert.True(completed.Wait(20000));
        backups.RunBackup(profile.Identifier, server.Guid);
        Assert.True(completed.Wait(20000));

        // The second run reports Failed, yet the first run's fixed.zip is still readable and still
        // holds vanilla.jar.
        Assert.Equal(new[] { BackupStatus.Completed, BackupStatus.Failed }, statuses.ToArray());
        using var zip = ZipFile.OpenRead(Path.Combine(profile.Destination, "fixed.zip"));
        Assert.Contains(zip.Entries, e => e.FullName == "vanilla.jar");
    }

    [Fact]
    public void BackupHistoryDropsTheEntryCompletedFirst()
    {
        var server = ProgramFolder.CreateServer(_mcss.ServerManager, "alpha", GameServerFolder.FreePort());
        // Fifteen items are added, the last one with the earliest CompletedAt; the new backup
        // makes 16, and the history trims back to 15 by dropping that earliest completion, not the
        // first item added.
        var first = AddHistory(server, new DateTime(2020, 1, 1));
        for (int day = 2; day <= 14; day++)
            AddHistory(server, new DateTime(2020, 1, day));
        var oldest = AddHistory(server, new DateTime(2019, 1, 1));

        var profile = new BackupProfile { Name = "b", Destination = Path.Combine(Globals.PathBackups, "b") };
        var completed = new ManualResetEventSlim();
        _mcss.ServerManager.BackupManager.BackupCompleted += (_, _, _) => completed.Set();
        _mcss.ServerManager.BackupManager.AddNew(profile, server.Guid);
        _mcss.ServerManager.BackupManager.RunBackup(profile, server.Guid);
        Assert.True(completed.Wait(20000));

        Assert.Equal(15, server.BackupHistory.Count);
        Assert.DoesNotContain(oldest.Id, server.BackupHistory.Keys);
        Assert.Contains(first.Id, server.BackupHistory.Keys);
    }

    [Fact]
    public void OpsAndWhitelistFilesAreWrittenAndRead()
    {
        var server = ProgramFolder.CreateServer(_mcss.ServerManager, "alpha", GameServerFolder.FreePort());
        var moderation = new ModerationToolbox(server.Path);
        // Written ops get level 4 and bypassesPlayerLimit false when not set, and a whitelist
        // entry without a Uuid is written with uuid null.
        Assert.True(moderation.SaveFile(new[] { new OppedPlayer { Name = "Steve", Uuid = new Player("Steve").Uuid } }, ConfigFile.Ops, false));
        Assert.True(moderation.SaveFile(new[] { new WhitelistedPlayer { Name = "Alex" } }, ConfigFile.WhitelistedPlayers, false));

        string uuid = new Player("Steve").Uuid;
        Assert.True(JToken.DeepEquals(JArray.Parse($"[{{'uuid':'{uuid}','name':'Steve','level':4,'bypassesPlayerLimit':false}}]"), JArray.Parse(File.ReadAllText(Path.Combine(server.Path, "ops.json")))));
        Assert.True(JToken.DeepEquals(JArray.Parse("[{'uuid':null,'name':'Alex'}]"), JArray.Parse(File.ReadAllText(Path.Combine(server.Path, "whitelist.json")))));
        var ops = moderation.GetObjectsFromConfigFile(ConfigFile.Ops, false).Cast<OppedPlayer>().Single();
        Assert.Equal(("Steve", 4), (ops.Name, ops.Level));
        Assert.Equal("Alex", moderation.GetObjectsFromConfigFile(ConfigFile.WhitelistedPlayers, false).Cast<WhitelistedPlayer>().Single().Name);
        // Nothing was saved for banned IPs, so reading that file yields no entries.
        Assert.Empty(moderation.GetObjectsFromConfigFile(ConfigFile.BannedIps, false));
        // GetRemoveCommand builds the console command that undoes an entry: pardon for a player
        // name, pardon-ip for an address.
        Assert.Equal(("pardon Steve", "pardon-ip 127.0.0.2"), (ConfigFile.BannedPlayers.GetRemoveCommand("Steve"), ConfigFile.BannedIps.GetRemoveCommand("127.0.0.2")));
    }

    [Fact]
    public void BedrockPermissionsAndAllowlistSurviveAReadAndSave()
    {
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bedrock-" + Guid.NewGuid().ToString("N"))).FullName;
        var files = new Dictionary<ConfigFile, string>
        {
            [ConfigFile.Ops] = "[{\"permission\":\"operator\",\"xuid\":\"2535416409681153\"}]",
            [ConfigFile.WhitelistedPlayers] = "[{\"ignoresPlayerLimit\":false,\"name\":\"Steve\",\"xuid\":\"2535416409681153\"},{\"ignoresPlayerLimit\":true,\"name\":\"Alex\"}]"
        };
        var moderation = new ModerationToolbox(folder);
        foreach (var file in files)
        {
            // Each file goes from raw text to objects and back to text; DeepEquals shows that
            // Alex's missing xuid and true ignoresPlayerLimit survive both passes.
            Assert.True(moderation.SaveFile(file.Value, file.Key, true));
            Assert.True(moderation.SaveFile(moderation.GetObjectsFromConfigFile(file.Key, true), file.Key, true));
            Assert.True(JToken.DeepEquals(JArray.Parse(file.Value), JArray.Parse(moderation.GetRawConfigFile(file.Key, true))));
        }
    }

    [Fact]
    public void APluginLoadCancelledRightAwayReportsNothing()
    {
        string plugins = PluginFolder();
        var manager = new PluginManager();
        Guid cancelled = Guid.NewGuid();
        int cancelledEvents = 0;
        var loaded = new ManualResetEventSlim();
        manager.PluginFound += e => { if (e.EventId == cancelled) Interlocked.Increment(ref cancelledEvents); };
        // Events from the cancelled load are counted, while events from the second load only
        // signal completion.
        manager.PluginLoadComplete += e => { if (e.EventId == cancelled) Interlocked.Increment(ref cancelledEvents); else loaded.Set(); };

        manager.LoadPluginsAsync(plugins, cancelled);
        manager.CancelPluginLoad();
        manager.LoadPluginsAsync(plugins, Guid.NewGuid());
        Assert.True(loaded.Wait(20000));
        // The half-second pause lets any late event from the cancelled load arrive before the
        // count is checked.
        Thread.Sleep(500);
        Assert.Equal(0, cancelledEvents);
    }

    [Fact]
    public void PluginsAreListedFromTheirPluginYmlDisabledEnabledAndDeleted()
    {
        string plugins = PluginFolder();
        string jar = Path.Combine(plugins, "greeter.jar");
        var manager = new PluginManager();
        var found = new List<PluginInfo>();
        var loaded = new ManualResetEventSlim();
        manager.PluginFound += e => found.Add(e.PluginInfo);
        manager.PluginLoadComplete += _ => loaded.Set();
        manager.LoadPluginsAsync(plugins, Guid.NewGuid());
        Assert.True(loaded.Wait(20000));
        var plugin = found.Single();
        // These fields come from plugin.yml inside the jar, including the quoted api-version,
        // softdepend and the greet command's description.
        Assert.Equal(("Greeter", "1.2", "1.20", true), (plugin.Name, plugin.Version, plugin.ApiVersion, plugin.IsEnabled));
        Assert.Equal("Greets", plugin.Commands["greet"].Description);
        Assert.Equal(new[] { "Vault" }, plugin.SoftDependencies);

        var toggled = new SemaphoreSlim(0);
        PluginToggleResult result = null;
        manager.PluginStatusChanged += e => { result = e.PluginToggleResult; toggled.Release(); };
        // Disabling renames the jar so greeter.jar is gone, and the result's FileLocation is the
        // path EnablePluginAsync needs to rename it back.
        manager.DisablePluginAsync(jar, Guid.NewGuid());
        Assert.True(toggled.Wait(20000));
        Assert.False(File.Exists(jar));
        Assert.False(result.IsEnabled);

        manager.EnablePluginAsync(result.FileLocation, Guid.NewGuid());
        Assert.True(toggled.Wait(20000));
        Assert.True(File.Exists(jar));

        // Four copies make five plugin files, so each bulk toggle must rename all of them: every
        // name ends in .disabled after one and in .jar after the other.
        for (int i = 0; i < 4; i++)
            File.Copy(jar, Path.Combine(plugins, $"copy{i}.jar"));
        var toggledAll = new SemaphoreSlim(0);
        bool allDisabled = false, allEnabled = false;
        // The folder is inspected inside the handler, so the state is read at the moment the
        // toggle reports done.
        manager.ToggleAllCompleted += _ =>
        {
            var files = Directory.GetFiles(plugins);
            allDisabled = files.All(f => f.EndsWith(".disabled"));
            allEnabled = files.All(f => f.EndsWith(".jar"));
            toggledAll.Release();
        };
        manager.DisableAllPluginsAsync(plugins, Guid.NewGuid());
        Assert.True(toggledAll.Wait(20000));
        Assert.True(allDisabled);
        manager.EnableAllPluginsAync(plugins, Guid.NewGuid());
        Assert.True(toggledAll.Wait(20000));
        Assert.True(allEnabled);

        var removed = new ManualResetEventSlim();
        manager.PluginRemoved += e => { Assert.True(e.WasSuccess); removed.Set(); };
        manager.DeletePluginAsync(jar, Guid.NewGuid());
        Assert.True(removed.Wait(20000));
        Assert.False(File.Exists(jar));
    }

    [Fact]
    public void AModLoaderInstallerRunsInTheServerFolderAndItsBatFileNamesTheServerJar()
    {
        var server = ProgramFolder.CreateServer(_mcss.ServerManager, "modded", GameServerFolder.FreePort());
        var toolbox = new Toolbox();
        var finished = new ManualResetEventSlim();
        bool succeeded = false;
        toolbox.ServerJarInstallerCompleted += success => { succeeded = success; finished.Set(); };

        // The installer runs against this server's folder with the Forge installer type, and its
        // completion event reports success as a bool.
        toolbox.RunServerJarInstaller(server.Details(), "vanilla.jar", Core.ServerAssets.Installer.JarInstaller.Forge);
        Assert.True(finished.Wait(20000));
        Assert.True(succeeded);
        server.StartupBatFilename = "run.bat";
        // ValidateBatFile checks that the run.bat the installer left in the server folder names
        // the server jar.
        Assert.True(_mcss.ServerManager.ValidateBatFile(server));
    }

    /// <summary>
    /// A temporary plugins folder holding greeter.jar with its plugin.yml.
    /// </summary>
    private static string PluginFolder()
    {
        // Each call makes a new uniquely named folder, so plugin tests never share files.
        string plugins = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(plugins);
        using (var zip = ZipFile.Open(Path.Combine(plugins, "greeter.jar"), ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("plugin.yml").Open()))
            writer.Write("name: Greeter\nversion: 1.2\nmain: a.b.Greeter\napi-version: '1.20'\nsoftdepend: [Vault]\ncommands:\n  greet:\n    description: Greets\n");
        return plugins;
    }

    /// <summary>
    /// Writes straight into BackupHistory under the item's own Id, with only a profile name and a
    /// completion time, without running a backup.
    /// </summary>
    private static BackupHistoryItem AddHistory(Core.Servers.IServer server, DateTime completedAt)
    {
        var item = new BackupHistoryItem { ProfileName = "old", JobReport = new BackupJobReport { CompletedAt = completedAt } };
        server.BackupHistory.Add(item.Id, item);
        return item;
    }
}
