namespace Core.Servers.Implementation;

/// <summary>
/// A server with players and neither plugins nor mods.
/// </summary>
public class VanillaServer : PlayableServer
{
    public VanillaServer(string path, ServerType serverType, PlayerManager playerManager)
        : base(path, serverType, playerManager)
    {
    }
}
