using AppGlobals;
using Core;
using Core.Configuration;
using Core.DataTransferObjects;
using Core.ServerAssets.Installer;
using Core.Servers;
using LogicLayer;
using Xunit;

namespace Tests;

/// <summary>
/// The program's folder (the test output folder) as after a fresh install, with the outside
/// services pointed at a closed port on this machine.
/// </summary>
public static class ProgramFolder
{
    public static void Reset()
    {
        foreach (var folder in new[] { Globals.PathResources, Globals.PathInstances, Globals.PathBackups })
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        Globals.ConfigFileWasMissing = false;
        Globals.McssSettings = new McssSettings();
        UrlLibrary.BackendApi = "http://127.0.0.1:9";
        UrlLibrary.TelemetryApi = "http://127.0.0.1:9";
    }

    /// <summary>
    /// Creates a Vanilla server from the game-server stand-in through ServerManager and waits
    /// until it is added.
    /// </summary>
    public static IServer CreateServer(ServerManager serverManager, string folderName, int port)
    {
        var created = new ManualResetEventSlim();
        IServer server = null;
        serverManager.NewServerCreated += args =>
        {
            server = serverManager.GetServer(args.ServerDetails.Guid);
            created.Set();
        };

        serverManager.CreateNewServer(new NewServerDetailsDTO
        {
            ServerTypeGuid = ServerType.DefaultServerType.ServerTypeGuid,
            Name = folderName,
            Description = "test",
            AllocatedMemory = 256,
            Port = port,
            FolderName = folderName,
            AcceptEula = true
        }, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gameserver.jar"), JarInstaller.NA);

        Assert.True(created.Wait(20000), "The server was not created.");
        return server;
    }
}
