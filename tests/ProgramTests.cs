/*
 * Runs the built program as its own mono process against a prepared program folder and checks it
 * end to end. Before launch it writes the app config with a free API port, plus an "alpha" server
 * folder holding a jar, a server.properties on another free port and a server config that
 * auto-starts with a one-off command task, because the program reads these files when it starts.
 * It then signs in over HTTP, waits for the task's command in the game log, sends SIGTERM and
 * checks the stop messages and the saved config.
 */
using Core;
using Core.Servers;
using DataAccessLayer;
using DataAccessLayer.Configuration.Server;
using DataAccessLayer.Configuration.Task;
using DataAccessLayer.Configuration.Task.Job;
using DataAccessLayer.Configuration.Task.Timing;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Tests;

/// <summary>
/// Tests in the "Globals" collection share static settings and folders, and xUnit runs the tests of
/// one collection one after another, never in parallel.
/// </summary>
[Collection("Globals")]
public class ProgramTests
{
    [Fact]
    public void TheProgramStartsItsServersServesSignInRunsTasksAndSavesOnSigterm()
    {
        ProgramFolder.Reset();
        GameServerFolder.PutStandInsOnPath();
        int apiPort = GameServerFolder.FreePort();
        var config = new AppConfig();
        config.McssConfig.RemoteAccessPort = (ushort)apiPort;
        Directory.CreateDirectory(Globals.PathResources);
        File.WriteAllText(Globals.FileMcssConfig, JsonConvert.SerializeObject(config));

        string serverFolder = Path.Combine(Globals.PathInstances, "alpha");
        Directory.CreateDirectory(serverFolder);
        File.Copy(Path.Combine(Globals.PathMcss, "gameserver.jar"), Path.Combine(serverFolder, "vanilla.jar"));
        File.WriteAllText(Path.Combine(serverFolder, "server.properties"), $"server-port={GameServerFolder.FreePort()}\n");
        var serverConfig = new ServerConfig
        {
            ServerGuid = Guid.NewGuid(),
            ServerTypeGuid = ServerType.DefaultServerType.ServerTypeGuid,
            Name = "alpha",
            AutoStartWithMcss = true,
            AllocatedMemory = 256,
            StartupLine = "java -Xmx[RAM]M -jar {0}.jar"
        };
        // The task fires once at the time of day 15 seconds from now, which gives the program time
        // to start the server; the wait below allows 45 seconds for the command to show.
        serverConfig.TaskConfig.ScheduledTasks.Add(new ScheduledTaskConfig
        {
            Guid = Guid.NewGuid(),
            Enabled = true,
            Name = "fixed",
            Timing = new FixedTimeTiming { Repeat = false, TimeSpan = DateTime.Now.AddSeconds(15).TimeOfDay },
            Job = new CommandJob { Commands = new[] { "say fixed" } }
        });
        File.WriteAllText(Path.Combine(serverFolder, "mcss_server_config.json"), JsonConvert.SerializeObject(serverConfig));

        var start = new ProcessStartInfo("mono", "Program.exe")
        {
            WorkingDirectory = Globals.PathMcss,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        // MONO_IOMAP=all makes Mono match file paths without regard to case; the backend and
        // telemetry URLs are set to a loopback address.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        start.EnvironmentVariables["MCSS_BACKEND_URL"] = "http://127.0.0.1:9";
        start.EnvironmentVariables["MCSS_TELEMETRY_URL"] = "http://127.0.0.1:9";
        using var program = Process.Start(start);
        // ReadLine blocks until the program prints its first line, so this also waits for startup
        // to finish.
        Assert.StartsWith("Started", program.StandardOutput.ReadLine());

        using var client = new HttpClient();
        var signIn = client.PostAsync($"http://localhost:{apiPort}/auth", WebHost.Json(new { username = "admin", password = "admin" })).Result;
        Assert.Equal(HttpStatusCode.OK, signIn.StatusCode);
        string latestLog = Path.Combine(serverFolder, "logs", "latest.log");
        GameServerFolder.WaitFor(() => File.Exists(latestLog) && File.ReadAllText(latestLog).Contains("say fixed"), 45000);

        // kill -TERM sends SIGTERM; the assertions after it expect the program to stop the server,
        // log its own stop and exit within 40 seconds.
        Process.Start("kill", $"-TERM {program.Id}").WaitForExit();
        Assert.True(program.WaitForExit(40000));
        Assert.Contains("Stopping the server", File.ReadAllText(latestLog));
        Assert.Contains("Stopped.", File.ReadAllText(Path.Combine(Globals.PathLogs, $"{DateTime.Now:yyyy-MM-dd}.log")));
        Assert.Contains("\"admin\"", File.ReadAllText(Globals.FileMcssConfig));
    }
}
