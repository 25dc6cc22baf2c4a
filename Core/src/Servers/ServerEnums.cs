namespace Core.Servers;

/// <summary>
/// When a server is started again after it went offline: None never, Aggressive after any stop,
/// Elevated only after an exit the program did not ask for.
/// </summary>
public enum ServerKeepOnlineSetting
{
    None,
    Aggressive,
    Elevated
}

/// <summary>
/// Why a server process ended.
/// </summary>
public enum ServerStopOrigin
{
    Regular,
    ThroughMcss,
    External
}

public enum PreferredMemorySuffix
{
    MB,
    GB
}

/// <summary>
/// An action run on a group of servers at once.
/// </summary>
public enum ServerGroupAction
{
    Start,
    Stop,
    Restart,
    Kill,
    Commands
}
