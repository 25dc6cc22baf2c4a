namespace Core.Servers.Implementation;

/// <summary>
/// A Bedrock server: its .exe in the server folder is the server process itself, so no Java runs
/// it and no memory is allocated.
/// </summary>
public class BedrockServer : PlayableServer
{
    public BedrockServer(string path, ServerType serverType, PlayerManager playerManager)
        : base(path, serverType, playerManager)
    {
        AllocatedMemoryInMegabytes = -1;
    }

    protected override ProcessStartArguments BuildStartupArguments()
    {
        return new ProcessStartArguments
        {
            FileName = $"{Path}{ServerType.Name}{ServerType.FileExtension}",
            Arguments = ""
        };
    }
}
