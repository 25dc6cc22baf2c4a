using Core.Servers.Console;
using System.Linq;
using System.Text.RegularExpressions;

namespace Core.Servers.Implementation;

/// <summary>
/// A server that players join, configured through server.properties. Its PlayerManager follows
/// the join and leave lines of the console (the server type's regexes) and is emptied when the
/// server goes offline.
/// </summary>
public abstract class PlayableServer : Server, IPlayableServer, IServerPropertiesServer
{
    private readonly Regex _joinRegex;
    private readonly Regex _leaveRegex;

    public PlayerManager PlayerManager { get; }
    public int PlayerLimit { get; set; } = 20;
    public bool OnlineMode { get; set; } = true;
    public bool AreTherePlayersOnline => PlayerManager.AnyOnline();

    protected PlayableServer(string path, ServerType serverType, PlayerManager playerManager)
        : base(path, serverType, new ServerConsole())
    {
        PlayerManager = playerManager;
        _joinRegex = ToRegex(serverType.PlayerJoinRegex);
        _leaveRegex = ToRegex(serverType.PlayerLeaveRegex);

        ConsoleTrafficAdded += TrackPlayers;
        StatusChanged += status =>
        {
            if (status == ServerStatus.Offline)
                PlayerManager.Clear();
        };
    }

    private static Regex ToRegex(string pattern) =>
        string.IsNullOrEmpty(pattern) ? null : new Regex(pattern, RegexOptions.IgnoreCase);

    private void TrackPlayers(string line)
    {
        string joined = FindPlayerName(_joinRegex, line);
        if (joined != null)
        {
            PlayerManager.AddOfflinePlayer(joined);
            return;
        }

        string left = FindPlayerName(_leaveRegex, line);
        if (left != null)
            PlayerManager.RemoveByUsername(left);
    }

    /// <summary>
    /// Java lines start the match with the name ("Steve[/1.2.3.4:5] logged in with", "Steve left
    /// the game"); Bedrock lines end the match with a colon and name the player after it
    /// ("Player connected: Steve, xuid: 1").
    /// </summary>
    private static string FindPlayerName(Regex regex, string line)
    {
        var match = regex?.Match(line);
        if (match == null || !match.Success)
            return null;

        if (match.Value.EndsWith(":"))
            return line.Substring(match.Index + match.Length).Split(',')[0].Trim();

        return new string(match.Value.TakeWhile(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
    }
}
