namespace Core.Servers.Implementation;

/// <summary>
/// A server with players that runs plugins.
/// </summary>
public class CraftBukkitServer : PlayableServer, IPluginServer
{
    public CraftBukkitServer(string path, ServerType serverType, PlayerManager playerManager)
        : base(path, serverType, playerManager)
    {
    }
}
