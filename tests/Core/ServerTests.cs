/*
 * Runs real server processes from a GameServerFolder and follows them through the StatusChanged
 * event and the Status property. The tests cover start, console commands, player tracking, stop
 * and kill, Keep Online restarts after an outside kill, a process that ignores stop, and a start
 * through a bat file. Waits use GameServerFolder.WaitFor, and fixed sleeps appear only where a
 * test checks that nothing more happens. The tests share Core.Globals settings, so the class is in
 * the "Globals" collection, and the one setting changed is restored in finally.
 */
using Core.Servers;
using System.Diagnostics;
using System.Net.Sockets;
using Xunit;

namespace Tests;

[Collection("Globals")]
public class ServerTests
{
    [Fact]
    public void VanillaServerStartsTakesCommandsTracksPlayersStopsAndIsKilled()
    {
        using var folder = new GameServerFolder();
        var server = folder.CreateVanillaServer();
        var statuses = new List<ServerStatus>();
        server.StatusChanged += s => { lock (statuses) statuses.Add(s); };

        server.Start();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Online);
        // The first status raised after Start is Starting.
        Assert.Equal(ServerStatus.Starting, statuses[0]);
        GameServerFolder.WaitFor(() => server.Statistics.MemoryUsed > 0 && server.Statistics.Cpu != null);

        server.SendCommands(new[] { "list" });
        GameServerFolder.WaitFor(() => server.Console.Contains("players online", true));

        // A TCP connection to the folder's port that sends a name must show up as one player named
        // Steve. Closing it at the end of the using block brings the count back to zero.
        using (var player = new TcpClient("127.0.0.1", folder.Port))
        {
            var writer = new StreamWriter(player.GetStream()) { AutoFlush = true };
            writer.WriteLine("Steve");
            GameServerFolder.WaitFor(() => server.PlayerManager.Count() == 1);
            Assert.Equal("Steve", server.PlayerManager.Players.Single().Username);
        }
        GameServerFolder.WaitFor(() => !server.AreTherePlayersOnline);

        server.Stop();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Offline);
        Assert.Contains(ServerStatus.Stopping, statuses);

        // After a full cycle the same object can start again, stop and restart at once, and a Kill
        // from Online still ends in Offline.
        server.Start();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Online);
        server.Stop();
        server.Start();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Online);
        server.Kill();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Offline);
    }

    [Fact]
    public void ElevatedServerRestartsAfterACrashButNotAfterAStopThroughTheProgram()
    {
        using var folder = new GameServerFolder();
        var server = folder.CreateVanillaServer();
        server.KeepOnline = ServerKeepOnlineSetting.Elevated;
        int starts = 0;
        server.StatusChanged += s => { if (s == ServerStatus.Starting) Interlocked.Increment(ref starts); };

        // With Keep Online set to Elevated, the server comes back after its process is ended from
        // outside, which is the second Starting.
        StartCrashAndWaitForTheRestart(server, () => starts);

        server.Stop();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Offline);
        // The 1.5 s pause gives any restart time to show up, yet the status must stay Offline and
        // starts must stay at 2.
        Thread.Sleep(1500);
        Assert.Equal(ServerStatus.Offline, server.Status);
        Assert.Equal(2, starts);
    }

    [Fact]
    public void AServerThatIgnoresStopIsKilledAfterTheCountdownGoesOfflineOnceAndStaysOffline()
    {
        using var folder = new GameServerFolder();
        // The script prints a line in the server's "Done" format so the server counts as Online.
        // It then replaces the shell with a 600 s sleep that reads no input, so a stop command is
        // never obeyed.
        File.WriteAllText(Path.Combine(folder.Path, "hang.sh"), "echo '[Server thread/INFO]: Done (0.1s)! For help, type \"help\"'\nexec sleep 600\n");
        var server = folder.CreateVanillaServer();
        server.JavaPathOverride = "/bin/sh";
        server.StartupLineTemplate = "hang.sh";
        server.KeepOnline = ServerKeepOnlineSetting.Elevated;
        int starts = 0, offlines = 0;
        server.StatusChanged += s =>
        {
            if (s == ServerStatus.Starting) Interlocked.Increment(ref starts);
            if (s == ServerStatus.Offline) Interlocked.Increment(ref offlines);
        };
        int killCounter = Core.Globals.McssSettings.ServerInactivityKillCounter;
        // A countdown of 1 makes the ignored stop turn into a kill quickly. The old value is
        // restored in finally because the settings are global.
        Core.Globals.McssSettings.ServerInactivityKillCounter = 1;
        try
        {
            StartCrashAndWaitForTheRestart(server, () => starts);

            server.Stop();
            GameServerFolder.WaitFor(() => server.Status == ServerStatus.Offline);
            Thread.Sleep(1500);
            Assert.Equal(ServerStatus.Offline, server.Status);
            // There are two starts, the first one and the restart. There are two Offline events,
            // one for the crash and one for the stop that ended in a kill, so that stop goes
            // Offline only once and is not restarted.
            Assert.Equal((2, 2), (starts, offlines));
        }
        finally
        {
            Core.Globals.McssSettings.ServerInactivityKillCounter = killCounter;
        }
    }

    [Fact]
    public void ABatFileServerStartsThroughCmdAndStops()
    {
        GameServerFolder.PutStandInsOnPath();
        using var folder = new GameServerFolder("server.jar");
        // The batch file names java through a variable, passes on extra arguments with %* and ends
        // in pause.
        File.WriteAllText(Path.Combine(folder.Path, "run.bat"), "@echo off\r\nset JAVA_MCSS=\"java\"\r\n%JAVA_MCSS% -Xmx512M -jar server.jar nogui %*\r\npause\r\n");
        var server = folder.CreateVanillaServer();
        server.StartupMethode = ServerStartupMethode.BatFile;
        server.StartupBatFilename = "run.bat";

        server.Start();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Online);
        server.Stop();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Offline);
        // "Stopping the server" in the console shows the stop reached the process that the batch
        // file launched.
        Assert.Contains(server.Console.Lines, l => l.Contains("Stopping the server"));
    }

    /// <summary>
    /// Starts the server, ends its process from outside and waits until Keep Online has started it
    /// again, the second start.
    /// </summary>
    private static void StartCrashAndWaitForTheRestart(Core.Servers.Implementation.VanillaServer server, Func<int> starts)
    {
        server.Start();
        GameServerFolder.WaitFor(() => server.Status == ServerStatus.Online);
        string processName = server.ServerProcess.ProcessName;
        // The process id is parsed from the text after the last '_' in ProcessName. That process
        // is killed directly, so the stop does not come through the server object.
        Process.GetProcessById(int.Parse(processName.Substring(processName.LastIndexOf('_') + 1))).Kill();
        GameServerFolder.WaitFor(() => starts() == 2 && server.Status == ServerStatus.Online);
    }
}
