namespace Core.Servers;

/// <summary>
/// Struct used to start server processes
/// </summary>
public struct ProcessStartArguments
{
    /// <summary>
    /// The application the Server should start with
    /// </summary>
    public string FileName { get; set; }

    /// <summary>
    /// Arguments like -Xmx / -Xms (only the nessesary ones)
    /// </summary>
    public string Arguments { get; set; }
}
