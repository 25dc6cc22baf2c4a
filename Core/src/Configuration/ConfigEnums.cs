namespace Core.Configuration
{
    /// <summary>
    /// The server list files that moderation edits.
    /// </summary>
    public enum ConfigFile
    {
        Ops,
        BannedPlayers,
        BannedIps,
        WhitelistedPlayers
    }

    public enum GraphDisplayDuration
    {
        FiveMinutes,
        TenMinutes,
        FifteenMinutes,
        ThirthyMinutes,
        Infinity
    }

    /// <summary>
    /// What happens to running servers when the program closes.
    /// </summary>
    public enum McssClosePreference
    {
        ShowDialog,
        ShuddownAllServers,
        KeepServersOnline
    }
}
