using AppGlobals;
using Core;
using Core.Configuration;
using Core.Servers;
using LogicLayer;
using Logging;
using Mono.Unix;
using Mono.Unix.Native;
using QuaveVik;

namespace Program;

/// <summary>
/// Starts the program's logic and its web host, runs until SIGINT, SIGTERM or the end of standard
/// input, then saves the configs, applies the close preference and saves the log.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Globals.StartupArgs = new AppStartupArguments(args);
        ApplyServiceAddresses();
        using var logSaver = new Timer(_ => Logger.ForceSave(), null, 5000, 5000);

        var logic = new Mcss();
        new InternalServer(logic);
        Logger.Info($"Started; the web API listens on port {Globals.McssSettings.RemoteAccessPort}.", nameof(Program));
        Console.WriteLine($"Started. Web API port: {Globals.McssSettings.RemoteAccessPort}. Stop with Ctrl+C.");

        WaitForStop();

        logic.SaveConfigs();
        logic.ServerManager.SaveAllInstanceConfigFiles();
        if (Globals.McssSettings.McssClosePreference == McssClosePreference.ShuddownAllServers)
        {
            logic.ServerManager.StopAllServers();
            var until = DateTime.UtcNow.AddSeconds(Math.Max(Globals.McssSettings.ServerInactivityKillCounter, 0) + 5);
            while (logic.ServerManager.Servers.Any(s => s.Status != ServerStatus.Offline) && DateTime.UtcNow < until)
                Thread.Sleep(100);
        }

        // With the web API off, a restart request stops the host without building a new one.
        Globals.McssSettings.EnableWebApi = false;
        logic.ApplyApiServerChanges();
        Logger.Info("Stopped.", nameof(Program));
        Logger.ForceSave();
    }

    /// <summary>
    /// Points the outside services at the addresses given in the environment, if any.
    /// </summary>
    private static void ApplyServiceAddresses()
    {
        UrlLibrary.BackendApi = Environment.GetEnvironmentVariable("MCSS_BACKEND_URL") ?? UrlLibrary.BackendApi;
        UrlLibrary.TelemetryApi = Environment.GetEnvironmentVariable("MCSS_TELEMETRY_URL") ?? UrlLibrary.TelemetryApi;
        SystemInfo.LocalIpProbeAddress = Environment.GetEnvironmentVariable("MCSS_LOCAL_IP_PROBE") ?? SystemInfo.LocalIpProbeAddress;
    }

    private static void WaitForStop()
    {
        var inputEnded = new ManualResetEvent(false);
        new Thread(() =>
        {
            while (Console.In.ReadLine() != null)
            {
            }
            inputEnded.Set();
        }) { IsBackground = true }.Start();

        var signals = new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
        while (UnixSignal.WaitAny(signals, 250) == 250 && !inputEnded.WaitOne(0))
        {
        }
    }
}
