namespace Core.Configuration
{
    /// <summary>
    /// Window size and position of the desktop window, kept in its own file.
    /// </summary>
    public class WindowPropertiesConfig
    {
    }
}
