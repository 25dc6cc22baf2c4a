using Core;
using Core.Servers;
using Core.Servers.Implementation;
using System.Net;
using System.Net.Sockets;

namespace Tests;

/// <summary>
/// A temporary server folder holding the game-server stand-in as its server file, on a free port.
/// </summary>
public sealed class GameServerFolder : IDisposable
{
    public string Path { get; }
    public int Port { get; } = FreePort();

    public GameServerFolder(string serverFileName = "vanilla.jar")
    {
        Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mcss-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path);
        File.Copy(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gameserver.jar"), System.IO.Path.Combine(Path, serverFileName));
        File.WriteAllText(System.IO.Path.Combine(Path, "server.properties"), $"server-port={Port}\n");
    }

    public VanillaServer CreateVanillaServer()
    {
        return new VanillaServer(Path, ServerType.DefaultServerType, new PlayerManager()) { ServerPort = Port };
    }

    /// <summary>
    /// Puts the java.exe and cmd.exe stand-ins (stubs/bin) first on this process's PATH.
    /// </summary>
    public static void PutStandInsOnPath()
    {
        var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!Directory.Exists(System.IO.Path.Combine(folder.FullName, "stubs", "bin")))
            folder = folder.Parent;
        string bin = System.IO.Path.Combine(folder.FullName, "stubs", "bin");
        string path = Environment.GetEnvironmentVariable("PATH");
        if (!path.StartsWith(bin))
            Environment.SetEnvironmentVariable("PATH", bin + System.IO.Path.PathSeparator + path);
    }

    /// <summary>
    /// A free port below the range the system hands out to outgoing connections, so no client
    /// socket of another test takes it before the server binds it.
    /// </summary>
    public static int FreePort()
    {
        var random = new Random(Guid.NewGuid().GetHashCode());
        while (true)
        {
            int port = random.Next(20000, 32000);
            try
            {
                var listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                listener.Stop();
                return port;
            }
            catch (SocketException)
            {
            }
        }
    }

    public static void WaitFor(Func<bool> condition, int timeoutMs = 20000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.UtcNow > until)
                throw new TimeoutException("Condition not met in time.");
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        try
        {
            Directory.Delete(Path, true);
        }
        catch (IOException)
        {
        }
    }
}
