namespace Core.Servers.Implementation;

/// <summary>
/// A server with players that runs mods.
/// </summary>
public class ForgeServer : PlayableServer, IModdedServer
{
    public ForgeServer(string path, ServerType serverType, PlayerManager playerManager)
        : base(path, serverType, playerManager)
    {
    }
}
